using Briraria.Platform.PrintService.Requisites.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Requisites;

/// <summary>
/// Loads and serves binding data (requisites) of print models: model types, bindings, custom models
/// and requisites for template data paths.
/// </summary>
public interface IRequisitesManager 
{
    /// <summary>
    /// Prepares requisites for the given model type.
    /// </summary>
    Task InitializeAsync(string type, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the names of the model types that have binding data.
    /// </summary>
    Task<string[]> GetModelsTypesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns binding data for the type; visibleFilter picks whether visibility filtering is
    /// applied.
    /// </summary>
    Task<BindingData> GetBindingAsync(string type, bool visibleFilter, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns binding data for the type without the visibility flag.
    /// </summary>
    Task<BindingData> GetBindingAsync(string type, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the extended models that add binding parameters.
    /// </summary>
    Task<ExtendedModel[]> GetCustomModelsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Попытка получить реквизиты по полю данных из шаблона
    /// </summary>
    /// <param name="dataPath">Поле данных из шаблона</param>
    /// <param name="requisites">Установленные реквизиты из шаблона</param>
    bool TryGetDataPathRequisites(string dataPath, out (Model model, ModelProperty[] props)? requisites);

    /// <summary>
    /// Явно получить реквизиты по полю данных из шаблона
    /// </summary>
    /// <param name="dataPath">Поле данных из шаблона</param>
    (Model model, ModelProperty[] props) GetDataPathRequisites(string dataPath);
    
    /// <summary>
    /// Попытка получить информацию о модели реквизитах 
    /// </summary>
    /// <param name="modelId">Заголовок модели из соответствующего атрибута <see cref="ModelAttribute.Header"/></param>
    /// <param name="modelInfo">Установленные для модели реквизиты из отображения аттрибуртов модели</param>
    bool TryGetModelInfo(string modelId, out Model modelInfo);
    
    /// <summary>
    /// Получить информацию о модели реквизитах 
    /// </summary>
    /// <param name="modelId">Заголовок модели из соответствующего атрибута <see cref="ModelAttribute.Header"/></param>
    Model GetModelInfo(string modelId);
}
