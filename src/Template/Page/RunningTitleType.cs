namespace Briraria.Platform.PrintService.Template.Page;

/// <summary>
/// Тип колонтитула: верхний или нижний.
/// </summary>
public enum RunningTitleType
{
    /// <summary>
    /// Whether a running title is placed at the top or the bottom of the page.
    /// </summary>
    Header,
    Footer
}
