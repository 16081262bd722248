using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Render.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Template.Provider;

/// <summary>
/// Finds the template to print for a print request, reading it through the configured database
/// context.
/// </summary>
public interface IPrintTemplateProvider
{
    /// <summary>
    /// Получает целевую печатную форму
    /// </summary>
    /// <param name="printBody">Сообщение о печати</param>
    /// <param name="middlewareContextConfig">Конфигурация контекста бд</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task<IPrintTemplate> GetPrintTemplateAsync(PrintBody printBody, 
        MiddlewareCtxConfigBase middlewareContextConfig, 
        CancellationToken cancellationToken = default);
}
