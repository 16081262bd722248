/*
 * Describes a border with one thickness and colour shared by four sides, each of which can be
 * turned off. The per-side methods return zero for a disabled side, and the addition methods sum
 * those results for layout.
 */
using SkiaSharp;

namespace Briraria.Platform.PrintService.Graphic.Utils;

public class BorderSettings
{
	public float TopThickness()
	{
		if (!Top)
		{
			return 0;
		}
		return Thickness;
	}

	public float RightThickness()
	{
		if (!Right)
		{
			return 0;
		}
		return Thickness;
	}

	public float BottomThickness()
	{
		if (!Bottom)
		{
			return 0;
		}
		return Thickness;
	}

	public float LeftThickness()
	{
		if (!Left)
		{
			return 0;
		}
		return Thickness;
	}

	public float WidthAddition()
	{
		return RightThickness() + LeftThickness();
	}
	public float HeightAddition()
	{
		return TopThickness() + BottomThickness();
	}

	public bool Top { get; set; } = true;
	public bool Right { get; set; } = true;
	public bool Bottom { get; set; } = true;
	public bool Left { get; set; } = true;
	/// <summary>
	/// The thickness applies equally to every enabled side, so the defaults add 20 to both width
	/// and height.
	/// </summary>
	public float Thickness { get; set; } = 10;
	public float? Round { get; set; }
	public SKColor Color { get; set; } = SKColors.Black;
}
