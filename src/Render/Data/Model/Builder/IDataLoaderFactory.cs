using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

/// <summary>
/// Фабрика получения лоадеров данных <see cref="IDataLoader"/> используемых для прогрузки в <see cref="TemplateDataModel"/>
/// </summary>
public interface IDataLoaderFactory
{
    /// <summary>
    /// Получает лоадеры данных основываясь на бд отношениях запрашиваемого <paramref name="dataTree"/>
    /// </summary>
    /// <param name="dataTree">Блок поля данных, на основе которого будет получается набор для сбора данных <see cref="TemplateDataModel"/>></param>
    IDataLoader[] GetLoaders(DataTreeComponent dataTree);
}
