/*
 * Base class for parts whose argument string is JSON for a typed object. DeserializeArgs maps null
 * to default(TArgs), so subclasses supply only the descriptor, optional default types and
 * InvokeAsync.
 */
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;

public abstract class FieldFormatterPartBase<TArgs> : IFieldFormatterPart {
	/// <summary>
	/// This is null unless overridden. FieldFormatter treats null as having no default types.
	/// </summary>
	public virtual IReadOnlyList<PropertyType> DefaultForTypes { get; }

	public abstract CustomFormatter Descriptor { get; }

	protected TArgs? DeserializeArgs(string? rawArgs) =>
		rawArgs == null
			? default
			: JsonSerializer.Deserialize<TArgs>(rawArgs);

	public abstract Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder, string propertyData);
}
