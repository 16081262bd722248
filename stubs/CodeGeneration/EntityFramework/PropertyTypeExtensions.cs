// Замена кода платформы Briraria.Platform.CodeGeneration.EntityFramework: тип хранения по имени типа отображения.
using Briraria.Platform.Metadata;

namespace Briraria.Platform.CodeGeneration.EntityFramework;

public static class PropertyTypeExtensions
{
    /// <summary>
    /// Тип хранения по имени типа свойства в отображении (имя класса CLR, "?" - допускает null;
    /// "Date" - дата без времени, см. HbmModelBuilder).
    /// </summary>
    /// <exception cref="NotSupportedException">Тип не поддерживается.</exception>
    public static (DataType type, bool isNullable) GetPropertyType(this string typeName)
    {
        ArgumentNullException.ThrowIfNull(typeName);
        var nullable = typeName.EndsWith('?');
        var name = nullable ? typeName[..^1] : typeName;
        DataType type = name switch
        {
            "Int16" or "Byte" or "SByte" => nullable ? DataType.Short_nullable : DataType.Short,
            "Int32" or "Int64" or "UInt16" or "UInt32" => nullable ? DataType.Int_nullable : DataType.Int,
            "Decimal" => nullable ? DataType.Decimal_nullable : DataType.Decimal,
            "Double" or "Single" => DataType.Double_nullable,
            "Date" or "DateOnly" => nullable ? DataType.Date_nullable : DataType.Date,
            "DateTime" or "DateTimeOffset" => nullable ? DataType.DateTime_nullable : DataType.DateTime,
            "String" => DataType.String,
            "Char" => nullable ? DataType.Char_nullable : DataType.Char,
            "Guid" => DataType.Guid_nullable,
            "Boolean" => DataType.Boolean,
            "Byte[]" => DataType.Image,
            "Enum" => DataType.Enum,
            _ => throw new NotSupportedException($"Тип свойства {typeName} не поддерживается.")
        };
        return (type, nullable);
    }
}
