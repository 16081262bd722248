using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Template.Provider;

#nullable enable

namespace Briraria.Platform.PrintService.Template.Engine;

/// <summary>
/// Фабрика по получению необходимой реализации <see cref="IPrintEngine"/> в зависимости от типа печатной формы.
/// </summary>
public interface IPrintEngineFactory
{
    /// <summary>
    /// Пытается разрешить реализацию блока печати для указанного шаЮлона <paramref name="templateExtension"/>
    /// </summary>
    /// <param name="templateExtension">Тип печатной формы, для которой требуется блок <see cref="IPrintEngine"/></param>
    /// <param name="printEngine">Печатный блок для указанного типа печатной формы <see cref="IPrintTemplate.Extension"/></param>
    /// <returns>Флаг удовлетворении запроса</returns>
    bool TryGetPrintEngine(string templateExtension, out IPrintEngine? printEngine);
    
    /// <summary>
    /// Получает <see cref="IPrintEngine"/> для указанного типа печатной формы <paramref name="templateExtension"/>
    /// </summary>
    /// <param name="templateExtension">Тип печатной формы, для которой требуется блок <see cref="IPrintEngine"/></param>
    IPrintEngine GetPrintEngine(string templateExtension);
}
