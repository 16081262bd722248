/*
 * Handles the "font" meta tag. It reads a family and size from the tag value and stores them as
 * the page's default font, creating the page parameters on first use.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Template;
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta;

public class BrirariaMetaFontTagParserPart : IMetaTagParserPart
{
    public string MetaId => "font";

    public Task ParseAsync(HtmlTag tag, IDocumentParseContext context, CancellationToken cancellationToken = default)
    {
        var value = BrirariaMetaTagParser.ParseValue<BrirariaMetaFontValue>(tag);
        context.PageParameters ??= new();
        // The default font is set only when none exists yet, so the first font tag that reaches
        // this part wins and later ones change nothing.
        context.PageParameters.DefaultFont ??= new() { Family = value.DefaultFamily, Size = value.DefaultSize };

        return Task.CompletedTask;
    }
}
