/*
 * Holds the page layout settings read from meta tags. Clone copies the nullable enums by value and
 * calls Clone on the size, margin and numeration objects, so the copy shares no mutable settings
 * with the source.
 */
using System;
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.Layout
{
    public class BrirariaMetaLayoutPageValue : ICloneable
    {
        public PageFormat? Format { get; set; }
        public PageSize Size { get; set; }
        public PageOrientation? Orientation { get; set; }
        public MarginSettings Margins { get; set; }
        public NumerationParameters Numeration { get; set; }

        public object Clone()
        {
            return new BrirariaMetaLayoutPageValue
            {
                Format = Format,
                Size = (PageSize)Size?.Clone(),
                Orientation = Orientation,
                Margins = (MarginSettings)Margins?.Clone(),
                Numeration = (NumerationParameters)Numeration?.Clone()
            };
        }

        public override string ToString()
        {
            return $"{{ {nameof(Format)}: {Format}; {nameof(Size)}: {Size}; {nameof(Orientation)}: {Orientation}; {nameof(Margins)}: {Margins}; }}";
        }
    }
}
