using Briraria.Platform.Settings.Abstractions;

namespace Briraria.Platform.Settings.PrintService;

/// <summary>
/// Конфигурация PrintService, влияющая на обработку Print запросов.
/// </summary>
public class PrintHostCfg
{
    /// <summary>
    /// Синоним для <see cref="IPrintTaskConcurrencyController.EnableBalancing"/>.
    /// </summary>
    public bool EnableBalancing { get; init; }

    /// <summary>
    /// Синоним для <see cref="PrintTaskConcurrencyControllerCfg.TaskPoolSize"/>.
    /// </summary>
    public long TaskPoolSize { get; init; }

    /// <summary>
    /// Синоним для <see cref="PrintTaskConcurrencyControllerCfg.PrintTaskTimeoutSeconds"/>.
    /// </summary>
    public long PrintTaskTimeoutSeconds { get; init; }

    /// <summary>
    /// Синоним для <see cref="PrintTaskConcurrencyControllerCfg.PrintTaskQueueWaitingTimeoutMilliseconds"/>.
    /// </summary>
    public long PrintTaskQueueWaitingTimeoutMilliseconds { get; init; }

    /// <summary>
    /// Синоним для <see cref="PrintControllerCfg.Smb"/>.
    /// </summary>
    public UseSmb Smb { get; init; }

    /// <summary>
    /// Persistent-джобы сохраняются в файлы (кэширование Download запроса).
    /// Данный параметр задает срок существования джоб в минутах.
    /// <para> 
    /// Значение параметра == -1. Параметр не учитывается.
    /// Джобы будут хранится бессрочно. Вручную их удалить невозможно,
    /// сбросить прогресс завершения печати также невозможно.
    /// Для предотвращения разрастания кэша рекомендуется постоянно устанавливать строгое значение параметра
    /// или периодически удалять папку с кэшированными джобами.
    /// </para>
    /// <para> 
    /// Значение параметра == 0. Ограничение снимается.
    /// Джобы будут удалены сразу после авто-отмены (т.е. после одного/двух вызовов GetPrintStatus).
    /// Фактически, персистентность будет отключена.
    /// </para>
    /// <para> 
    /// Значение параметра > 0. Параметр определяет срок существования джоб в минутах.
    /// </para>
    /// </summary>
    public long PrintJobLifespanMinutes { get; init; }

    /// <summary>
    /// Отключает проверку FontLicense.Restricted
    /// </summary>
    public bool DisableFontLicenseVerifications { get; init; }

    /// <summary>
    /// Описывает способы замены шрифтов, указанных в документе, в случае отсутствия последних
    /// </summary>
    public IReadOnlyList<FontFamilySubstitution> FontFamilySubstitutions { get; init; } = null!;
}

public class FontFamilySubstitution
{
    public string? Substituted { get; init; }
    public string Substitutes { get; init; } = null!;
}
