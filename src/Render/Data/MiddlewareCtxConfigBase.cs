/*
 * Holds the user id, session id and optional user name used to build a middleware connection
 * context, and turns them back into an authenticated ClaimsPrincipal. The ClaimsPrincipal
 * constructor reads the values through identity extension methods and then delegates to the string
 * constructor. That constructor enforces that the id and session id are present.
 */
using Briraria.Platform.Identity.Extensions;
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Briraria.Platform.PrintService.Render.Data;

/// <summary>
///   Данные для формирования конфигурации подключения ddl-middleware
/// </summary>
/// <param name="UserId">Идентификатор пользователя</param>
/// <param name="UserName">Имя пользователя</param>
/// <param name="BrirariaSessionId">Идентификатор сессии Briraria</param>
public abstract class MiddlewareCtxConfigBase
{
  public MiddlewareCtxConfigBase(string userId, string brirariaSessionId, string userName = null)
  {
    UserId = userId ?? throw new ArgumentNullException(nameof(userId));
    BrirariaSessionId = brirariaSessionId ?? throw new ArgumentNullException(nameof(brirariaSessionId));
    UserName = userName;
  }

  /// <summary>
  /// A null principal gives null for every value, so the chained constructor throws
  /// ArgumentNullException for userId.
  /// </summary>
  public MiddlewareCtxConfigBase(ClaimsPrincipal user)
    : this(
        user?.GetUserIdRegular(),
        user?.GetBrirariaSessionId(),
        user?.GetUserName(null)
      )
  {
  }

  public string UserId { get; init; }

  public string UserName { get; init; }

  public string BrirariaSessionId { get; init; }

  /// <summary>
  ///   Формирует <see cref="ClaimsPrincipal" /> прошедший аутентификацию
  /// </summary>
  /// <returns></returns>
  public ClaimsPrincipal GetPrincipal()
  {
    var claims = new List<Claim>
    {
      new(ClaimTypes.NameIdentifier, UserId),
      new("http://schemas.briraria.ru/platform/identity/claims/eossessionid", BrirariaSessionId)
    };

    // The name claim is optional: a null, empty or whitespace name is left out.
    if (!string.IsNullOrWhiteSpace(UserName))
    {
      claims.Add(new Claim(ClaimTypes.Name, UserName));
    }

    // A non-empty authentication type makes the identity report IsAuthenticated as true.
    var userIdentity = new ClaimsIdentity(claims, "BrirariaSession");

    var user = new ClaimsPrincipal(userIdentity);
    return user;
  }
}
