namespace Briraria.Platform.PrintService.Background;

/// <summary>
/// Запись о совершенной операции в ходе исполнения задачи.
/// </summary>
/// <remarks>
/// <see cref="CriticalTimeCostFromSeconds"/> это критическое время
/// исполнения операции, по которому произойдет отмена выполнения операции?
/// Нужно в том числе на основании этих данных, указанных в конфигурации
/// веб-узла, определять можно ли стартовать "тяжелую" операцию задачи в
/// ограниченном по времени режиме асинхронного исполнения.
/// </remarks>
public class PrintJobOperationRecord
{
    /// <summary>
    /// Время завершения операции задачи.
    /// </summary>
    public DateTime Completed { get; } = DateTime.UtcNow;

    /// <summary>
    /// Компонент задачи завершившего операцию.
    /// </summary>
    public string Component { get; init; }

    /// <summary>
    /// Выполняемая операция в ходе исполнения задачи.
    /// </summary>
    public string Operation { get; init; }

    /// <summary>
    /// Время исполнения операции.
    /// </summary>
    public double? CriticalTimeCostFromSeconds { get; init; }

    /// <summary>
    /// Component and operation are required; a null critical time means no deadline is attached to
    /// the operation.
    /// </summary>
    public PrintJobOperationRecord(
        string component,
        string operation,
        double? criticalTimeCostFromSeconds = null)
    {
        Component = component ?? throw new ArgumentNullException(nameof(component));
        Operation = operation ?? throw new ArgumentNullException(nameof(operation));
        CriticalTimeCostFromSeconds = criticalTimeCostFromSeconds;
    }
}
