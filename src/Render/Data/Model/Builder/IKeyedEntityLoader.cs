using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.Storage;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

/// <summary>
/// Загружает коллекцию объектов из бд, которые удовлетворяют запросу <see cref="DataTreeComponent"/>
/// </summary>
public interface IKeyedEntityLoader
{
    /// <summary>
    /// Получает коллекцию объектов <paramref name="componentToLoad"/> из базы данных <paramref name="dbAdapter"/>
    /// </summary>
    /// <param name="dbAdapter">Адаптер целевой базы данных</param>
    /// <param name="filter">Фильтр объектов для получения</param>
    /// <param name="user">Пользователь для удовлетворения доступа к объектам</param>
    /// <param name="componentToLoad">Блок поля получения данных</param>
    /// <param name="middlewareContextConfig">Конфигурация контекста бд</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task<List<IKeyedEntity>> LoadAsync(ITargetDbAdapter dbAdapter, ModelsFilter filter,
        ClaimsPrincipal user,
        DataTreeComponent componentToLoad,
        MiddlewareCtxConfigBase? middlewareContextConfig = null,
        CancellationToken cancellationToken = default);
}
