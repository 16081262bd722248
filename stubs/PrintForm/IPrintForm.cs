// Замена кода платформы Briraria.Platform.PrintForm.Model: печатная форма и ее шаблон.
namespace Briraria.Platform.PrintForm.Model;

/// <summary>
/// Печатная форма: шаблон, хранимый в базе данных.
/// </summary>
public interface IPrintForm
{
    /// <summary>
    /// Идентификатор печатной формы.
    /// </summary>
    long Id { get; }

    /// <summary>
    /// Наименование печатной формы.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Расширение файла шаблона, с точкой (".rpthtml").
    /// </summary>
    string TemplateFileExtension { get; }

    /// <summary>
    /// Дескриптор содержимого файла шаблона (см. Storage.Blob.IHandleStreamAccessor).
    /// </summary>
    long? TemplateFile { get; }

    /// <summary>
    /// Время последнего изменения файла шаблона.
    /// </summary>
    DateTime? TemplateFileTimestamp { get; }
}

/// <summary>
/// Контекст данных печатных форм.
/// </summary>
public interface IPrintFormDataContext
{
    /// <summary>
    /// Печатные формы.
    /// </summary>
    IQueryable<IPrintForm> PrintForms { get; }
}
