using Briraria.Platform.Identity.Extensions;
using Briraria.Platform.Storage.Middleware;

using System;

// System.
using System.Collections.Generic;
using System.Security.Claims;


namespace Briraria.Platform.PrintService.Render.Data
{
	/// <summary>
	/// Данные для конфигурации <see cref="IMiddlewareContext"/>
	/// </summary>
	public abstract class MiddlewareContextConfigData
	{
		/// <summary>
		/// <inheritdoc cref="QueryContext{TDataObject}.RequestSession.UserId"/>
		/// </summary>
		public string UserId { get; init; }

		/// <summary>
		/// <inheritdoc cref="QueryContext{TDataObject}.RequestSession.BrirariaSessionId"/>
		/// </summary>
		public string BrirariaSessionId { get; init; }

		/// <summary>
		/// <inheritdoc cref="QueryContext{TDataObject}.RequestSession.UserName"/>
		/// </summary>
		public string UserName { get; init; }

		/// <summary>
		/// Создать данные для конфигурации <see cref="IMiddlewareContext"/>.
		/// </summary>
		/// <param name="userId"><inheritdoc cref="QueryContext{TDataObject}.RequestSession.UserId"/></param>
		/// <param name="brirariaSessionId"><inheritdoc cref="QueryContext{TDataObject}.RequestSession.BrirariaSessionId"/></param>
		/// <param name="userName"><inheritdoc cref="QueryContext{TDataObject}.RequestSession.UserName"/></param>
		public MiddlewareContextConfigData(string userId, string brirariaSessionId, string userName = null)
		{
			// UserId and BrirariaSessionId are required; with a null ClaimsPrincipal, the
			// constructor below passes null and throws here.
			UserId = userId ?? throw new ArgumentNullException(nameof(userId));
			BrirariaSessionId = brirariaSessionId ?? throw new ArgumentNullException(nameof(brirariaSessionId));
			UserName = userName;
		}

		/// <summary>
		/// Создать данные для конфигурации <see cref="IMiddlewareContext"/>.
		/// </summary>
		/// <param name="user">Пользователь.</param>
		public MiddlewareContextConfigData(ClaimsPrincipal user)
			: this(user?.GetUserId(), user?.GetBrirariaSessionId(), user?.GetUserName())
		{
		}

		/// <summary>
		/// Формирует <see cref="ClaimsPrincipal"/> на основе данных конфигурации.
		/// </summary>
		/// <returns>Сформированный <see cref="ClaimsPrincipal"/>.</returns>
		public ClaimsPrincipal GetPrincipal()
		{
			// The two required claims are always added; the session claim type is a fixed URI that
			// readers of this principal must match exactly.
			var claims = new List<Claim>()
			{
				new(ClaimTypes.NameIdentifier, UserId),
				new("http://schemas.briraria.ru/platform/identity/claims/eossessionid", BrirariaSessionId),
			};

			// A blank user name is left out, so the identity may have no Name claim.
			if (!string.IsNullOrWhiteSpace(UserName))
			{
				claims.Add(new(ClaimTypes.Name, UserName));
			}

			// Passing an authentication type makes ClaimsIdentity.IsAuthenticated true.
			return new(new ClaimsIdentity(claims, "BrirariaSession"));
		}
	}
}
