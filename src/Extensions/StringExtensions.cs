using System;
using System.Text;

namespace Briraria.Platform.PrintService.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Falls back to UTF-8 when no encoding is given.
    /// </summary>
    public static ReadOnlyMemory<byte> ToReadOnlyMemoryBytes(this string value, Encoding encoding = null) => new(encoding?.GetBytes(value) ?? Encoding.UTF8.GetBytes(value));

    /// <summary>
    /// Метод возвращает разбитый на части путь данных
    /// </summary>
    /// <param name="dataPath">
    /// путь данных
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Если путь данных является null или проблемным
    /// </exception>
    /// <returns>
    /// разбитый на части путь данных
    /// </returns>
    public static string[] ParseDataPath(this string dataPath)
    {
        // Empty and whitespace paths are rejected with ArgumentNullException, not
        // ArgumentException.
        if (string.IsNullOrWhiteSpace(dataPath))
        {
            throw new ArgumentNullException(nameof(dataPath));
        }
        
        // Only one leading dot is stripped: ".a.b" gives ["a", "b"], while "..a" gives ["", "a"].
        var relativeDataPath = dataPath.StartsWith(".") ? dataPath[".".Length..] : dataPath;
        return relativeDataPath.Split(".");
    }
}
