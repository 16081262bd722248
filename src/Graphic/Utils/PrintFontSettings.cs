/*
 * Holds the font values that a text box turns into a paint; Align defaults to Left, the enum's
 * first value.
 */
using SkiaSharp;

namespace Briraria.Platform.PrintService.Graphic.Utils;
public class PrintFontSettings
{
	public float Size { get; set; } = 12f;
	public string Family { get; set; } = "Times New Roman";
	public SKColor Color { get; set; } = SKColors.Black;
    public SKFontStyle Style { get; set; } = SKFontStyle.Normal;
    public SKTextAlign Align { get; set; }
}
