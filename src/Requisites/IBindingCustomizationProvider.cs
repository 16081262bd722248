using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Requisites;

/// <summary>
/// Провайдер прав привязки данных <see cref="BindingDataCustomization"/> из модели данных
/// </summary>
public interface IBindingCustomizationProvider : IBindingCustomizationProviderPart
{
    /// <summary>
    /// Получает название модели для указанного в ней объекта.<br/>
    /// Данный метод полезен для составных моделей: 
    /// Например для полей MasterId, SlaveId, которые могут ссылаться на разные модели, в зависимости от запрашиваемого объекта <see cref="IBindingCustomizationProviderPart"/>.
    /// </summary>
    /// <param name="modelId">Имя свойства в виде полного пути свойства, начиная с типа, к которому относится свойство</param>
    /// <param name="multiple">Флаг мульти типового свойства. Для определения наличия коллекции элементов. Имеет смысл только для свойства с перечислением типов (например, MasterId, SlaveId)</param>
    string? GetModelName(string modelId, bool multiple = false);
}
