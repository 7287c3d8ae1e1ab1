using Ixtetor.Vcp.IdentityDevice.Devices;
using Ixtetor.Vcp.IdentityDevice.MongoDB;
using Ixtetor.Vcp.Modularity;
using Ixtetor.Vcp.MongoDB;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Ixtetor.Vcp.IdentityDevice.MongoDB.Tests;

// Runs against the MongoDB stand-in: stubs/mongo/run dotnet test tests
public class DeviceRepositoryTests
{
    private readonly IServiceProvider _services = VcpApplication.Create<IdentityDeviceMongoDbModule>(new ServiceCollection());
    private IDeviceRepository Repository => _services.GetRequiredService<IDeviceRepository>();

    private Task<Device> AddAsync(Guid userId, string deviceId, string name = "", DateTime? creationTime = null, bool isActive = true)
    {
        var device = new Device(Guid.NewGuid(), userId, deviceId) { Name = name, IsActive = isActive };
        device.CreationTime = creationTime ?? device.CreationTime;
        return Repository.InsertAsync(device);
    }

    [Fact]
    public async Task HostedModuleStoresDevicesInVcpDevices()
    {
        Assert.IsType<MongoDeviceRepository>(Repository);
        var userId = Guid.NewGuid();
        var device = await AddAsync(userId, "hosted");

        Assert.Equal(device.Id, (await Repository.GetAsync(userId, "hosted")).Id);
        var context = await _services.GetRequiredService<IMongoDbContextProvider<IdentityDeviceMongoDbContext>>().GetDbContextAsync();
        Assert.Equal("VcpIdentity.VcpDevices", context.Devices.CollectionNamespace.FullName);
    }
}
