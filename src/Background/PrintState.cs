namespace Briraria.Platform.PrintService.Background;

/// <summary>
/// Состояние задачи печати, отдаваемое клиенту.
/// </summary>
public class PrintState
{
    /// <summary>Статус исполнения задачи.</summary>
    public PrintJobStatus Status { get; init; }

    /// <summary>Прогресс исполнения задачи, от 0 до 1.</summary>
    public double Progress { get; init; }

    /// <summary>Сообщение об ошибке, если задача завершилась отказом или отменой.</summary>
    public string? Error { get; init; }
}
