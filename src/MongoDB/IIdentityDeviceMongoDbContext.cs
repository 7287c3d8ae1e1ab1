/*
 * Declares the MongoDB context contract for devices, exposing the Device collection and bound to
 * the VcpIdentity connection string.
 */
using MongoDB.Driver;
using Ixtetor.Vcp.Data;
using Ixtetor.Vcp.IdentityDevice.Devices;
using Ixtetor.Vcp.MongoDB;

namespace Ixtetor.Vcp.IdentityDevice.MongoDB;

[ConnectionStringName("VcpIdentity")]
public interface IIdentityDeviceMongoDbContext : IVcpMongoDbContext
{
    IMongoCollection<Device> Devices { get; }
}
