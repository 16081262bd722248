/*
 * Draws one line of text using the Font settings; Font must be set, since both Measure and
 * DrawContent build their paint from it.
 */
using Briraria.Platform.PrintService.Graphic.Utils;
using SkiaSharp;

namespace Briraria.Platform.PrintService.Graphic.Printables;
public class PrintTextBox : PrintObject
{
	public string? Text { get; set; }
	public PrintFontSettings? Font { get; set; }
	public override void Measure()
	{
		if (AbsoluteHeight is not null && AbsoluteWidth is not null)
			return;
		using var paint = CreateTextPaint();
		var bounds = new SKRect();
		// The size comes from the ink bounds of this particular text rather than the font's line
		// height, so text without descenders measures shorter.
		paint.MeasureText(Text, ref bounds);
		(float addWidth, float addHeight) = MeasureAdditionalSpace();
		AbsoluteWidth = (bounds.Width + addWidth);
		AbsoluteHeight = (bounds.Height + addHeight);
	}

	protected override void DrawContent(SKCanvas textCanvas, float textWidth, float textHeight)
	{
		using var paint = CreateTextPaint();
		// posunutí poinety k realnému nakreslení textu - text je hned od začátku zpola dole mimo rámeček
		var bounds = new SKRect();
		paint.MeasureText(Text, ref bounds);
        // The x position matches the paint's TextAlign, which SkiaSharp applies around the given
        // point, so centred text is anchored at the middle of the area.
        float xText = Font.Align switch
        {
            SKTextAlign.Center => textWidth / 2,
            SKTextAlign.Right => textWidth,
            _ => 0,
        };
        // The baseline is raised by the part of the glyphs below it, so the lowest ink touches the
        // bottom of the content area.
        float yText = textHeight - bounds.Bottom;

        textCanvas.DrawText(Text, xText, yText, paint);
	}

	private SKPaint CreateTextPaint()
	{
		var paint = new SKPaint
		{
			TextSize = Font!.Size,
			Color = Font.Color,
			Typeface = SKTypeface.FromFamilyName(Font.Family, Font.Style),
			TextAlign = Font.Align,
			IsAntialias = true
		};
		return paint;
	}
}
