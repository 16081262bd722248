/*
 * Running-title meta part for page headers; it only sets the running-title type to Header.
 */
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.Layout
{
    public class BrirariaMetaLayoutHeaderTagParserPart : BrirariaMetaLayoutRunningTitleTagParserPart
    {
        protected override RunningTitleType RunningTitleType => RunningTitleType.Header;
    }
}
