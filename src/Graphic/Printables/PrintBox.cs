/*
 * Lays out child print objects in one box: side by side, stacked downward, or all overlaid at the
 * origin, as ContentPrintMode selects. Measure sizes the box from its children plus its own
 * margin, border and padding. The base Draw then calls DrawContent with the content area, which
 * places the children in list order using a running offset along the layout axis.
 */
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Graphic.Utils;
using Briraria.Platform.PrintService.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.PrintService.Graphic.Printables;
public class PrintBox : PrintObject
{
	public List<PrintObject>? Content { get; set; }
	public PrintMode ContentPrintMode { get; set; }
	public override void Measure()
	{
		// When both sizes are already set, the box keeps them and does not measure its children
		// here; DrawContent measures any unmeasured child later.
		if (AbsoluteHeight is not null && AbsoluteWidth is not null)
			return;
		// Null or empty Content throws rather than producing a zero-size box.
		if (!Content.NullableAny())
			throw new InvalidOperationException(Errors.PrintBoxContentNullOrEmpty);
		foreach (var item in Content!)
		{
			if (item.AbsoluteHeight is not null && item.AbsoluteWidth is not null)
				continue;
			item.Measure();
		}
		(float additionalWidth, float additionalHeight) = MeasureAdditionalSpace();
		float measuredWidth, measuredHeight;
		// The layout axis sums child sizes and the other axis takes the largest one. For example,
		// LeftToRight children 30 and 50 wide give 80 plus the additional width. NoneOrientation
		// takes the maximum on both axes because its children overlap.
		if (ContentPrintMode == PrintMode.LeftToRight)
			measuredWidth = Content!.Sum(c => c.AbsoluteWidth!.Value) + additionalWidth;
		else
			measuredWidth = Content!.Max(c => c.AbsoluteWidth!.Value) + additionalWidth;
		AbsoluteWidth = measuredWidth;
		if (ContentPrintMode == PrintMode.TopToBottom)
			measuredHeight = Content!.Sum(c => c.AbsoluteHeight!.Value) + additionalHeight;
		else
			measuredHeight = Content!.Max(c => c.AbsoluteHeight!.Value) + additionalHeight;
		AbsoluteHeight = measuredHeight;
	}

	protected override void DrawContent(SKCanvas canvas, float contentWidth, float contentHeight)
	{
		float x = 0, y = 0;
		for (var i = 0; i < Content!.Count; i++)
		{
			var content = Content[i];
			if (content.AbsoluteWidth == null || content.AbsoluteHeight == null)
			{
				content.Measure();
			}
			float xOrientedDrawPoint = PrintMode.NoneOrientation == ContentPrintMode ? 0 : x;
			float yOrientedDrawPoint = PrintMode.NoneOrientation == ContentPrintMode ? 0 : y;

			// Stretching writes the content-area size into the child on the cross axis, or on both
			// axes for NoneOrientation, and that value stays on the child after drawing.
			if (content.ResizeContentBox)
			{
				if (PrintMode.NoneOrientation == ContentPrintMode
					|| ContentPrintMode == PrintMode.LeftToRight)
				{
					content.AbsoluteHeight = contentHeight;
				}
				if (PrintMode.NoneOrientation == ContentPrintMode
					|| ContentPrintMode == PrintMode.TopToBottom)
				{
					content.AbsoluteWidth = contentWidth;
				}
			}
			// The alignment slot is the whole content area across the layout direction and the
			// child's own size along it. So ContainerAlign moves a child only across the layout
			// direction, and not at all on an axis where the child was just stretched.
			float usedContentWidth = PrintMode.NoneOrientation == ContentPrintMode || ContentPrintMode == PrintMode.TopToBottom ? contentWidth : (float)content.AbsoluteWidth;
			float usedContentHeight = PrintMode.NoneOrientation == ContentPrintMode || ContentPrintMode == PrintMode.LeftToRight ? contentHeight : (float)content.AbsoluteHeight;
			AdjustDrawPointByAlign(content.ContainerAlign, (float)content.AbsoluteWidth!, (float)content.AbsoluteHeight!,
				usedContentWidth, usedContentHeight, ref xOrientedDrawPoint, ref yOrientedDrawPoint);
			content.Draw(canvas, xOrientedDrawPoint, yOrientedDrawPoint);
			// The offset advances by the child's full outer size, so the margins of neighbouring
			// children add up rather than overlap.
			if (ContentPrintMode == PrintMode.LeftToRight)
			{
				x += (float)content.AbsoluteWidth!;
			}
			else if (ContentPrintMode == PrintMode.TopToBottom)
			{
				y += (float)content.AbsoluteHeight!;
			}
		}
	}
}
