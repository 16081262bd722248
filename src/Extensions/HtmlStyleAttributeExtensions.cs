/*
 * Reads CSS properties from an HtmlStyleAttribute and turns them into typed values: lengths in
 * centimetres, padding, a border tuple, a background colour and a rotation about the Z axis in
 * degrees. Each reader goes through GetAttributeValue or TryGetNumeric, which treat a missing or
 * whitespace-only property as not set. For padding and border, the shorthand property wins over
 * the longhands whenever it is present. The rotation reader is the only member that changes the
 * attribute: it removes the rotation it consumed and leaves any other rotate or transform content
 * in place.
 */
using System.Text.RegularExpressions;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.HTML.Enums;
using Briraria.Platform.PrintService.Parsing.HTML.Helpers;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Template.Page;
using SkiaSharp;

namespace Briraria.Platform.PrintService.Extensions;

public static class HtmlStyleAttributeExtensions
{
    public static bool TryGetWidth(this HtmlStyleAttribute attribute, out double? width) =>
        TryGetNumeric(attribute, "width", out width);

    public static bool TryGetHeight(this HtmlStyleAttribute attribute, out double? height) =>
        TryGetNumeric(attribute, "height", out height);

    public static bool TryGetLeft(this HtmlStyleAttribute attribute, out double? left) =>
        TryGetNumeric(attribute, "left", out left);

    public static bool TryGetTop(this HtmlStyleAttribute attribute, out double? top) =>
        TryGetNumeric(attribute, "top", out top);

    public static bool TryGetPadding(this HtmlStyleAttribute attribute, out MarginSettings? padding)
    {
        ArgumentNullException.ThrowIfNull(attribute);

        padding = null;
        var raw = GetAttributeValue(attribute, "padding");
        // With no padding shorthand, the four longhand properties are read instead, and false is
        // returned only when none of them is present.
        if (raw is null)
        {
            var topRaw = attribute["padding-top"]?.Value;
            var rightRaw = attribute["padding-right"]?.Value;
            var bottomRaw = attribute["padding-bottom"]?.Value;
            var leftRaw = attribute["padding-left"]?.Value;

            if (topRaw is null
                && rightRaw is null
                && bottomRaw is null
                && leftRaw is null)
            {
                return false;
            }

            // A longhand that is absent or that ParseNumericAsCM cannot parse counts as 0. With
            // only padding-top set, top comes from that value and the other three sides are 0.
            double ParseRaw(string? raw) => raw is null ? 0 : CssHelper.ParseNumericAsCM(raw) ?? 0;

            padding = new MarginSettings(
                top: ParseRaw(topRaw),
                right: ParseRaw(rightRaw),
                bottom: ParseRaw(bottomRaw),
                left: ParseRaw(leftRaw)
            );
            return true;
        }

        // Once the shorthand is present, any padding-top or other longhand on the same attribute
        // is ignored.
        padding = CssHelper.ParsePadding(raw);
        return true;
    }

    public static bool TryGetBorder(
        this HtmlStyleAttribute attribute,
        out (BorderStyle? Style, double? Width, SKColor? Color)? border
    )
    {
        ArgumentNullException.ThrowIfNull(attribute);

        border = null;
        var raw = GetAttributeValue(attribute, "border");
        // The border shorthand takes precedence, and border-style, border-width and border-color
        // are not consulted when it is present.
        if (raw is not null)
        {
            border = CssHelper.ParseBorder(raw);
            return true;
        }

        var rawStyle = attribute["border-style"]?.Value;
        var rawWidth = attribute["border-width"]?.Value;
        var rawColor = attribute["border-color"]?.Value;

        if (rawWidth is null
            && rawStyle is null
            && rawColor is null)
        {
            return false;
        }

        // A missing or blank style or "unset" maps to BorderStyle.None. Any other value must match
        // a BorderStyle name, ignoring case, or Enum.Parse throws.
        var parsedStyle = string.IsNullOrWhiteSpace(rawStyle) || string.Equals(rawStyle, "unset", StringComparison.OrdinalIgnoreCase)
            ? BorderStyle.None
            : Enum.Parse<BorderStyle>(rawStyle, true);
        // An absent width defaults to 0.1 and an absent colour stays null. With only border-color
        // set, the result is (None, 0.1, parsed colour).
        var parsedWidth = rawWidth is not null
            ? CssHelper.ParseBorderWidth(rawWidth)
            : 0.1;
        var parsedColor = rawColor is not null
            ? ColorHelper.Parse(rawColor)
            : default(SKColor?);

        border = (parsedStyle, parsedWidth, parsedColor);
        return true;
    }

    public static bool TryGetBackgroundColor(this HtmlStyleAttribute attribute, out SKColor? color)
    {
        ArgumentNullException.ThrowIfNull(attribute);

        color = default;
        var raw = GetAttributeValue(attribute, "background-color");
        if (raw is null)
        {
            return false;
        }

        color = ColorHelper.Parse(raw);
        return true;
    }

    /// <summary>
    /// Returns true only when a Z rotation was found. The rotation found is then stripped from
    /// rotate or transform so that the remaining value no longer carries it.
    /// </summary>
    public static bool TryGetAndRemoveRotationDeg_Z(this HtmlStyleAttribute attribute, out double? rotation)
    {
        static bool IsUnset(string? value) => string.Equals(value, "unset", StringComparison.OrdinalIgnoreCase)
            || string.Equals(value, "none", StringComparison.OrdinalIgnoreCase);

        ArgumentNullException.ThrowIfNull(attribute);

        rotation = default;
        var rawRotate = GetAttributeValue(attribute, "rotate");
        var rawTransform = GetAttributeValue(attribute, "transform");
        // The rotate property is checked first. When it is set and not unset or none, transform is
        // never examined, even if rotate turns out to have no Z part and the method returns false.
        if (rawRotate is not null && !IsUnset(rawRotate))
        {
            var items = rawRotate.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList();
            // A single token such as 45deg is taken as the Z angle, and the whole rotate property
            // is removed.
            if (items.Count == 1)
            {
                attribute.TryRemoveAttribute("rotate");
                rotation = CssHelper.ParseNumericAsDeg(items[0]);
                return true;
            }

            // Otherwise the value must hold an exact, lowercase z token followed by its angle. For
            // "x 10deg z 30deg", idxZ is 2 and the angle comes from "30deg".
            var idxZ = items.FindIndex(p => p == "z");
            // With no z token, or a z with nothing after it, the attribute is left unchanged.
            if (idxZ < 0 || idxZ == items.Count - 1)
            {
                return false;
            }

            rotation = CssHelper.ParseNumericAsDeg(items[idxZ + 1]);
            // Two items means the value was just "z angle", so nothing remains to keep.
            if (items.Count == 2)
            {
                attribute.TryRemoveAttribute("rotate");
            }
            else
            {
                // The first RemoveAt drops "z", which shifts the angle into idxZ, so the second
                // drops the angle. "x 10deg z 30deg" becomes "x 10deg".
                items.RemoveAt(idxZ);
                items.RemoveAt(idxZ);
                attribute["rotate"].ReplaceValue(string.Join(' ', items));
            }

            return true;
        }

        // The check for rotate inside transform is case-sensitive.
        if (rawTransform is not null && !IsUnset(rawTransform) && rawTransform.Contains("rotate"))
        {
            var startIdx = rawTransform.IndexOf("rotate");
            // The function regex is matched starting at the first occurrence of rotate. A
            // transform containing rotate that does not match it is rejected with
            // TemplateStructureException.
            var match = CssRegexCollection.FunctionRecord().Match(rawTransform, startIdx);
            if (!match.Success)
            {
                throw new TemplateStructureException(Errors.UnexpectedCssProperty, rawTransform);
            }

            // X, Y and 3D rotations are not Z rotations, so false is returned and transform keeps
            // its full value. rotateZ passes this check and is handled below.
            if (match.Value.StartsWith("rotateX")
                || match.Value.StartsWith("rotateY")
                || match.Value.StartsWith("rotate3d"))
            {
                return false;
            }

            // When the matched function is the whole value, the property is dropped. Otherwise
            // only the matched text is cut out and the trimmed rest is stored, so a match of
            // rotate(30deg) in "translate(1cm) rotate(30deg)" leaves "translate(1cm)".
            if (rawTransform.Trim() == match.Value)
            {
                attribute.TryRemoveAttribute("transform");
            }
            else
            {
                var androidTransf = rawTransform.Replace(match.Value, string.Empty).Trim();
                attribute["transform"].ReplaceValue(androidTransf);
            }


            // The argument is the text between the first '(' and the next ')' of the match. A bare
            // 0 yields 0 directly without going through ParseNumericAsDeg.
            var startIndex = match.Value.IndexOf('(') + 1;
            var endIndex = match.Value.IndexOf(')', startIndex);
            var rawArgs = match.Value[startIndex..endIndex].Trim();
            rotation = rawArgs == "0" ? 0 : CssHelper.ParseNumericAsDeg(rawArgs);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false only for a missing or whitespace-only value. A present value returns true even
    /// when ParseNumericAsCM gives null.
    /// </summary>
    private static bool TryGetNumeric(HtmlStyleAttribute attribute, string propertyName, out double? parsed)
    {
        ArgumentNullException.ThrowIfNull(attribute);
        ArgumentNullException.ThrowIfNull(propertyName);

        parsed = default;
        var property = attribute[propertyName];
        if (string.IsNullOrWhiteSpace(property?.Value))
        {
            return false;
        }

        parsed = CssHelper.ParseNumericAsCM(property.Value.Trim());
        return true;
    }

    /// <summary>
    /// Returns the trimmed value, or null when the property is missing or blank. The public readers
    /// treat null as "not set".
    /// </summary>
    private static string? GetAttributeValue(HtmlStyleAttribute attribute, string propertyName)
    {
        ArgumentNullException.ThrowIfNull(attribute);
        ArgumentNullException.ThrowIfNull(propertyName);

        var raw = attribute[propertyName]?.Value?.Trim();
        if (string.IsNullOrWhiteSpace(raw))
        {
            return default;
        }

        return raw;
    }
}
