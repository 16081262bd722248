/*
 * Runs queued print jobs with bounded parallelism. A semaphore starts with no slots and gets its
 * slot count from the Cfg setter. RunAsync drains the repository's queue, takes a slot for each
 * job before starting it on the thread pool, and then sleeps until the repository raises JobAdded.
 * Cfg must be set before RunAsync, and later assignments resize the slots under a lock. Each job
 * runs in its own service scope with a deadline taken from its descriptor, and a job that cannot
 * get a slot in time goes back to the queue.
 */
using Briraria.Platform.Logging;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.Settings.PrintService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.PrintService.Background;

/// <summary>
/// Пул заданий на формирование печатных форм. Выдает задания в
/// ограниченном количеством слотов параллельном исполнении. В случае
/// запроса через репозиторий очереди добавления новых задач, отдает управление
/// в режим опроса наличия новых задач в бесконечном цикле.
/// </summary>
/// <param name="configuration">Конфигурация.</param>
/// <param name="jobRepository">Репозиторий заданий на формирование печатных форм.</param>
/// <param name="logger">Логгер.</param>
/// <param name="logContext">Контекст логирования.</param>
public class PrintJobPool(
    IConfiguration configuration,
    PrintJobRepository jobRepository,
    ILogger<PrintJobPool> logger,
    ILogContext logContext)
{
    /// <summary>
    /// Upper bound for TaskPoolSize. It is the total limit if set, otherwise the per-processor
    /// limit times the processor count, otherwise three per processor; for example, 8 processors
    /// and neither setting give 24. A result below 1 throws during construction.
    /// </summary>
    private readonly int _poolMaxSize = (configuration.GetJobPoolTasksTotalLimit()
        ?? configuration.GetJobPoolTasksLimitPerProcessor() * Environment.ProcessorCount
        ?? Environment.ProcessorCount * 3) switch
    {
        < 1 => throw new InvalidOperationException(
            Localization.Errors.PrintDaemonPoolLimitConfigurationWrong),
        var size => size
    };

    private readonly PrintJobRepository _jobRepository = jobRepository ??
        throw new ArgumentNullException(nameof(jobRepository));

    private readonly ILogger<PrintJobPool> _logger = logger ??
        throw new ArgumentNullException(nameof(logger));

    private readonly ILogContext _logContext = logContext ??
        throw new ArgumentNullException(nameof(logContext));

    private readonly object _semaphoreAdjustLock = new object();

    /// <summary>
    /// Starts with zero slots, so no job can run until the Cfg setter releases TaskPoolSize of
    /// them; maxCount uses the same fallback chain as _poolMaxSize.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(initialCount: 0,
        maxCount: (configuration.GetJobPoolTasksTotalLimit() ??
                   (configuration.GetJobPoolTasksLimitPerProcessor()
                    * Environment.ProcessorCount)) ?? Environment.ProcessorCount * 3);

    /// <summary>
    /// Signal for the idle wait in RunAsync: created for each pass, completed by OnJobAdded, and
    /// null between passes.
    /// </summary>
    private TaskCompletionSource<bool>? _alarm;
    private PrintHostCfg? _cfg;

    /// <summary>
    /// Конфигурация хоста.
    /// </summary>
    public PrintHostCfg? Cfg
    {
        get => _cfg;
        set
        {
            _logger.LogInformation("Идет применение конфигурации хоста к пулу...");
            lock (_semaphoreAdjustLock)
            {
                // A null value is rejected before anything is changed, so the current
                // configuration stays in place.
                if (value == null)
                {
                    throw new InvalidOperationException(Localization.Errors.PrintDaemonPoolNotConfigured);
                }

                _logger.LogTrace(
                    "Заменяемая конфигурация: {printHostCfg}.",
                    _cfg.TryGetString());

                _logger.LogTrace(
                    "Применяемая конфигурация: {printHostCfg}.",
                    value.TryGetString());

                // The timeout checks run in order: under 1 second, then under 60 seconds, then
                // against the lifespan.
                if (TimeSpan.FromSeconds(value.PrintTaskTimeoutSeconds) < TimeSpan.FromSeconds(1))
                {
                    throw new InvalidOperationException(
                        string.Format(
                            Localization.Errors.PrintDaemonPoolInvalidTaskTimeout,
                            value.PrintTaskTimeoutSeconds));
                }

                if (value.PrintJobLifespanMinutes < 5)
                {
                    throw new InvalidOperationException(
                        Localization.Errors.JobRepositoryJobLifespanTooShort);
                }

                if (value.PrintTaskTimeoutSeconds < 60)
                {
                    throw new InvalidOperationException(
                        string.Format(
                            Localization.Errors.PrintJobTimeoutMustBeMoreThan,
                            value.PrintTaskTimeoutSeconds));
                }

                // The task timeout in minutes must stay below the lifespan minus one minute: 240 s
                // is 4 minutes, which fails with a lifespan of 5 (4 >= 4) and passes with 6.
                if (value.PrintTaskTimeoutSeconds / 60 >= value.PrintJobLifespanMinutes - 1)
                {
                    throw new InvalidOperationException(
                        string.Format(
                            Localization.Errors.PrintJobTimeoutMustBeLessThanLifespan,
                            (value.PrintTaskTimeoutSeconds / 60).ToString("0.##"),
                            value.PrintJobLifespanMinutes));
                }

                if (TimeSpan.FromMilliseconds(value.PrintTaskQueueWaitingTimeoutMilliseconds)
                    < TimeSpan.FromSeconds(.5))
                {
                    throw new InvalidOperationException(
                        string.Format(
                            Localization.Errors.PrintDaemonPoolInvalidQueueWaitingTimeout,
                            value.PrintTaskQueueWaitingTimeoutMilliseconds));
                }

                // The requested size must lie between 1 and _poolMaxSize, which also bounds how
                // many slots the semaphore can hold.
                if (value.TaskPoolSize < 1 || value.TaskPoolSize > _poolMaxSize)
                {
                    throw new InvalidOperationException(
                        string.Format(
                            Localization.Errors.PrintDaemonPoolInvalidPoolSize,
                            value.TaskPoolSize, _poolMaxSize));
                }

                // A first assignment counts as size 0, so it releases all TaskPoolSize slots.
                var cfgSize = _cfg?.TaskPoolSize ?? 0;
                _cfg = value;
                // For example, going from 4 to 6 releases 2 more slots, and going from 6 to 3
                // takes 3 back. Taking uses the blocking Wait, so the setter holds the lock until
                // running jobs free those slots.
                if (cfgSize == 0 || cfgSize != _cfg.TaskPoolSize)
                {
                    var addition = Math.Abs(_cfg.TaskPoolSize - cfgSize);
                    var direction = cfgSize < _cfg.TaskPoolSize;
                    _logger.LogDebug(
                        "Изменение конфигурации требует {type} {count} слотов семафора.",
                        direction ? "освобождения" : "занятия", addition);
                    for (int i = 0; i < addition; i++)
                    {
                        if (direction)
                        {
                            _semaphore.Release();
                            _logger.LogDebug("Высвобожден один слот семафора.");
                        }
                        else
                        {
                            _semaphore.Wait();
                            _logger.LogDebug("Занят один слот семафора.");
                        }
                    }
                }

                _logger.LogInformation("Обновлена конфигурация пула задач печати.");
            }
        }
    }

    /// <summary>
    /// Запуск пула заданий в исполнение.
    /// </summary>
    /// <param name="scopeFactory">
    /// Фабрика пространств служб хоста, откуда берутся ресурсы для новых
    /// экземпляров задач.
    /// </param>
    /// <param name="cancellationToken">Токен отмены.</param>
    public async Task RunAsync(
        IServiceScopeFactory scopeFactory,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Запускается пул задач печати...");
        // Cfg has to be assigned first; the setter is what gives the semaphore its slots.
        if (Cfg == null)
        {
            throw new ServiceFailureException(
                Localization.Errors.PrintDaemonPoolNotConfigured);
        }

        if (Cfg.TaskPoolSize > _poolMaxSize)
        {
            throw new ServiceFailureException(
                Localization.Errors.PrintDaemonPoolSizeTooLarge);
        }

        // Each pass drains the queue and then sleeps until a job signal arrives; cancellation
        // normally ends the loop by throwing from one of the waits.
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                _alarm = new TaskCompletionSource<bool>();
                // A fresh signal is created and the handler attached before draining. A job added
                // while the queue is being drained therefore completes this signal, and the wait
                // below returns at once instead of missing it.
                _jobRepository.JobAdded += OnJobAdded;
                _logger.LogDebug("Пул задач подписался на добавление задач в репозиторий.");

                // Pulls jobs until the repository reports that none are left.
                while (_jobRepository.TryDequeue(out var toRun))
                {
                    _logger.LogDebug("Выгружена очередная задача {jobId}. " +
                        "Ожидается свободный слот семафора...", toRun.Id);
                    _logger.LogTrace( "Параметры задачи: {jobDescriptor}.", toRun);
                    // Waits no longer than the queue timeout, so a busy pool hands the job back
                    // rather than holding it; a job dequeued when the pool is cancelled goes back
                    // to the queue too.
                    bool slotTaken;
                    try
                    {
                        slotTaken = await _semaphore.WaitAsync(
                            TimeSpan.FromMilliseconds(_cfg!.PrintTaskQueueWaitingTimeoutMilliseconds),
                            cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        _jobRepository.TryEnqueue(toRun.Id);
                        throw;
                    }

                    if (slotTaken)
                    {
                        _logger.LogDebug(
                            "Получен слот семафора. Задача {jobId} отправляется в пул задач .Net...",
                            toRun.Id);
                        // Not awaited: the loop moves on to the next job at once, and the slot
                        // taken above is released in the finally below however the job ends.
                        Task.Run(async () =>
                            {
                                try
                                {
                                    // Tags every log entry written while the job runs with its
                                    // user and session identifiers.
                                    using (_logContext.SetProperties(
                                           ("eosuserid", toRun.MiddlewareContextConfig.UserId),
                                           ("eosusername", toRun.MiddlewareContextConfig.UserName),
                                           ("eossessionid", toRun.MiddlewareContextConfig.BrirariaSessionId)))
                                    {
                                        _logger.LogInformation(
                                            "Задача {jobId} запущена пулом .Net.",
                                            toRun.Id);

                                        await ExecuteJobAsync(toRun, scopeFactory, cancellationToken);

                                        _logger.LogInformation(
                                            "Завершено исполнение задачи {jobId} пулом .Net.",
                                            toRun.Id);
                                    }
                                }
                                finally
                                {
                                    _semaphore.Release();
                                    _logger.LogDebug(
                                        "Слот семафора задачи {jobId} высвобожден.",
                                        toRun.Id);
                                }
                            },
                            cancellationToken);
                    }
                    else if (_jobRepository.TryEnqueue(toRun.Id))
                    {
                        _logger.LogDebug("Истек таймаут ожидания семафора. " +
                            "Задача {jobId} возвращена в очередь.", toRun.Id);
                    }
                    else
                    {
                        // A job that neither got a slot nor could be re-queued is only logged.
                        _logger.LogDebug("Истек таймаут ожидания семафора. " +
                            "Не удалось вернуть задачу {jobId} в очередь.", toRun.Id);
                    }
                }

                // Waits for OnJobAdded; cancellation throws here and ends RunAsync after the
                // finally below.
                await _alarm.Task.WaitAsync(cancellationToken);
            }
            finally
            {
                // Detaching on every exit keeps a finished pass from receiving signals; the next
                // pass attaches again.
                _jobRepository.JobAdded -= OnJobAdded;
                _logger.LogDebug("Пул задач отписался от добавления задач в репозиторий.");
                _alarm = null;
            }
        }
    }

    private async Task ExecuteJobAsync(
        PrintJobDescriptor jobDescr,
        IServiceScopeFactory scopeFactory,
        CancellationToken cancellationToken = default)
    {
        // The scope owns the job's services and is disposed when this method returns, so the job
        // has to be finished by then.
        using var jobScope = scopeFactory.CreateScope();
        PrintJob? job = null;
        try
        {
            // The descriptor is passed as an extra constructor argument, and the other parameters
            // are resolved from the job's scope.
            job = ActivatorUtilities.CreateInstance<PrintJob>(jobScope.ServiceProvider, jobDescr);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Попытка создания исполняющего экземпляра задачи завершилась ошибкой.");
            // A job that cannot be constructed is put back in the queue by its id.
            _jobRepository.TryEnqueue(jobDescr.Id);
            return;
        }

        _logger.LogDebug("Создан исполняющий экземпляр задачи {jobId}.", jobDescr.Id);

        // Linked to the pool token, so either pool cancellation or the finally below stops the
        // job.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        Task? run = null;
        try
        {
            // Time left until the descriptor's deadline: a deadline 90 s away gives the job 90 s,
            // and a past deadline throws TimeoutException without starting the job.
            var asyncScopeTimeout = jobDescr.TimeoutTime - DateTime.UtcNow;
            if (asyncScopeTimeout > TimeSpan.Zero)
            {
                run = job.RunAsync(cts.Token);
                // WaitAsync throws TimeoutException when the span runs out but does not stop the
                // job itself; stopping it is left to cts.Cancel in the finally.
                await run.WaitAsync(asyncScopeTimeout, cancellationToken);
            }
            else
            {
                throw new TimeoutException();
            }
        }
        catch (TimeoutException ex)
        {
            // A timed-out job is marked as failed, with the timeout as the inner exception.
            jobDescr.TrySwitchToFailed(
                new PrintFormException(Localization.Errors.PrintJobTimeouted, ex), true);
            _logger.LogError(
                "Исполнение задачи завершилось таймаутом: {jobDescr}",
                jobDescr);
        }
        catch (OperationCanceledException ex)
        {
            // A job already failed by timeout keeps its reason.
            if (jobDescr.Status != PrintJobStatus.Failed)
                jobDescr.TrySwitchToCanceled(ex);
            _logger.LogDebug("Исполнение задачи {jobId} завершилось отменой.",
                jobDescr.Id);
        }
        catch (Exception ex)
        {
            // Other errors are only logged; the descriptor's status is not changed here.
            _logger.LogError(
                ex,
                "Задача формирования печатной формы преждевременно завершилась с ошибкой. " +
                "Данные дескриптора: {printJobDescriptor}.", jobDescr);
        }
        finally
        {
            // Statistics are written for every outcome, including timeout and cancellation.
            jobDescr.WriteOperationStatistics(_logger);
            // Stops a job that is still running after a timeout or a failure and waits for it to
            // end, so its service scope is not disposed under it.
            cts.Cancel();
            // WhenAny completes when the job does but does not rethrow the job's exception.
            if (run != null) await Task.WhenAny(run);
        }
    }

    private void OnJobAdded(object? sender, AddJobEventArgs e)
    {
        // Ignores null arguments and jobs that already name an executing host; only other jobs
        // wake the pool.
        if (e == null || e.Added.ExecutingHostBaseAddress != null)
        {
            return;
        }
        _logger.LogTrace("Репозиторий отсигналил о обновлении очереди.");
        // TrySetResult ignores repeated signals, and a null _alarm between passes drops the
        // signal; the next pass drains the queue anyway.
        _alarm?.TrySetResult(true);
    }
}
