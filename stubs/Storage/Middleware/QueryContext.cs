// Замена кода платформы Briraria.Platform.Storage.Middleware: контекст запроса сущностей типа TDataObject.
namespace Briraria.Platform.Storage.Middleware;

/// <summary>
/// Контекст запроса сущностей <typeparamref name="TDataObject"/>.
/// </summary>
public class QueryContext<TDataObject> : IMiddlewareContext
{
    public QueryContext()
    {
    }

    /// <summary>
    /// Контекст с той же сессией и токеном отмены, что у <paramref name="context"/>.
    /// </summary>
    public QueryContext(IMiddlewareContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        RequestSession = context.RequestSession;
        CancellationToken = context.CancellationToken;
    }

    /// <inheritdoc/>
    public RequestSession RequestSession { get; set; } = new();

    /// <inheritdoc/>
    public CancellationToken CancellationToken { get; set; }
}
