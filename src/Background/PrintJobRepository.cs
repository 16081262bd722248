using System.Collections.Concurrent;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Localization;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.PrintService.Background;

/// <summary>
/// Репозиторий задач на печать: хранит дескрипторы задач и очередь задач, ожидающих исполнения.
/// </summary>
public class PrintJobRepository(ILogger<PrintJobRepository> logger)
{
    private readonly ConcurrentDictionary<Guid, PrintJobDescriptor> _jobs = new();
    private readonly ConcurrentQueue<Guid> _queue = new();

    /// <summary>
    /// Событие добавления задачи в очередь исполнения.
    /// </summary>
    public event EventHandler<AddJobEventArgs> JobAdded;

    /// <summary>
    /// Добавить новую задачу в репозиторий и в очередь исполнения.
    /// </summary>
    public void Add(PrintJobDescriptor descriptor)
    {
        ArgumentNullException.ThrowIfNull(descriptor);
        if (!_jobs.TryAdd(descriptor.Id, descriptor))
            throw new InvalidOperationException(Errors.JobRepositoryHasSameIdJob);

        logger.LogInformation("Задача {jobId} зарегистрирована в репозитории.", descriptor.Id);
        _queue.Enqueue(descriptor.Id);
        JobAdded?.Invoke(this, new AddJobEventArgs(descriptor));
    }

    /// <summary>
    /// Получить задачу по идентификатору.
    /// </summary>
    public bool TryGet(Guid id, out PrintJobDescriptor descriptor) => _jobs.TryGetValue(id, out descriptor);

    /// <summary>
    /// Получить задачу по идентификатору; неизвестный идентификатор - <see cref="PrintJobNotFoundException"/>.
    /// </summary>
    public PrintJobDescriptor Get(Guid id) =>
        TryGet(id, out var descriptor) ? descriptor : throw new PrintJobNotFoundException(Errors.PrintJobNotFound);

    /// <summary>
    /// Выгрузить из очереди очередную задачу, ожидающую исполнения.
    /// </summary>
    public bool TryDequeue(out PrintJobDescriptor descriptor)
    {
        // Задачи, удаленные из репозитория или уже покинувшие ожидание, пропускаются.
        while (_queue.TryDequeue(out Guid id))
        {
            if (_jobs.TryGetValue(id, out descriptor) && descriptor.Status == PrintJobStatus.Awaiting)
                return true;
        }

        descriptor = null;
        return false;
    }

    /// <summary>
    /// Вернуть задачу в очередь исполнения.
    /// </summary>
    public bool TryEnqueue(Guid id)
    {
        if (!_jobs.TryGetValue(id, out var descriptor) || descriptor.Status != PrintJobStatus.Awaiting)
            return false;

        _queue.Enqueue(id);
        JobAdded?.Invoke(this, new AddJobEventArgs(descriptor));
        return true;
    }

    /// <summary>
    /// Удалить из репозитория устаревшие задачи и файлы их результатов в хранилище.
    /// </summary>
    public Task FlushAsync(string storagePath, CancellationToken cancellationToken = default)
    {
        foreach (var (id, descriptor) in _jobs)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!descriptor.IsExpired() || !_jobs.TryRemove(id, out _))
                continue;

            if (storagePath != null && Directory.Exists(storagePath))
            {
                foreach (var file in Directory.EnumerateFiles(storagePath, id + ".*"))
                    File.Delete(file);
            }

            logger.LogInformation("Устаревшая задача {jobId} удалена из репозитория.", id);
        }

        return Task.CompletedTask;
    }
}
