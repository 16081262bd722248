// Замена кода платформы Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations: строка табличного параметра с ключом.
namespace Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;

/// <summary>
/// Строка табличного параметра из одного значения.
/// </summary>
public class KeyRecord<T>
{
    public KeyRecord(T item1)
    {
        Item1 = item1;
    }

    /// <summary>
    /// Значение.
    /// </summary>
    public T Item1 { get; private set; }
}
