using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Briraria.Platform.PrintService.Localization;
using SkiaSharp;

namespace Briraria.Platform.PrintService.Parsing.HTML.Helpers;

/// <summary>
/// Turns CSS colour text into SKColor. A null result means the colour is unset, not that it failed
/// to parse.
/// </summary>
public static class ColorHelper
{
    /// <summary>
    /// Gets a read-only dictionary containing color names as keys and their corresponding <see cref="SKColor"/> values.
    /// </summary>
    /// <remarks>This dictionary is case-insensitive and includes predefined colors from the <see
    /// cref="SKColors"/> class.</remarks>
    public static readonly IReadOnlyDictionary<string, SKColor> KnownColors =
        typeof(SKColors).GetFields(BindingFlags.Public | BindingFlags.Static)
            .ToDictionary(f => f.Name, f => (SKColor)f.GetValue(null), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a list containing the keys used to identify 'unset' colors.
    /// </summary>
    public static readonly string[] UnsetColorKeys =
    [
        CssConstants.UnsetKeyword,
    ];

    /// <summary>
    /// "unset" counts as a colour keyword even though it maps to no SKColor.
    /// </summary>
    public static bool IsColorKeyword(string keyword) =>
        KnownColors.ContainsKey(keyword) || UnsetColorKeys.Contains(keyword, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Attempts to parse the specified string as a color and returns a value indicating whether the operation
    /// succeeded.
    /// </summary>
    /// <param name="input">The string to parse as a color. Leading and trailing whitespace are ignored.</param>
    /// <param name="color">When this method returns, contains the parsed color value if parsing was successful; otherwise, <see
    /// langword="null"/>. This parameter is passed uninitialized.</param>
    /// <returns><see langword="true"/> if the string was successfully parsed as a color; otherwise, <see
    /// langword="false"/>.</returns>
    public static bool TryParse(string? input, out SKColor? color)
    {
        color = default;

        input = input?.Trim();

        // Checks every accepted format before calling Parse, because Parse throws on unknown input
        // while this method must return false.
        if (string.IsNullOrWhiteSpace(input) ||
            !(CssRegexCollection.RGBColorValue().IsMatch(input) ||
            CssRegexCollection.ARGBColorValue().IsMatch(input) ||
            CssRegexCollection.RGBHexColorValue().IsMatch(input) ||
            CssRegexCollection.ARGBHexColorValue().IsMatch(input) ||
            IsColorKeyword(input)))
        {
            return false;
        }

        // For "unset" this returns true with a null colour.
        color = Parse(input);
        return true;
    }

    /// <summary>
    /// Parses a string into an <see cref="SKColor"/> value.
    /// </summary>
    /// <remarks>This method supports parsing colors in various formats, including RGB, ARGB, and hexadecimal
    /// representations.</remarks>
    /// <param name="input">The string to parse. Expected to represent a valid color in a supported format (e.g., RGB, ARGB, or hex).</param>
    /// <exception cref="InvalidOperationException">Thrown when the input does not match any known color format.</exception>
    public static SKColor? Parse(string input)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(input, nameof(input));

        var rgb = CssRegexCollection.RGBColorValue().IsMatch(input);
        var argb = CssRegexCollection.ARGBColorValue().IsMatch(input);

        // The rgb and argb checks run first because both use the rgb( ) function syntax and differ
        // only in the number of components.
        if (rgb || argb)
        {
            // The arguments between the brackets are split on spaces, commas and "/", so "0,0,0"
            // gives three components and "50%" stays whole.
            var array = input[(input.IndexOf('(') + 1)..input.LastIndexOf(')')].Split([' ', '\t', ',', '/'], StringSplitOptions.RemoveEmptyEntries);
            var size = argb ? 4 : 3;

            var result = new byte[size];

            for (var i = 0; i < size; ++i)
            {
                var num = array[i];

                // A fraction uses the en-us culture when it contains a dot and the ru-ru culture
                // otherwise, so both "0.5" and "0,5" parse as one half.
                if (CssRegexCollection.PercentageRecord().IsMatch(num))
                {
                    var culture = CultureInfo.GetCultureInfo(num.Contains('.') ? "en-us" : "ru-ru");
                    var rel = num.EndsWith('%')
                        ? (int.Parse(num[..^1]) / 100d)
                        : double.Parse(num, culture);

                    // Convert.ToByte rounds to even: "50%" gives 255 * 0.5 = 127.5, which becomes
                    // 128.
                    result[i] = Convert.ToByte(255d * rel);
                }
                else
                {
                    result[i] = byte.Parse(num);
                }
            }

            // In the argb form alpha is the fourth, last component. It defaults to opaque 255.
            var alpha = argb ? result[^1] : (byte)255;

            return new SKColor(result[0], result[1], result[2], alpha);
        }
        else if (CssRegexCollection.RGBHexColorValue().IsMatch(input) || CssRegexCollection.ARGBHexColorValue().IsMatch(input))
        {
            // SKColor.Parse reads alpha first, but CSS puts it last, so the alpha digits are moved
            // to the front: "#1234" becomes "#4123" and "#11223344" becomes "#44112233".
            var normalized = input.Length switch
            {
                5 => "#" + new string([.. input.TakeLast(1).Concat(input.Skip(1).Take(3)),]),
                9 => "#" + new string([.. input.TakeLast(2).Concat(input.Skip(1).Take(6)),]),
                _ => input,
            };

            return SKColor.Parse(normalized);
        }
        else if (TryParseFromName(input, out var namedColor))
        {
            return namedColor;
        }

        throw new InvalidOperationException(string.Format(Errors.UnknownColorFormat, input));
    }

    /// <summary>
    /// Attempts to parse the specified color name and retrieve its corresponding <see cref="SKColor"/> value.
    /// </summary>
    /// <param name="colorName">The name of the color to parse. This parameter is case-insensitive.</param>
    /// <param name="color">When this method returns <see langword="true"/>, contains the <see cref="SKColor"/> value corresponding
    /// to the specified color name, or <see langword="null"/> if the color is marked as "unset." Contains the default
    /// <see cref="SKColor"/> value if the color name is not recognized.</param>
    /// <returns><see langword="true"/> if the specified color name is recognized or marked as "unset"; otherwise, <see
    /// langword="false"/>.</returns>
    public static bool TryParseFromName(string? colorName, out SKColor? color)
    {
        // An unrecognised name leaves the default value. A recognised "unset" returns true with a
        // null colour.
        color = default;

        if (string.IsNullOrWhiteSpace(colorName))
        {
            return false;
        }

        if (UnsetColorKeys.Contains(colorName, StringComparer.OrdinalIgnoreCase))
        {
            return true;
        }

        var found = KnownColors.TryGetValue(colorName, out var color1);
        color = color1;
        return found;
    }
}
