/*
 * Builds the default sort text, newest creation first: "Device.CreationTime desc" with the entity
 * name, "CreationTime desc" without it.
 */
namespace Ixtetor.Vcp.IdentityDevice.Devices;

public static class DeviceConsts
{
    public static string GetDefaultSorting(bool withEntityName)
    {
        return (withEntityName ? "Device." : string.Empty) + "CreationTime desc";
    }
}
