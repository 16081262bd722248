using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data;
using Microsoft.Extensions.Logging;
using System.Text;

namespace Briraria.Platform.PrintService.Background;

/// <summary>
/// Описывает задачу для печати: входящие параметры, временные рамки исполнения,
/// информацию об исполнении.
/// </summary>
/// <remarks>
/// Ограничение построения отчета времени является обязательным, для более точной фиксации теоретической
/// возможности выполнения сборки на пользовательской стороне создается скорректированная изначальная
/// временная рамка выполнения, где Timeouted отвечает за фиксацию имевшего место ограничения формирования отчета
/// максимальным временем исполнения.
/// </remarks>
public class PrintJobDescriptor
{
    /// <summary>
    /// Guards status, progress, history and the stored token source across the job thread and
    /// status readers.
    /// </summary>
    private readonly object _stateSwitchLock = new();
    
    /// <summary>
    /// Хронология изменений состояния задачи печати.
    /// </summary>
    private readonly List<PrintJobOperationRecord> _operationHistory = new();

    private CancellationTokenSource _tokenSource;
    private bool _isTimeouted;
    private bool _isExpired;

    /// <summary>
    /// Уникальный идентификатор для запрошенной задачи на печать.  
    /// </summary>
    public Guid Id { get; }
    
    /// <summary>
    /// Базовый адрес службы, на которой выполняется обработка запроса на печать.
    /// </summary>
    /// <remarks>
    /// В случае, если запрошены сразу несколько отчетов по одному контексту данных - то для доступа
    /// к ним в DSL будет использоваться этот адрес.
    /// </remarks>
    public string ExecutingHostBaseAddress { get; }
    
    /// <summary>
    /// MiddlewareContextConfig мидлвари для построения ответа.
    /// </summary>
    public MiddlewareCtxConfigBase MiddlewareContextConfig { get; }
    
    /// <summary>
    /// Аргументы для выполнения задачи, исходная задача.
    /// </summary>
    public PrintBody Arguments { get; }
    
    /// <summary>
    /// Время регистрации.
    /// </summary>
    public DateTime Registered { get; }
    
    /// <summary>
    /// Время тайм-аута, выбранное на основе времени регистрации и предельной
    /// продолжительности исполнения задачи.
    /// </summary>
    public DateTime TimeoutTime { get; }
    
    /// <summary>
    /// Время устаревания задачи, выбранное на основе времени регистрации и
    /// времени жизни задачи на печать относительно его регистрации.
    /// </summary>
    public DateTime ExpirationTime { get; }
    
    /// <summary>
    /// Текущий статус исполнения задачи.
    /// </summary>
    public PrintJobStatus Status { get; private set; }

    /// <summary>
    /// Прогресс исполнения задачи.
    /// </summary>
    public double Progress { get; private set; }

    /// <summary>
    /// Хронология изменений состояния задачи печати.
    /// </summary>
    public IReadOnlyList<PrintJobOperationRecord> OperationHistory => _operationHistory;

    /// <summary>
    /// Результат исполнения задачи.
    /// </summary>
    public PrintResult? Result { get; private set; }

    /// <summary>
    /// Описание причины отказа/ошибки исполнения задачи.
    /// </summary>
    public Exception? FailInfo { get; private set; }

    /// <summary>
    /// Конструктор.
    /// </summary>
    public PrintJobDescriptor(
        MiddlewareCtxConfigBase middlewareContextConfig,
        PrintBody arguments,
        string executingHostBaseAddress,
        TimeSpan executionFrame,
        TimeSpan lifespan,
        Guid? id = null,
        DateTime? registered = null)
    {
        MiddlewareContextConfig = middlewareContextConfig ?? throw new ArgumentNullException(nameof(middlewareContextConfig));
        Arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
        ExecutingHostBaseAddress = executingHostBaseAddress;

        // Strictly less: e.g. a 5-minute frame with a 60-minute lifespan registered at 12:00 gives
        // timeout 12:05 and expiry 13:00; equal values throw.
        if (executionFrame >= lifespan)
        {
            throw new InvalidOperationException(string.Format(Errors.PrintJobTimeoutMustBeLessThanLifespan,
                executionFrame.TotalMinutes.ToString("0.##"),
                lifespan.TotalMinutes.ToString("0.##")));
        }

        // A supplied time is used as given and later compared with DateTime.UtcNow, so it should
        // be UTC.
        Registered = registered ?? DateTime.UtcNow;
        TimeoutTime = Registered.Add(executionFrame);
        ExpirationTime = Registered.Add(lifespan);
        Id = id ?? Guid.NewGuid();
    }

    public PrintState GetState()
    {
        // Reading state can itself switch a timed-out job to Failed.
        UpdateTimeFrames();
        return new PrintState
        {
            Status = Status,
            Progress = Progress,
            Error = FailInfo == null ? null : string.Join(" ", GetMessages(FailInfo))
        };
    }

    /// <summary>
    /// Сообщение ошибки и причин из ошибок печатных форм, например ошибки разбора тега и ее причины.
    /// </summary>
    private static IEnumerable<string> GetMessages(Exception exception)
    {
        for (var e = exception; e != null; e = e.InnerException is IPrintFormException ? e.InnerException : null)
            yield return e.Message;
    }
    
    public override string ToString()
    {
        return $"{{ {nameof(Id)}: {Id}; " +
               $"{nameof(ExecutingHostBaseAddress)}: {ExecutingHostBaseAddress}; " +
               $"{nameof(Registered)}: {Registered}; " +
               $"{nameof(TimeoutTime)}: {TimeoutTime}; " +
               $"{nameof(ExpirationTime)}: {ExpirationTime}; " +
               $"{nameof(Status)}: {Status}; " +
               $"{nameof(Progress)}: {Progress}; " +
               $"{nameof(Arguments)}: {Arguments}; " +
               $"{nameof(OperationHistory)}: {GetHistoryString(out bool _)} }}";
    }

    /// <summary>
    /// Обновление статистики исполнения на основе последнего зафиксированного состояния.
    /// </summary>
    /// <param name="operation">Запись о состоянии.</param>
    public void Update(PrintJobOperationRecord operation)
    {
        lock (_stateSwitchLock)
        {
            _operationHistory.Add(operation);
            
            // Установка прогресса в значения, основанные на статистике исполнения (заложенное в код представление
            // входит в противоречие с историческим представлением (хрониками исполнения), поэтому пользуемся самими хрониками,
            // а не предзаданными значениями
            if (Progress < 1)
            {
                // Progress is the sum of known critical costs over the total; e.g. costs 2 and 3
                // with a total of 10 give 0.5.
                Progress = _operationHistory
                    .Where(r => r.CriticalTimeCostFromSeconds != null)
                    .Select(r => r.CriticalTimeCostFromSeconds!.Value)
                    .Sum() / PrintJobOperationTimecosts.Total;
            }

            // Контроль выхода прогресса за верхнюю границу, т.к. в моменте изменением хроники мы можем столкнуться
            // с тем, что у нас завершенная задача и первый элемент в хронике это ДО регистрации задачи
            if (Progress > 1 || Status == PrintJobStatus.Completed)
            {
                Progress = 1;
            }
        }
    }
    
    /// <summary>
    /// Записать в журнал статистику исполнения прохода работы демона на исполнением данной задачи.
    /// </summary>
    public void WriteOperationStatistics(ILogger logger)
    {
        if (!_operationHistory.Any()) return;
        
        // The first record marks when execution began, so this is the time spent queued after
        // registration.
        double queueTimecost = (_operationHistory[0].Completed - Registered).TotalSeconds;
        if (queueTimecost > 2) // То есть с момента регистрации прошло минимум секунды 2, а задача еще даже не начала исполняться
        {
            logger.LogWarning("Задача {jobId} ожидала своей очереди исполнения {queueTimecost} секунды. " +
                              "Рекомендуется пересмотреть значение параметра {parameterName}." +
                              "Если это сообщение продолжает повторяться - обратитесь в поддержку.",
                Id, queueTimecost, nameof(Briraria.Platform.Settings.PrintService.PrintHostCfg.TaskPoolSize));
        }
        
        string operationHistory = GetHistoryString(out bool anyTimedOut);
        logger.Log(
            anyTimedOut ? LogLevel.Warning : LogLevel.Information,
            "Данные по исполнению задачи {jobId}. " +
            "Данные целевых сервисов: {servicesLogData}" +
            "{prefix}: {operationHistory}",
            Id,
            Arguments.GetServicesLogData(),
            anyTimedOut ? "Одна или несколько операций печати превысили нормальную длительность" : "Производительность печати удовлетворительна",
            operationHistory);
    }

    /// <summary>
    /// Вернуть true, если задача уже отменена по результатам истечения отведенного
    /// времени исполнения.
    /// </summary>
    public bool IsTimeouted()
    {
        UpdateTimeFrames();
        return _isTimeouted;
    }

    /// <summary>
    /// Вернуть true, если задача уже истекла по времени (в том числе была
    /// отменена по результатам истечения отведенного времени исполнения). 
    /// </summary>
    public bool IsExpired()
    {
        UpdateTimeFrames();
        return _isExpired;
    }

    /// <summary>
    /// Выполнить обновление статусов, связанных с проверкой того, что задача не истекла
    /// или не отменена по факту исполнения на основе текущего момента времени; при истечении
    /// времени исполнения незавершенная задача переключается в статус Failed с отменой.
    /// </summary>
    public void UpdateTimeFrames()
    {
        lock(_stateSwitchLock)
        {
            // Both flags are sticky: once set they never reset, even if the clock moves back.
            if (!_isTimeouted)
                _isTimeouted = DateTime.UtcNow >= TimeoutTime;

            if (!_isExpired)
                _isExpired = DateTime.UtcNow >= ExpirationTime;

            // Checked under the lock, so the job thread cannot complete the job between the check
            // and the switch; TrySwitchToFailed takes the same lock again.
            if (_isTimeouted && Status is PrintJobStatus.Running or PrintJobStatus.Starting or PrintJobStatus.Awaiting)
            {
                // withCancellation cancels the run's token so ExecuteAsync stops instead of running
                // past the limit.
                TrySwitchToFailed(new PrintFormException(Errors.PrintJobTimeouted, new TimeoutException(),
                    null), true);
            }
        }
    }

    /// <summary>
    ///     Выполняет логику переключения задания в состояние <see cref="PrintJobStatus.Starting" />.
    /// </summary>
    /// <param name="tokenSource">Источник токена отмены исполнения задания.</param>
    /// <returns>
    ///     Возвращает <c>true</c>, если текущее состояние задания позволяет перейти в <see cref="PrintJobStatus.Starting" />.
    /// </returns>
    public bool TrySwitchToStarting(CancellationTokenSource? tokenSource = null)
    {
        // A null source is allowed here; TrySwitchToRunning supplies one.
        return TrySwitchTo(PrintJobStatus.Starting, [PrintJobStatus.Awaiting], () => { _tokenSource = tokenSource; });
    }

    /// <summary>
    ///     Выполняет логику переключения задания в состояние <see cref="PrintJobStatus.Running" />.<br />
    ///     Задание в данном состоянии значит, что оно:
    ///     <list type="bullet">
    ///         <item>Выполняется</item>
    ///     </list>
    /// </summary>
    /// <returns>
    ///     Возвращает <c>true</c>, если текущее состояние задания позволяет перейти в <see cref="PrintJobStatus.Running" />.
    /// </returns>
    public bool TrySwitchToRunning(CancellationTokenSource tokenSource)
    {
        return TrySwitchTo(PrintJobStatus.Running, [PrintJobStatus.Starting],
            () => { _tokenSource = tokenSource ?? throw new ArgumentNullException(nameof(tokenSource)); });
    }

    /// <summary>
    ///     Выполняет логику переключения задания в состояние <see cref="PrintJobStatus.Completed" />.<br />
    ///     Задание в данном состоянии значит, что оно:
    ///     <list type="bullet">
    ///         <item>Успешно завершило исполнение</item>
    ///     </list>
    /// </summary>
    /// <returns>
    ///     Возвращает <c>true</c>, если текущее состояние задания позволяет перейти в
    ///     <see cref="PrintJobStatus.Completed" />.
    /// </returns>
    public bool TrySwitchToCompleted(PrintResult result)
    {
        // Allowed only from Running; a timed-out job cannot become Completed.
        return TrySwitchTo(PrintJobStatus.Completed, [PrintJobStatus.Running], () =>
        {
            Result = result ?? throw new ArgumentNullException(nameof(result));
            Progress = 1;
            _tokenSource = null;
        });
    }

    /// <summary>
    ///     Выполняет логику переключения задания в состояние <see cref="PrintJobStatus.Failed" />.<br />
    ///     Задание в данном состоянии значит, что оно:
    ///     <list type="bullet">
    ///         <item>Завершилось с ошибкой</item>
    ///     </list>
    /// </summary>
    /// <param name="info">Ошибка, с которой завершилось исполнение задачи.</param>
    /// <returns>
    ///     Возвращает <c>true</c>, если текущее состояние задания позволяет перейти в
    ///     <see cref="PrintJobStatus.Failed" />.
    /// </returns>
    public bool TrySwitchToFailed(Exception info, bool withCancellation = false)
    {
        // Failed is allowed from Failed so repeated timeout checks succeed and keep the first
        // FailInfo.
        return TrySwitchTo(PrintJobStatus.Failed,
            [PrintJobStatus.Awaiting, PrintJobStatus.Starting, PrintJobStatus.Running, PrintJobStatus.Failed], () =>
            {
                if (Status == PrintJobStatus.Failed)
                {
                    return;
                }
                
                FailInfo = info ?? throw new ArgumentNullException(nameof(info));
                // The token is dropped in both cases, so later cancels no longer reach the run.
                if (withCancellation) _tokenSource?.Cancel();
                _tokenSource = null;
            });
    }
    
    /// <summary>
    ///     Выполняет логику переключения задания в состояние <see cref="PrintJobStatus.Canceled" />.<br />
    ///     Задание в данном состоянии значит, что оно:
    ///     <list type="bullet">
    ///         <item>Было уничтожено (как правило) по истечению времени жизни в планировщике задач</item>
    ///     </list>
    /// </summary>
    /// <param name="info">Информация об ошибке отмены выполнения задания.</param>
    /// <returns>
    ///     Возвращает <c>true</c>, если текущее состояние задания позволяет перейти в
    ///     <see cref="PrintJobStatus.Canceled" />.
    /// </returns>
    public bool TrySwitchToCanceled(OperationCanceledException? info = null)
    {
        // Canceled from Canceled is a no-op that keeps the first reason.
        return TrySwitchTo(PrintJobStatus.Canceled,
            [PrintJobStatus.Awaiting, PrintJobStatus.Starting, PrintJobStatus.Running, PrintJobStatus.Canceled], () =>
            {
                if (Status == PrintJobStatus.Canceled)
                {
                    return;
                }
                
                FailInfo = info ?? new OperationCanceledException();
                // Unlike Failed, cancel always signals the run's token.
                _tokenSource?.Cancel();
                _tokenSource = null;
                Result = null;
            });
    }

    /// <summary>
    /// Any failure, a disallowed state or an exception from mutate, itself moves the job to Failed,
    /// records the error and returns false.
    /// </summary>
    private bool TrySwitchTo(PrintJobStatus statusToSwitch, PrintJobStatus[] switchAllowedFromStatuses,
        Action mutate)
    {
        lock (_stateSwitchLock)
        {
            try
            {
                if (!switchAllowedFromStatuses.Contains(Status))
                    throw new InvalidOperationException(string.Format(
                        Errors.CantSwitchJobInThisStateToThat,
                        Status, statusToSwitch));
                // mutate runs before the status change, so it still sees the old Status.
                mutate();
                Status = statusToSwitch;
                return true;
            }
            catch (Exception e)
            {
                // This overwrites any earlier FailInfo with the switch error.
                Status = PrintJobStatus.Failed;
                FailInfo = e;
                return false;
            }
        }
    }

    /// <summary>
    /// Получить читабельную хронологию изменения состояния задачи.
    /// </summary>
    /// <param name="anyTimedOut">Действительно ли что-то исполнялось дольше отведенного времени, если известно - true.</param>
    private string? GetHistoryString(out bool anyTimedOut)
    {
        anyTimedOut = false;

        // Null for an empty history; the first record only serves as a start point and gets no
        // line of its own.
        if (!_operationHistory.Any()) return null;
        
        var builder = new StringBuilder();
        builder.AppendLine();

        for (int index = 1; index < _operationHistory.Count; index++)
        {
            PrintJobOperationRecord record = _operationHistory[index];

            // Each duration is measured from the previous record, e.g. completions at 10.0 and
            // 13.5 give 3.5 seconds.
            double timecost = (record.Completed - _operationHistory[index - 1].Completed).TotalSeconds;
            // A record with no critical cost compares false and is never marked as too long.
            bool timedOut = timecost > record.CriticalTimeCostFromSeconds;
            anyTimedOut = anyTimedOut || timedOut;

            builder.Append($"Запись {index}. ");
            if (timedOut)
            {
                builder.Append("Внимание! Длительность операции превысила норму. ");
            }

            builder.Append($"Операция <{record.Operation}> компонента <{record.Component}> заняла {timecost} секунд. " +
                           $"Верхний предел нормальной длительности операции: {record.CriticalTimeCostFromSeconds}.");
            if (index < _operationHistory.Count - 1)
            {
                builder.AppendLine();
            }
        }

        return builder.ToString();
    }
}
