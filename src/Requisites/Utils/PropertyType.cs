namespace Briraria.Platform.PrintService.Requisites.Utils;

/// <summary>
/// Типы данных свойств модели
/// </summary>
public enum PropertyType
{
    /// <summary>
    /// Data types that model properties are translated into.
    /// </summary>
    String,
    Int,
    Double,
    Decimal,
    Date,
    Bool,
    Enum,
    HTML,
    Image,
    Object,

    /// <summary>
    /// Модель данных шаблона (TemplateDataModel); принимается там, где ожидается массив.
    /// </summary>
    Tdm
}
