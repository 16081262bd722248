// Замена кода платформы Briraria.Platform.Settings.Abstractions: ссылка на настройки SMB-хранилища.

namespace Briraria.Platform.Settings.Abstractions;

/// <summary>
/// Ссылка на экземпляр настроек <see cref="SmbCfg"/> и каталог внутри этого хранилища.
/// </summary>
public class UseSmb
{
    /// <summary>
    /// Идентификатор экземпляра настроек <see cref="SmbCfg"/>.
    /// </summary>
    public string InstanceId { get; init; }

    /// <summary>
    /// Каталог внутри хранилища.
    /// </summary>
    public string Directory { get; init; }
}
