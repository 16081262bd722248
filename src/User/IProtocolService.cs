using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Template.Engine;

#nullable enable

namespace Briraria.Platform.PrintService.User;

/// <summary>
/// Протокол генерации. <br/>
/// Фиксирует информацию о сгенерированных файлах для дальнейшего скачивания. <br/>
/// Фиксирует какие-то прочую информацию для дальнейших целей. <br/>
/// Фиксирует результат работы сервиса-печати.
/// </summary>
public interface IProtocolService   
{
    /// <summary>
    /// Фиксирует информацию об успешно завершенной печати
    /// </summary>
    /// <param name="body">Сообщение о печати, попавшее в сервис печати</param>
    /// <param name="user">Пользователь</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task RecordPrintSuccessAsync(PrintBody body,
        PrintEngineOutput engineOutput, 
        PrintResult result,
        PrintServiceUser user,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Фиксирует информацию о неуспешном результате печати
    /// </summary>
    /// <param name="exception">Искулючение из <see cref="PrintServices.PrintAsync"/></param>
    /// <param name="printBody">Сообщение о печати, если такое сообщение было получено</param>
    /// <param name="printResult">Результат печати</param>
    /// <param name="user">Пользователь текущей сессии сервиса печати</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task RecordPrintFailAsync(Exception exception, 
        PrintBody? printBody,
        PrintResult printResult,
        PrintServiceUser user,
        CancellationToken cancellationToken = default);
}
