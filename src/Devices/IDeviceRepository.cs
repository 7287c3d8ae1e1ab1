/*
 * Declares device queries and commands on top of the generic repository. A device is addressed
 * either by its own Guid or by user id plus device id, and the same device id can belong to
 * several users.
 */
using Ixtetor.Vcp.Domain.Repositories;

namespace Ixtetor.Vcp.IdentityDevice.Devices;

public interface IDeviceRepository : IRepository<Device, Guid>
{
    /// <summary>
    /// Throws EntityNotFoundException when no device matches, where FindAsync gives null; with
    /// several matches FindAsync gives the newest, and a non-null isActive narrows the match.
    /// </summary>
    Task<Device> GetAsync(Guid userId, string deviceId, bool includeDetails = true, CancellationToken cancellationToken = default);

    Task<Device> FindAsync(Guid userId, string deviceId, bool? isActive = null, bool includeDetails = true, CancellationToken cancellationToken = default);

    Task<List<Device>> GetByDeviceIdAsync(string deviceId, bool includeDetails = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Each filter applies only when given; a blank sorting falls back to newest first, and
    /// skipCount and maxResultCount page the sorted result.
    /// </summary>
    Task<List<Device>> GetListAsync(
        string? filterText = null, Guid? userId = null, string? deviceId = null, string? name = null, string? os = null,
        string? model = null, DeviceType? type = null, bool? isActive = null, DateTime? fromDate = null, DateTime? toDate = null,
        string? sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, CancellationToken cancellationToken = default);

    /// <summary>
    /// Counts what GetListAsync would match, without paging.
    /// </summary>
    Task<long> GetCountAsync(
        string? filterText = null, Guid? userId = null, string? deviceId = null, string? name = null, string? os = null,
        string? model = null, DeviceType? type = null, bool? isActive = null, DateTime? fromDate = null, DateTime? toDate = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A null or empty exceptIds leaves no device out.
    /// </summary>
    Task<List<Device>> GetListByUserAsync(
        Guid userId, bool? isActive = null, IEnumerable<Guid>? exceptIds = null, string? sorting = null,
        int maxResultCount = int.MaxValue, int skipCount = 0, CancellationToken cancellationToken = default);

    Task<List<Device>> GetListByUsersAsync(IEnumerable<Guid> userIds, bool? isActive = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Stores the new state at once and throws EntityNotFoundException for an unknown device.
    /// </summary>
    Task<Device> ActivateAsync(Guid id, bool active, CancellationToken cancellationToken = default);

    Task<Device> ActivateAsync(Guid userId, string deviceId, bool active, CancellationToken cancellationToken = default);

    /// <summary>
    /// Clears each listed push token and returns how many devices changed; an empty list gives
    /// zero.
    /// </summary>
    Task<int> DeleteApnTokensAsync(IEnumerable<string> tokens, CancellationToken cancellationToken = default);
}
