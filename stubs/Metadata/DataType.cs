// Замена кода платформы Briraria.Platform.Metadata: тип хранения данных свойства.
namespace Briraria.Platform.Metadata;

/// <summary>
/// Тип хранения данных свойства сущности.
/// </summary>
public enum DataType
{
    Short,
    Short_nullable,
    Int,
    Int_nullable,
    Decimal,
    Decimal_nullable,
    Double_nullable,
    Date,
    Date_nullable,
    DateTime,
    DateTime_nullable,
    String,
    Char,
    Char_nullable,
    Enum,
    Guid_nullable,
    Boolean,
    AccountId,
    Image,
    Images
}
