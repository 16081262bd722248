using Briraria.Platform.PrintService.Graphic.Printables;
using SkiaSharp;

namespace Briraria.Platform.PrintService.Graphic;

/// <summary>
/// Builds an image from <see cref="PrintObject"/>.
/// NOTE: One must set <see cref="PrintObject.AbsoluteHeight"/> and <see cref="PrintObject.AbsoluteWidth"/> otherwise
/// the image will be cut at size based on content.
/// </summary>
public class ImageBuilder
{
    public void Build(PrintObject source, Stream destination)
    {
		// Measure must run first because it fills the sizes read next. The int casts truncate, so
		// a 99.7 wide object gives a 99 pixel bitmap.
		source.Measure();
		using SKBitmap bm = new ((int)source.AbsoluteWidth!.Value, (int)source.AbsoluteHeight!.Value, false);
        using var cnv = new SKCanvas(bm);
        cnv.Clear(SKColors.White);
        source.Draw(cnv, 0, 0);
        bm.Encode(destination,SKEncodedImageFormat.Png,100);
	}
}
