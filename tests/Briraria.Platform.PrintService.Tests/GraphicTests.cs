/*
 * Renders a yellow 200x100 box with a 4-pixel red border and one line of text into a PNG through
 * ImageBuilder. It then decodes the PNG with SkiaSharp and checks the image size, the border
 * colour on each edge, the fill colour inside and ink in the area where the text should land.
 */
using Briraria.Platform.PrintService.Graphic;
using Briraria.Platform.PrintService.Graphic.Printables;
using Briraria.Platform.PrintService.Graphic.Utils;
using SkiaSharp;

namespace Briraria.Platform.PrintService.Tests;

public class GraphicTests
{
    [Fact]
    public void Build_DrawsBoxBorderAndTextIntoPng()
    {
        var box = new PrintBox
        {
            AbsoluteWidth = 200, AbsoluteHeight = 100, BackgroundColor = SKColors.Yellow,
            Border = new BorderSettings { Thickness = 4, Color = SKColors.Red },
            Content = [new PrintTextBox { Text = "Привет", Font = new PrintFontSettings { Family = "DejaVu Sans", Size = 20 } }]
        };
        using var png = new MemoryStream();

        new ImageBuilder().Build(box, png);

        using var bitmap = SKBitmap.Decode(png.ToArray());
        // The decoded image size must equal AbsoluteWidth and AbsoluteHeight, so the box adds no
        // padding or border outside that size.
        Assert.Equal((200, 100), (bitmap.Width, bitmap.Height));
        // The border runs along every edge, the background fills the inside.
        Assert.Equal(SKColors.Red, bitmap.GetPixel(100, 1));
        Assert.Equal(SKColors.Red, bitmap.GetPixel(198, 50));
        Assert.Equal(SKColors.Red, bitmap.GetPixel(100, 98));
        Assert.Equal(SKColors.Red, bitmap.GetPixel(1, 50));
        Assert.Equal(SKColors.Yellow, bitmap.GetPixel(150, 30));
        // The text is drawn at the bottom left of the content box.
        var textPixels = Enumerable.Range(5, 80).SelectMany(x => Enumerable.Range(70, 25).Select(y => bitmap.GetPixel(x, y)));
        // The background is yellow and the border is red, and both have a high red channel. A
        // pixel with red and green both below 100 can only be text ink.
        Assert.Contains(textPixels, p => p.Red < 100 && p.Green < 100);
    }
}
