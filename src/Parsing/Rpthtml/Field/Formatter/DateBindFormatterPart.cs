/*
 * Formats DateTime field values with a .NET date pattern and is the default formatter for Date
 * properties. A blank argument falls back to DefaultFormatValue. A value that is not a DateTime is
 * returned unchanged, and null becomes an empty string.
 */
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.PrintService.Render.Data.Model;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.Metadata;
using Briraria.Platform.PrintService.Localization;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;

public class DateBindFormatterPart : IFieldFormatterPart {
	public const string Key =
		"DefaultDateFormatter";

	public const string DefaultFormatValue =
		"dd.MM.yyyy HH:mm";

	public IReadOnlyList<PropertyType> DefaultForTypes =>
		new []{PropertyType.Date};

	public CustomFormatter Descriptor =>
		new() {
			Id = Key,
			Name = RequisitesText.DefaultDateFormatter_Name,
			Description = RequisitesText.DefaultDateFormatter_Description,
			Arguments = new CustomFormatterArgument[] {
				new() {
					Name = "format",
					Description = RequisitesText.DefaultDateFormatter_format_Description,
					Title = RequisitesText.DefaultDateFormatter_format_Title,
					Type = PropertyType.String,
					ControlType = ControlType.Text,
					DefaultValue = DefaultFormatValue
				}
			}
		};

	public Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder, string argsRaw) {
		object result;
		if (fieldValue is DateTime dt) {
			// Whitespace-only arguments count as absent. Otherwise the argument string is used
			// verbatim as the pattern, for example "dd/MM/yyyy".
			var args = string.IsNullOrWhiteSpace(argsRaw)
				? DefaultFormatValue
				: argsRaw;
			// The first Date field declared by the tag decides; with none the pattern is kept as is.
			var ptc = model.ParseContext.Structure[tagOrder].DeclaredFields?.FirstOrDefault(f => f.Type == PropertyType.Date) as DataTreeComponent;
			if (ptc is {PropertyInfo.StorageType: DataType.Date}) {
				// Strips the time tokens and colons for date-only storage. For example,
				// "dd.MM.yyyy HH:mm" becomes "dd.MM.yyyy " and then "dd.MM.yyyy" after Trim.
				// Lowercase "mm" is removed wherever it appears, but uppercase "MM" is left alone.
				var dateRemoveTimeRegex = new Regex(@"(HH)?:?(mm)?:?(ss)?");
				args = dateRemoveTimeRegex.Replace(args, string.Empty).Trim();
			}
			result = dt.ToString(args);
		} else {
			result = fieldValue ?? string.Empty;
		}
		return Task.FromResult(result);
	}
}
