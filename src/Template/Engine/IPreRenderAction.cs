using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Render.Data.Model;

#nullable enable

namespace Briraria.Platform.PrintService.Template.Engine;

/// <summary>
/// Выполняет некоторые действия перед рендером в шаблон
/// </summary>
public interface IPreRenderAction
{
    /// <summary>
    /// Выполняет действие над переданной моделью <paramref name="tdm"/> для дальнейшего скачивания в MS Office или FixedLayout
    /// </summary>
    /// <param name="tdm">Модель данных шаблона</param>
    /// <param name="absoluteElements">Элементы абсолютной позиции шаблона с заменёнными полями данных, если таковые имеются<c
    /// >null если отсутсвуют</param>
    /// <param name="ct">Токен отмены</param>
    Task ExecuteAsync(TemplateDataModel tdm, IReadOnlyDictionary<string, AbsolutePositionedElementRendered[]>? absoluteElements = null, CancellationToken ct = default);
}
