// Замена кода платформы Briraria.Platform.Storage.Extensions: расширения типов.
namespace Briraria.Platform.Storage.Extensions;

public static class TypeExtensions
{
    /// <summary>
    /// Является ли тип <see cref="Nullable{T}"/> (значимым типом, допускающим null).
    /// </summary>
    public static bool IsNullable(this Type type)
        => Nullable.GetUnderlyingType(type) != null;
}
