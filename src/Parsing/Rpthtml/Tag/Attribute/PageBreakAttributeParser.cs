/*
 * Turns the page-break attribute into a div with page-break-after: always that is written before
 * the tag, and strips the attribute from the tag.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
    using System.Threading;
    using System.Threading.Tasks;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
    using Briraria.Platform.PrintService.Extensions;
    using System.Collections.Generic;
    using HtmlTag = Parsing.Rpthtml.Utils.HtmlTag;

    /// <summary>
    /// Page break tag attribute parser.
    /// </summary>
    public class PageBreakAttributeParser : IAttributeParser
    {
        /// <summary>
        /// Page break tag attribute name.
        /// </summary>
        public const string PageBreakAttributeName = "briraria-page-break";

        private const string pageBreakDiv = "<div style=\"page-break-after: always;\"></div>";
        
        /// <inheritdoc/>
        public bool CanParse(HtmlTag tag)
        {
            // A tag with no attribute collection is treated as not matching instead of throwing.
            return tag.Attributes?.ContainsKey(PageBreakAttributeName) ?? false;
        }

        /// <inheritdoc/>
        public Task<IEnumerable<IParsedAttribute>> ParseAsync(
                HtmlTag tag,
                IDocumentParseContext context,
                HtmlTagReader tagReader,
                DocumentParserCallback? callback = null,
                CancellationToken cancellationToken = default)
        {
            // Removing the attribute at parse time keeps it out of the tag's written markup; the
            // returned action only adds the break div ahead of the tag.
            tag.RemoveAttribute(PageBreakAttributeName);
            // Not exclusive, so the tag itself and its other attributes are still written after
            // the break.
            var result = new[]
            {
                new ParsedAttribute(
                    InjectionOrder.BeforeTag,
                    async (tag, context, destination, ct) => {
                    await destination.WriteAsync(pageBreakDiv.ToReadOnlyMemoryBytes(), ct);
                    },
                    position: OutputPosition.Indiffirent,
                    executeExclusive: false)
            };

            return Task.FromResult<IEnumerable<IParsedAttribute>>(result);
        }
    }
}
