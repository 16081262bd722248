/*
 * Takes the unconditional page layout from a meta tag and writes its five settings onto the
 * context's page parameters, creating them when absent.
 */
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.Layout
{
    public class BrirariaMetaLayoutPageTagParserPart : IMetaTagParserPart
    {
        public string MetaId => "layout-page";

        public Task ParseAsync(HtmlTag tag, IDocumentParseContext context, CancellationToken cancellationToken = default)
        {
            var layoutPageValues = BrirariaMetaTagParser.ParseValue<BrirariaMetaLayoutPageValue>(tag);

            context.PageParameters ??= new();
            // Every setting is overwritten, even with null when the tag omits it, so a later
            // layout-page tag replaces all the settings from an earlier one.
            context.PageParameters.Format = layoutPageValues.Format;
            context.PageParameters.Margins = layoutPageValues.Margins;
            context.PageParameters.Orientation = layoutPageValues.Orientation;
            context.PageParameters.Size = layoutPageValues.Size;
            context.PageParameters.Numeration = layoutPageValues.Numeration;
            return Task.CompletedTask;
        }
    }
}
