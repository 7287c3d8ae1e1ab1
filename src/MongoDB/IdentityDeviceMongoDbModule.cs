/*
 * Registers the device MongoDB context with dependency injection and maps the Device repository to
 * MongoDeviceRepository. The module depends on the domain module and the base MongoDB module.
 */
using Microsoft.Extensions.DependencyInjection;
using Ixtetor.Vcp.IdentityDevice.Devices;
using Ixtetor.Vcp.Modularity;
using Ixtetor.Vcp.MongoDB;

namespace Ixtetor.Vcp.IdentityDevice.MongoDB;

[DependsOn(
    typeof(IdentityDeviceDomainModule),
    typeof(VcpMongoDbModule)
)]
public class IdentityDeviceMongoDbModule : VcpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddMongoDbContext<IdentityDeviceMongoDbContext>(options =>
        {
            options.AddRepository<Device, MongoDeviceRepository>();
        });
    }
}
