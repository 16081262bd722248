using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

#nullable enable

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;

/// <summary>
/// Adds content around the output of one tag parser type, placed by Position within the block and
/// by InjectionOrder relative to the tag.
/// </summary>
public interface ITagParserExtender
{
    /// <summary>
    /// Позиция блока в котором нужно написать содержимое, при наличии нескольких блоков записывается в первый из них.
    /// </summary>
    OutputPosition Position { get; }

    /// <summary>
    /// Chooses whether content goes before or after the tag itself or before or after its inner
    /// content.
    /// </summary>
    InjectionOrder InjectionOrder { get; }

    /// <summary>
    /// Тип расширяемого парсера. <br/>
    /// Для отображения нужно зарегистрировать реализацию <see cref="ITagParserExtendersFactory"/> для получения в этом <see cref="DocumentParser"/>
    /// </summary>
    Type ExpandsTagParser { get; }
    
    /// <summary>
    /// Записывает внедряемый контент в указанный поток вывода <paramref name="destination"/>
    /// </summary>
    /// <param name="context">Контекст генерации потокового представления шаблона</param>
    /// <param name="destination">Поток вывода</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task InjectAsync(IDocumentParseContext context, Stream destination, CancellationToken cancellationToken = default);
}
