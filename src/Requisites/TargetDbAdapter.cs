using System;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.Storage;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Data;

/// <summary>
/// Адаптер целевой базы данных над контекстом <see cref="IDbContext"/> и моделью базы <see cref="DbModel"/>.
/// Локализованных имён и описаний в базе нет, поэтому имя - переданное имя таблицы или столбца, а описания нет.
/// </summary>
public class TargetDbAdapter : ITargetDbAdapter
{
    public TargetDbAdapter(IDbContext db, DbModel model)
    {
        Db = db ?? throw new InvalidOperationException(Errors.TargetDbAdapterDbNotConfigured);
        Model = model ?? throw new InvalidOperationException(Errors.TargetDbAdapterModelNotConfigured);
    }

    /// <inheritdoc/>
    public IDbContext Db { get; }

    /// <inheritdoc/>
    public DbModel Model { get; }

    /// <inheritdoc/>
    public string TryLocalizeName(string tableName, string? columnName = null) => columnName ?? tableName;

    /// <inheritdoc/>
    /// <remarks>Описаний таблиц и столбцов в базе нет.</remarks>
    public string? TryGetDescription(string tableName, string? columnName = null) => null;
}
