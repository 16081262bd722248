// Замена кода платформы Briraria.Platform.Settings.Abstractions: настройки SMB-хранилища файлов.

namespace Briraria.Platform.Settings.Abstractions;

/// <summary>
/// Настройки удаленного хранилища файлов (SMB).
/// </summary>
public class SmbCfg
{
    /// <summary>
    /// Путь к хранилищу (используется в Windows; каталог должен существовать).
    /// </summary>
    public string StoragePath { get; init; }

    /// <summary>
    /// Имя точки монтирования хранилища внутри базового каталога переменных данных (вне Windows).
    /// </summary>
    public string MountName { get; init; }
}
