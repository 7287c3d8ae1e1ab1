/*
 * Holds one user's registered device, keyed by a Guid. The public constructor sets the id, the
 * owner and the device id, stamps the creation time in UTC and starts the device active.
 */
using Ixtetor.Vcp.Domain.Entities;

namespace Ixtetor.Vcp.IdentityDevice.Devices;

public class Device : Entity<Guid>
{
    public Guid UserId { get; set; }
    public string DeviceId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Os { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
    public DeviceType Type { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreationTime { get; set; }
    public string? ApnToken { get; set; }

    protected Device()
    {
    }

    public Device(Guid id, Guid userId, string deviceId)
    {
        Id = id;
        UserId = userId;
        DeviceId = deviceId;
        CreationTime = DateTime.UtcNow;
        IsActive = true;
    }
}
