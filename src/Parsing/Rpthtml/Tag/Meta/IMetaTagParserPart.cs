using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

#nullable enable 

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta;

/// <summary>
/// A part of meta tag parsing that puts one value into the parse context under its MetaId, so later
/// steps can look the value up by that id.
/// </summary>
public interface IMetaTagParserPart
{
    /// <summary>
    /// Получение значения из метатега, которое добавиться в контекст упакованный в <see cref="IDocumentParseContext"/> из <paramref name="context"/> как метаинформация.
    /// На основе id можно получить в дальнейшем информацию об этом теге. 
    /// </summary>
    string  MetaId { get; }

    /// <summary>
    /// Вывод значений метатега.
    /// </summary>
    /// <param name="tag">Мета тег из которого требуетя получить информацию</param>
    /// <param name="context">Контекст генерации потокового представления шаблона</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task ParseAsync(HtmlTag tag, IDocumentParseContext context, CancellationToken cancellationToken = default);
}
