/*
 * Deserialized value of the font meta tag; either setting may be absent.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta;

public class BrirariaMetaFontValue
{
    public string? DefaultFamily { get; init; }

    public float? DefaultSize { get; init; }
}
