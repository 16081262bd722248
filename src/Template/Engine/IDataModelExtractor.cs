using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Render.Data.Model;

#nullable enable

namespace Briraria.Platform.PrintService.Template.Engine;

/// <summary>
/// Выгружает, переопределяет данные и/или файлы из <see cref="TemplateDataModel"/> в <see cref="PrintEngineOutput"/>.
/// </summary>
public interface IDataModelExtractor 
{
    /// <summary>
    /// В <paramref name="target"/> сохраняет файлы связанные с печатью из <paramref name="source"/> 
    /// </summary>
    /// <param name="source">Исходная модель для конвертирования</param>
    /// <param name="target">Модель, куда либо записываются и/или переопределяются какие-либо данные</param>
    void Extract(TemplateDataModel source, PrintEngineOutput target);
}
