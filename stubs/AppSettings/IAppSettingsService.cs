// Замена кода платформы Briraria.Platform.AppSettings: сервис типизированных настроек экземпляров.
// Здесь настройки читаются из IConfiguration: секция "AppSettings:<instanceId>" связывается с типом T.

namespace Briraria.Platform.AppSettings;

/// <summary>
/// Сервис типизированных настроек, хранимых под идентификатором экземпляра (профиля).
/// </summary>
public interface IAppSettingsService
{
    /// <summary>
    /// Возвращает настройки экземпляра <paramref name="instanceId"/>, или null, если их нет.
    /// </summary>
    Task<T> GetAsync<T>(string instanceId, CancellationToken cancellationToken = default);
}
