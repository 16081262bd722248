/*
 * Draws a bitmap decoded from the Image bytes. Measure takes the bitmap's pixel size plus margin,
 * border and padding. DrawContent either draws the bitmap at its own size or scales it into the
 * content area, then positions it by ImageAlign with an optional alpha.
 */
using Briraria.Platform.PrintService.Graphic.Utils;
using SkiaSharp;

namespace Briraria.Platform.PrintService.Graphic.Printables;
public class PrintImageBox : PrintObject
{
	public byte[]? Image { get; set; }
	public bool PreserveProportion { get; set; } = true;
	public bool FillInContainer { get; set; }
	public PrintAlign ImageAlign { get; set; }
	public float? Transparency { get; set; }

	public override void Measure()
	{
		if (AbsoluteHeight is not null && AbsoluteWidth is not null)
			return;
		(float addWidth, float addHeight) = MeasureAdditionalSpace();
		// The bytes are decoded again in DrawContent; no decoded bitmap is kept between calls.
		using var bm = SKBitmap.Decode(Image);
		AbsoluteHeight = bm.Height + addHeight;
		AbsoluteWidth = bm.Width + addWidth;
	}

	protected override void DrawContent(SKCanvas imageCanvas, float imageWidth, float imageHeight)
	{
		using var bm = SKBitmap.Decode(Image);
		SKBitmap resized;

		float width = bm.Width, height = bm.Height;
		if (FillInContainer)
		{
			if (PreserveProportion)
			{
				float proportion = (float)bm.Width / (float)bm.Height;
				// Fits the image inside the area while keeping its ratio. A 200x100 bitmap in a
				// 300x300 area gives 300*2 = 600 > 300, so the width becomes 300 and the height
				// 150.
				if (imageHeight * proportion <= imageWidth)
				{
					width = imageHeight * proportion;
					height = imageHeight;
				}
				else
				{
					width = imageWidth;
					height = imageWidth / proportion;
				}
				resized = new SKBitmap((int)width, (int)height, false);
				bm.ScalePixels(resized, SKFilterQuality.High);
			}
			else
			{
				width = imageWidth;
				height = imageHeight;
				resized = new SKBitmap((int)width, (int)height, false);
				bm.ScalePixels(resized, SKFilterQuality.High);
			}
		}
		else
		{
			// Unscaled, the bitmap keeps its pixel size, and the clip set in Draw cuts off
			// anything beyond the content area.
			resized = bm;
		}
		float xImageDrawPoint = 0, yImageDrawPoint = 0;
		AdjustDrawPointByAlign(ImageAlign, width, height, imageWidth, imageHeight, ref xImageDrawPoint,
			ref yImageDrawPoint);
		using var paint = new SKPaint();
		// A value outside 0 to 1 leaves the paint's alpha unchanged. Inside that range, alpha is
		// 255 times the value, truncated, so 0.5 gives 127 and 0 draws nothing visible.
		if (Transparency is not null && Transparency >= 0 && Transparency <= 1)
		{
			paint.Color = paint.Color.WithAlpha((byte)(255*(Transparency??0)));
		}
		using (resized)
			imageCanvas.DrawBitmap(resized, xImageDrawPoint, yImageDrawPoint, paint);
	}
}
