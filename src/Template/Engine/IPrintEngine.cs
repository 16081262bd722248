using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Converting;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Template.Provider;
using Briraria.Platform.PrintService.User;

#nullable enable

namespace Briraria.Platform.PrintService.Template.Engine;

/// <summary>
/// Основной интерфейс для работы с печатью в сервисе-печати.
/// </summary>
public interface IPrintEngine
{
    /// <summary>
    /// Расширение файла шаблона печатной формы для текущего компилятора печатной формы
    /// </summary>
    string TemplateFileExtension { get; }
    
    /// <summary>
    /// Формат выгрузки
    /// </summary>
    string DefaultOutputFormat { get; }
    
    /// <summary>
    /// Все доступные форматы выгрузки <see cref="DefaultOutputFormat"/> для <see cref="IPrintEngine"/>. 
    /// </summary>
    IReadOnlyList<string> OutputFormats { get; }
    
    /// <summary>
    /// Осуществляет печать по шаблону <paramref name="printTemplate"/> и данными от тела сообщения <paramref name="arguments"/>
    /// </summary>
    /// <param name="printTemplate">Шаблон для печати документа</param>
    /// <param name="user">Пользователь</param>
    /// <param name="arguments">Тело сообщения</param>
    /// <param name="destination">Поток выгрузки</param>
    /// <param name="middlewareContextConfig">Middleware к контексту бд</param>
    /// <param name="targetConverter">Конвертор в заданный формат над сгенерированным файлом</param>
    /// <param name="progress">Подписчик событий</param>
    /// <param name="cancellationToken">Токен отмены</param>
    /// <returns>Результат печати <see cref="PrintEngineOutput"/></returns>
    Task<PrintEngineOutput> PrintAsync(IPrintTemplate printTemplate, 
        PrintServiceUser user,
        PrintBody arguments,
        Stream destination,
        MiddlewareCtxConfigBase middlewareContextConfig, 
        IConverter? targetConverter = null,
        IProgress<PrintJobOperationRecord>? progress = null,
        CancellationToken cancellationToken = default);
}
