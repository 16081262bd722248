/*
 * Hosts the print job pool in a daemon. It loads the host configuration and starts the pool's run
 * loop without awaiting it. It then alternates between waiting and reloading the configuration
 * into the pool and the font manager, until cancellation or until the pool's task ends. The
 * lifecycle overrides only report state messages.
 */
using Briraria.Platform.Daemon.Exceptions;
using Briraria.Platform.Daemon.Types;
using Briraria.Platform.PrintService.Template;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.PrintService.Background;

public class PrintJobExecutionDaemon : BaseDaemon
{
    /// <inheritdoc />
    protected override void Aborted(ThreadAbortException ex)
    {
        MarkInfoMessage(Localization.Messages.PrintExecutionDaemonAborted);
    }

    /// <inheritdoc />
    protected override void Cancelled(OperationCanceledException ex)
    {
        MarkInfoMessage(Localization.Messages.PrintExecutionDaemonCanceled);
    }

    /// <inheritdoc />
    protected override void Exception(Exception ex)
    {
        MarkInfoError(string.Format(Localization.Messages.PrintExecutionDaemonFailed, ex));
    }

    /// <inheritdoc />
    protected override void Finished()
    {
        MarkInfoMessage(Localization.Messages.PrintExecutionDaemonFinished);
    }

    /// <inheritdoc />
    protected override Task InitializeAsync()
    {
        Delay.Seconds = 30;
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    protected override async Task WorkProcessAsync()
    {
        MarkInfoMessage(Localization.Messages.PrintExecutionDaemonLaunched);
        try
        {
            var jobPool = DaemonHost.ServiceProvider.GetRequiredService<PrintJobPool>();
            var fontManager = DaemonHost.ServiceProvider.GetRequiredService<FontManager>();
            // Reloads the profile's configuration on each call; the pool's Cfg setter validates it
            // and resizes its slots, throwing on bad values.
            async Task UpdateConfiguration()
            {
                (var cfg, _) = await PrintDaemonConfigurationHelper.LoadCfgAndPathAsync(
                    DaemonHost.ServiceProvider,
                    CurrentInstance.VirtualInstance.ConfigProfile,
                    CancellationToken.Token);
                jobPool.Cfg = cfg;
                fontManager.Update(cfg);
            }

            // Must run before RunAsync, which throws when the pool has no configuration yet.
            await UpdateConfiguration();
            var poolExecution = jobPool.RunAsync(
                DaemonHost.ServiceProvider.GetRequiredService<IServiceScopeFactory>(),
                CancellationToken.Token);
            while (true)
            {
                CheckCancel();
                if (poolExecution.IsCompleted)
                {
                    // Awaiting the finished task rethrows its exception or cancellation instead of
                    // leaving it unobserved.
                    await poolExecution;
                    break;
                }
                await WaitAsync();
                // Reloading between waits lets configuration changes, such as a new pool size,
                // reach the pool while it keeps running.
                await UpdateConfiguration();
            }
        }
        catch (NoConfigException ex)
        {
            MarkInfoMessage(string.Format(Localization.Errors.PrintJobExecutionDaemonIterationError, ex));
            // Logs the missing configuration, then rethrows so the daemon's own error handling
            // still receives it.
            throw;
        }
    }
}
