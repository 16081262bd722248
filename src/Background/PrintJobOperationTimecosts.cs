namespace Briraria.Platform.PrintService.Background;

/// <summary>
/// КОнстанты с описанием приблизительного времени исполнения определенных
/// операций. Используются в том числе при расчете того, в каком режиме
/// исполняя операцию мы должны запуститься.
/// </summary>
public static class PrintJobOperationTimecosts
{
    /// <summary>
    /// Время получения хранилища и пользователя.
    /// </summary>
    public const double GetStorageAndUser = 0.2;

    /// <summary>
    /// Время получения шаблона.
    /// </summary>
    public const double GetPrintTemplate = 0.2;

    /// <summary>
    /// Время парсинга документа.
    /// </summary>
    public const double ParseDocument = 1;

    /// <summary>
    /// Время компиляции документа.
    /// </summary>
    public const double CompileDocument = 3;

    /// <summary>
    /// Время загрузки корневых сущностей документа.
    /// </summary>
    public const double LoadRootEntities = 1;

    /// <summary>
    /// Время подгрузки полиморфных связей.
    /// </summary>
    public const double LoadPolymorphs = 0.3;

    /// <summary>
    /// Перевод даты в нужную таймзону.
    /// </summary>
    public const double SetTimezones = 0.1;

    /// <summary>
    /// Загрузка адддатных данных (пока оставляем 1 сек.).
    /// </summary>
    /// <remarks>
    /// Но какие-то замысловатые запросы, с аддатавыми полями, могут исполняться
    /// долго. Если таковые в печатной форме найдутся, то их нужно выделить в
    /// асинхронно исполняемые операции.
    /// </remarks>
    public const double LoadAdddata = 1;

    /// <summary>
    /// Рендер документа асинхронно на стороне C#.
    /// </summary>
    public const double RenderDocument = .5;

    /// <summary>
    /// Конвертация документа.
    /// </summary>
    /// <remarks>
    /// Все, что не связано с сохранением файла на диск конвертация документа.
    /// </remarks>
    public const double ConvertDocument = 2;

    /// <summary>
    /// Запись файла на диск.
    /// </summary>
    public const double WriteFileToDisk = .5;

    /// <summary>
    /// Запись протокола.
    /// </summary>
    public const double WriteProt = 1;

    /// <summary>
    /// Общая сумма.
    /// </summary>
    public static readonly double Total = GetStorageAndUser + GetPrintTemplate +
                                   ParseDocument + CompileDocument + LoadRootEntities +
                                   LoadPolymorphs + SetTimezones + LoadAdddata +
                                   RenderDocument + ConvertDocument +
                                   WriteFileToDisk + WriteProt;

}
