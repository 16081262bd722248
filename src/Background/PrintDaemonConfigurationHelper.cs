/*
 * Works out where print daemons keep their files and which configuration profile the print daemons
 * running on this host use. LoadCfgAndPathAsync reads PrintHostCfg for an instance id, then
 * BuildStoragePathStringAsync reads the SMB settings that config points to and joins them with the
 * base var directory from IConfiguration. GetDaemonCurrentInstance scans the daemon host for an
 * execution or cleaning daemon and returns its profile, and GetDaemonCurrentCfgAsync loads the
 * config for that profile. Missing settings raise NoConfigException, and a missing daemon raises
 * InvalidOperationException.
 */
using Briraria.Platform.AppSettings;
using Briraria.Platform.Daemon.Exceptions;
using Briraria.Platform.Daemon.Interfaces;
using Briraria.Platform.Daemon.Types;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.Settings.PrintService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.PrintService.Background;

public static class PrintDaemonConfigurationHelper
{
    /// <summary>
    /// Загружает конфигурацию службы печати и формирует полный путь к хранилищу файлов.
    /// </summary>
    internal static async Task<(PrintHostCfg Cfg, string Path)> LoadCfgAndPathAsync(
        IServiceProvider serviceProvider,
        string instanceId,
        CancellationToken cancellationToken = default)
    {
        IAppSettingsService appSettingsService = serviceProvider.GetRequiredService<IAppSettingsService>();
        // A null result from the settings service becomes a NoConfigException with the same
        // storage-not-configured message that BuildStoragePathStringAsync uses, so the message
        // alone does not tell which lookup failed.
        PrintHostCfg? cfg = await appSettingsService.GetAsync<PrintHostCfg>(instanceId, cancellationToken)
                            ?? throw new NoConfigException(Errors.PrintDaemonFileStorageNotConfigured);

        IConfiguration configuration = serviceProvider.GetRequiredService<IConfiguration>();
        // The path needs cfg because cfg supplies the SMB instance id and directory, so this call
        // must come after the config lookup.
        string path = await BuildStoragePathStringAsync(appSettingsService, configuration, cfg, cancellationToken);

        return (cfg, path);
    }

    /// <summary>
    /// Проверяет, активен ли демон указанного типа на текущем хосте.
    /// </summary>
    public static bool HasActiveDaemon<TDaemon>(IDaemonHost daemonHost) where TDaemon : BaseDaemon
    {
        ArgumentNullException.ThrowIfNull(daemonHost, nameof(daemonHost));

        foreach (IVirtualHost virtualHost in daemonHost.VirtualHosts.Values)
        {
            // The instance type must equal typeof(TDaemon), so a class derived from TDaemon does
            // not count; the first match on any virtual host ends the search.
            if (virtualHost.Instances.Values.Any(v => v.VirtualInstance.Info.Type == typeof(TDaemon)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Извлекает профиль конфигурации из демонов печати, запущенных в текущем хосту.
    /// </summary>
    public static string GetDaemonCurrentInstance(IDaemonHost daemonHost)
    {
        ArgumentNullException.ThrowIfNull(daemonHost, nameof(daemonHost));

        // Per virtual host, only the first execution or cleaning instance is taken; if its profile
        // is null, the `is { }` test fails and the next host is tried, without looking at other
        // instances on the same host.
        foreach (IVirtualHost virtualHost in daemonHost.VirtualHosts.Values)
            if (virtualHost.Instances.Values
                .Where(v => v.VirtualInstance.Info.Type == typeof(PrintJobExecutionDaemon) ||
                            v.VirtualInstance.Info.Type == typeof(PrintJobCleaningDaemon))
                .Select(dii => dii.VirtualInstance.ConfigProfile)
                .FirstOrDefault() is { } outProfile)
                return outProfile;

        // Reached when no virtual host has a print daemon instance with a non-null profile,
        // including when the host has no virtual hosts at all.
        throw new InvalidOperationException(Errors.PrintJobCannotFindDaemonConfigProfile);
    }

    /// <summary>
    /// Получает текущую конфигурацию <see cref="PrintHostCfg"/> для активного демона на указанном хосту.
    /// </summary>
    public static async Task<PrintHostCfg> GetDaemonCurrentCfgAsync(
        IDaemonHost daemonHost,
        IAppSettingsService appSettingsService,
        CancellationToken cancellationToken = default)
    {
        // daemonHost is null-checked inside GetDaemonCurrentInstance.
        ArgumentNullException.ThrowIfNull(appSettingsService, nameof(appSettingsService));

        string currentInstance = GetDaemonCurrentInstance(daemonHost);

        return await appSettingsService.GetAsync<PrintHostCfg>(currentInstance, cancellationToken) ??
               throw new NoConfigException(string.Format(Errors.PrintHostCfgNotFound, currentInstance));
    }

    /// <summary>
    /// Формирует строковый путь к хранилищу файлов на основе конфигурации <see cref="PrintHostCfg"/>
    /// в удобном формате для передачи в сервисы печати.
    /// </summary>
    public static async Task<string> BuildStoragePathStringAsync(
        IAppSettingsService appSettingsService,
        IConfiguration configuration,
        PrintHostCfg cfg,
        CancellationToken ct = default)
    {
        // The SMB settings are a separate settings entry, keyed by cfg.Smb.InstanceId rather than
        // by the print host instance.
        Settings.Abstractions.SmbCfg smbConfig =
            await appSettingsService.GetAsync<Settings.Abstractions.SmbCfg>(cfg.Smb.InstanceId, ct)
            ?? throw new NoConfigException(Errors.PrintDaemonFileStorageNotConfigured);

        string baseVarDirPath = configuration.GetBaseVarDirPath();

        // The factory receives the underlying exception and ignores it, so callers see only a
        // NoConfigException without an inner exception.
        return smbConfig.BuildStoragePathString(
            cfg.Smb.Directory,
            baseVarDirPath,
            _ => new NoConfigException(Errors.PrintDaemonFileStorageNotConfigured));
    }
}
