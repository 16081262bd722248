namespace Briraria.Platform.PrintService.Template.Page;

/// <summary>
/// Режим отображения сеток и границ.
/// </summary>
public enum BorderShowMode
{
    /// <summary>
    /// Показать все наружные сетки (и границы) п.ч. без сеток, не сделанные пользователем
    /// и все внутренние сетки (и границы), которые не сделаны пользователем.
    /// </summary>
    Default,

    /// <summary>
    /// Показать только внешние сетки и границы
    /// </summary>
    Outside,

    /// <summary>
    /// Показать только все внутренние сетки и границы
    /// </summary>
    Inside,

    /// <summary>
    /// Не отображать сетки и границы
    /// </summary>
    AllNone
}
