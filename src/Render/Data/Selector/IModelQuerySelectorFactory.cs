using Briraria.Platform.PrintService.Render.Data.Filter;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Data.Selector;

/// <summary>
/// Фабрика разрешения реализаций типа <see cref="IModelQuerySelector"/> для фильтров выборки данных <see cref="ModelsFilter"/>
/// </summary>
public interface IModelQuerySelectorFactory
{
    /// <summary>
    /// Пытается получить подходящий реализацию <see cref="IModelQuerySelector"/> для работы с полем <see cref="ModelsFilter.TypeName"/> 
    /// </summary>
    /// <param name="filter">Фильтр, для которого требуется сформировать запрос</param>
    /// <param name="querySelector">Объект запроса</param>
    bool TryGetProvider(ModelsFilter filter, out IModelQuerySelector? querySelector);
    
    /// <summary>
    /// Получает подходящий реализацию <see cref="IModelQuerySelector"/> для работы с полем <see cref="ModelsFilter.TypeName"/> 
    /// </summary>
    /// <param name="filter">Фильтр, для которого требуется сформировать запрос</param>
    /// <exception cref="NotSupportedException">Выбрасывает ошибку если не нашел поставщика</exception>
    IModelQuerySelector GetProvider(ModelsFilter filter);
}
