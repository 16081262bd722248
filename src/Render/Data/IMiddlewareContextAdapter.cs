using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.Storage.Middleware;
using Microsoft.AspNetCore.Http;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Data;

/// <summary>
/// Работает с конфигурацией контекста middleware базы данных 
/// </summary>
public interface IMiddlewareContextAdapter
{
    /// <summary>
    /// Создает экземпляр <see cref="MiddlewareCtxConfigBase"/>
    /// </summary>
    /// <param name="httpContext">Контекст http</param>
    /// <param name="printBody">Сообщение о печати</param>
    /// <param name="cancellationToken">Токен отмены</param>
    /// <returns>Сконфигурированный <see cref="MiddlewareCtxConfigBase"/></returns>
    Task<MiddlewareCtxConfigBase> CreateConfigDataAsync(HttpContext httpContext, PrintBody printBody, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Конфигурирует контекст в соответствии с переданными конфигурационными данными
    /// </summary>
    /// <param name="contextToConfig">Контекст который нужно сконфигурировать</param>
    /// <param name="data">Данные</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task ConfigureMiddlewareContextAsync(IMiddlewareContext contextToConfig, MiddlewareCtxConfigBase data, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Сериализует конфигурацию <see cref="IMiddlewareContext"/> 
    /// </summary>
    /// <param name="config">Конфигурация для сериализации</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task<string> SerializeAsync(MiddlewareCtxConfigBase config, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Десериализует строку в конфигурацию для <see cref="IMiddlewareContext"/>
    /// </summary>
    /// <param name="json">Конфигурация в виде строки</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task<MiddlewareCtxConfigBase> DeserializeAsync(string json, CancellationToken cancellationToken = default);
}
