// Замена кода платформы Briraria.Platform.Storage.Middleware: фабрика контекстов запросов.
namespace Briraria.Platform.Storage.Middleware;

/// <summary>
/// Создает контексты запросов от имени пользователя.
/// </summary>
public interface IMiddlewareContextFactory
{
    /// <summary>
    /// Контекст запроса сущностей <typeparamref name="TDataObject"/> от имени пользователя
    /// <paramref name="userId"/>; пользователь должен существовать.
    /// </summary>
    /// <param name="userId">Идентификатор пользователя.</param>
    /// <param name="brirariaSessionId">Идентификатор сессии, если известен.</param>
    /// <param name="cancellationToken">Токен отмены.</param>
    Task<QueryContext<TDataObject>> CreateQueryContextAsync<TDataObject>(string userId, string? brirariaSessionId = null,
        CancellationToken cancellationToken = default);
}
