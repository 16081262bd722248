/*
 * Parses table rows inside a table iterator and emits Razor code that repeats them per data item.
 * A body row opens a for loop over the current iteration's items inside the tr and binds the item,
 * its counter and its flags. The loop closes at the row's closing tag, so the items of one row sit
 * side by side, with optional divider columns between them. A header row is parsed once and copied
 * once per item column; a footer row is written as is and also stored on the iterator tag. Rows
 * outside tbody, thead and tfoot get only the ordinary bind handling.
 */
using System.Globalization;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Exceptions;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag;

public class TrIterationTagParser : TableIterationTagParserBase
{
    public TrIterationTagParser(ITagParserExtendersFactory tagParserExtendersFactory, IEnumerable<IAttributeParser>? attributeParsers)
        : base(tagParserExtendersFactory, attributeParsers)
    {
    }

    public override bool CanParse(HtmlTag tag) => tag.Name == "tr";

    protected override async Task ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination, DocumentParserCallback? callback = null, CancellationToken cancellationToken = default)
    {
        // Header and footer rows parse their content through the callback, so it must be given.
        ArgumentNullException.ThrowIfNull(callback);
        
        var currTag = context.Structure.Current;
        // Every tr here needs an enclosing table iterator scope; the row's variables and output
        // attributes come from it.
        var iteratorTag = context.Structure.FindParentScopeMatching(x => x.Source.IsTableIterator(), true)?.Source;
        if (iteratorTag is null)
        {
            throw new TemplateStructureException(string.Format(Errors.TableIteratorNotFound, tag.Name));
        }

        // The branch is chosen by the row's direct parent; e.g. a tr under tbody becomes the
        // looped body row.
        if (currTag.Parent.TagName == "tbody")
        {
            await ApplyIterationLogicForTBody(tag, context, tagReader, destination, iteratorTag, callback, cancellationToken);
        }
        else if (currTag.Parent.TagName == "thead")
        {
            await ApplyIterationLogicForTHead(tag, context, tagReader, destination, iteratorTag, callback, cancellationToken);
        }
        else if (currTag.Parent.TagName != "tfoot")
        {
            await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
        }
        else
        {
            await ApplyIterationLogicForTFoot(tag, context, tagReader, destination, iteratorTag, callback, cancellationToken);
        }
    }

    /// <summary>
    /// Called twice per body row, once for the opening tag and once for the closing tag; together
    /// the two calls write one for loop around the row content.
    /// </summary>
    private async Task ApplyIterationLogicForTBody(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination, ITagParseInfo iteratorTag, DocumentParserCallback? callback = null, CancellationToken cancellationToken = default)
    {
        var currTag = context.Structure.Current;
        // Read from the iterator tag's output attributes; null means no divider columns are
        // written.
        var dividerSize = (double?)iteratorTag.OutputAttributes["TableIteratorDividerSizeKey"];
        var builder = new RazorSyntaxBuilder(currTag.Scope.Depth);
        // The last declared tabled array and array item are the ones this loop binds.
        var arrayVariable = iteratorTag.DeclaredVariables.OfType<IParseVariableTabledArray>().Last();
        var arrayVariableItem = iteratorTag.DeclaredVariables.OfType<IParseVariableArrayItem>().Last();
        // Rows of a root-entity iterator also set the model's instance index per item and reset
        // its parse context after each one.
        var isRootArray = iteratorTag.Scope.Type == ScopeType.RootEntity;
        var currentIterationItems_Index_Name = arrayVariable.CurrentIterationItems_Index_Name;

        if (currTag.IsClosing)
        {
            // The order matters: the divider and the end of the text belong inside the loop body,
            // then the counter step, then the loop's closing brace, and only then the </tr> from
            // the bind logic.
            WriteColumnDivider(builder, arrayVariable, dividerSize);

            builder.CloseTextFragment();
            builder.LineBreak(1);
            // Advances the counter past the item just written; at the next pass it is recomputed
            // from the item's Index.
            builder.AppendCode(arrayVariable.CounterName + "++");
            if (isRootArray)
            {
                builder.AppendCode("Model.ParseContext.Reset()");
            }
            builder.CloseStatement(false, true, false);

            await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(), cancellationToken);
            
            await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
        }
        else
        {
            // The <tr> is written first, so the loop emitted next repeats only the cells, keeping
            // all items of one row inside a single tr.
            await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
            builder.OpenFor($"var {currentIterationItems_Index_Name} = 0",
                $"{currentIterationItems_Index_Name} < {arrayVariable.CurrentIterationItems_Name}.Count",
                $"{currentIterationItems_Index_Name}++");

            arrayVariable.DeployCurrentIterationItemsIndexGetterSet(
                builder: builder,
                fromPosition: iteratorTag.Order);

            // For example, a start increment of 10 and an item Index of 2 give the counter 12.
            builder.AppendCode($"{arrayVariable.CounterName} = {arrayVariable.CounterStartValueIncrementName} + {arrayVariable.CurrentIterationItems_Name}[{currentIterationItems_Index_Name}].Index");
            builder.LineBreak(1);
            builder.DeclareVar(
                name: arrayVariableItem.Name,
                value: $"{arrayVariable.CurrentIterationItems_Name}[{currentIterationItems_Index_Name}].Item");

            arrayVariableItem.DeployGetterSet(
            builder: builder,
            fromPosition: iteratorTag.Order);

            builder.LineBreak(1);
            // Declared as true for every item the loop reaches.
            builder.DeclareVar(
                name: arrayVariableItem.IsNotEmptyFlagName,
                value: "true");

            arrayVariableItem.DeployIsNotEmptyGetterSet(
            builder: builder,
            fromPosition: iteratorTag.Order);

            builder.LineBreak(1);
            if (isRootArray)
            {
                builder.AppendCode($"Model.InstanceIndex = {arrayVariable.CurrentIterationItems_Name}[{currentIterationItems_Index_Name}].Index");
                builder.LineBreak(1);
            }

            // Switches back to markup, so the row's cells that follow are output once per loop
            // pass.
            builder.OpenTextFragment();

            await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(), cancellationToken);
        }
    }

    /// <summary>
    /// Adds a divider cell after every item but the last in a row; with 3 items per row, that is
    /// after indexes 0 and 1. The size is formatted invariantly with two decimals, so 2.5 becomes
    /// 2.50 whatever the culture.
    /// </summary>
    private static void WriteColumnDivider(RazorSyntaxBuilder builder, IParseVariableTabledArray arrayVariable, double? dividerSize)
    {
        if (dividerSize.HasValue)
        {
            builder.OpenIf($"{arrayVariable.CurrentIterationItems_Index_Name} < {arrayVariable.CountOfItemsInRow_Name} - 1");
            builder.ExplicitExpression($"{nameof(DataBindTableIteratorAttributeParser)}.{nameof(DataBindTableIteratorAttributeParser.BuildDividerColumn)}({dividerSize.Value.ToString("F2", CultureInfo.InvariantCulture)}, \"{"td"}\")");
            builder.CloseStatement(true, true, false);
        }
    }

    /// <summary>
    /// The header row is parsed once and its content written once per item column; e.g. with 3
    /// columns and a divider the output is content, divider, content, divider, content.
    /// </summary>
    private async Task ApplyIterationLogicForTHead(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination, ITagParseInfo iteratorTag, DocumentParserCallback? callback = null, CancellationToken cancellationToken = default)
    {
        var dividerSize = (double?)iteratorTag.OutputAttributes["TableIteratorDividerSizeKey"];
        var iteratorGroupCount = (int)iteratorTag.OutputAttributes["TableIteratorCountOfItemsInRowKey"];

        using var trTagContent = new MemoryStream();
        // Extenders run around the tag and its content in a fixed order: before the tag, before
        // the content, after the content, after the tag.
        await ApplyExtendersAsync(context, destination, InjectionOrder.BeforeTag, cancellationToken);
        await destination.WriteAsync(tag.SourceString.ToReadOnlyMemoryBytes(), cancellationToken);
        await ApplyExtendersAsync(context, destination, InjectionOrder.BeforeContent, cancellationToken);
        var content = await ReadTrContent(tag, context, tagReader, destination, callback, cancellationToken);

        for (var i = 0; i < iteratorGroupCount; i++)
        {
            await destination.WriteAsync(content.ToReadOnlyMemoryBytes(), cancellationToken);
            if (i < iteratorGroupCount - 1 && dividerSize is not null)
            {
                await destination.WriteAsync(DataBindTableIteratorAttributeParser.BuildDividerColumn(dividerSize.Value, "th").ToReadOnlyMemoryBytes(), CancellationToken.None);
            }
        }

        // The row's content was consumed through the callback, so the closing tag is built here
        // and added to the context to close the row in the structure before it is written.
        var closingTag = HtmlTag.Build($"</{tag.Name}>");
        AddTagToContext(context, closingTag);
        await ApplyExtendersAsync(context, destination, InjectionOrder.AfterContent, cancellationToken);
        await destination.WriteAsync(closingTag.SourceString.ToReadOnlyMemoryBytes(), cancellationToken);
        await ApplyExtendersAsync(context, destination, InjectionOrder.AfterTag, cancellationToken);
    }

    /// <summary>
    /// Footer rows are written once, with no extenders, and their content is also kept in the
    /// iterator's output attributes under the footer rows key.
    /// </summary>
    private async Task ApplyIterationLogicForTFoot(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination, ITagParseInfo iteratorTag, DocumentParserCallback? callback = null, CancellationToken cancellationToken = default)
    {
        await destination.WriteAsync(tag.SourceString.ToReadOnlyMemoryBytes(), cancellationToken);
        var content = await ReadTrContent(tag, context, tagReader, destination, callback, cancellationToken);
        await destination.WriteAsync(content.ToReadOnlyMemoryBytes(), cancellationToken);
        var closingTag = HtmlTag.Build($"</{tag.Name}>");
        AddTagToContext(context, closingTag);
        await destination.WriteAsync(closingTag.SourceString.ToReadOnlyMemoryBytes(), cancellationToken);

        iteratorTag.OutputAttributes.UpdateListItem("TableIeratorTFootRowsKey", content);
    }

    /// <summary>
    /// Runs the callback into a private memory stream instead of the destination and returns the
    /// text, so the caller decides how often to write it.
    /// </summary>
    private async Task<string> ReadTrContent(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination, DocumentParserCallback? callback = null, CancellationToken cancellationToken = default)
    {
        using var trTagContent = new MemoryStream();
        await callback.Invoke(context, tagReader, trTagContent, tag.Name, cancellationToken);
        using var reader = new StreamReader(trTagContent);
        // The callback leaves the position at the end of the stream, so without this rewind the
        // read would return an empty string.
        trTagContent.Position = 0;
        return await reader.ReadToEndAsync();
    }
}
