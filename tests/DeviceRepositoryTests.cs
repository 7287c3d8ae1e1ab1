/*
 * Exercises the device repository end to end through the module loader and a database. xUnit
 * creates a new class instance, and so a new provider, for each test; tests share the database, so
 * each uses new Guids as user or device ids to keep other rows out of its results. AddAsync ages a
 * device by daysAgo to set the newest-first order, and Ids sorts ids so that sets compare
 * regardless of order.
 */
using Ixtetor.Vcp.Domain.Entities;
using Ixtetor.Vcp.IdentityDevice.Devices;
using Ixtetor.Vcp.Modularity;
using Ixtetor.Vcp.MongoDB;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Ixtetor.Vcp.IdentityDevice.MongoDB.Tests;

// Run with the MongoDB stand-in: stubs/mongo/run dotnet test tests
public class DeviceRepositoryTests
{
    private readonly IServiceProvider _services = VcpApplication.Create<IdentityDeviceMongoDbModule>(new ServiceCollection());
    private IDeviceRepository Repository => _services.GetRequiredService<IDeviceRepository>();

    private Task<Device> AddAsync(Guid userId, string deviceId, int daysAgo = 0, bool isActive = true, string? apnToken = null)
    {
        var device = new Device(Guid.NewGuid(), userId, deviceId) { IsActive = isActive, ApnToken = apnToken };
        device.CreationTime = device.CreationTime.AddDays(-daysAgo);
        return Repository.InsertAsync(device);
    }

    private static IEnumerable<Guid> Ids(IEnumerable<Device> devices) => devices.Select(d => d.Id).Order();

    [Fact]
    public async Task HostedModuleStoresDevicesInVcpDevices()
    {
        Assert.IsType<MongoDeviceRepository>(Repository);
        var device = await AddAsync(Guid.NewGuid(), "hosted");

        Assert.Equal(device.Id, (await Repository.GetAsync(device.UserId, "hosted")).Id);
        var context = await _services.GetRequiredService<IMongoDbContextProvider<IdentityDeviceMongoDbContext>>().GetDbContextAsync();
        Assert.Equal("VcpIdentity.VcpDevices", context.Devices.CollectionNamespace.FullName);
    }

    [Fact]
    public async Task OneDeviceIsTheNewestMatchAndGetThrowsWithoutOne()
    {
        // The older device is active and a day back, the newer one inactive: without isActive
        // FindAsync must pick the newest, with isActive true the only active one.
        var older = await AddAsync(Guid.NewGuid(), "find", daysAgo: 1);
        var newer = await AddAsync(older.UserId, "find", isActive: false);

        Assert.Equal(newer.Id, (await Repository.FindAsync(older.UserId, "find"))!.Id);
        Assert.Equal(older.Id, (await Repository.FindAsync(older.UserId, "find", isActive: true))!.Id);
        Assert.Null(await Repository.FindAsync(Guid.NewGuid(), "find"));
        await Assert.ThrowsAsync<EntityNotFoundException>(() => Repository.GetAsync(Guid.NewGuid(), "find"));
    }

    [Fact]
    public async Task GetByDeviceIdReturnsTheDeviceOfEveryUser()
    {
        // A fresh device id keeps devices left by other tests or earlier runs out of the result.
        var deviceId = Guid.NewGuid().ToString();
        var devices = new[] { await AddAsync(Guid.NewGuid(), deviceId), await AddAsync(Guid.NewGuid(), deviceId) };

        Assert.Equal(Ids(devices), Ids(await Repository.GetByDeviceIdAsync(deviceId)));
    }

    [Fact]
    public async Task SearchSortsPagesAndCounts()
    {
        var userId = Guid.NewGuid();
        // The ages give creation order b, c, a. Sorting DeviceId asc yields a, b, c, and skipping
        // one with a page of two leaves b, c; blank sorting falls back to newest first, giving a,
        // c, b; the count covers all three.
        await AddAsync(userId, "b", daysAgo: 2);
        await AddAsync(userId, "c", daysAgo: 1);
        await AddAsync(userId, "a");

        var page = await Repository.GetListAsync(userId: userId, sorting: "DeviceId asc", maxResultCount: 2, skipCount: 1);
        Assert.Equal(["b", "c"], page.Select(d => d.DeviceId));
        Assert.Equal(["a", "c", "b"], (await Repository.GetListAsync(userId: userId, sorting: " ")).Select(d => d.DeviceId));
        Assert.Equal(3, await Repository.GetCountAsync(userId: userId));
    }

    [Fact]
    public async Task SearchFiltersApplyOnlyWhenGiven()
    {
        var userId = Guid.NewGuid();
        // The token sits in the phone's device id and in the tablet's model, so matching both with
        // the slice token[2..9] expects filterText to search both fields.
        var token = Guid.NewGuid().ToString("N");
        var phone = await AddAsync(userId, "p" + token);
        // The tablet sets Type while the phone keeps the default Phone, so filtering by Phone
        // leaves only the phone.
        var tablet = await Repository.InsertAsync(new Device(Guid.NewGuid(), userId, "t") { Model = token, Type = DeviceType.Tablet, IsActive = false });
        var today = DateTime.UtcNow.Date;

        Assert.Equal(Ids([phone, tablet]), Ids(await Repository.GetListAsync(token[2..9], userId)));
        Assert.Equal([phone.Id], Ids(await Repository.GetListAsync(userId: userId, type: DeviceType.Phone)));
        // Both devices were created today: a toDate in yesterday's last tick counts none, while a
        // fromDate in today's last tick with a toDate at today's midnight counts both, so the date
        // bounds are expected to cover whole days.
        Assert.Equal(0, await Repository.GetCountAsync(userId: userId, toDate: today.AddTicks(-1)));
        Assert.Equal(2, await Repository.GetCountAsync(userId: userId, fromDate: today.AddDays(1).AddTicks(-1), toDate: today));
    }

    [Fact]
    public async Task ListByUserLeavesOutExceptIdsOnlyWhenGiven()
    {
        var older = await AddAsync(Guid.NewGuid(), "older", daysAgo: 1);
        var inactive = await AddAsync(older.UserId, "inactive", isActive: false);
        var newer = await AddAsync(older.UserId, "newer");

        // The inserts run older (a day back), inactive, newer. With isActive true and an empty
        // exceptIds only the inactive one drops out, newest first; excepting newer leaves
        // inactive, then older.
        Assert.Equal([newer.Id, older.Id], (await Repository.GetListByUserAsync(older.UserId, true, [])).Select(d => d.Id));
        Assert.Equal([inactive.Id, older.Id], (await Repository.GetListByUserAsync(older.UserId, exceptIds: [newer.Id])).Select(d => d.Id));
    }

    [Fact]
    public async Task ListByUsersReturnsTheDevicesOfTheGivenUsers()
    {
        var devices = new[] { await AddAsync(Guid.NewGuid(), "first"), await AddAsync(Guid.NewGuid(), "second") };
        // An inactive device of the first user and a device of an unlisted user must both stay out
        // of the result.
        await AddAsync(devices[0].UserId, "inactive", isActive: false);
        await AddAsync(Guid.NewGuid(), "other");

        Assert.Equal(Ids(devices), Ids(await Repository.GetListByUsersAsync(devices.Select(d => d.UserId), true)));
    }

    [Fact]
    public async Task ActivateSavesAtOnceAndThrowsWithoutADevice()
    {
        var device = await AddAsync(Guid.NewGuid(), "activate");

        // Both the returned device and a fresh read show the change, so ActivateAsync stores it
        // without a further save; the second overload finds the device by user and device id.
        Assert.False((await Repository.ActivateAsync(device.Id, false)).IsActive);
        Assert.False((await Repository.GetAsync(device.UserId, "activate")).IsActive);
        await Repository.ActivateAsync(device.UserId, "activate", true);
        Assert.True((await Repository.GetAsync(device.UserId, "activate")).IsActive);
        await Assert.ThrowsAsync<EntityNotFoundException>(() => Repository.ActivateAsync(Guid.NewGuid(), true));
        await Assert.ThrowsAsync<EntityNotFoundException>(() => Repository.ActivateAsync(Guid.NewGuid(), "activate", true));
    }

    [Fact]
    public async Task DeleteApnTokensClearsOnlyTheListedTokens()
    {
        var userId = Guid.NewGuid();
        for (var i = 0; i < 3; i++) await AddAsync(userId, i.ToString(), apnToken: $"{userId}{i}");

        // An empty list clears nothing. Of the three tokens, the two listed become null, and
        // sorting by DeviceId, "0" to "2", lines the results up with the expected order.
        Assert.Equal(0, await Repository.DeleteApnTokensAsync([]));
        Assert.Equal(2, await Repository.DeleteApnTokensAsync([$"{userId}0", $"{userId}1"]));
        Assert.Equal([null, null, $"{userId}2"], (await Repository.GetListByUserAsync(userId, sorting: "DeviceId")).Select(d => d.ApnToken));
    }
}
