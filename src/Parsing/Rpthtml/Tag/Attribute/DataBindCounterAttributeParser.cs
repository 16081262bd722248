using System.Globalization;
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
    /// Парсер атрибута "briraria-data-bind-counter": после содержимого тэга выводится номер текущей строки
    /// ближайшего итератора (или экземпляра корневой модели), начиная с 1.
    /// Атрибут <see cref="BrirariaDataBindCounterStartValueAttributeName"/> задает номер первой строки числом
    /// либо значением <see cref="PrevIteratorStartValue"/> продолжает нумерацию предыдущего итератора того же уровня.
    /// </summary>
    /// <example>
    /// &lt;td briraria-data-bind-counter briraria-data-bind-counter-start-value="prev"&gt;&lt;/td&gt;
    /// </example>
    public class DataBindCounterAttributeParser : AttributeParserBase
    {
        public const string BrirariaDataBindCounterAttributeName = "briraria-data-bind-counter";

        public const string BrirariaDataBindCounterStartValueAttributeName = "briraria-data-bind-counter-start-value";

        public const string PrevIteratorStartValue = "prev";

        protected override string DeployedElementType => RequisitesText.IteratorCounterTitle;

        protected override IReadOnlyList<string> SupportedAttributes => new[] { BrirariaDataBindCounterAttributeName };

        protected override IReadOnlyList<DocumentBlockType> CanBeDeployedIn =>
        [
            DocumentBlockType.Body,
            DocumentBlockType.Header,
            DocumentBlockType.Footer,
            DocumentBlockType.AbsoluteElement
        ];

        /// <summary>
        /// The array variable an iterator or root-entity scope iterates: it is declared in the parent scope
        /// by the scope's source tag. Null for no scope.
        /// </summary>
        public static IParseVariableArray? GetIteratorArrayVar(IScopeInfo? iteratorScope) =>
            iteratorScope?.Parent?.Declared?
                .OfType<IParseVariableArray>()
                .SingleOrDefault(v => v.Source.Equals(iteratorScope.Source));

        protected override Task<IEnumerable<IParsedAttribute>> ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader,
            DocumentParserCallback? callback = null, CancellationToken cancellationToken = default)
        {
            var iteratorScope = context.Structure.FindParentScopeBy(new[] { ScopeType.RootEntity, ScopeType.Iterator }, false);
            var arrayVariable = GetIteratorArrayVar(iteratorScope)
                ?? throw new TemplateStructureException(Errors.RequisiteNeedToBeInsideIterator, DeployedElementType);

            if (tag.Attributes.TryGetValue(BrirariaDataBindCounterStartValueAttributeName, out var startValue) && !string.IsNullOrWhiteSpace(startValue))
            {
                AddStartValueInitializer(tag, context, iteratorScope!, arrayVariable, startValue);
            }

            tag.RemoveAttribute(BrirariaDataBindCounterAttributeName);
            tag.TryRemoveAttribute(BrirariaDataBindCounterStartValueAttributeName);

            // The counter starts at the start value increment and grows after each row, so the row
            // number is one more.
            var attributes = new IParsedAttribute[]
            {
                new ParsedAttribute(InjectionOrder.AfterContent, async (_, c, destination, ct) =>
                {
                    var builder = new RazorSyntaxBuilder(0);
                    builder.ExplicitExpression($"{arrayVariable.CounterName} + 1");

                    await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(), ct);
                }, OutputPosition.Indiffirent),
            };

            return Task.FromResult<IEnumerable<IParsedAttribute>>(attributes);
        }

        /// <summary>
        /// Stores the start value under the iterator's key; the generated code reads the first stored
        /// initializer through <see cref="DataBindIteratorAttributeParserBase.InitializeIteratorCounterStartValue"/>.
        /// </summary>
        private static void AddStartValueInitializer(HtmlTag tag, IDocumentParseContext context, IScopeInfo iteratorScope, IParseVariableArray arrayVariable, string startValue)
        {
            var key = DataBindIteratorAttributeParserBase.WithStartValuePostfixed(arrayVariable);
            if (!context.ViewData.TryGetValue(key, out var stored) || stored is not List<Func<TemplateDataModel, int>> initializers)
            {
                context.ViewData[key] = initializers = new List<Func<TemplateDataModel, int>>();
            }

            if (int.TryParse(startValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var firstNumber))
            {
                initializers.Add(_ => firstNumber - 1);
                return;
            }

            if (!string.Equals(startValue, PrevIteratorStartValue, StringComparison.OrdinalIgnoreCase))
            {
                throw new TemplateStructureException(Errors.UnexpectedAttributeValue, tag.Name, BrirariaDataBindCounterStartValueAttributeName, startValue);
            }

            // The previous iterator of the same level: it was declared earlier in the same parent
            // scope.
            var iteratorTag = iteratorScope.Source;
            var prevIteratorTag = context.Structure.LastOrDefault(t =>
                    t.Order < iteratorTag.Order &&
                    t.DeclaredScopes.NullableAny(s => s.Type == ScopeType.Iterator) &&
                    ReferenceEquals(t.Scope.Parent, iteratorScope.Parent))
                ?? throw new TemplateStructureException(Errors.CounterStartValuePrevIteratorNotFound);
            var prevArrayVariable = GetIteratorArrayVar(prevIteratorTag.DeclaredScopes.Last(s => s.Type == ScopeType.Iterator))!;

            // At render time the previous iterator has finished, so its counter holds its last value.
            var prevName = prevArrayVariable.Name;
            var prevOrder = prevIteratorTag.Order;
            initializers.Add(model =>
                model.ParseContext.Structure.FindParseVariable<IParseVariableArray>(prevName, prevOrder)?.CounterGetter?.Invoke() ?? 0);
        }
    }
}
