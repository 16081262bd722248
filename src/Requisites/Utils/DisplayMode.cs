namespace Briraria.Platform.PrintService.Requisites.Utils;

/// <summary>
/// Возможное отображения подсвеченных строк в дереве
/// </summary>
public enum DisplayMode
{
    /// <summary>
    /// Никак не выделяется строка
    /// </summary>
    None,
    
    /// <summary>
    /// Строка выделяется с учетом if-attribute
    /// </summary>
    NodeDefaultIcon,
    
    /// <summary>
    /// Строка выделяется с учетом mass-attribute
    /// </summary>
    NodeFolderIcon
}
