/*
 * Attaches formatter calls to bound fields while a template is parsed and runs them at render
 * time. The constructor indexes the parts by descriptor Id and collects the types that have a
 * default part. ModifyField adds FormatterFieldModifier entries taken from the tag's JSON
 * attribute or from that default. BuildCall turns the modifiers into generated code that calls the
 * call manager with key and argument pairs. InvokeAsync then pipes the value through each named
 * part in order, or picks a default part by runtime type when no pairs are given.
 */
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Render.Data.Model;
using System;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.Storage;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;

public partial class FieldFormatter : IFieldProcessor {
	public const string Key =
		"BRIRARIABindFormatter";

	public bool Invokable =>
		true;

	public string InvokationKey =>
		Key;

	private readonly Dictionary<string, IFieldFormatterPart> _parts;

	//поддерживаемые типы, для которых есть дефолтные форматеры
	private readonly PropertyType[] _haveDefaultsFor;

	/// <summary>
	/// With no parts, _parts and _haveDefaultsFor stay null. GetDescriptors then returns null, and
	/// BuildCall throws FormattersNotFound for any modifier.
	/// </summary>
	public FieldFormatter(IEnumerable<IFieldFormatterPart> parts = null) {
		if (!parts.NullableAny()) {
			return;
		}
		// Duplicate Ids are rejected here, naming each one, before ToDictionary would fail without
		// saying which key collided.
		var keyDuplicates = parts.GroupBy(p => p.Descriptor.Id).Where(g => g.Count() > 1).ToArray();
		if (keyDuplicates.Any()) {
			var dmt = keyDuplicates.Select(g => g.Key).ToArray();
			throw new InvalidOperationException(string.Format(Errors.DuplicatedFieldFormatterKeys, string.Join(", ", dmt)));
		}
		_parts = parts.ToDictionary(p => p.Descriptor.Id, p => p);
		var hasDefaults = parts.Where(p => p.DefaultForTypes.NullableAny()).ToArray();
		if (hasDefaults.Any()) {
			_haveDefaultsFor = hasDefaults.SelectMany(p => p.DefaultForTypes).Distinct().ToArray();
		}
	}

	public IEnumerable<CustomFormatter> GetDescriptors() =>
		_parts?.Values.Select(p => p.Descriptor);

	public void ModifyField(HtmlTag tag, IDocumentParseContext context, IFieldPointer field) {
		if (field is not DataTreeComponent and not Variable and not PrecodedFieldPointer) {
			return;
		}
		// The attribute is removed after it is read, so the formatter JSON never reaches the
		// rendered tag.
		if (tag.Attributes.ContainsKey("briraria-data-bind-property-data")) {
			tag.Attributes.TryGetValue("briraria-data-bind-property-data", out var rawPropData);
			tag.TryRemoveAttribute("briraria-data-bind-property-data");
			rawPropData = HtmlSerializer.DeserializeTextFromAttribute(rawPropData)
				.Trim();
			//Внутри могут находиться объекты для вызова нескольких форматеров, в невнятном формате.
			//"[{"HandlerKey": "BRIRARIADefaultFormatter", "Args": {"ind": null}},{"HandlerKey": "DefaultDateFormatter", "Args": "dd/MM/yyyy"}]"
			void Handle(params PropertyData[] datas) {
				foreach (var data in datas) {
					// A string JSON value yields its unquoted text, while an object yields its raw
					// JSON text. For example, "dd/MM/yyyy" arrives as dd/MM/yyyy.
					string rawArgs =
						data.Args.ValueKind == JsonValueKind.Null || data.Args.ValueKind == JsonValueKind.Undefined
							? null
							: data.Args.ToString();
					// Serializing the text again gives a quoted JSON string, which BuildCall
					// places into generated code as a string literal.
					rawArgs = rawArgs == null
						? null
						: JsonSerializer.Serialize(rawArgs);
					field.AddModifier(new FormatterFieldModifier(data.HandlerKey, rawArgs));
				}
			}
			// The attribute holds either a single object or an array of objects. An array applies
			// several formatters in its own order.
			if (rawPropData.StartsWith('[')) {
				var datas =
					JsonSerializer.Deserialize<PropertyData[]>(rawPropData);
				Handle(datas);
				return;
			}
			var data1 =
				JsonSerializer.Deserialize<PropertyData>(rawPropData);
			Handle(new[] {data1});
			return;
		}
		// Without explicit formatter data, a default formatter can only be chosen when the field's
		// type is known.
		if (!field.Type.HasValue) {
			return;
		}
		if (_haveDefaultsFor == null || !_haveDefaultsFor.Contains(field.Type.Value)) {
			return;
		}
		// If several parts are defaults for the same type, the first one in dictionary enumeration
		// wins. Its modifier gets null arguments, so the part uses its own default.
		var applicableDefaultFormatter = _parts.NullableAny()
			? _parts.Values.FirstOrDefault(p => p.DefaultForTypes.NullableAny(t => t == field.Type.Value))
			: null;
		if (applicableDefaultFormatter == null) {
			return;
		}
		field.AddModifier(new FormatterFieldModifier(applicableDefaultFormatter.Descriptor.Id, null));
	}

	public ModelProperty TryGetFieldInfo(IFieldPointer field) =>
		null;

	/// <summary>
	/// This call wraps non-array render calls that either carry formatter modifiers or have an
	/// unknown type. An unknown type is resolved at run time by InvokeAsync.
	/// </summary>
	public bool ProcessesCall(IDocumentParseContext context, IFieldPointer field, 
			FieldCallContext type, params IParseVariable[] locals) =>
		type == FieldCallContext.Render
		&& !field.IsArray
		&& (!field.Type.HasValue
			|| field.Modifiers.NullableAny(m =>
				m is FormatterFieldModifier));

	public void BuildCall(IDocumentParseContext context, IFieldPointer field, bool awaitSupportive, ref string callString,
			params IParseVariable[] locals) {
		var raw = field.Modifiers?.Where(m => m is FormatterFieldModifier).Cast<FormatterFieldModifier>().ToList();
		// The tail is built by prepending each pair, so the reversal restores the original order.
		// For modifiers [A, B], the loop over [B, A] gives ", \"A\", a, \"B\", b)".
		raw?.Reverse();
		var unprocessable = raw?.Where(m => _parts?.ContainsKey(m.Key) != true).Select(m => m.Key).ToList();
		if (raw != null && unprocessable.Count > 0) {
			throw new InvalidOperationException(string.Format(Errors.FormattersNotFound, string.Join(", ", unprocessable)));
		}
		string end = ")";
		if (raw != null) {
			foreach (var itm in raw) {
				var part = _parts[itm.Key];
				end = $@", ""{part.Descriptor.Id}"", {(itm.Args ?? "null")}{end}";
			}
		}
		// The result looks like Model.CallManager.InvokeAsync("BRIRARIABindFormatter", Model,
		// value, 3, "DefaultDateFormatter", "\"dd/MM/yyyy\""), where 3 is the current tag order.
		callString = $@"Model.CallManager.{nameof(IFieldCallManager.InvokeAsync)}(" +
			$@"""{InvokationKey}"", Model, {callString}, {context.Structure.Current.Order}{end}";
		// Generated code that cannot await blocks on the task instead.
		callString = awaitSupportive
			? "(await " + callString + ")"
			: "(" + callString + ".GetAwaiter().GetResult())";
	}

	public async Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder,  params object[] args) {
		// The arguments are pairs of part key and raw argument string, as emitted by BuildCall.
		// Each part receives the previous part's output.
		if (args.NullableAny()) {
			var res = fieldValue;
			for (var i = 0; i < args.Length; i+=2) {
				res = await _parts[(string)args[i]]
					.InvokeAsync(model, res, tagOrder,  (string)args[i + 1]);
			}
			return res;
		}
		if (fieldValue == null) {
			return null;
		}
		// Any enum value maps to typeof(Enum), so a part that is the default for an enum property
		// type can match it.
		var valueType = fieldValue is Enum || fieldValue.GetType().GetNullableUnderlyingOrThis().BaseType == typeof(Enum)
			? typeof(Enum)
			: fieldValue.GetType().GetNullableUnderlyingOrThis();
		// When nothing matches or _parts is null, the result is a default KeyValuePair whose Value
		// is null, and the value is returned unformatted.
		var part = _parts?.FirstOrDefault(p =>
			p.Value.DefaultForTypes.NullableAny(dft => dft.ToSystemType() == valueType)) ?? default;
		var val = part.Value == null
			? fieldValue
			: await part.Value.InvokeAsync(model, fieldValue, tagOrder, null);
		return val;
	}

	/// <summary>
	/// Форматер оборачивает только одиночные значения (см. <see cref="ProcessesCall"/>), коллекции он не обрабатывает.
	/// </summary>
	public Task<List<IKeyedEntity>> InvokeCollectionAsync(TemplateDataModel model, object collection, int tagOrder, params object[] args) =>
		throw new NotSupportedException();
}
