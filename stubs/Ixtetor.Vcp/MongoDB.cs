// Stand-in for the Ixtetor.Vcp framework.
using System.Collections.Concurrent;
using System.Reflection;
using Ixtetor.Vcp.Data;
using Ixtetor.Vcp.Modularity;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;

namespace Ixtetor.Vcp.MongoDB;

public interface IVcpMongoDbContext
{
    IMongoCollection<T> Collection<T>();
}

public class MongoEntityModelBuilder
{
    public string? CollectionName { get; set; }
}

public interface IMongoModelBuilder
{
    void Entity<TEntity>(Action<MongoEntityModelBuilder> buildAction);
}

public abstract class VcpMongoDbContext : IVcpMongoDbContext, IMongoModelBuilder
{
    private readonly Dictionary<Type, string> _collectionNames = new();
    private IMongoDatabase _database = null!;

    protected virtual void CreateModel(IMongoModelBuilder modelBuilder) { }

    internal void Initialize(IMongoDatabase database)
    {
        _database = database;
        CreateModel(this);
    }

    void IMongoModelBuilder.Entity<TEntity>(Action<MongoEntityModelBuilder> buildAction)
    {
        var builder = new MongoEntityModelBuilder();
        buildAction(builder);
        _collectionNames[typeof(TEntity)] = builder.CollectionName ?? typeof(TEntity).Name;
    }

    public IMongoCollection<T> Collection<T>() => _database.GetCollection<T>(_collectionNames.GetValueOrDefault(typeof(T), typeof(T).Name));
}

public interface IMongoDbContextProvider<TContext>
{
    Task<TContext> GetDbContextAsync(CancellationToken cancellationToken = default);
}

// Reads the context's connection string from the environment, as a .NET host does.
public class MongoDbContextProvider<TContext> : IMongoDbContextProvider<TContext> where TContext : VcpMongoDbContext, new()
{
    private static readonly ConcurrentDictionary<string, MongoClient> Clients = new();

    public Task<TContext> GetDbContextAsync(CancellationToken cancellationToken = default)
    {
        var name = typeof(TContext).GetCustomAttribute<ConnectionStringNameAttribute>()!.Name;
        var connectionString = Environment.GetEnvironmentVariable("ConnectionStrings__" + name)
            ?? throw new InvalidOperationException($"No connection string {name}");
        var context = new TContext();
        context.Initialize(Clients.GetOrAdd(connectionString, s => new MongoClient(s)).GetDatabase(MongoUrl.Create(connectionString).DatabaseName));
        return Task.FromResult(context);
    }
}

public class VcpMongoDbModule : VcpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        BsonSerializer.TryRegisterSerializer(new GuidSerializer(GuidRepresentation.Standard));
        context.Services.AddTransient(typeof(IMongoDbContextProvider<>), typeof(MongoDbContextProvider<>));
    }
}

public class MongoDbContextRegistrationOptions(IServiceCollection services)
{
    // Registers the repository as itself and as each of its interfaces.
    public void AddRepository<TEntity, TRepository>() where TRepository : class
    {
        services.AddTransient<TRepository>();
        foreach (var serviceType in typeof(TRepository).GetInterfaces())
            services.AddTransient(serviceType, provider => provider.GetRequiredService<TRepository>());
    }
}

public static class MongoDbServiceCollectionExtensions
{
    public static void AddMongoDbContext<TContext>(this IServiceCollection services, Action<MongoDbContextRegistrationOptions> optionsBuilder)
        where TContext : VcpMongoDbContext
    {
        optionsBuilder(new MongoDbContextRegistrationOptions(services));
    }
}
