// Stand-in for the Ixtetor.Vcp framework.
using Ixtetor.Vcp.Domain.Entities;

namespace Ixtetor.Vcp.Domain.Repositories;

public interface IRepository<TEntity, TKey> where TEntity : Entity<TKey>
{
    Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);
}
