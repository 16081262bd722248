using System.Text.Json.Serialization;

namespace Briraria.Platform.PrintService.Template.Page;

/// <summary>
/// Ориентация листа.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum PageOrientation
{
    /// <summary>
    /// Альбомная ориентация. Ширина больше высоты
    /// </summary>
    Landscape,

    /// <summary>
    /// Портретная ориентация. Высота больше ширины
    /// </summary>
    Portrait
}
