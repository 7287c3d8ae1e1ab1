/*
 * Kinds of device; Phone, the zero value, is a new Device's type unless Type is set.
 */
namespace Ixtetor.Vcp.IdentityDevice.Devices;

public enum DeviceType
{
    Phone,
    Tablet,
    Desktop
}
