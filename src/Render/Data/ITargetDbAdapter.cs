using Briraria.Platform.AppCache;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Storage;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Data;

/// <summary>
/// Gives access to the target business database, its model and the localized names and descriptions
/// of its tables and columns.
/// </summary>
public interface ITargetDbAdapter
{
    /// <summary>
    /// Context used for queries against the target database.
    /// </summary>
    IDbContext Db { get; }

    /// <summary>
    /// Model of the target database that names and descriptions are resolved against.
    /// </summary>
    DbModel Model { get; }

    /// <summary>
    /// Попытка найди локализированное имя для столбца в таблице или таблицы.<br/>
    /// Если локализированное имя не будет найдено, то вернет имя таблицы или столбца (именно то, которое было передано).
    /// </summary>
    /// <param name="tableName">Имя таблицы</param>
    /// <param name="columnName">Имя столбца, если не указан, то производит попытку найти локализированное имя для самой таблицы</param>
    string TryLocalizeName(string tableName, string? columnName = null);

    /// <summary>
    /// Попытка найди описание для столбца в таблице или таблицы.<br/>
    /// Если локализированное имя не будет найдено, то вернет документацию (комментарии на языке SQL) или null.
    /// </summary>
    /// <param name="tableName">Имя таблицы</param>
    /// <param name="columnName">Имя столбца, если не указан, то производит попытку найти описание для самой таблицы</param>
    string? TryGetDescription(string tableName, string? columnName = null);
}
