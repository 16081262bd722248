// Замена кода платформы Briraria.Platform.Storage: сущность с ключом, доступ к свойствам по имени.
namespace Briraria.Platform.Storage;

/// <summary>
/// Сущность хранилища с ключом; свойства читаются и пишутся по имени CLR-свойства.
/// </summary>
public interface IKeyedEntity
{
    /// <summary>
    /// Значение свойства (в том числе навигационного) по его имени.
    /// </summary>
    object this[string name] { get; set; }

    /// <summary>
    /// Значения ключа сущности (упакованные), в порядке свойств ключа.
    /// </summary>
    IReadOnlyList<object> KeyValues { get; }
}
