namespace Briraria.Platform.PrintService.Template.Engine;

/// <summary>
/// Способ печати
/// </summary>
public enum PrintKind
{
    /// <summary>
    /// Печать обычного шаблона
    /// </summary>
    Template,
    
    /// <summary>
    /// Печать отчета, имеющий формат <see cref="Printing.Report.ReportMetaInfo"/>
    /// </summary>
    Report
}
