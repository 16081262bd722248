namespace Briraria.Platform.PrintService.Background;

/// <summary>
/// Результат исполнения задачи печати: сохраненный в хранилище файл для выгрузки.
/// </summary>
public class PrintResult
{
    /// <summary>Полный путь к файлу результата в хранилище.</summary>
    public string FilePath { get; init; }

    /// <summary>Имя файла для выгрузки клиенту.</summary>
    public string FileName { get; init; }

    /// <summary>Расширение файла результата (с точкой).</summary>
    public string Extension { get; init; }

    /// <summary>Имя печатной формы.</summary>
    public string TemplateName { get; init; }
}
