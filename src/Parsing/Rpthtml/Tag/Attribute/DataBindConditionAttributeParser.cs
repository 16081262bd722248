using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Render.Data.Model;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
    /// <summary>
    /// Парсер атрибута "briraria-data-bind-condition": тэг выводится, только если выражение из атрибута
    /// <see cref="DataBindIteratorAttributeParserBase.BrirariaDataBindExpressionAttributeName"/> истинно.
    /// Для тэгов с "briraria-data-bind" условие встраивает <see cref="DataBindAttributeParser"/>.
    /// </summary>
    /// <example>
    /// &lt;div briraria-data-bind-condition briraria-data-bind-expression="expr1"&gt;...&lt;/div&gt;
    /// </example>
    public class DataBindConditionAttributeParser : AttributeParserBase
    {
        public const string BrirariaDataBindConditionAttributeName = "briraria-data-bind-condition";

        public const string BrirariaDataBindExpressionAttributeName = DataBindIteratorAttributeParserBase.BrirariaDataBindExpressionAttributeName;

        protected override string DeployedElementType => RequisitesText.ConditionBlockTitle;

        protected override IReadOnlyList<string> SupportedAttributes => new[] { BrirariaDataBindConditionAttributeName };

        protected override IReadOnlyList<DocumentBlockType> CanBeDeployedIn =>
        [
            DocumentBlockType.Body,
            DocumentBlockType.Header,
            DocumentBlockType.Footer,
            DocumentBlockType.AbsoluteElement
        ];

        /// <summary>
        /// A data-bind tag opens its condition itself, inside its own value check.
        /// </summary>
        public override bool CanParse(HtmlTag tag) =>
            base.CanParse(tag) && !tag.Attributes.ContainsKey(DataBindAttributeParser.BrirariaDataBindAttributeName);

        /// <summary>
        /// Opens "if (condition) {" when the tag carries a condition, records it on the tag for
        /// <see cref="ClosingConditionLogic"/> and removes the condition attributes from the tag.
        /// </summary>
        public static void OpeningConditionLogic(RazorSyntaxBuilder builder, HtmlTag tag, IDocumentParseContext context)
        {
            var hasCondition = tag.Attributes.ContainsKey(BrirariaDataBindConditionAttributeName);
            if (!tag.Attributes.TryGetValue(BrirariaDataBindExpressionAttributeName, out var expressionId) || string.IsNullOrWhiteSpace(expressionId))
            {
                if (hasCondition)
                {
                    throw new TemplateStructureException(Errors.ConditionBlockWithoutExpression);
                }

                return;
            }

            if (context.Expressions?.ContainsKey(expressionId) != true)
            {
                throw new TemplateStructureException(Errors.ExpressionWithIdNotFound, expressionId);
            }

            var current = context.Structure.Current;
            (current.OutputAttributes ??= new())[BrirariaDataBindConditionAttributeName] = expressionId;

            // Evaluated at render time at this tag's position, so requisites resolve against the
            // variables visible here.
            builder.OpenIf(
                $"await {TemplateDataModel.ModelPropertyName}.{nameof(TemplateDataModel.ParseContext)}.{nameof(IDocumentParseContext.Expressions)}[\"{expressionId}\"].{nameof(ExpressionContainer.Value)}" +
                $".{nameof(Expression.EvaluateAsync)}({TemplateDataModel.ModelPropertyName}, {current.Order})");

            tag.TryRemoveAttribute(BrirariaDataBindConditionAttributeName);
            tag.TryRemoveAttribute(BrirariaDataBindExpressionAttributeName);
        }

        /// <summary>
        /// Closes the block opened by <see cref="OpeningConditionLogic"/>, if the opening tag had one.
        /// Inside C# the builder stays in code mode.
        /// </summary>
        public static void ClosingConditionLogic(RazorSyntaxBuilder builder, IDocumentParseContext context, bool insideCSharp)
        {
            var openingTag = context.Structure.Current.IsClosing ? context.Structure.Current.Pair : context.Structure.Current;
            if (openingTag.OutputAttributes?.ContainsKey(BrirariaDataBindConditionAttributeName) != true)
            {
                return;
            }

            builder.CloseStatement(insideCSharp, !insideCSharp);
        }

        protected override Task<IEnumerable<IParsedAttribute>> ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader,
            DocumentParserCallback? callback = null, CancellationToken cancellationToken = default)
        {
            if (!tag.Attributes.TryGetValue(BrirariaDataBindExpressionAttributeName, out var expressionId) || string.IsNullOrWhiteSpace(expressionId))
            {
                throw new TemplateStructureException(Errors.ConditionBlockWithoutExpression);
            }

            // Text inside the condition belongs to its own scope. A self-closing tag has no pair
            // to skip to, so it gets no scope.
            if (tag.IsOpened)
            {
                context.Structure.DeclareScope(ScopeType.Condition);
            }

            var attributes = new IParsedAttribute[]
            {
                new ParsedAttribute(InjectionOrder.BeforeTag, async (t, c, destination, ct) =>
                {
                    var builder = new RazorSyntaxBuilder(c.Structure.Current.Scope?.Depth ?? 0);
                    OpeningConditionLogic(builder, t, c);
                    builder.OpenTextFragment();

                    await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(), ct);
                }, OutputPosition.Top),

                new ParsedAttribute(InjectionOrder.AfterTag, async (t, c, destination, ct) =>
                {
                    var openingTag = c.Structure.Current.IsClosing ? c.Structure.Current.Pair : c.Structure.Current;
                    var builder = new RazorSyntaxBuilder((openingTag.Scope?.Depth ?? 0) + 1);
                    builder.CloseTextFragment();
                    ClosingConditionLogic(builder, c, false);

                    await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(), ct);
                }, OutputPosition.Bottom),
            };

            return Task.FromResult<IEnumerable<IParsedAttribute>>(attributes);
        }
    }
}
