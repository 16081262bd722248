/*
 * Running-title meta part for page footers; it inherits all its parsing from the base part and
 * only sets the running-title type to Footer.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.Layout
{
    public class BrirariaMetaLayoutFooterTagParserPart : BrirariaMetaLayoutRunningTitleTagParserPart
    {
        protected override RunningTitleType RunningTitleType => RunningTitleType.Footer;
    }
}
