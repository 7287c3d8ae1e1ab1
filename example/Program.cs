/*
 * Builds the service provider from the MongoDB device module, takes the device repository from it,
 * inserts three devices for two users and prints what each repository query or command returns for
 * that data.
 */
using Ixtetor.Vcp.IdentityDevice.Devices;
using Ixtetor.Vcp.IdentityDevice.MongoDB;
using Ixtetor.Vcp.Modularity;
using Microsoft.Extensions.DependencyInjection;

// The host's part: load the module and register devices for two users.
var repository = VcpApplication.Create<IdentityDeviceMongoDbModule>(new ServiceCollection()).GetRequiredService<IDeviceRepository>();
Guid ann = Guid.NewGuid(), bob = Guid.NewGuid();
var phone = await repository.InsertAsync(new Device(Guid.NewGuid(), ann, "p1") { Name = "Ann's phone", Os = "iOS", ApnToken = "a" });
await repository.InsertAsync(new Device(Guid.NewGuid(), ann, "t1") { Name = "Ann's tablet", Os = "Android", IsActive = false });
// Bob's device reuses the device id p1, so the lookup by user and device id finds Ann's phone,
// while the lookup by device id alone lists both.
await repository.InsertAsync(new Device(Guid.NewGuid(), bob, "p1") { Name = "Bob's phone", Os = "Android", ApnToken = "b" });

static string Names(IEnumerable<Device> devices) => string.Join(", ", devices.Select(d => d.Name));
Console.WriteLine($"Ann's p1: {(await repository.GetAsync(ann, "p1")).Name}");
Console.WriteLine($"Every p1: {Names(await repository.GetByDeviceIdAsync("p1"))}");
// The list stops at one name, but the count applies only the filter text, so it can be larger than
// one.
Console.WriteLine($"Search droid: {Names(await repository.GetListAsync("droid", sorting: "Name", maxResultCount: 1))} of {await repository.GetCountAsync("droid")}");
Console.WriteLine($"Ann's: {Names(await repository.GetListByUserAsync(ann))}");
Console.WriteLine($"Active, both users: {Names(await repository.GetListByUsersAsync([ann, bob], true))}");
Console.WriteLine($"Deactivated, active: {(await repository.ActivateAsync(phone.Id, false)).IsActive}");
Console.WriteLine($"Push tokens cleared: {await repository.DeleteApnTokensAsync(["a", "b"])}");
