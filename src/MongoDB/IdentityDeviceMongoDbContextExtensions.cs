/*
 * Model-builder extension called from the context's CreateModel; it only checks that the builder
 * is not null and adds no configuration.
 */
using Ixtetor.Vcp.MongoDB;

namespace Ixtetor.Vcp.IdentityDevice.MongoDB;

public static class IdentityDeviceMongoDbContextExtensions
{
    public static void ConfigureIdentityDevice(this IMongoModelBuilder builder)
    {
        Check.NotNull(builder, nameof(builder));
    }
}
