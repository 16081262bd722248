/*
 * Turns a tbody tag inside a table iterator into Razor loop code around the body's rows. The
 * opening tag is written through the shared bind logic. It is then followed by a while loop over
 * the current batch of items held in the iterator's tabled array variable. When the enclosing
 * scope is an Iterator, a for loop also adds one row flag per item. On the closing tag, a
 * statement that reloads the batch and the last item index is written first, so the while
 * condition is checked again against the new batch.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Extensions;
using static Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope.ScopeType;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag;

public class TBodyIterationTagParser : TableIterationTagParserBase
{
    public TBodyIterationTagParser(ITagParserExtendersFactory tagParserExtendersFactory, IEnumerable<IAttributeParser> attributeParsers) :
        base(tagParserExtendersFactory, attributeParsers){ }

    public override bool CanParse(HtmlTag tag)
    {
        return tag.Name == "tbody";
    }

    protected override async Task ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination,
        DocumentParserCallback callback = null, CancellationToken cancellationToken = default)
    {
        var current = context.Structure.Current;

        // The nearest enclosing scope whose source is a table iterator supplies the variables. A
        // tbody outside any such scope is a template structure error.
        var iteratorTag = context.Structure.FindParentScopeMatching(x => x.Source.IsTableIterator(), true)?.Source;
        if (iteratorTag == null)
        {
            throw new TemplateStructureException(
                string.Format(Errors.TableIteratorNotFound, tag.Name));
        }

        // The builder is given the current scope's depth, which it uses when emitting the
        // generated code.
        var rb = new RazorSyntaxBuilder(current.Scope.Depth);
        // The last tabled array variable the iterator declared drives this body. Last throws if
        // the iterator declared none.
        var arrayVariable = iteratorTag.DeclaredVariables.OfType<IParseVariableTabledArray>().Last();

        if (current.IsClosing)
        {
            // The reload statement is emitted before the closing-tag logic runs, so it is written
            // ahead of the closing tag's own output.
            var methodName = DataBindTableIteratorAttributeParser
                .BuildCallGetCurrentIterationItems(context, iteratorTag);
            rb.AppendCode($"({arrayVariable.LastItemIndex_Name}, {arrayVariable.CurrentIterationItems_Name}) = await {methodName}");
            rb.CloseStatement(true);

            await destination.WriteAsync(rb.ToString().ToReadOnlyMemoryBytes());
            await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
        }
        else
        {
            // The opening tag and its injections are written first, so the loops below follow the
            // tag.
            await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
            // The while block opened here, and the for block below, are left open in what this
            // call writes.
            rb.OpenWhile($"{arrayVariable.CurrentIterationItems_Name}.Count > 0");
            if (iteratorTag.Scope.Type == Iterator)
            {
                var index = arrayVariable.CurrentIterationItems_Index_Name;
                rb.OpenFor($"var {index} = 0", $"{index} < {arrayVariable.CurrentIterationItems_Name}.Count", $"{index}++", true);
                // Each item of the batch adds one true entry to the row flag list.
                rb.AppendCode($"{arrayVariable.RowIsNotEmptyFlagsName}.Add(true)");
                rb.CloseStatement(true);
            }
            await destination.WriteAsync(rb.ToString().ToReadOnlyMemoryBytes());
        }
    }
}
