// Замена кода платформы Briraria.Platform.PrintForm.Model: хранимая печатная форма (таблица PrintForms).
namespace Briraria.Platform.PrintForm.Model;

/// <summary>
/// Строка таблицы печатных форм.
/// </summary>
public class PrintFormRecord : IPrintForm
{
    /// <inheritdoc/>
    public long Id { get; set; }

    /// <inheritdoc/>
    public string Name { get; set; }

    /// <inheritdoc/>
    public string? TemplateFileExtension { get; set; }

    /// <inheritdoc/>
    public long? TemplateFile { get; set; }

    /// <inheritdoc/>
    public DateTime? TemplateFileTimestamp { get; set; }
}
