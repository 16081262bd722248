// Замена кода платформы Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations.Extensions:
// набор значений как запрос, соединяемый внутри запроса к базе (в SQLite - через json_each).
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations.Extensions;

public static class TvpQueryableExtensions
{
    /// <summary>
    /// Запрос к строкам <paramref name="records"/>, пригодный для использования внутри запросов
    /// того же контекста (значения передаются одним параметром).
    /// </summary>
    public static IQueryable<KeyRecord<T>> AsQueryable<T>(this IDbContext dbContext, IEnumerable<KeyRecord<T>> records)
    {
        ArgumentNullException.ThrowIfNull(dbContext);
        var json = JsonSerializer.Serialize(records.Select(r => r.Item1));
        return dbContext.Set<KeyRecord<T>>()
            .FromSqlRaw("SELECT \"value\" AS \"Item1\" FROM json_each({0})", json);
    }
}
