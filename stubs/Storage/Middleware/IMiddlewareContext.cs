// Замена кода платформы Briraria.Platform.Storage.Middleware: контекст выполнения запросов от имени пользователя.
namespace Briraria.Platform.Storage.Middleware;

/// <summary>
/// Контекст, под которым выполняются запросы к хранилищу: сессия пользователя и токен отмены.
/// </summary>
public interface IMiddlewareContext
{
    /// <summary>
    /// Сессия пользователя, от имени которого выполняются запросы.
    /// </summary>
    RequestSession RequestSession { get; set; }

    /// <summary>
    /// Токен отмены запросов.
    /// </summary>
    CancellationToken CancellationToken { get; set; }
}

/// <summary>
/// Сессия пользователя запроса.
/// </summary>
public class RequestSession
{
    /// <summary>
    /// Идентификатор пользователя.
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// Идентификатор сессии Briraria.
    /// </summary>
    public string BrirariaSessionId { get; set; }

    /// <summary>
    /// Имя пользователя.
    /// </summary>
    public string UserName { get; set; }
}
