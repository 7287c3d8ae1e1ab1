// Stand-in for the Ixtetor.Vcp framework. includeDetails and autoSave have nothing to do in MongoDB.
using System.Linq.Expressions;
using Ixtetor.Vcp.Domain.Entities;
using Ixtetor.Vcp.MongoDB;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Ixtetor.Vcp.Domain.Repositories.MongoDB;

public abstract class MongoDbRepository<TMongoDbContext, TEntity, TKey>(IMongoDbContextProvider<TMongoDbContext> dbContextProvider)
    : IRepository<TEntity, TKey> where TMongoDbContext : IVcpMongoDbContext where TEntity : Entity<TKey>
{
    protected Task<TMongoDbContext> GetDbContextAsync() => dbContextProvider.GetDbContextAsync();

    protected CancellationToken GetCancellationToken(CancellationToken preferredValue) => preferredValue;

    // No entity here declares a data filter.
    protected IQueryable<TEntity> ApplyDataFilters(IQueryable<TEntity> query) => query;

    private async Task<IMongoCollection<TEntity>> GetCollectionAsync() => (await GetDbContextAsync()).Collection<TEntity>();

    public async Task<IQueryable<TEntity>> GetQueryableAsync(CancellationToken cancellationToken = default)
        => ApplyDataFilters((await GetCollectionAsync()).AsQueryable());

    public async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default)
        => await (await GetQueryableAsync()).Where(predicate).FirstOrDefaultAsync(cancellationToken) ?? throw new EntityNotFoundException(typeof(TEntity));

    public Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
        => GetAsync(e => e.Id!.Equals(id), includeDetails, cancellationToken);

    public async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default)
        => await (await GetQueryableAsync()).Where(predicate).ToListAsync(cancellationToken);

    public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
    {
        await (await GetCollectionAsync()).InsertOneAsync(entity, cancellationToken: cancellationToken);
        return entity;
    }

    public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
    {
        await (await GetCollectionAsync()).ReplaceOneAsync(e => e.Id!.Equals(entity.Id), entity, cancellationToken: cancellationToken);
        return entity;
    }
}
