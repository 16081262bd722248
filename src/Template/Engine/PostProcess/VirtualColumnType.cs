namespace Briraria.Platform.PrintService.Template.Engine.PostProcess;

/// <summary>
/// Типы виртуально отображаемых столбцов, для элементов #repeat и #separator соответственно.
/// </summary>
public enum VirtualColumnType
{
    /// <summary>
    /// Для виртуально заменяемых элементов.
    /// </summary>
    Empty,

    /// <summary>
    /// Для #separator
    /// </summary>
    Merge,

    /// <summary>
    /// Для #repeat
    /// </summary>
    Repeat
}
