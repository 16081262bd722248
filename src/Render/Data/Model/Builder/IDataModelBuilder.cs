using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

/// <summary>
/// Создает модель содержимого шаблона объектами из базы данных
/// </summary>
public interface IDataModelBuilder
{
    /// <summary>
    /// Создает модель для выгрузки документа
    /// </summary>
    /// <param name="printBody">Тело сообщения печати </param>
    /// <param name="parseContext">Контекст парсинга шаблона </param>
    /// <param name="middlewareContextConfig">Конфигурация контекста бд</param>
    /// <param name="progress">Подписчик событий</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task<Dictionary<string, object?>> BuildAsync(PrintBody printBody, IDocumentParseContext parseContext,
        MiddlewareCtxConfigBase middlewareContextConfig, IProgress<PrintJobOperationRecord>? progress = null,
        CancellationToken cancellationToken = default);
}
