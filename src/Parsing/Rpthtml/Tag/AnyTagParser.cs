/*
 * Handles any tag, and decides for each one whether to write model-iteration Razor code, the
 * normal bound-tag output, or both. ApplyInnerLogicAsync works this out from two flags, read from
 * the tag and from the structure's current entry. The order of the two steps is reversed between
 * opening and closing tags, so the iteration code wraps the bound-tag output on both sides. In
 * combined mode the iteration path writes no tag text and applies no extenders.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
    public class AnyTagParser : ModelIterationTagParserBase
    {
        public AnyTagParser(ITagParserExtendersFactory tagParserExtendersFactory,
            IEnumerable<IAttributeParser> attributeParsers) : base(tagParserExtendersFactory, attributeParsers)
        {
        }

        /// <summary>
        /// Accepts every tag name without looking at it.
        /// </summary>
        public override bool CanParse(HtmlTag tag) => true;

        protected override async Task ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader,
            Stream destination, DocumentParserCallback? callback = null,
            CancellationToken cancellationToken = default)
        {
            // Combine Iteration tags with usual tags
            var combinedIteration = (tag.Attributes?.ContainsKey("briraria-data-bind-iterator") ?? false)
                                    || (tag.IsClosing && context.Structure.Current.Pair.OutputAttributes?.ContainsKey("briraria-data-bind-iterator") == true);

            // && binds tighter than ||, so the flag is set in two cases: the current entry has a
            // non-null TagId equal to the root model's TagId, or the entry is closing and its pair
            // is a model-iteration tag. For example, a closing entry whose opening had TagId "x"
            // while the root model's TagId is "y" is set only through the second test.
            bool rootIteration = context.Structure.Current.TagId is not null && context.Structure.Current.TagId == context.RootModel.TagId ||
                                  context.Structure.Current.IsClosing &&
                                  ModelIterationTagParserBase.IsModelIterationTag(context.Structure.Current.Pair);

            // Closing runs bind then iteration, and opening runs iteration then bind. This way the
            // loop's opening code comes before the tag output and its closing code comes after it.
            if (tag.IsClosing)
            {
                await ApplyBindTagIfNeededAsync();
                await ApplyModelIterationIfNeededAsync();
            }
            else
            {
                await ApplyModelIterationIfNeededAsync();
                await ApplyBindTagIfNeededAsync();
            }

            async Task ApplyModelIterationIfNeededAsync()
            {
                if (rootIteration)
                {
                    await ApplyModelIterationLogicAsync(tag, context, destination, combinedIteration, cancellationToken);
                }
            }

            async Task ApplyBindTagIfNeededAsync()
            {
                // A root-iteration tag without the iterator attribute skips this step, because the
                // iteration path writes that tag's own text.
                if (!rootIteration || combinedIteration)
                {
                    await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Writes the Razor loop opening or closing around the tag, and writes the tag text itself
        /// only when not combined.
        /// </summary>
        private async Task ApplyModelIterationLogicAsync(HtmlTag tag,
            IDocumentParseContext context, Stream destination, bool combinedIteration,
            CancellationToken cancellationToken = default)
        {
            var innerScope = context.Structure.Current;
            if (tag.IsClosing)
            {
                await ApplyExtendersIfNeededAsync(InjectionOrder.AfterContent);

                // In combined mode the indent is one level shallower than the opening pair's
                // scope. For example, a depth of 3 becomes 2.
                var builder = new RazorSyntaxBuilder(innerScope.Pair.Scope.Depth - (combinedIteration ? 1 : 0));
                // The literal closing tag, such as "</div>", goes before the loop closing, so it
                // is repeated on each pass.
                if (!combinedIteration)
                    builder.AppendText($"</{tag.Name}>");
                ApplyModelIterationClosing(builder, context, false);

                await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(),
                    cancellationToken);
                await ApplyExtendersIfNeededAsync(InjectionOrder.AfterTag);
            }
            else
            {
                await ApplyExtendersIfNeededAsync(InjectionOrder.BeforeTag);
                var builder = new RazorSyntaxBuilder(innerScope.Scope.Depth);
                ApplyModelIterationOpening(builder, context, false);
                // The opening tag's source text follows the loop opening, so each pass writes its
                // own opening tag.
                if (!combinedIteration)
                    builder.AppendText(tag.SourceString);

                await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(),
                    cancellationToken);
                await ApplyExtendersIfNeededAsync(InjectionOrder.BeforeContent);
            }

            // Extenders are skipped in combined mode, so this path then writes only the loop code.
            async Task ApplyExtendersIfNeededAsync(InjectionOrder order)
            {
                if (!combinedIteration)
                {
                    await ApplyExtendersAsync(context, destination, order, cancellationToken);
                }
            }
        }
    }
}
