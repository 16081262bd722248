/*
 * Builds source-generated regexes from shared pattern fragments. ColorHelper uses the colour
 * patterns to choose its rgb, rgb-with-alpha or hex branch, and CssHelper uses the numeric,
 * function and comment patterns.
 */
using System.Text.RegularExpressions;

namespace Briraria.Platform.PrintService.Parsing.HTML.Helpers;

/// <summary>
/// Contains methods of getting compiled regexes to parse css using regex.
/// </summary>
public static partial class CssRegexCollection
{
    /// <summary>
    /// Matches 0–255 without leading zeros, with the three-digit forms tried first.
    /// </summary>
    private const string ByteColorRegexStr = "25[0-5]|2[0-4][0-9]|1[0-9]{2}|[1-9][0-9]|[0-9]";
    /// <summary>
    /// An integer percent from 0% to 100%, or a fraction from 0.00 to 1.00 written with '.' or ',',
    /// e.g. "50%" or "0.5".
    /// </summary>
    private const string PercentageRegexStr = "[0-9]%|[1-9][0-9]%|100%|0[,.][0-9][0-9]?|1[.,]00?";
    private const string ByteOrPercentageColorRegexStr = $"(({PercentageRegexStr})|({ByteColorRegexStr}))";

    private const string WhitespacesOrComma = @"\s+|\s*,\s*";

    /// <summary>
    /// Lazily captures a name and its arguments up to the first ')', so "rgb(1, 2, 3)" is one
    /// match. ParseBorder removes such tokens before splitting on spaces.
    /// </summary>
    [GeneratedRegex($@"(?<name>[\w-]+)\s*\((?<value>.*?)\)")]
    public static partial Regex AttibuteComplexValuesGetter();

    [GeneratedRegex(@"/\*[\s\S]*?\*/")]
    public static partial Regex CommentedString();

    [GeneratedRegex(@"^-?[0-9]+([.,][0-9]+)?")]
    public static partial Regex NumericValueNumPart();

    /// <summary>
    /// Needs letters after the number, so "12pt" matches but a bare "12" does not.
    /// </summary>
    [GeneratedRegex(@"^-?[0-9]+([.,][0-9]+)?[a-zA-Z]+")]
    public static partial Regex NumericAttributeValue();

    [GeneratedRegex(@$"^rgb\s*\(\s*{ByteOrPercentageColorRegexStr}(({WhitespacesOrComma})({ByteOrPercentageColorRegexStr})){{2}}\s*\)$")]
    public static partial Regex RGBColorValue();

    /// <summary>
    /// Three channels, then a fourth alpha channel after a '/' or ','.
    /// </summary>
    [GeneratedRegex(@$"^rgb\s*\(\s*{ByteOrPercentageColorRegexStr}(({WhitespacesOrComma})({ByteOrPercentageColorRegexStr})){{2}}(({@"\s*/\s*"})|({@"\s*,\s*"}))({ByteOrPercentageColorRegexStr})\s*\)$")]
    public static partial Regex ARGBColorValue();

    [GeneratedRegex(@"^#([0-9a-fA-F]{3}|[0-9a-fA-F]{6})$")]
    public static partial Regex RGBHexColorValue();

    /// <summary>
    /// ColorHelper moves the trailing alpha digits to the front before SKColor.Parse.
    /// </summary>
    [GeneratedRegex(@"^#([0-9a-fA-F]{4}|[0-9a-fA-F]{8})$")]
    public static partial Regex ARGBHexColorValue();

    [GeneratedRegex($"({ByteColorRegexStr})")]
    public static partial Regex ByteRecord();

    [GeneratedRegex($"({PercentageRegexStr})")]
    public static partial Regex PercentageRecord();

    [GeneratedRegex($"{ByteOrPercentageColorRegexStr}")]
    public static partial Regex ByteOrPercentageRecord();

    [GeneratedRegex(@"\b[a-zA-Z-]+\([^)]*\)")]
    public static partial Regex FunctionRecord();
}
