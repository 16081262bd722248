// Заглушка входа платформы: служба входа не воссоздается. Пользователь, сессия и имя берутся из заголовков
// запроса; пользователь должен быть в таблице пользователей, иначе запрос отклоняется.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Briraria.Platform.Storage.Middleware;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.Identity.Extensions;

public class HeaderAuthenticationHandler(
    IOptionsMonitor<AuthenticationSchemeOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder,
    IMiddlewareContextFactory contextFactory)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "BrirariaSession";
    public const string UserIdHeader = "X-User-Id";
    public const string SessionIdHeader = "X-Session-Id";
    public const string UserNameHeader = "X-User-Name";

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string userId = Request.Headers[UserIdHeader];
        string sessionId = Request.Headers[SessionIdHeader];
        if (string.IsNullOrWhiteSpace(userId) || string.IsNullOrWhiteSpace(sessionId))
            return AuthenticateResult.NoResult();

        try
        {
            // Фабрика контекстов отказывает пользователю, которого нет в таблице пользователей.
            await contextFactory.CreateQueryContextAsync<object>(userId, sessionId, Context.RequestAborted);
        }
        catch (Exception ex)
        {
            return AuthenticateResult.Fail(ex);
        }

        var claims = new List<Claim> { new(BrirariaClaimTypes.UserId, userId), new(BrirariaClaimTypes.SessionId, sessionId) };
        string userName = Request.Headers[UserNameHeader];
        if (!string.IsNullOrWhiteSpace(userName))
            claims.Add(new Claim(BrirariaClaimTypes.UserName, userName));
        return AuthenticateResult.Success(new AuthenticationTicket(
            new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName)), SchemeName));
    }
}
