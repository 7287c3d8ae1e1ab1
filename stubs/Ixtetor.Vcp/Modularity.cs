// Stand-in for the Ixtetor.Vcp framework.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtetor.Vcp.Modularity;

public class DependsOnAttribute(params Type[] dependedTypes) : Attribute
{
    public Type[] DependedTypes => dependedTypes;
}

public class ServiceConfigurationContext(IServiceCollection services)
{
    public IServiceCollection Services => services;
}

public abstract class VcpModule
{
    public virtual void ConfigureServices(ServiceConfigurationContext context) { }
}

public static class VcpApplication
{
    // The host's loader: configures each module once, after the modules it depends on.
    public static ServiceProvider Create<TStartupModule>(IServiceCollection services) where TStartupModule : VcpModule
    {
        var loaded = new HashSet<Type>();
        void Load(Type moduleType)
        {
            if (!loaded.Add(moduleType)) return;
            foreach (var dependedType in moduleType.GetCustomAttribute<DependsOnAttribute>()?.DependedTypes ?? []) Load(dependedType);
            ((VcpModule)Activator.CreateInstance(moduleType)!).ConfigureServices(new ServiceConfigurationContext(services));
        }
        Load(typeof(TStartupModule));
        return services.BuildServiceProvider();
    }
}
