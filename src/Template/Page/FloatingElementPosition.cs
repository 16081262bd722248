namespace Briraria.Platform.PrintService.Template.Page;

/// <summary>
/// Способы расположений плавающих блоков и картинок.
/// </summary>
public enum FloatingElementPosition
{
    /// <summary>
    /// Указанное смещение вычисляется относительно левого угла печатного поля.
    /// </summary>
    Absolute,

    /// <summary>
    /// Указанное смещение вычисляется относительно начала абзаца за исключением
    /// блоков <see cref="PositioningType.InsideParagraph"/> с привязкой к левому нижнему углу
    /// символа. Они вычисляются относительно левого нижнего угла символа.
    /// </summary>
    Paragraph,

    /// <summary>
    /// Указанное смещение вычисляется относительно начала абзаца.
    /// </summary>
    Inside_paragraph
}
