namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

/// <summary>
/// Порядок вывода для <see cref="Extenders.ITagParserExtender"/>
/// </summary>
public enum InjectionOrder
{
    /// <summary>
    /// Перед текущим тэгом
    /// </summary>
    BeforeTag,
    
    /// <summary>
    /// Перед содержимым тэга
    /// </summary>
    BeforeContent,
    
    /// <summary>
    /// После содержимого тэга
    /// </summary>
    AfterContent,
    
    /// <summary>
    /// После текущего тэга
    /// </summary>
    AfterTag
}
