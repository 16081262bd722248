/*
 * Image formatter arguments. RotateDeg_Z is the rotation in degrees that ImgFormatterPart applies.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;

public class ImgFormatterArguments {
	public double RotateDeg_Z {
		get;
		init;
	}
}
