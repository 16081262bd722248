using System.Text.Json.Serialization;

namespace Briraria.Platform.PrintService.Template.Page;

/// <summary>
/// Форматы страниц.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum PageFormat
{
    /// <summary>
    /// Нестандартный формат, размеры определяются пользователем.
    /// </summary>
    Custom,

    /// <summary>
    /// Standard ISO 216 sizes; serialized as names, so renaming a member breaks stored JSON.
    /// </summary>
    A0,
    A1,
    A2,
    A3,
    A4,
    A5,
    A6
}
