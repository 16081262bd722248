namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

/// <summary>
/// Позиция при выводе <see cref="Extenders.ITagParserExtender"/> в <see cref="DocumentBlockType"/>
/// </summary>
public enum OutputPosition
{
    /// <summary>
    /// В первый доступный <see cref="DocumentBlockType"/> с искомой позицией - Top.
    /// </summary>
    OnlyFirst,
    
    /// <summary>
    /// Верх или начало <see cref="DocumentBlockType"/>.
    /// </summary>
    Top,
    
    /// <summary>
    /// В любую позицию <see cref="DocumentBlockType"/>
    /// </summary>
    Indiffirent,
    
    /// <summary>
    /// Низ или окончание <see cref="DocumentBlockType"/> .
    /// </summary>
    Bottom,
    
    /// <summary>
    /// В последний доступный <see cref="DocumentBlockType"/> с искомой позицией - Bottom.
    /// </summary>
    OnlyLast,
}
