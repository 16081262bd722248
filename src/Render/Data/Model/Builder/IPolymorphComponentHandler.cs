using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.Storage;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

/// <summary>
/// Осуществляет логику по обработке полиморфного поля в шаблоне
/// </summary>
public interface IPolymorphComponentHandler
{
    /// <summary>
    /// Прогружает и задает прогруженные данные в полиморфные блоки переданных <paramref name="rootEntities"/>
    /// </summary>
    /// <param name="dbAdapter">Адаптер целевой базы данных</param>
    /// <param name="parseContext">Контекст парсинга шаблона</param>
    /// <param name="rootEntities">Объекты для которых разрешается полиморфное поле</param>
    /// <param name="polymorphToLoad">Блок полиморфного поля</param>
    /// <param name="middlewareContextConfig">Конфигурация контекста бд</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task LoadAndSetAsync(ITargetDbAdapter dbAdapter,
        IDocumentParseContext parseContext,
        List<IKeyedEntity> rootEntities,
        DataTreeComponent polymorphToLoad,
        MiddlewareCtxConfigBase? middlewareContextConfig = null,
        CancellationToken cancellationToken = default);
}
