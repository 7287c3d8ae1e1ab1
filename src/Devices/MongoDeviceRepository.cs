/*
 * Stores and queries Device documents in MongoDB on top of a generic repository keyed by Guid.
 * Lookups, filtered and paged lists and counts all start from GetQueryableAsync. GetListAsync and
 * GetCountAsync pass the same arguments through the shared ApplyFilter, so a count matches the
 * rows that paging walks through. Both ActivateAsync overloads load a device, change IsActive and
 * save at once. DeleteApnTokensAsync skips the queryable and sends one UpdateMany straight to the
 * Devices collection.
 */
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.Domain.Repositories.MongoDB;
using Ixtetor.Vcp.IdentityDevice.MongoDB;
using Ixtetor.Vcp.MongoDB;

namespace Ixtetor.Vcp.IdentityDevice.Devices;

public class MongoDeviceRepository
    : MongoDbRepository<IdentityDeviceMongoDbContext, Device, Guid>,
        IDeviceRepository
{
    public MongoDeviceRepository(IMongoDbContextProvider<IdentityDeviceMongoDbContext> dbContextProvider)
        : base(dbContextProvider)
    {
    }

    /// <summary>
    /// Matches on both UserId and DeviceId. The base GetAsync decides what happens when no
    /// document, or more than one, matches.
    /// </summary>
    public virtual Task<Device> GetAsync(
        Guid userId,
        string deviceId,
        bool includeDetails = true,
        CancellationToken cancellationToken = default)
    {
        return GetAsync(
            e => e.UserId == userId && e.DeviceId == deviceId,
            includeDetails,
            cancellationToken
        );
    }

    public virtual async Task<Device> FindAsync(
        Guid userId,
        string deviceId,
        bool? isActive = null,
        bool includeDetails = true,
        CancellationToken cancellationToken = default)
    {
        cancellationToken = GetCancellationToken(cancellationToken);

        var queryable = await GetQueryableAsync(cancellationToken)
            .ConfigureAwait(false);

        // Sorting by CreationTime descending makes the newest document win when several share the
        // same user and device id; with no match the result is null. The IsActive clause is added
        // only when isActive has a value, so null matches devices in either state.
        return await ApplyDataFilters(queryable)
            .OrderByDescending(e => e.CreationTime)
            .Where(e => e.UserId == userId && e.DeviceId == deviceId)
            .WhereIf(isActive.HasValue, e => e.IsActive == isActive!.Value)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    public virtual Task<List<Device>> GetByDeviceIdAsync(
        string deviceId,
        bool includeDetails = true,
        CancellationToken cancellationToken = default)
    {
        return GetListAsync(
            e => e.DeviceId == deviceId,
            includeDetails,
            cancellationToken
        );
    }

    public async Task<List<Device>> GetListAsync(
        string? filterText = null,
        Guid? userId = null,
        string? deviceId = null,
        string? name = null,
        string? os = null,
        string? model = null,
        DeviceType? type = null,
        bool? isActive = null,
        DateTime? fromDate = null,
        DateTime? toDate = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        var queryable = await GetQueryableAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // The sorting text is parsed as a dynamic LINQ order clause, and a blank value falls back
        // to DeviceConsts.GetDefaultSorting(false). PageBy skips and then takes, so skipCount 20
        // with maxResultCount 10 returns matches 21 to 30, and the defaults of 0 and int.MaxValue
        // return every match.
        return await ApplyFilter(queryable, filterText, userId, deviceId, name, os, model, type, isActive, fromDate, toDate)
            .OrderBy(string.IsNullOrWhiteSpace(sorting) ? DeviceConsts.GetDefaultSorting(false) : sorting)
            .PageBy(skipCount, maxResultCount)
            .ToListAsync(GetCancellationToken(cancellationToken))
            .ConfigureAwait(false);
    }

    public async Task<long> GetCountAsync(
        string? filterText = null,
        Guid? userId = null,
        string? deviceId = null,
        string? name = null,
        string? os = null,
        string? model = null,
        DeviceType? type = null,
        bool? isActive = null,
        DateTime? fromDate = null,
        DateTime? toDate = null,
        CancellationToken cancellationToken = default)
    {
        var queryable = await GetQueryableAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // Uses the same ApplyFilter as GetListAsync but with no sorting or paging, so the result
        // is the total number of matches, not the size of one page.
        return await ApplyFilter(queryable, filterText, userId, deviceId, name, os, model, type, isActive, fromDate, toDate)
            .LongCountAsync(GetCancellationToken(cancellationToken))
            .ConfigureAwait(false);
    }

    public async Task<List<Device>> GetListByUserAsync(
        Guid userId,
        bool? isActive = null,
        IEnumerable<Guid>? exceptIds = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default)
    {
        // Materialises exceptIds once so it is not enumerated again inside the query. The
        // exclusion clause is added only when the list has at least one id, because a null Count
        // makes the comparison false; null or empty excludes nothing.
        var exceptIdsList = exceptIds?.ToList();
        var queryable = await GetQueryableAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        return await ApplyFilter(queryable, userId: userId, isActive: isActive)
            .WhereIf(exceptIdsList?.Count > 0, x => !exceptIdsList!.Contains(x.Id))
            .OrderBy(string.IsNullOrWhiteSpace(sorting) ? DeviceConsts.GetDefaultSorting(false) : sorting)
            .PageBy(skipCount, maxResultCount)
            .ToListAsync(GetCancellationToken(cancellationToken))
            .ConfigureAwait(false);
    }

    public virtual async Task<List<Device>> GetListByUsersAsync(
        IEnumerable<Guid> userIds,
        bool? isActive = null,
        CancellationToken cancellationToken = default)
    {
        // An empty userIds returns no devices, since Contains on an empty array matches nothing.
        // Unlike the other list methods, this one does no sorting or paging.
        var ids = userIds.ToArray();
        var queryable = await GetQueryableAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        return await ApplyFilter(queryable, isActive: isActive)
            .Where(x => ids.Contains(x.UserId))
            .ToListAsync(GetCancellationToken(cancellationToken))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Loads without details, sets IsActive and saves at once; throws if the id does not exist.
    /// </summary>
    public virtual async Task<Device> ActivateAsync(
        Guid id,
        bool active,
        CancellationToken cancellationToken = default)
    {
        var device = await GetAsync(id, includeDetails: false, cancellationToken: GetCancellationToken(cancellationToken))
            .ConfigureAwait(false);

        device.IsActive = active;
        return await UpdateAsync(device, autoSave: true, cancellationToken: GetCancellationToken(cancellationToken))
            .ConfigureAwait(false);
    }

    public virtual async Task<Device> ActivateAsync(
        Guid userId,
        string deviceId,
        bool active,
        CancellationToken cancellationToken = default)
    {
        // Goes through the user-and-device GetAsync above, so the same matching rule applies, and
        // then saves at once through UpdateAsync with autoSave.
        var device = await GetAsync(userId, deviceId, includeDetails: false, cancellationToken: GetCancellationToken(cancellationToken))
            .ConfigureAwait(false);

        device.IsActive = active;
        return await UpdateAsync(device, autoSave: true, cancellationToken: GetCancellationToken(cancellationToken))
            .ConfigureAwait(false);
    }

    public virtual async Task<int> DeleteApnTokensAsync(
        IEnumerable<string> tokens,
        CancellationToken cancellationToken = default)
    {
        var tokensList = tokens.ToList();
        // An empty token list returns 0 without a database call.
        if (tokensList.Count > 0)
        {
            var dbContext = await GetDbContextAsync().ConfigureAwait(false);
            
            // Every device whose ApnToken is in the list keeps its document; only the token field
            // is set to null.
            var filter = Builders<Device>.Filter.In(d => d.ApnToken, tokensList);
            var update = Builders<Device>.Update.Set(d => d.ApnToken, null);
            
            var result = await dbContext.Devices.UpdateManyAsync(filter, update, cancellationToken: GetCancellationToken(cancellationToken)).ConfigureAwait(false);
            // ModifiedCount counts only the documents the server changed, and it is narrowed from
            // long to int for the return type.
            return (int)result.ModifiedCount;
        }

        return 0;
    }

    protected virtual IQueryable<Device> ApplyFilter(
        IQueryable<Device> query,
        string? filterText = null,
        Guid? userId = null,
        string? deviceId = null,
        string? name = null,
        string? os = null,
        string? model = null,
        DeviceType? type = null,
        bool? isActive = null,
        DateTime? fromDate = null,
        DateTime? toDate = null)
    {
        // Each WhereIf adds its clause only when its argument is given, and the clauses combine
        // with AND. filterText is a substring match ORed across DeviceId, Name, Os and Model. The
        // field filters are also substring matches, except type and isActive, which match exactly.
        // Both date bounds compare calendar dates only, so each end covers the whole day: a toDate
        // with any time of day still includes devices created later on that day.
        return query
            .WhereIf(!string.IsNullOrWhiteSpace(filterText), e => 
                e.DeviceId.Contains(filterText!) ||
                e.Name.Contains(filterText!) ||
                e.Os.Contains(filterText!) ||
                e.Model.Contains(filterText!))
            .WhereIf(userId.HasValue, e => e.UserId == userId)
            .WhereIf(!string.IsNullOrWhiteSpace(deviceId), e => e.DeviceId.Contains(deviceId!))
            .WhereIf(!string.IsNullOrWhiteSpace(name), e => e.Name.Contains(name!))
            .WhereIf(!string.IsNullOrWhiteSpace(os), e => e.Os.Contains(os!))
            .WhereIf(!string.IsNullOrWhiteSpace(model), e => e.Model.Contains(model!))
            .WhereIf(type.HasValue, e => e.Type == type)
            .WhereIf(isActive.HasValue, e => e.IsActive == isActive)
            .WhereIf(fromDate.HasValue, e => e.CreationTime.Date >= fromDate!.Value.Date)
            .WhereIf(toDate.HasValue, e => e.CreationTime.Date <= toDate!.Value.Date);
    }
}
