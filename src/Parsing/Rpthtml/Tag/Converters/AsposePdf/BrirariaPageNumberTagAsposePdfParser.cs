/*
 * Renders a page-number or page-count tag for the AsposePdf converter by writing an anchor that
 * carries the tag's attributes around an empty span with id page-number or pages-count.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Interfaces;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Converters.AsposePdf;

[SupportedConverters("AsposePdf")]
public class BrirariaPageNumberTagAsposePdfParser(
    ITagParserExtendersFactory tagParserExtendersFactory,
    IEnumerable<IAttributeParser> attributeParsers) : BrirariaPageNumberTagParser(tagParserExtendersFactory, attributeParsers)
{
    public override async Task InsertPageNumberTag(HtmlTag tag, Stream destination, CancellationToken cancellationToken = default)
    {
        // Only a tag named PageNumberTagName gets the page-number span; any other name falls
        // through to pages-count.
        var toWrite =
            tag.Name == PageNumberTagName ? "<span id='page-number' />" : "<span id='pages-count' />";
        // The three writes must stay in this order so the span lands inside the anchor; each one
        // honours cancellation.
        await destination.WriteAsync(("<a " + tag.GetAttributesString + " >").ToReadOnlyMemoryBytes(), cancellationToken);
        await destination.WriteAsync(toWrite.ToReadOnlyMemoryBytes(), cancellationToken);
        await destination.WriteAsync("</a>".ToReadOnlyMemoryBytes(), cancellationToken);
    }
}
