using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Render.Data.Model;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Razor;

/// <summary>
/// Представление скомпилированного шаблона рендерера
/// </summary>
public interface IRazorEngineCompiledTemplate: IDisposable
{
    /// <summary>
    /// Выполняет шаблон для дальнейшего заполнения печатной формы.
    /// </summary>
    /// <param name="destination">output stream, куда будет происходить запись результата выполнения шаблона</param>
    /// <param name="model"><see cref="TemplateDataModel"/> шаблона с загруженными данными, для наполнения печатной формы</param>
    /// <param name="enc">Кодировка для записи в output stream определенного сообщения</param>
    void Run(Stream destination, TemplateDataModel model, Encoding? enc = null);
    
    /// <summary>
    /// Выполняет шаблон для дальнейшего заполнения печатной формы..
    /// </summary>
    /// <param name="destination">output stream, куда будет происходить запись результата выполнения шаблона</param>
    /// <param name="model"><see cref="TemplateDataModel"/> шаблона с загруженными данными, для наполнения печатной формы</param>
    /// <param name="enc">Кодировка для записи в output stream определенного сообщения</param>
    /// <param name="ct">Токен отмены</param>
    Task RunAsync(Stream destination, TemplateDataModel model, Encoding? enc = null,
        CancellationToken ct = default);
}
