namespace Briraria.Platform.PrintService.Template.Engine;

/// <summary>
/// Режим объединения бегущих заголовков и абсолютных элементов.
/// </summary>
public enum ElementsConcatKind
{
    /// <summary>
    /// Объединить бегущие заголовки и абсолютные элементы за раз.
    /// </summary>
    All,

    /// <summary>
    /// Объединить только бегущие заголовки.
    /// </summary>
    OnlyRunningTitles,

    /// <summary>
    /// Объединить только абсолютные элементы. 
    /// </summary>
    OnlyAbsoluteElements
}
