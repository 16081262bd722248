// Замена кода платформы Briraria.Platform.AppSettings: реализация IAppSettingsService поверх IConfiguration.
// Раскладка: "AppSettings": { "<instanceId>": { ...свойства T... } }.

using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.AppSettings;

/// <summary>
/// Читает настройки экземпляра из секции конфигурации "AppSettings:&lt;instanceId&gt;".
/// </summary>
public class ConfigurationAppSettingsService(IConfiguration configuration) : IAppSettingsService
{
    public const string SectionName = "AppSettings";

    private readonly IConfiguration _configuration =
        configuration ?? throw new ArgumentNullException(nameof(configuration));

    public Task<T> GetAsync<T>(string instanceId, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(instanceId);
        cancellationToken.ThrowIfCancellationRequested();

        // Конфигурация перечитывается при каждом вызове, так что изменения файла видны сразу.
        IConfigurationSection section = _configuration.GetSection(SectionName).GetSection(instanceId);
        T value = section.Exists() ? section.Get<T>() : default;
        return Task.FromResult(value);
    }
}
