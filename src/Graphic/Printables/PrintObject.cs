/*
 * Base class for every printable element, where sizes are outer sizes. A subclass's Measure must
 * set AbsoluteWidth and AbsoluteHeight including margin, border and padding, which
 * MeasureAdditionalSpace totals. Draw then removes those layers in reverse order: it paints the
 * background and border, clips to the area inside the border, and moves the origin to the padded
 * content corner before calling DrawContent with the remaining size.
 */
using Briraria.Platform.PrintService.Graphic.Utils;
using Briraria.Platform.PrintService.Template.Page;
using SkiaSharp;

namespace Briraria.Platform.PrintService.Graphic.Printables;

public abstract class PrintObject
{
	/// <summary>
	/// Resizes X and Y of the container box to propagate align to child objects.
	/// </summary>
	public bool ResizeContentBox { get; set; } = true;
	/// <summary>
	/// Outer size including margin, border and padding. Null means not measured yet, and Draw
	/// treats null as zero.
	/// </summary>
	public float? AbsoluteWidth { get; set; }
	public float? AbsoluteHeight { get; set; }
	public SKColor? BackgroundColor { get; set; }

	public MarginSettings Margin { get; set; }
	public MarginSettings Padding { get; set; }
	public BorderSettings Border { get; set; }
	public PrintAlign ContainerAlign { get; set; }


	/// <summary>
	/// Missing margin, padding or border count as zero. For example, margins 5+5, padding 2+2 and a
	/// 10-wide border on both sides add 34 to the width.
	/// </summary>
	protected (float widthMargins, float heightMargins) MeasureAdditionalSpace()
	{
		var margin = Margin ?? new MarginSettings(0, 0, 0, 0);
		var padding = Padding ?? new MarginSettings(0, 0, 0, 0);
		float additionalWidth = (float)margin.Left + (float)margin.Right + (float)padding.Left + (float)padding.Right + (Border?.WidthAddition() ?? 0);
		float additionalHeight = (float)margin.Top + (float)margin.Bottom + (float)padding.Top + (float)padding.Bottom + (Border?.HeightAddition() ?? 0);
		return (additionalWidth, additionalHeight);
	}

	/// <summary>
	/// Each enabled side is a straight line across the full rectangle, so a corner where two sides
	/// meet is painted by both.
	/// </summary>
	protected static void DrawBorder(BorderSettings border, SKCanvas imageCanvas, float xBorder,
		float yBorder, float width, float height)
	{
		using var borderPaint = new SKPaint { Color = border.Color, StrokeWidth = border.Thickness };
		// Lines run along the box edges, each inset by half the stroke so the border stays inside the box.
		var half = border.Thickness * 0.5F;
		float imageTop = yBorder + half;
		float imageLeft = xBorder + half;
		float imageBottom = yBorder + height - half;
		float imageRight = xBorder + width - half;
		DrawLineSafe(border.Top, xBorder, imageTop, xBorder + width, imageTop);
		DrawLineSafe(border.Right, imageRight, yBorder, imageRight, yBorder + height);
		DrawLineSafe(border.Bottom, xBorder, imageBottom, xBorder + width, imageBottom);
		DrawLineSafe(border.Left, imageLeft, yBorder, imageLeft, yBorder + height);

		void DrawLineSafe(bool enabled, float x0, float y0, float x1, float y1)
		{
			if (enabled)
				imageCanvas.DrawLine(x0, y0, x1, y1, borderPaint);
		}
	}

	public abstract void Measure();

	/// <summary>
	/// Call Measure before Draw. With the 34-unit example above and an outer width of 100, the
	/// background spans 90, the area inside the border spans 70, and DrawContent receives 66.
	/// </summary>
	public void Draw(SKCanvas canvas, float drawX, float drawY)
	{
		var innerX = drawX + (float)(Margin?.Left ?? 0);
		var innerY = drawY + (float)(Margin?.Top ?? 0);
		float innerWidth = (AbsoluteWidth ?? 0) - (float)(Margin?.Left ?? 0) - (float)(Margin?.Right ?? 0);
		float innerHeight = (AbsoluteHeight ?? 0) - (float)(Margin?.Top ?? 0) - (float)(Margin?.Bottom ?? 0);
		// The background fills the area inside the margin, beneath the border, and its corners are
		// rounded by Border.Round when a border is set.
		if (BackgroundColor != null)
		{
			using var background = new SKPaint { Color = BackgroundColor.Value, Style = SKPaintStyle.Fill };
			canvas.DrawRoundRect(new SKRoundRect(SKRect.Create(innerX, innerY, innerWidth,
					innerHeight),
				Border?.Round ?? 0, Border?.Round ?? 0), background);
		}
		if (Border is not null)
			DrawBorder(Border, canvas, innerX, innerY, innerWidth, innerHeight);

		var imageWidth = innerWidth - (Border?.LeftThickness() ?? 0) - (Border?.RightThickness() ?? 0);
		var imageHeight = innerHeight - (Border?.TopThickness() ?? 0) - (Border?.BottomThickness() ?? 0);
		float innerImageWidth = imageWidth - (float)(Padding?.Left ?? 0) - (float)(Padding?.Right ?? 0);
		float innerImageHeight = imageHeight - (float)(Padding?.Top ?? 0) - (float)(Padding?.Bottom ?? 0);
		// The clip covers the area inside the border, padding included, so content can extend into
		// the padding but never over the border or margin.
		var cropRect = SKRect.Create(innerX + (Border?.LeftThickness() ?? 0), innerY + (Border?.TopThickness() ?? 0),
			imageWidth, imageHeight);
		// When the decorations exceed the outer size, the content size is clamped to zero before
		// it reaches DrawContent; the clip rectangle is not clamped.
		innerImageWidth = innerImageWidth < 0 ? 0 : innerImageWidth;
		innerImageHeight = innerImageHeight < 0 ? 0 : innerImageHeight;
		// Save and Restore keep the clip and translation local to this object, so siblings drawn
		// afterwards use the parent's coordinates, while DrawContent draws from a local 0,0.
		canvas.Save();
		canvas.ClipRect(cropRect, antialias: true);
		canvas.Translate(cropRect.Left + (float)(Padding?.Left ?? 0), cropRect.Top + (float)(Padding?.Top ?? 0));

		DrawContent(canvas, innerImageWidth, innerImageHeight);
		canvas.Restore();
	}
	protected abstract void DrawContent(SKCanvas contentCanvas, float contentWidth, float contentHeight);

	/// <summary>
	/// Pointers are passed by references and represent the starting x,y.
	/// </summary>
	protected static void AdjustDrawPointByAlign(PrintAlign align, float objectWidth, float objectHeight,
		float containerWidth, float containerHeight, ref float xAdjusted, ref float yAdjusted)
	{
		// Shifts the point by the container's free space: half of it on a centred axis, all of it
		// for right or bottom. For example, an object 40 wide in a 100-wide container with Center
		// gains 30 on x. An object larger than its container gets a negative shift.
		switch (align)
		{
			// Any other value, top-left included, leaves the point unchanged.
			default:
				return;
			case PrintAlign.TopCenter:
				xAdjusted = xAdjusted + (containerWidth - objectWidth) / 2;
				break;
			case PrintAlign.TopRight:
				xAdjusted = xAdjusted + (containerWidth - objectWidth);
				break;
			case PrintAlign.CenterLeft:
				yAdjusted = yAdjusted + (containerHeight - objectHeight) / 2;
				break;
			case PrintAlign.Center:
				xAdjusted = xAdjusted + (containerWidth - objectWidth) / 2;
				yAdjusted = yAdjusted + (containerHeight - objectHeight) / 2;
				break;
			case PrintAlign.CenterRight:
				xAdjusted = xAdjusted + (containerWidth - objectWidth);
				yAdjusted = yAdjusted + (containerHeight - objectHeight) / 2;
				break;
			case PrintAlign.BottomLeft:
				yAdjusted = yAdjusted + (containerHeight - objectHeight);
				break;
			case PrintAlign.BottomCenter:
				xAdjusted = xAdjusted + (containerWidth - objectWidth) / 2;
				yAdjusted = yAdjusted + (containerHeight - objectHeight);
				break;
			case PrintAlign.BottomRight:
				xAdjusted = xAdjusted + (containerWidth - objectWidth);
				yAdjusted = yAdjusted + (containerHeight - objectHeight);
				break;
		}
	}
}
