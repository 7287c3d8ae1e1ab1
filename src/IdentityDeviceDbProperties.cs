/*
 * Static, settable storage name prefix, "Vcp" unless changed, shared by the whole process.
 */
namespace Ixtetor.Vcp.IdentityDevice;

public static class IdentityDeviceDbProperties
{
    public static string DbTablePrefix { get; set; } = "Vcp";
}
