/*
 * Turns a data-bind iterator attribute on an HTML template tag into Razor code that loops over a
 * bound array and decides at render time which dividers to print around the rows.
 * ApplyInnerLogicAsync declares the array variable, an iterator scope and the item variable. It
 * then returns three injections: before the tag it opens the loop, after the content it marks the
 * tag non-writable, and after the tag it records whether each row had text and emits the Empty,
 * Between and After dividers. Divider content is gathered onto the opening tag by HandleDividers
 * and read back through the parse structure at render time. The closing-tag markup is shared
 * between the injections through the context's ViewData.
 */
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.Utils;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
    /// <summary>
    /// DataBind-attribute parser for <see cref="ScopeType.Iterator"/> <see cref="ScopeType">scope type</see>.
    /// </summary>
    public class DataBindIteratorAttributeParser : DataBindIteratorAttributeParserBase
    {
        private const string WhereItemName = "item";

        private const string BorderDividerVisibilityExpressionPartKey = nameof(BorderDividerVisibilityExpressionPartKey);

        /// <inheritdoc />
        protected override IReadOnlyList<string> SupportedAttributes => new[] { BrirariaDataBindIteratorAttributeName };

        /// <summary>
        /// Initializes an instance of <see cref="DataBindIteratorAttributeParser"/> class.
        /// </summary>
        /// <param name="callManager">See <see cref="IFieldCallManager"/> for more details.</param>
        /// <param name="requisitesManager">Requisite expression provider.</param>
        public DataBindIteratorAttributeParser(IFieldCallManager callManager, IRequisitesManager requisitesManager)
            : base(callManager, requisitesManager)
        {
        }

        /// <summary>
        /// Returns the border divider of the iterator when a preceding iterator of the same parent scope has non-empty rows.
        /// </summary>
        /// <param name="model">Template model.</param>
        /// <param name="iteratorTagOrder">Tag order of the iterator being iterated.</param>
        /// <returns>The HTML of the border divider, or <c>null</c> when it must not be printed.</returns>
        public static string? TryPrintIteratorBorderDivider(
            TemplateDataModel model,
            int iteratorTagOrder)
        {
            // The parent lookups below read the shared structure cursor, and the cursor is moved
            // to each earlier iterator in turn, so both exits restore originalPos.
            var context = model.ParseContext;
            var originalPos = context.Structure.Position;
            context.Structure.Position = iteratorTagOrder;
            var tag = context.Structure.Current;
            object? dividerString = null;
            // A missing OutputAttributes dictionary counts as no divider, and the next line treats
            // a non-string value the same way, yielding null.
            var hasDivider = tag.OutputAttributes?.TryGetValue(DividerType.Border.ToString(), out dividerString) ?? false;
            if (hasDivider == false || dividerString is not string border)
            {
                context.Structure.Position = originalPos;
                return null;
            }

            var arrayVar = DataBindIteratorAttributeParserBase.GetArrayVar(tag);

            // The nearest enclosing root-entity or iterator scope is the boundary: only earlier
            // iterators under this same parent count as siblings.
            var parentIterator = context.Structure.FindParentScopeBy(new[] { ScopeType.RootEntity, ScopeType.Iterator }, true);
            var parentIteratorSourceOrder = parentIterator.Source.Order;

            var prevIteratorsVisibilityList = new List<bool>();

            // Walks backwards from the iterator's order, recording for each sibling iterator
            // whether any of its rows rendered text. Example with siblings A, B, C, where C asks:
            // if B had no visible row but carries its own Border divider, the walk moves on to A;
            // if A had a visible row, the list holds false, true and the border is returned.
            context.Structure.IterateBackwards((i, cur, set, brk) =>
            {
                // Reaching the parent scope's own tag ends the walk.
                if (i <= parentIteratorSourceOrder)
                {
                    brk.Invoke();
                    return;
                }

                // Tags that declare no iterator scope are skipped without stopping the walk.
                if (!cur.DeclaredScopes.NullableAny(s => s.Type == ScopeType.Iterator))
                {
                    return;
                }

                // The cursor is moved so the parent lookup runs from this earlier iterator; an
                // iterator under a different parent stops the walk.
                context.Structure.Position = cur.Order;
                var parentIter = context.Structure.FindParentScopeBy(new[] { ScopeType.RootEntity, ScopeType.Iterator }, true);
                var parentIterOrder = parentIter.Source.Order;

                if (parentIteratorSourceOrder != parentIterOrder)
                {
                    brk.Invoke();
                    return;
                }

                var curArr = DataBindIteratorAttributeParserBase.GetArrayVar(cur);
                // The getter reads the row flags filled in at render time; an absent getter or
                // list counts as no visible row.
                var curLen = curArr.RowIsNotEmptyFlagsGetter?.Invoke()?.Any(f => f == true) ?? false;
                prevIteratorsVisibilityList.Add(curLen);

                // Stops at the first sibling with a visible row, or at an empty sibling without a
                // Border divider; an empty sibling with its own Border lets the search go further
                // back.
                if (curLen is true
                    || !cur.OutputAttributes!.TryGetValue(DividerType.Border.ToString(), out var divider))
                {
                    brk.Invoke();
                }
            },
            iteratorTagOrder);

            context.Structure.Position = originalPos;
            var hasPreviousVisible = prevIteratorsVisibilityList.Any(v => v == true);
            return hasPreviousVisible ? border : null;
        }

        /// <inheritdoc cref="DataBindAttributeParserBase.CanParse(HtmlTag)" />
        public override bool CanParse(HtmlTag tag)
            => tag.Attributes.ContainsKey(BrirariaDataBindIteratorAttributeName);

        /// <inheritdoc cref="DataBindAttributeParserBase.ApplyInnerLogicAsync(HtmlTag, IDocumentParseContext, HtmlTagReader, IFieldPointer, DocumentParserCallback?, CancellationToken)" />
        protected override Task<IEnumerable<IParsedAttribute>> ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, IFieldPointer field, DocumentParserCallback? callback = null, CancellationToken cancellationToken = default)
        {
            // The array variable goes into the current scope before the iterator scope opens, and
            // the item variable into the new scope; the AfterTag injection looks them up in
            // exactly those two places.
            var fieldCallString = BuildFieldCallString(tag, context, field, cancellationToken);

            var arrayVariable = context.Structure.DeclareArray(field);
            context.Structure.DeclareScope(ScopeType.Iterator);
            var itemVariable = context.Structure.DeclareArrayItem(field);

            var currentTag = context.Structure.Current;
            (currentTag.OutputAttributes ??= new())[BrirariaDataBindIteratorAttributeName] = null;

            var parsedAttributes = new ParsedAttribute[]
            {
                new ParsedAttribute(InjectionOrder.BeforeTag, async (HtmlTag t, IDocumentParseContext c, Stream destination, CancellationToken ct) =>
                {
                    // A null collection is replaced by an empty list, so the loop never iterates
                    // null.
                    var builder = new RazorSyntaxBuilder(currentTag.Scope.Depth);
                    DeployIteratorVariables(
                        builder,
                        $"{fieldCallString}?.ToList() ?? new()",
                        currentTag,
                        arrayVariable,
                        itemVariable);

                    // Before the loop, a partition is held and the Border divider is printed by
                    // calling TryPrintIteratorBorderDivider with this tag's order at render time.
                    builder
                        .AppendCode("HoldPartition()")
                        .LineBreak()
                        .ExplicitExpression($"{nameof(DataBindIteratorAttributeParser)}.{nameof(DataBindIteratorAttributeParser.TryPrintIteratorBorderDivider)}({"Model"}, {currentTag.Order})")
                        .CloseCSharpFragment();

                    // Each item gets its getter and an IsNotEmpty flag starting at false; a second
                    // partition is held per row so an empty row can be dropped.
                    builder
                        .OpenForeach(itemVariable.Name, arrayVariable.Name);
                    itemVariable.DeployGetterSet(builder, currentTag.Order);
                    builder
                        .LineBreak()
                        .DeclareVar(itemVariable.IsNotEmptyFlagName, "false");
                    itemVariable.DeployIsNotEmptyGetterSet(builder, currentTag.Order);
                    builder
                        .LineBreak()
                        .AppendCode("HoldPartition()")
                        .LineBreak();

                    // The first call for this array stores the closing markup, for example "</tr>"
                    // for a tr tag, or an empty string when the tag is non-writable.
                    GetOrAddClosingTagString(c, arrayVariable, t.IsNonWritable ? string.Empty : $"</{t.Name}>");

                    // Emitted at the start of each row, before the row's flag is added, so only
                    // earlier rows count: with two visible rows, row 1 sees no flags and gets no
                    // divider, and row 2 sees [true] and gets one.
                    BuildAfterOrBetween(c, builder, currentTag, arrayVariable, DividerType.Between);

                    builder
                        .LineBreak()
                        .OpenTextFragment();

                    await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(), ct);
                }, OutputPosition.OnlyFirst),

                new ParsedAttribute(InjectionOrder.AfterContent, (HtmlTag t, IDocumentParseContext c, Stream destination, CancellationToken ct) =>
                {
                    // The tag is marked non-writable after its content; the closing markup stored
                    // in ViewData is written through BuildAfterOrBetween.
                    t.IsNonWritable = true;
                    return Task.CompletedTask;
                }, OutputPosition.Indiffirent),

                new ParsedAttribute(InjectionOrder.AfterTag, async (HtmlTag t, IDocumentParseContext c, Stream destination, CancellationToken ct) =>
                {
                    // The opening tag is reached through Pair; Single demands exactly one item
                    // variable in its iterator scope and exactly one array in the enclosing scope
                    // whose source is that tag.
                    var openingTag = c.Structure.Current.Pair!;

                    var itemVar = (IParseVariableArrayItem)openingTag.DeclaredScopes.Single(s => s.Type == ScopeType.Iterator).Declared!.Single(v => v is IParseVariableArrayItem);
                    var arrVar = openingTag.Scope.Parent.Declared!.OfType<IParseVariableArray>().Single(v => v.Source == openingTag);

                    // Divider contents inside the iterator's markup are moved onto the opening tag
                    // before the render-time checks read them.
                    HandleDividers(c, openingTag);

                    // Per row: the counter is bumped; if the scope produced plain text, the buffer
                    // is released and the flag set; the flag is appended, and a row with no text
                    // has its partition disposed.
                    var builder = new RazorSyntaxBuilder(openingTag.Scope.Depth + 1)
                        .CloseTextFragment()
                        .LineBreak()
                        .AppendCode(arrVar.CounterName + "++")
                        .LineBreak()
                        .OpenIf($"{"Model"}.{nameof(TemplateDataModel.ParseContext)}.{nameof(IDocumentParseContext.Structure)}[{openingTag.Order}].{nameof(TagParseInfoExtensions.ScopeHasPlainText)}({"Model"}.{nameof(TemplateDataModel.ParseContext)}.{nameof(IDocumentParseContext.Structure)})")
                        .AppendCode("ReleaseBuffer()")
                        .AssignVar(itemVar.IsNotEmptyFlagName, "true")
                        .CloseStatement()
                        .LineBreak()
                        .AppendCode(arrVar.RowIsNotEmptyFlagsName + ".Add(" + itemVar.IsNotEmptyFlagName + ")")
                        .LineBreak()
                        .OpenIf("!" + itemVar.IsNotEmptyFlagName)
                        .AppendCode("DisposePartition()")
                        .CloseStatement()
                        .CloseStatement(false, true)
                        .OpenIf(arrVar.RowIsNotEmptyFlagsName + ".All(f => !f)")
                            .AppendCode("DisposePartition()")
                            .LineBreak();
                    // This branch runs when every row flag is false, which includes a collection
                    // with no rows because All on an empty list is true.
                    BuildDividerBlock(builder, openingTag.Order, DividerType.Empty);
                    builder
                        .CloseStatement(false, true);

                    // The After divider and closing markup are written once after the loop, and
                    // only if at least one row was visible.
                    BuildAfterOrBetween(c, builder, openingTag, arrVar, DividerType.After, true);

                    await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(), ct);
                }, OutputPosition.OnlyLast),
            };

            tag.RemoveAttribute(BrirariaDataBindIteratorAttributeName);

            // Registers an empty list of start-value functions under the array's postfixed key,
            // created once per iterator at parse time.
            context.ViewData[WithStartValuePostfixed(arrayVariable)] = new List<System.Func<TemplateDataModel, int>>();

            return Task.FromResult<IEnumerable<IParsedAttribute>>(parsedAttributes);
        }

        private static void HandleDividers(IDocumentParseContext context, ITagParseInfo tag)
        {
            tag.OutputAttributes ??= new();

            // Walks the tags before the current closing tag, removing each DividerContent it
            // takes, so an enclosing iterator's later call cannot claim content already moved onto
            // an inner iterator. If two tags carry the same divider type, the earlier one in the
            // document is visited last and wins.
            context.Structure
                .IterateBackwards((i, cur, set, brk) =>
                {
                    if (!(cur.OutputAttributes?.TryGetValue("DividerContent", out var content) ?? false))
                    {
                        return;
                    }

                    cur.OutputAttributes.Remove("DividerContent");

                    // The cast throws if anything other than a boxed DividerType is stored under
                    // this key.
                    var type = (DividerType)(cur.OutputAttributes)["briraria-data-bind-iterator-divider-type"];
                    tag.OutputAttributes[type.ToString()] = content;
                },
                context.Structure.Position - 1);
        }

        private static void BuildAfterOrBetween(IDocumentParseContext context, RazorSyntaxBuilder builder, ITagParseInfo tag, IParseVariableArray arrayVar, DividerType type, bool isolated = false)
        {
            builder.OpenIf(arrayVar.RowIsNotEmptyFlagsName + ".Any(f => f)");
            BuildDividerBlock(builder, tag.Order, type);
            builder.LineBreak();

            // Called without a tag string, so it returns the markup stored by the BeforeTag
            // injection; null or empty adds nothing.
            var closingTagString = GetOrAddClosingTagString(context, arrayVar);
            if (!string.IsNullOrEmpty(closingTagString))
            {
                builder.AppendText(closingTagString);
            }

            builder.CloseStatement(!isolated, isolated, true);
        }

        /// <summary>
        /// The check and lookup run against the parse structure at render time, so content that
        /// HandleDividers attaches after this code is generated is still found. For tag 5 and type
        /// After the condition reads
        /// Model.ParseContext.Structure[5].OutputAttributes?.ContainsKey("After") == true.
        /// </summary>
        private static void BuildDividerBlock(RazorSyntaxBuilder builder, int tagOrder, DividerType type)
        {
            string BuildDividerCheckString(int c, DividerType e) =>
                $"{"Model"}.{nameof(TemplateDataModel.ParseContext)}.{nameof(IDocumentParseContext.Structure)}[{c}]" +
                $".{nameof(ITagParseInfo.OutputAttributes)}?.ContainsKey(\"{e}\") == true";

            builder.OpenIf(BuildDividerCheckString(tagOrder, type))
                .ExplicitExpression($"{"Model"}.{nameof(TemplateDataModel.ParseContext)}.{nameof(IDocumentParseContext.Structure)}[{tagOrder}]" + $".{nameof(ITagParseInfo.OutputAttributes)}[\"{type}\"]?.ToString()")
                .LineBreak()
                .CloseStatement();
        }

        /// <summary>
        /// Caches one closing-tag string per array name: the first call stores tagString, even when
        /// null, and every later call returns that stored value and ignores its argument.
        /// </summary>
        private static string GetOrAddClosingTagString(IDocumentParseContext context, IParseVariableArray arrayVar, string? tagString = null)
        {
            var name = $"{arrayVar.Name}_ClosingTagSourceString";
            if (context.ViewData.TryGetValue(name, out var value))
            {
                return (string)value;
            }

            context.ViewData[name] = tagString;
            return tagString!;
        }
    }
}
