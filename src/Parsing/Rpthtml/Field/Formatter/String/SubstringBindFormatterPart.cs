/*
 * Cuts a substring out of string values using StartIndex and Length arguments given as JSON. It is
 * no default for any type, so it runs only when a tag names it. Non-string values, blank arguments
 * and a JSON null argument pass through unchanged.
 */
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.PrintService.Render.Data.Model;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Localization;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.String;

public class SubstringBindFormatterPart : IFieldFormatterPart {
	public const string Key =
		"SubstringFormatter";

	public IReadOnlyList<PropertyType> DefaultForTypes =>
		Array.Empty<PropertyType>();

	public CustomFormatter Descriptor =>
		new() {
			Id = Key,
			Name = RequisitesText.StringSubstringFormatter_Title,
			Description = RequisitesText.StringSubstringFormatter_Description,
			Arguments = new CustomFormatterArgument[] {
				new() {
					Name = "StartIndex",
					Title = RequisitesText.StringSubstringFormatter_StartIndex_Title,
					Description = RequisitesText.StringSubstringFormatter_StartIndex_Description,
					Type = PropertyType.Int,
					ControlType = ControlType.NumberInt
				},
				new() {
					Name = "Length",
					Title = RequisitesText.StringSubstringFormatter_Length_Title,
					Description = RequisitesText.StringSubstringFormatter_Length_Description,
					Type = PropertyType.Int,
					ControlType = ControlType.NumberInt
				}
			}
		};

	public Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder, string argsRaw) {
		if (string.IsNullOrWhiteSpace(argsRaw) || !(fieldValue is string fieldStr)) {
			return Task.FromResult(fieldValue);
		}
		// System.Text.Json matches property names case-sensitively by default, so the arguments
		// must be spelled exactly as, for example, {"StartIndex":2,"Length":3}. An omitted
		// StartIndex is 0.
		var args = JsonSerializer.Deserialize<SubstringBindFormatterPartArgs>(argsRaw);
		if (args == null) {
			return Task.FromResult(fieldValue);
		}
		// Arguments are clamped rather than rejected. A negative start becomes 0, a start past the
		// end gives "", a negative length gives "", and a length that overruns means the rest of the
		// string. So "abcdef" with start 4 and length 10 gives "ef".
		if (args.StartIndex < 0) {
			args.StartIndex = 0;
		}
		// A start equal to the length is allowed and gives an empty string. For "abc" with start
		// 3, Substring(3, 0) returns "".
		if (args.StartIndex > fieldStr.Length) {
			return Task.FromResult((object)string.Empty);
		}
		// Dropping an overrunning Length makes the call below take the rest of the string instead
		// of throwing.
		if (args.Length != null && args.StartIndex + args.Length > fieldStr.Length) {
			args.Length = null;
		}
		return Task.FromResult((object)fieldStr.Substring(args.StartIndex, Math.Max(0, args.Length ?? (fieldStr.Length - args.StartIndex))));
	}
}
