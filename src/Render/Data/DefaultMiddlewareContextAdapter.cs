/*
 * Carries the HTTP request user into the storage middleware context. CreateConfigDataAsync
 * captures the user into a MiddlewareCtxConfig. SerializeAsync and DeserializeAsync turn that
 * config into JSON and back so it can be stored. ConfigureMiddlewareContextAsync then copies the
 * user id, session id and user name into the context's RequestSession.
 */
using System.Text.Json;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Platform.PrintService.Render.Data;

/// <summary>
/// Конфигурация контекста middleware из пользователя http-запроса.
/// </summary>
public class DefaultMiddlewareContextAdapter : IMiddlewareContextAdapter
{
    public Task<MiddlewareCtxConfigBase> CreateConfigDataAsync(HttpContext httpContext, PrintBody printBody,
        CancellationToken cancellationToken = default)
        => Task.FromResult<MiddlewareCtxConfigBase>(new MiddlewareCtxConfig(httpContext.User));

    public Task ConfigureMiddlewareContextAsync(IMiddlewareContext contextToConfig, MiddlewareCtxConfigBase data,
        CancellationToken cancellationToken = default)
    {
        // A new session object replaces whatever session the context held before.
        contextToConfig.RequestSession = new RequestSession
        {
            UserId = data.UserId,
            BrirariaSessionId = data.BrirariaSessionId,
            UserName = data.UserName
        };
        return Task.CompletedTask;
    }

    /// <summary>
    /// Serializing by the runtime type writes the properties of the derived class, not just those
    /// of the base type.
    /// </summary>
    public Task<string> SerializeAsync(MiddlewareCtxConfigBase config, CancellationToken cancellationToken = default)
        => Task.FromResult(JsonSerializer.Serialize(config, config.GetType()));

    /// <summary>
    /// Deserialization always targets MiddlewareCtxConfig, which is the only type
    /// CreateConfigDataAsync produces.
    /// </summary>
    public Task<MiddlewareCtxConfigBase> DeserializeAsync(string json, CancellationToken cancellationToken = default)
        => Task.FromResult<MiddlewareCtxConfigBase>(JsonSerializer.Deserialize<MiddlewareCtxConfig>(json));
}
