// Замена кода платформы Briraria.Platform.AppCache.Model: модель базы данных (таблицы и типы сущностей),
// строится по модели EF Core.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Briraria.Platform.AppCache.Model;

/// <summary>
/// Модель базы данных: имена таблиц сущностей и типы, которыми они запрашиваются.
/// </summary>
public class DbModel
{
    private readonly IEntityType[] _entityTypes;

    public DbModel(IModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        _entityTypes = model.GetEntityTypes().Where(e => e.GetTableName() != null && !e.IsOwned() && e.BaseType == null).ToArray();
    }

    /// <summary>
    /// Имя таблицы сущности по имени сущности (имени класса, без учета регистра); null, если сущности нет.
    /// </summary>
    public string GetTableDbNameByEntityName(string entityName)
        => _entityTypes.FirstOrDefault(e => string.Equals(e.ClrType.Name, entityName, StringComparison.OrdinalIgnoreCase))
            ?.GetTableName();

    /// <summary>
    /// Тип, которым запрашиваются сущности таблицы (без учета регистра); null, если таблицы нет.
    /// </summary>
    public Type GetTableInterfaceByName(string tableName)
        => _entityTypes.FirstOrDefault(e => string.Equals(e.GetTableName(), tableName, StringComparison.OrdinalIgnoreCase))
            ?.ClrType;
}
