/*
 * Concrete middleware context config. The JsonConstructor rebuilds it from its serialized id,
 * session and name, and the other constructor fills it from a ClaimsPrincipal.
 */
using System.Security.Claims;
using System.Text.Json.Serialization;

namespace Briraria.Platform.PrintService.Render.Data;

/// <summary>
///   Конфигурация подключения ddl-middleware от имени пользователя запроса.
/// </summary>
public class MiddlewareCtxConfig : MiddlewareCtxConfigBase
{
  [JsonConstructor]
  public MiddlewareCtxConfig(string userId, string brirariaSessionId, string userName = null)
    : base(userId, brirariaSessionId, userName)
  {
  }

  public MiddlewareCtxConfig(ClaimsPrincipal user)
    : base(user)
  {
  }
}
