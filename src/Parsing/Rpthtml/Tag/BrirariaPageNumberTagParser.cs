/*
 * Replaces briraria-page-number and briraria-pages-number tags with an anchor element. The anchor
 * keeps the tag's attributes and holds a page-number or page-count placeholder as its text. For an
 * opened tag, the callback consumes the inner content into a local buffer that is never copied
 * out, and the tag's closing is then recorded in the structure.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
    public class BrirariaPageNumberTagParser : TagParserBase
    {
        public const string PageNumberTagName = "briraria-page-number";

        public const string PagesNumberTagName = "briraria-pages-number";

        /// <summary>
        /// Both placeholders are written as literal text, and this parser does not replace them.
        /// </summary>
        public const string PageNumberPlaceholder = "$PAGENUMBER$";

        public const string PageCountPlaceholder = "$PAGECOUNT$";

        public BrirariaPageNumberTagParser(
            ITagParserExtendersFactory tagParserExtendersFactory,
            IEnumerable<IAttributeParser> attributeParsers)
            : base(tagParserExtendersFactory, attributeParsers)
        {
        }

        public override bool CanParse(HtmlTag tag)
            => tag.Name switch
            {
                PageNumberTagName => true,
                PagesNumberTagName => true,
                _ => false
            };

        protected override async Task ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader,
            Stream destination, DocumentParserCallback? callback = null,
            CancellationToken cancellationToken = default)
        {
            // The tag's inner content is parsed into this buffer only to consume it. The buffer is
            // disposed when the method ends, so the inner markup never reaches the destination.
            using var destinationContent = new MemoryStream();

            // The callback is dereferenced without a null check, so this parser needs the document
            // parser to pass one. A self-closing tag has no content to consume.
            if (tag.IsOpened)
                await callback.Invoke(context, tagReader, destinationContent, tag.Name, cancellationToken);

            // CanParse accepts only two names, so any name other than the page-number tag is the
            // pages-number tag and gets the page-count placeholder.
            var placeholder = tag.Name == PageNumberTagName ? PageNumberPlaceholder : PageCountPlaceholder;

            // With an attribute string of class="n", the four writes produce <a class="n"
            // >$PAGENUMBER$</a>.
            await destination.WriteAsync("<a ".ToReadOnlyMemoryBytes(), cancellationToken);
            await destination.WriteAsync(tag.GetAttributesString.ToReadOnlyMemoryBytes(),
                cancellationToken);
            await destination.WriteAsync(" >".ToReadOnlyMemoryBytes(),
                cancellationToken);
            await destination.WriteAsync(placeholder.ToReadOnlyMemoryBytes(), cancellationToken);

            await destination.WriteAsync("</a>".ToReadOnlyMemoryBytes(), cancellationToken);

            // Paired with the callback condition above, so a self-closing tag neither consumes
            // content nor records a closing.
            if (tag.IsOpened)
                context.Structure.AddClosing(tag.Name);
        }
    }
}
