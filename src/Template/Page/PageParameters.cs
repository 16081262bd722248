/*
 * Collects the page setup of a template: format and size, orientation, margins, default font,
 * conditional page values, fixed elements and numbering. Validate checks that a format is given
 * and that the size agrees with it, filling in the size for standard formats. Normalize then fills
 * in the orientation and zero margins. Normalize reads Size when Orientation is unset, so it needs
 * the Size that Validate supplies for standard formats. Clone copies Size, Margins, FixedElements
 * and Numeration through their own Clone methods, while DefaultFont is shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.Layout;

namespace Briraria.Platform.PrintService.Template.Page;

public class PageParameters : ICloneable
{
    public PageFormat? Format { get; set; }
    public PageSize Size { get; set; }
    public PageOrientation? Orientation { get; set; }
    public MarginSettings Margins { get; set; }
    public FontSettings DefaultFont { get; set; }
    public List<BrirariaMetaLayoutPageConditionalValue> ConditionalPageParams { get; set; }
    public FixedDocElementsRaw FixedElements { get; set; }
    public NumerationParameters Numeration { get; set; }

    public void Validate()
    {
        if (Format is not null)
        {
            if (Format == PageFormat.Custom)
            {
                // Custom has no entry in the PageSize table, so both dimensions must come from
                // Size.
                if (Size?.Height == null || Size?.Width == null)
                {
                    throw new TemplateStructureException(string.Format(Errors.PageFormatCustomRequiresWidthAndHeight, PageFormat.Custom));
                }
            }
            else
            {
                if (Size == null)
                {
                    // The implicit conversion returns the PageSize instance held in
                    // PageFormatSizes, not a copy.
                    Size = Format.Value;
                }
                else
                {
                    // Compares width and height against the format's table entry. For A4, a Size
                    // of 210 by 297 passes, while 297 by 210 throws.
                    if (Size != Format.Value)
                    {
                        throw new TemplateStructureException(Errors.PageDimensionsMismatch,
                            Size.Width, Size.Height, Format);
                    }
                }
            }
        }
        else
        {
            throw new TemplateStructureException(Errors.PageFormatMustBeSpecified);
        }

    }

    public void Normalize()
    {
        PageOrientation orientation = Orientation ?? Size.OrientationFromSize();
        Orientation = orientation;

        Margins ??= new MarginSettings(0, 0, 0, 0);
    }

    #region ICloneable

    public object Clone()
    {
        return new PageParameters
        {
            Format = Format,
            Size = (PageSize)Size?.Clone(),
            Orientation = Orientation,
            Margins = (MarginSettings)Margins?.Clone(),
            DefaultFont = DefaultFont,
            ConditionalPageParams = ConditionalPageParams.MixedClone()?.ToList(),
            FixedElements = (FixedDocElementsRaw)FixedElements?.Clone(),
            Numeration = (NumerationParameters)Numeration?.Clone()
        };
    }

    #endregion

    /// <summary>
    /// DefaultFont and Numeration are not included in the text.
    /// </summary>
    public override string ToString()
    {
        var condPageParams = ConditionalPageParams.NullableAny() ?
            string.Join(", ", ConditionalPageParams.Select(cpp => cpp.ToString())) :
            null;

        return $"{{ " +
            $"{nameof(Format)}: {Format}; " +
            $"{nameof(Size)}: {Size}; " +
            $"{nameof(Orientation)}: {Orientation}; " +
            $"{nameof(Margins)}: {Margins}; " +
            $"{nameof(ConditionalPageParams)}: [ {condPageParams} ]; " +
            $"{nameof(FixedElements)}: {FixedElements}; " +
            $"}}";
    }
}
