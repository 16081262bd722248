using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Data.Model;

/// <summary>
/// Выполняет какие-то действия после создания контекста парсинга шаблона
/// </summary>
public interface ITemplateParseContextModifier
{
    /// <summary>
    /// Изменяет текущий контекст парсинга под необходимые условия 
    /// </summary>
    /// <param name="toModify">Контекст, который требуется настроить</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task ModifyAsync(IDocumentParseContext toModify, CancellationToken  cancellationToken = default);
}
