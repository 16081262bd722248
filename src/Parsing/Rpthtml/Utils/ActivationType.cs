namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

/// <summary>
/// Указывает, при каком условии будет обработан тег тега для <see cref="DocumentParser"/>
/// </summary>
public enum ActivationType
{
    /// <summary>
    /// До тега в содержимом шаблона
    /// </summary>
    Before,
    
    /// <summary>
    /// После тега в содержимом шаблона
    /// </summary>
    After
}
