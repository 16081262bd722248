// Замена кода платформы Briraria.Platform.Storage.Extensions: расширения типов.
namespace Briraria.Platform.Storage.Extensions;

public static class TypeExtensions
{
    /// <summary>
    /// Допускает ли тип значение null: ссылочные типы и <see cref="Nullable{T}"/>.
    /// </summary>
    public static bool IsNullable(this Type type)
        => !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
}
