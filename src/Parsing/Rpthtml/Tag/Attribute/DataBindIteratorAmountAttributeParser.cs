/*
 * Resolves which iterator a tag's item count refers to, then emits that count after the tag's
 * content. At parse time it picks one of three scopes, depending on the target attribute: the
 * previous sibling iterator, the root model iteration, or the scope declared by a tag with that
 * id. It then removes both attributes and registers an after-content injection. That injection
 * writes a Razor call to GetIteratorAmount, keyed by the scope's array variable name and the order
 * of the tag that declared it, so the count is taken when the page renders. GetIteratorAmount
 * finds that variable in the parse structure and counts the collection its getter returns.
 */
using System.Collections;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Render.Data.Model;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
    /// <summary>
    /// Парсер атрибута "briraria-data-bind-iterator-amount": после содержимого тэга выводится количество
    /// элементов итератора, указанного в <see cref="BrirariaDataBindIteratorAmountTargetAttributeName"/>:
    /// <see cref="PrevTarget"/> — предыдущий итератор того же уровня, <see cref="RootTarget"/> — экземпляры
    /// корневой модели, иначе id тэга-итератора.
    /// </summary>
    /// <example>
    /// &lt;span briraria-data-bind-iterator-amount briraria-data-bind-iterator-amount-target="prev"&gt;&lt;/span&gt;
    /// </example>
    public class DataBindIteratorAmountAttributeParser : AttributeParserBase
    {
        public const string BrirariaDataBindIteratorAmountAttributeName = "briraria-data-bind-iterator-amount";

        public const string BrirariaDataBindIteratorAmountTargetAttributeName = "briraria-data-bind-iterator-amount-target";

        public const string PrevTarget = "prev";

        public const string RootTarget = "root";

        protected override string DeployedElementType => RequisitesText.IteratorAmountTitle;

        protected override IReadOnlyList<string> SupportedAttributes => new[] { BrirariaDataBindIteratorAmountAttributeName };

        protected override IReadOnlyList<DocumentBlockType> CanBeDeployedIn =>
        [
            DocumentBlockType.Body,
            DocumentBlockType.Header,
            DocumentBlockType.Footer,
            DocumentBlockType.AbsoluteElement
        ];

        /// <summary>
        /// Called from the generated page: the number of items the iterator's array holds, 0 before
        /// the iterator has run.
        /// </summary>
        public static int GetIteratorAmount(TemplateDataModel model, string arrayName, int iteratorTagOrder) =>
            (model.ParseContext.Structure.FindParseVariable<IParseVariableArray>(arrayName, iteratorTagOrder)?.Getter?.Invoke() as ICollection)?.Count ?? 0;

        protected override Task<IEnumerable<IParsedAttribute>> ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader,
            DocumentParserCallback? callback = null, CancellationToken cancellationToken = default)
        {
            // A target is required: a missing or whitespace-only value throws. The "prev" and
            // "root" keywords are matched case-insensitively; anything else is treated as a tag
            // id.
            if (!tag.Attributes.TryGetValue(BrirariaDataBindIteratorAmountTargetAttributeName, out var target) || string.IsNullOrWhiteSpace(target))
            {
                throw new TemplateStructureException(Errors.DataBindIteratorAmountTargetRequired);
            }

            var current = context.Structure.Current;
            IScopeInfo iteratorScope;
            if (string.Equals(target, PrevTarget, StringComparison.OrdinalIgnoreCase))
            {
                // The last iterator declared before this tag in the same scope.
                var prevIteratorTag = context.Structure.LastOrDefault(t =>
                        t.Order < current.Order &&
                        t.DeclaredScopes.NullableAny(s => s.Type == ScopeType.Iterator) &&
                        ReferenceEquals(t.Scope.Parent, current.Scope))
                    ?? throw new TemplateStructureException(Errors.DataBindIteratorAmountPrevIsNotFound);
                // A tag can declare several scopes, so the last iterator scope of the matched tag
                // is used.
                iteratorScope = prevIteratorTag.DeclaredScopes.Last(s => s.Type == ScopeType.Iterator);
            }
            else if (string.Equals(target, RootTarget, StringComparison.OrdinalIgnoreCase))
            {
                // The root-entity scope comes from the current structure. If none is found, the
                // tag cannot count root instances and the error names that case.
                iteratorScope = context.Structure.FindParentScopeBy(ScopeType.RootEntity, false)
                    ?? throw new TemplateStructureException(Errors.DataBindIteratorAmountRootIsNotFound);
            }
            else
            {
                // Ids are compared exactly, with case, against opening tags only. If several tags
                // share an id, the last one recorded wins.
                var targetTag = context.Structure.LastOrDefault(t => !t.IsClosing && t.TagId == target)
                    ?? throw new TemplateStructureException(Errors.DataBindIteratorAmountTargetNotFound, target);
                // RootEntity is accepted as well as Iterator, so the id of a model iteration tag
                // also works.
                iteratorScope = targetTag.DeclaredScopes?.LastOrDefault(s => s.Type is ScopeType.Iterator or ScopeType.RootEntity)
                    ?? throw new TemplateStructureException(Errors.DataBindIteratorAmountTargetIsNotIterator, target);
            }

            // The array variable name and the declaring tag's order are the pair GetIteratorAmount
            // uses for its lookup at render time.
            var arrayVariable = DataBindCounterAttributeParser.GetIteratorArrayVar(iteratorScope)!;
            // The call text is built once here, and every render of the injection reuses it
            // through the closure below.
            var call = $"{nameof(DataBindIteratorAmountAttributeParser)}.{nameof(GetIteratorAmount)}" +
                       $"({TemplateDataModel.ModelPropertyName}, \"{arrayVariable.Name}\", {iteratorScope.Source.Order})";

            // Both attributes are removed so they do not reach the generated markup. The target
            // attribute is already known to be present from the check above.
            tag.RemoveAttribute(BrirariaDataBindIteratorAmountAttributeName);
            tag.TryRemoveAttribute(BrirariaDataBindIteratorAmountTargetAttributeName);

            var attributes = new IParsedAttribute[]
            {
                new ParsedAttribute(InjectionOrder.AfterContent, async (_, c, destination, ct) =>
                {
                    // The call is wrapped as a Razor explicit expression, so the count is
                    // evaluated on each render rather than fixed at parse time.
                    var builder = new RazorSyntaxBuilder(0);
                    builder.ExplicitExpression(call);

                    await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(), ct);
                }, OutputPosition.Indiffirent),
            };

            // All the work is synchronous, so a completed task is returned.
            return Task.FromResult<IEnumerable<IParsedAttribute>>(attributes);
        }
    }
}
