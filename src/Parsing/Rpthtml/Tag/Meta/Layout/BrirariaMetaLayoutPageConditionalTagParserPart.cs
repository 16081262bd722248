/*
 * Reads a conditional page-layout meta tag and appends it to the context's conditional page
 * parameters, creating both containers if they are missing. Validate must run once expressions
 * have been registered in the context, because it checks that each collected entry's ExpressionId
 * is present there.
 */
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.Layout
{
    public class BrirariaMetaLayoutPageConditionalTagParserPart : IMetaTagParserPart, IMetaValidationLogicPart
    {
        public string MetaId => "layout-page-conditional";

        public Task ParseAsync(HtmlTag tag, IDocumentParseContext context, CancellationToken cancellationToken = default)
        {
            var layoutPageConditionalValue = BrirariaMetaTagParser.ParseValue<BrirariaMetaLayoutPageConditionalValue>(tag);
            // An entry is dropped when it has no page value, or when all five settings are null;
            // an expression id with nothing to apply is not stored.
            if (layoutPageConditionalValue.Value == null || layoutPageConditionalValue.Value.Format == null && layoutPageConditionalValue.Value.Orientation == null && layoutPageConditionalValue.Value.Size == null && layoutPageConditionalValue.Value.Margins == null && layoutPageConditionalValue.Value.Numeration == null)
            {
                return Task.CompletedTask;
            }

            context.PageParameters ??= new();
            (context.PageParameters.ConditionalPageParams ??= new()).Add(layoutPageConditionalValue);
            return Task.CompletedTask;
        }

        public void Validate(IDocumentParseContext context)
        {
            // When no conditional entries were collected, there is nothing to check.
            if (!context.PageParameters.ConditionalPageParams.NullableAny())
            {
                return;
            }

            foreach (var pageConditionalParam in context.PageParameters.ConditionalPageParams)
            {
                // Comparing with true also treats a null Expressions dictionary as "not found", so
                // with no expressions even a single entry throws.
                if (context.Expressions?.ContainsKey(pageConditionalParam.ExpressionId) != true)
                {
                    throw new InvalidOperationException(string.Format(Errors.ExpressionWithIdNotFound, pageConditionalParam.ExpressionId));
                }
            }
        }
    }
}
