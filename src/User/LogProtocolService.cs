/*
 * Print outcomes are only written to the service log: success at Information level, failure at
 * Warning level with the exception attached. Both methods finish synchronously and return an
 * already completed task.
 */
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Template.Engine;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.PrintService.User;

/// <summary>
/// Протокол печати, записываемый в журнал службы.
/// </summary>
public class LogProtocolService(ILogger<LogProtocolService> logger) : IProtocolService
{
    public Task RecordPrintSuccessAsync(PrintBody body, PrintEngineOutput engineOutput, PrintResult result,
        PrintServiceUser user, CancellationToken cancellationToken = default)
    {
        // User, engine output and result are read with ?., so a missing one is logged as a null
        // value instead of failing the call.
        logger.LogInformation(
            "Печать выполнена. Пользователь: {userName}. {servicesLogData} Модель: {modelType}. Результат: {fileName}.",
            user?.PrintName, body.GetServicesLogData(), engineOutput?.ModelType, result?.FileName);
        return Task.CompletedTask;
    }

    public Task RecordPrintFailAsync(Exception exception, PrintBody printBody, PrintResult printResult,
        PrintServiceUser user, CancellationToken cancellationToken = default)
    {
        // The body is read with ?. here, but the exception's Message is read directly, so the
        // exception must not be null.
        logger.LogWarning(exception,
            "Печать завершилась отказом. Пользователь: {userName}. {servicesLogData} Ошибка: {message}",
            user?.PrintName, printBody?.GetServicesLogData(), exception.Message);
        return Task.CompletedTask;
    }
}
