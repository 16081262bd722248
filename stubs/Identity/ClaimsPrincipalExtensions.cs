// Замена кода платформы Briraria.Platform.Identity.Extensions: чтение утверждений (claims) пользователя платформы.

using System.Security.Claims;

namespace Briraria.Platform.Identity.Extensions;

/// <summary>
/// Типы утверждений пользователя платформы.
/// </summary>
public static class BrirariaClaimTypes
{
    /// <summary>Идентификатор пользователя.</summary>
    public const string UserId = ClaimTypes.NameIdentifier;

    /// <summary>Идентификатор сессии.</summary>
    public const string SessionId = "http://schemas.briraria.ru/platform/identity/claims/eossessionid";

    /// <summary>Имя пользователя.</summary>
    public const string UserName = ClaimTypes.Name;
}

public static class ClaimsPrincipalExtensions
{
    /// <summary>
    /// Идентификатор пользователя (утверждение <see cref="BrirariaClaimTypes.UserId"/>), или null.
    /// </summary>
    public static string GetUserIdRegular(this ClaimsPrincipal principal)
        => principal?.FindFirst(BrirariaClaimTypes.UserId)?.Value;

    /// <summary>
    /// Идентификатор сессии (утверждение <see cref="BrirariaClaimTypes.SessionId"/>), или null.
    /// </summary>
    public static string GetBrirariaSessionId(this ClaimsPrincipal principal)
        => principal?.FindFirst(BrirariaClaimTypes.SessionId)?.Value;

    /// <summary>
    /// Имя пользователя (утверждение <see cref="BrirariaClaimTypes.UserName"/>), или <paramref name="defaultValue"/>.
    /// </summary>
    public static string GetUserName(this ClaimsPrincipal principal, string defaultValue = null)
        => principal?.FindFirst(BrirariaClaimTypes.UserName)?.Value ?? defaultValue;
}
