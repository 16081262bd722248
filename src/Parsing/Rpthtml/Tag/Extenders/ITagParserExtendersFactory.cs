using System;
using System.Collections.Generic;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;

/// <summary>
/// Resolves the extenders that add content to a given tag parser type.
/// </summary>
public interface ITagParserExtendersFactory
{
    /// <summary>
    /// Получает список расширений <see cref="ITagParserExtender"/> для указанного типа парсера <paramref name="caller"/>
    /// </summary>
    /// <param name="caller">Тип парсера тегов для которого ищутся расширения</param>
    /// <returns>Список расширений</returns>
    IEnumerable<ITagParserExtender> TryGetExtenders(Type caller);
}
