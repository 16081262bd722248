/*
 * Runs one print job whose state lives in a PrintJobDescriptor. The constructor accepts only an
 * Awaiting descriptor. It resolves the template provider by the key in the job arguments. It also
 * fixes the daemon config profile and the base var directory once. RunAsync moves the descriptor
 * from Awaiting to Starting to Running, runs ExecuteAsync with a progress sink that appends
 * operation records to the descriptor, and then marks it Completed. On an exception while Running,
 * it marks the job Canceled or Failed and rethrows. BuildFileStoragePathAsync rereads the print
 * host and SMB settings on every call.
 */
using System.Security.Claims;
using Briraria.Platform.AppSettings;
using Briraria.Platform.PrintService.Converting;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Template.Engine;
using Briraria.Platform.PrintService.Template.Provider;
using Briraria.Platform.PrintService.User;
using Briraria.Platform.Daemon.Interfaces;
using Briraria.Platform.Settings.PrintService;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.PrintService.Background;

public partial class PrintJob
{
    private readonly ILogger<PrintJob> _logger;

    private readonly PrintJobDescriptor _descriptor;

    private readonly IPrintTemplateProvider _templateProvider;
    private readonly IPrintEngineFactory _printEngineFactory;
    private readonly IConverterFactory _converterFactory;
    private readonly IUserProvider _userProvider;
    private readonly IProtocolService _protocolService;
    
    /// <summary>
    /// Профиль подключения к демону печати, запущенному в текущем хосту.
    /// </summary>
    private readonly string _currentInstance;
    
    private readonly IAppSettingsService _appSettingsService;
    private readonly IHttpContextAccessor _httpContextAccessor;

    /// <summary>
    /// Read once in the constructor, so later configuration changes do not reach an existing job.
    /// </summary>
    private readonly string _baseVarDirPath;

    public PrintJob(
        PrintJobDescriptor descriptor,
        ILogger<PrintJob> logger,
        IPrintEngineFactory printEngineFactory,
        IConverterFactory converterFactory,
        IUserProvider userProvider,
        IProtocolService protocolService,
        IDaemonHost daemonHost,
        IAppSettingsService appSettingsService,
        IHttpContextAccessor httpContextAccessor,
        IConfiguration configuration,
        IServiceProvider serviceProvider)
    {
        _descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
        // The status is checked before the other arguments, so a descriptor that has already
        // started fails here even if other arguments are null.
        if (_descriptor.Status != PrintJobStatus.Awaiting) 
            throw new InvalidOperationException(Errors.PrintJobCreationStateError);

        // GetRequiredKeyedService throws if nothing is registered under the template provider id
        // from the job arguments, so a bad id stops construction.
        _templateProvider = serviceProvider.GetRequiredKeyedService<IPrintTemplateProvider>(descriptor.Arguments.TargetServices.TemplateProviderId);
        
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _printEngineFactory = printEngineFactory ?? throw new ArgumentNullException(nameof(printEngineFactory));
        _converterFactory = converterFactory ?? throw new ArgumentNullException(nameof(converterFactory));
        _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
        _protocolService = protocolService ?? throw new ArgumentNullException(nameof(protocolService));

        // GetDaemonCurrentInstance throws when no print execution or cleaning daemon runs on this
        // host, so a job cannot be built on such a host.
        ArgumentNullException.ThrowIfNull(daemonHost);
        
        // Получаем профиль конфигурации из текущего хоста (через запущенные демоны)
        _currentInstance = PrintDaemonConfigurationHelper.GetDaemonCurrentInstance(daemonHost);

        _appSettingsService = appSettingsService ?? throw new ArgumentNullException(nameof(appSettingsService));
        _httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));

        ArgumentNullException.ThrowIfNull(configuration, nameof(configuration));
        _baseVarDirPath = configuration.GetBaseVarDirPath();
    }

    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Запуск задачи {jobId} на исполнение...", _descriptor.Id);
        _logger.LogTrace("Параметры задачи: {descriptor}.", _descriptor);

        // The linked source cancels when the caller's token does. The descriptor also stores it
        // and cancels it on its own when it times out (UpdateTimeFrames) or is canceled.
        CancellationTokenSource tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A failed switch has already set the descriptor to Failed with the switching exception as
        // FailInfo, which is logged here. The method then returns without throwing.
        if (!_descriptor.TrySwitchToStarting(tokenSource)) // Переключение статуса с <Создана> на <Стартует>
        {
            _logger.LogError(_descriptor.FailInfo, "Попытка переключения задачи в статус {status} провалилась.",
                PrintJobStatus.Starting);
            return;
        }

        try
        {
            if (_descriptor.TrySwitchToRunning(tokenSource)) // Переключение статуса со <Стартует> на <Исполняется>
            {
                // This record has no critical time cost, so Update adds nothing to Progress for
                // it.
                _descriptor.Update(new PrintJobOperationRecord(GetType().FullName!, "Запуск задачи", null));

                // Progress<T> runs the callback on the captured synchronization context or the
                // thread pool, so records can arrive after later lines have run; Update takes the
                // descriptor lock for this.
                IProgress<PrintJobOperationRecord> progress
                    = new Progress<PrintJobOperationRecord>(p => _descriptor.Update(p));
                PrintResult result = await ExecuteAsync(
                    _descriptor.MiddlewareContextConfig, _descriptor.Arguments,
                    tokenSource.Token, progress);
                _logger.LogInformation("Завершено исполнение задачи {jobId}.", _descriptor.Id);

                // If the job left Running meanwhile, for example through a timeout, the switch
                // returns false, and TrySwitchTo stores its own InvalidOperationException as
                // FailInfo.
                _descriptor.TrySwitchToCompleted(result); // Переключение статуса с <Исполняется> на <Успешно завершена>
            }
            else
            {
                _logger.LogError(_descriptor.FailInfo, "Попытка переключения задачи в статус {status} провалилась.",
                    PrintJobStatus.Running);
            }
        }
        catch (Exception ex)
        {
            // Only a Running job is switched here. A job already failed by a timeout keeps its
            // state, but the exception is still rethrown.
            if (_descriptor.Status == PrintJobStatus.Running)
            {
                switch (ex)
                {
                    // TaskCanceledException derives from OperationCanceledException, so task
                    // cancellations also end as Canceled rather than Failed.
                    case OperationCanceledException oce:
                        _descriptor.TrySwitchToCanceled(oce); // Переключение статуса с <Исполняется> на <Отменена>
                        break;
                    default:
                        _descriptor.TrySwitchToFailed(ex); // Переключение статуса с <Исполняется> на <Отказ>
                        break;
                }
            }

            throw;
        }
    }

    /// <summary>
    /// Сформировать полный путь к папке хранилища файлов.
    /// </summary>
    private async Task<string> BuildFileStoragePathAsync(
        CancellationToken cancellationToken = default)
    {
        // Одноразовый профиль конфигурации для активного демона на этом хосту
        PrintHostCfg cfg = await _appSettingsService.GetAsync<PrintHostCfg>(_currentInstance, cancellationToken)
                           ?? throw new InvalidOperationException(string.Format(Errors.PrintHostCfgNotFound, _currentInstance));

        // Конфигурация удаленнного SMB-хранища для активного демона на этом хосту
        Settings.Abstractions.SmbCfg smbConfig = await _appSettingsService
                                                     .GetAsync<Settings.Abstractions.SmbCfg>(cfg.Smb.InstanceId, cancellationToken)
                                                 ?? throw new InvalidOperationException(string.Format(Errors.PrintJobFileStoragePathInvalid, _currentInstance));

        // Unlike the helper, both lookup failures and storage path errors surface as
        // InvalidOperationException naming _currentInstance, and the factory keeps the underlying
        // exception as the inner exception.
        return smbConfig.BuildStoragePathString(
            cfg.Smb.Directory,
            _baseVarDirPath,
            inner => new InvalidOperationException(
                string.Format(Errors.PrintJobFileStoragePathInvalid, _currentInstance),
                inner));
    }
}
