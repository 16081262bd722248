namespace Briraria.Platform.PrintService.Parsing.HTML.Helpers
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Briraria.Platform.PrintService.Exceptions;
    using Briraria.Platform.PrintService.Localization;
    using Briraria.Platform.PrintService.Parsing.HTML.Enums;
    using Briraria.Platform.PrintService.Parsing.HTML.Helpers;
    using Briraria.Platform.PrintService.Template.Page;
    using SkiaSharp;

    /// <summary>
    /// Helpers that read CSS style values. Lengths come back in centimetres and angles in degrees.
    /// </summary>
    public static class CssHelper
    {
        public static string RemoveCommentedParts(string attributeValueString)
        {
            if (string.IsNullOrWhiteSpace(attributeValueString))
            {
                return attributeValueString;
            }

            return CssRegexCollection.CommentedString().Replace(attributeValueString, string.Empty);
        }

        /// <summary>
        /// Tries to get numeric part from css value and convert it to CM.
        /// </summary>
        /// <param name="input">Css value, e.g. 6pt, 12px.</param>
        /// <param name="numeric">Value if numeric is correct.</param>
        /// <returns>True if value correct numeric.</returns>
        public static bool TryParseNumericAsCM(string? input, out double? numeric)
        {
            // For "unset" this returns true with a null value, because ParseNumericAsCM maps unset
            // to null.
            numeric = null;

            if (string.IsNullOrWhiteSpace(input) || !CanParse(input))
            {
                return false;
            }

            numeric = ParseNumericAsCM(input);

            return true;
        }

        /// <summary>
        /// Gets numeric part from css value and convert it to CM.
        /// </summary>
        /// <param name="input">Css value, e.g. 6pt, 12px.</param>
        /// <returns>Numeric value in cm measures, null if unsupported.</returns>
        /// <exception cref="TemplateStructureException"> if unsupported measure type.</exception>
        public static double? ParseNumericAsCM(string input)
        {
            // A null tuple means "unset" or "none". It is passed on as null, not as zero.
            var tuple = ParseNumeric<MeasureUnit>(input);
            if (tuple is not null)
            {
                return UnitConverter.Convert(tuple.Value.Value, tuple.Value.Unit, MeasureUnit.CM);
            }

            return null;
        }

        public static bool TryParseBorderWidth(string input, out double? result)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(input, nameof(input));

            input = input.Trim();
            // Keywords are checked first because "thin", "medium" and "thick" carry no number and
            // would fail numeric parsing.
            if (CssConstants.BorderKeywordWidths.TryGetValue(input, out var value))
            {
                result = value;
                return true;
            }

            // Unparseable input gives false here, but ParseNumericAsCM can still throw if the unit
            // is not a known MeasureUnit.
            return TryParseNumericAsCM(input, out result);
        }

        public static double? ParseBorderWidth(string input)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(input, nameof(input));

            input = input.Trim();
            if (CssConstants.BorderKeywordWidths.TryGetValue(input, out var value))
            {
                return value;
            }

            return ParseNumericAsCM(input);
        }

        public static MarginSettings ParsePadding(string paddingValue)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(paddingValue, nameof(paddingValue));

            /*
            padding: max 4 supported params.
            order: 
                all four sides
                top/bottom, right/left
                top, right, bottom, left
            */

            var values = paddingValue.Split(' ', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

            // More than four values throws. An empty split cannot happen because blank input has
            // already thrown.
            if (values.Length > 4)
            {
                throw new TemplateStructureException(Errors.PaddingMax4Values);
            }

            var paddings = new double[values.Length];

            for (var i = 0; i < values.Length; ++i)
            {
                // Any token that is not a number with a unit throws, so keywords such as "auto"
                // are rejected.
                if (TryParseNumericAsCM(values[i], out var result))
                {
                    paddings[i] = result ?? 0; // "unset" has no number and counts as 0
                }
                else
                {
                    throw new TemplateStructureException(Errors.PaddingOnlyNumValues);
                }
            }

            // Values map by position: one value sets all sides; two give left and bottom from the
            // first and top and right from the second; three give left, top, bottom, with right
            // from the second; four give left, top, bottom, right in that order.
            var left = paddings[0];
            var top = paddings.Length == 1 ? paddings[0] : paddings[1];
            var bottom = paddings.Length switch
            {
                3 => paddings[^1],
                4 => paddings[^2],
                _ => paddings[0],
            };
            var right = paddings.Length switch
            {
                1 => paddings[0],
                4 => paddings[^1],
                _ => paddings[1],
            };

            return new MarginSettings(left, top, bottom, right);
        }

        /// <summary>
        /// Parses a border value string and extracts the border style, width, and color components.
        /// </summary>
        /// <remarks>If the border value includes attributes or complex values, they are extracted and
        /// processed before parsing. An exception is thrown if the input contains more than three components.</remarks>
        /// <param name="borderValue">The border value string to parse. Must contain at least one component: a style, width, or color.</param>
        /// <returns>A tuple containing the parsed border style, width, and color. Any component not explicitly defined in the
        /// input string is returned as <see langword="null"/>.</returns>
        /// <exception cref="TemplateStructureException">Thrown if the input string contains more than three border components or if a component cannot be parsed.</exception>
        public static (BorderStyle? Style, double? Width, SKColor? Color) ParseBorder(string borderValue)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(borderValue, nameof(borderValue));

            // "unset" in any case clears all three parts. This is different from an empty border.
            if (string.Equals(borderValue, CssConstants.UnsetKeyword, StringComparison.OrdinalIgnoreCase))
            {
                return (null, null, null);
            }

            // Defaults when a part is not given: style None, width thin (0.1 cm), colour null.
            var style = BorderStyle.None;
            double? width = CssConstants.ThinBorderValue;
            SKColor? color = default;

            // Function values such as rgb(1, 2, 3) are taken out before splitting on spaces, so
            // their inner spaces do not break them into pieces.
            var attributes = CssRegexCollection.AttibuteComplexValuesGetter().Matches(borderValue)
                .Where(m => m.Success)
                .Select(m => m.Value);

            foreach (var attr in attributes)
            {
                borderValue = borderValue.Replace(attr, string.Empty);
            }

            var complexValues = borderValue
                            .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                            .Concat(attributes)
                            .ToArray();

            // Counts plain tokens and function values together. At most three are allowed.
            if (complexValues.Length > 3)
            {
                throw new TemplateStructureException(Errors.BorderMax3Values);
            }

            // can be unset value
            foreach (var part in complexValues.Where(p => p is not null))
            {
                // Order matters: a token is tried as a style, then a width, then a colour. The
                // first match wins, and a later token of the same kind overwrites an earlier one.
                // Enum.TryParse also takes numbers, so a number other than "0" is not a style.
                if ((part == "0" || !part.All(char.IsAsciiDigit)) && Enum.TryParse(part, true, out BorderStyle parsedStyle))
                {
                    style = parsedStyle;
                    continue;
                }

                if (TryParseBorderWidth(part, out var parsedWidth))
                {
                    width = parsedWidth;
                    continue;
                }

                if (ColorHelper.TryParse(part, out var parsedColor))
                {
                    color = parsedColor;
                    continue;
                }

                // A token that fits none of the three kinds throws and names the token.
                throw new TemplateStructureException(Errors.UnexpectedCssProperty, [part,]);
            }

            return (style, width, color);
        }

        public static double? ParseNumericAsDeg(string input)
        {
            // The unit must be a CssAngleValue name. For example "90deg" gives 90 and 90 degrees
            // passes through unchanged.
            var tuple = ParseNumeric<CssAngleValue>(input);
            if (tuple is not null)
            {
                return UnitConverter.Convert(tuple.Value.Value, tuple.Value.Unit, CssAngleValue.Deg);
            }

            return null;
        }

        /// <summary>
        /// Converts numeric part of css attribute value to tuple with the numeric value and typed unit.
        /// </summary>
        /// <typeparam name="TUnit">Type of unit converted to.</typeparam>
        /// <param name="input">Css attribute value.</param>
        /// <returns>Tuple with numeric value and unit.</returns>
        /// <exception cref="TemplateStructureException"> </exception>
        private static (double Value, TUnit Unit)? ParseNumeric<TUnit>(string input) where TUnit : struct
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(input, nameof(input));

            // Input must start with a number followed by letters, or be "unset". Anything else
            // throws.
            if (!CanParse(input))
            {
                throw new TemplateStructureException(Errors.UnknownNumericFormat, [input,]);
            }

            if (input.Equals(CssConstants.UnsetKeyword, StringComparison.OrdinalIgnoreCase) || input.Equals(CssConstants.NoneKeyword, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var numPart = CssRegexCollection.NumericValueNumPart().Match(input).Value;
            if (string.IsNullOrEmpty(numPart))
            {
                throw new TemplateStructureException(Errors.NoNumericPart);
            }

            // The unit is whatever follows the number, so "12px" gives the number "12" and the
            // unit "px". An empty or unknown unit throws.
            var typeValue = input.Replace(numPart, string.Empty).Trim();
            if (!Enum.TryParse<TUnit>(typeValue, true, out var tResult))
            {
                throw new TemplateStructureException(Errors.NotSupportedMeasurementUnit, [typeValue,]);
            }

            // Same culture rule as for colours: a dot selects en-us and otherwise ru-ru, so "1,5"
            // and "1.5" both give 1.5.
            var culture = CultureInfo.GetCultureInfo(numPart.Contains('.') ? "en-us" : "ru-ru");

            var result = double.Parse(numPart, culture);

            return (result, tResult);
        }

        private static bool CanParse(string input)
        {
            // The pattern has no end anchor, so only the start of the value is checked here. The
            // unit is validated later.
            return CssRegexCollection.NumericAttributeValue().IsMatch(input.Trim())
                || input.Equals(CssConstants.UnsetKeyword, StringComparison.OrdinalIgnoreCase);
        }
    }
}
