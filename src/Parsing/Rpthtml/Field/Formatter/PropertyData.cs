/*
 * One entry of a tag's formatter JSON, holding a handler key and raw arguments.
 */
using System.Text.Json;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;

public class PropertyData {
	public string HandlerKey {
		get;
		set;
	}

	public JsonElement Args {
		get;
		set;
	}
}
