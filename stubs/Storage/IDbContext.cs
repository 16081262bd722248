// Замена кода платформы Briraria.Platform.Storage: контекст базы данных (EF Core поверх SQLite).
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Briraria.Platform.Storage;

/// <summary>
/// Контекст базы данных платформы. Наборы сущностей - публичные свойства DbSet,
/// названные множественным именем модели.
/// </summary>
public interface IDbContext
{
    /// <inheritdoc cref="DbContext.ChangeTracker"/>
    ChangeTracker ChangeTracker { get; }

    /// <inheritdoc cref="DbContext.Model"/>
    IModel Model { get; }

    /// <inheritdoc cref="DbContext.Set{TEntity}()"/>
    DbSet<TEntity> Set<TEntity>() where TEntity : class;

    /// <summary>
    /// Запрос сущностей модели <paramref name="model"/> (имя сущности или множественное имя)
    /// с указанными значениями ключа.
    /// </summary>
    IQueryable<IKeyedEntity> FindCollection(string model, long[] ids);
}
