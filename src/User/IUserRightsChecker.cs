using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace Briraria.Platform.PrintService.User;

/// <summary>
/// Проверяет права доступа <see cref="PrintServiceUser"/> к операциям 
/// </summary>
public interface IUserRightsChecker
{
    /// <summary>
    /// Проверяет, имеет ли пользователь право на печать
    /// </summary>
    /// <param name="user">Пользователь</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task<RightsCheckResult> CheckRightToPrintAsync(PrintServiceUser user, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Проверяет, имеет ли пользователь право на просмотр привязки печати
    /// </summary>
    /// <param name="user">Пользователь</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task<RightsCheckResult> CheckRightToModelBindingAsync(PrintServiceUser user, CancellationToken cancellationToken = default);
}
