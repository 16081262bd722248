/*
 * Holds running-title settings: whether to show it, an optional height, and margins.
 */
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.Layout
{
    public class BrirariaMetaLayoutRunningtitleValue
    {
        public bool Show { get; set; }
        public double? Height { get; set; }
        public MarginSettings Margins { get; set; }
    }
}
