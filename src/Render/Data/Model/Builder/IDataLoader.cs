using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.Storage;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

/// <summary>
/// Поставщик данных <see cref="TagDataModel"/>
/// </summary>
public interface IDataLoader
{
    /// <summary>
    /// Identifier of the loader; null is allowed.
    /// </summary>
    Guid? Id { get; }

    /// <summary>
    /// Обязательность получения данных потомками
    /// </summary>
    bool IsMandatory { get; }

    /// <summary>
    /// Порядковый номер получения данных <see cref="TagDataModel"/>
    /// </summary>
    long Order { get; }

    /// <summary>
    /// Получает данные из базы <paramref name="dataContext"/> и сохраняет их в <paramref name="loadedData"/>
    /// </summary>
    /// <param name="loadedData">Загруженные данные в процессе вывода</param>
    /// <param name="dataContext">Контекст базы данных</param>
    /// <param name="parseContext">Контекст парсинга шаблона</param>
    /// <param name="middlewareContextConfig">Конфигурация контекста бд</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task LoadAsync(Dictionary<string, object?> loadedData, IDbContext dataContext,
        IDocumentParseContext parseContext,
        MiddlewareCtxConfigBase middlewareContextConfig,
        CancellationToken cancellationToken = default);
}
