/*
 * A periodic daemon that flushes the print job repository in file storage. FillParamsAsync
 * resolves the storage path from this daemon's own config profile through
 * PrintDaemonConfigurationHelper. WorkAsync relies on that path being set and passes it to
 * PrintJobRepository.FlushAsync. The lifecycle overrides turn abort, cancel, failure and finish
 * into info or error marks.
 */
using Briraria.Platform.Daemon.Base;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.Settings.PrintService;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.PrintService.Background;

/// <summary>
/// Демон очистки хранилища задач на печать.
/// </summary>
public class PrintJobCleaningDaemon: BaseDispatcher
{
    /// <summary>
    /// Null until FillParamsAsync has run.
    /// </summary>
    protected string FileStoragePath;

    protected override void Aborted(ThreadAbortException ex) => MarkInfoMessage(Messages.PrintCleanerDaemonAborted);
    protected override void Cancelled(OperationCanceledException ex) => MarkInfoMessage(Messages.PrintCleanerDaemonCanceled);
    protected override void Exception(Exception ex) => MarkInfoError(string.Format(Messages.PrintCleanerDaemonFailed, ex));
    protected override void Finished() => MarkInfoMessage(Messages.PrintCleanerDaemonFinished);

    protected override Task InitAsync()
    {
        // Sets Delay.Hours to 1 and does nothing else during initialization.
        Delay.Hours = 1;
        return Task.CompletedTask;
    }

    protected override async Task FillParamsAsync()
    {
        (PrintHostCfg Cfg, string Path) result = await PrintDaemonConfigurationHelper.LoadCfgAndPathAsync(
            ServiceProvider,
            CurrentInstance.VirtualInstance.ConfigProfile,
            this.CancellationToken.Token);
        
        // The loaded PrintHostCfg is discarded, and only the storage path is kept.
        FileStoragePath = result.Path;
    }

    /// <summary>
    /// Очистка репозитория задач на печать в хранилище файлов; ошибки протоколируются.
    /// </summary>
    protected override async Task WorkAsync()
    {
        try
        {
            // The repository is resolved from DaemonHost.ServiceProvider on each activation,
            // whereas FillParamsAsync uses ServiceProvider.
            PrintJobRepository repository = DaemonHost.ServiceProvider.GetRequiredService<PrintJobRepository>();
            await repository.FlushAsync(FileStoragePath, this.CancellationToken.Token);
        }
        catch (Exception ex)
        {
            // Every exception is logged and swallowed, including cancellation, so one failed flush
            // does not end the daemon's work.
            Logger.LogError(ex, "Очередная активация фоновой задачи сборщика мусора службы печати завершилась ошибкой.");
        }
    }
}
