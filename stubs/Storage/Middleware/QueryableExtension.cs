// Замена кода платформы Briraria.Platform.Storage.Middleware: выполнение запросов под контекстом пользователя.
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Storage.Middleware;

/// <summary>
/// Выполнение запросов под контекстом <see cref="QueryContext{TDataObject}"/>.
/// </summary>
public static class QueryableExtension
{
    /// <summary>
    /// Список результатов запроса, построенного <paramref name="query"/> над <paramref name="source"/>.
    /// </summary>
    public static Task<List<TResult>> ToListAsync<TDataObject, TResult>(this IQueryable<TDataObject> source,
        Func<IQueryable<TDataObject>, IQueryable<TResult>> query, IServiceProvider serviceProvider, QueryContext<TDataObject> context)
        => EntityFrameworkQueryableExtensions.ToListAsync(query(Secure(source, serviceProvider, context)), context.CancellationToken);

    /// <summary>
    /// Массив сущностей запроса.
    /// </summary>
    public static Task<TDataObject[]> ToArrayAsync<TDataObject>(this IQueryable<TDataObject> source,
        IServiceProvider serviceProvider, QueryContext<TDataObject> context)
        => EntityFrameworkQueryableExtensions.ToArrayAsync(Secure(source, serviceProvider, context), context.CancellationToken);

    /// <summary>
    /// Первая сущность запроса или null.
    /// </summary>
    public static Task<TDataObject> FirstOrDefaultAsync<TDataObject>(this IQueryable<TDataObject> source,
        IServiceProvider serviceProvider, QueryContext<TDataObject> context)
        => EntityFrameworkQueryableExtensions.FirstOrDefaultAsync(Secure(source, serviceProvider, context), context.CancellationToken);

    /// <summary>
    /// Запрос выполняется только от имени пользователя: контекст без пользователя отклоняется.
    /// </summary>
    private static IQueryable<TDataObject> Secure<TDataObject>(IQueryable<TDataObject> source, IServiceProvider serviceProvider,
        QueryContext<TDataObject> context)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(serviceProvider);
        ArgumentNullException.ThrowIfNull(context);
        if (string.IsNullOrWhiteSpace(context.RequestSession?.UserId))
        {
            throw new UnauthorizedAccessException("Запрос выполняется вне сессии пользователя.");
        }
        return source;
    }
}
