// Stand-in for the Ixtetor.Vcp framework.
namespace Ixtetor.Vcp.Domain.Entities;

public abstract class Entity<TKey>
{
    public TKey Id { get; protected set; } = default!;
}

public class EntityNotFoundException(Type entityType) : Exception($"There is no such {entityType.Name}.");
