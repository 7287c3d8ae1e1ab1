/*
 * CreateModel first runs the base model setup, then ConfigureIdentityDevice, and then names the
 * Device collection as IdentityDeviceDbProperties.DbTablePrefix followed by "Devices". Devices
 * resolves that collection through Collection<Device>().
 */
using MongoDB.Driver;
using Ixtetor.Vcp.Data;
using Ixtetor.Vcp.IdentityDevice.Devices;
using Ixtetor.Vcp.MongoDB;

namespace Ixtetor.Vcp.IdentityDevice.MongoDB;

[ConnectionStringName("VcpIdentity")]
public class IdentityDeviceMongoDbContext : VcpMongoDbContext, IIdentityDeviceMongoDbContext
{
    public IMongoCollection<Device> Devices => Collection<Device>();

    protected override void CreateModel(IMongoModelBuilder modelBuilder)
    {
        base.CreateModel(modelBuilder);

        modelBuilder.ConfigureIdentityDevice();

        modelBuilder.Entity<Device>(b => { b.CollectionName = IdentityDeviceDbProperties.DbTablePrefix + "Devices"; });
    }
}
