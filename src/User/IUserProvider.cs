using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace Briraria.Platform.PrintService.User;

/// <summary>
/// Поставщик сервиса печати для <see cref="PrintServiceUser"/> на основании <see cref="ClaimsPrincipal"/>
/// </summary>
public interface IUserProvider
{
    /// <summary>
    /// Поставщик сервиса печати для <see cref="PrintServiceUser"/> на основании <see cref="ClaimsPrincipal"/>
    /// </summary>
    /// <param name="user">Пользователь из токенов</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task<PrintServiceUser> GetUserAsync(ClaimsPrincipal user, CancellationToken cancellationToken = default);
}
