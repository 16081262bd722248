/*
 * Substring arguments. A null Length means up to the string's end.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.String;

public class SubstringBindFormatterPartArgs {
	public int StartIndex {
		get;
		set;
	}

	public int? Length {
		get;
		set;
	}
}
