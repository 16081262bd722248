/*
 * Holds CSS keyword strings, each taken by nameof from a CssAttributeValues member so it always
 * equals that member's name, plus the widths that the three border keywords stand for.
 */
namespace Briraria.Platform.PrintService.Parsing.HTML
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides a set of constants containing supported CSS.
    /// </summary>
    public class CssConstants
    {
        public const string UnsetKeyword = nameof(CssAttributeValues.unset);

        public const string NoneKeyword = nameof(CssAttributeValues.none);

        public const string ThinBorder = nameof(CssAttributeValues.thin);
        public const string MediumBorder = nameof(CssAttributeValues.medium);
        public const string ThickBorder = nameof(CssAttributeValues.thick);

        public const double ThinBorderValue = 0.1d;
        public const double MediumBorderValue = 0.2d;
        public const double ThickBorderValue = 0.3d;

        /// <summary>
        /// Case-insensitive, so "THIN" and "thin" both give 0.1. CssHelper looks a border width up
        /// here before trying numeric parsing, so a keyword width comes back in the same result as
        /// a centimetre value from ParseNumericAsCM.
        /// </summary>
        public static readonly Dictionary<string, double> BorderKeywordWidths = new(StringComparer.OrdinalIgnoreCase)
        {
            { ThinBorder, ThinBorderValue },
            { MediumBorder, MediumBorderValue },
            { ThickBorder, ThickBorderValue },
        };
    }
}
