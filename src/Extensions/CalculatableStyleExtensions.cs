/*
 * Builds a style string by replacing each "$(Name)" placeholder in the style's template. A
 * requisite value is replaced by its field value. A switch value is replaced by the first case
 * whose expression is true, or by its "default" case. The structure position is set to tagOrder
 * for these evaluations and put back before the result is returned.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles.SwitchCase;
using Briraria.Platform.PrintService.Render.Data.Model;

namespace Briraria.Platform.PrintService.Extensions;

/// <summary>
/// Методы расширения для <see cref="CalculatableStyle"/>
/// </summary>
public static class CalculatableStyleExtensions
{
	/// <summary>
	/// Вычислить стиль.
	/// </summary>
	public static async Task<string> CalculateAsync(this CalculatableStyle cs, TemplateDataModel tdm, int tagOrder, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(cs, nameof(cs));
		ArgumentNullException.ThrowIfNull(tdm, nameof(tdm));

		// Expressions and field lookups read the structure position, so the caller's position is
		// saved and then moved to this tag.
		var currentPosition = tdm.ParseContext.Structure.Position;
		tdm.ParseContext.Structure.Position = tagOrder;
		
		var template = cs.Template!;
		var values = cs.Values!;
		for (var i = 0; i < values.Length; i++)
		{
			var csv = values[i];
			// A value named Color gives the placeholder "$(Color)", and Replace swaps every
			// occurrence of it.
			var bind = "$(" + csv.Name + ")";

			//Значение нужно только, если это условие или подстановка вычисленного значения
			if (template.Contains(bind))
			{
				switch (csv.Type)
				{
					case StyleValueType.Requisite:
					{
						var tagString = await GetTagStringAsync(csv.Requisite);
						template = template.Replace(bind, tagString);
						break;
					}
					case StyleValueType.Switch:
					{
						var value = csv.Value;
						// A switch must carry a non-empty array of cases, otherwise it throws.
						if (value is not CaseStyleContainer[] cases || cases.Length == 0)
						{
							throw new InvalidOperationException(string.Format(Errors.CalculatableStyleValueWrongType, csv.Type));
						}

						// trueId starts as "default", so the loop skips the default case, and the
						// default is chosen if no expression is true. With cases A, B and default,
						// where A is false and B is true, trueId becomes B.
						var trueId = "default";
						foreach (var @case in cases.Where(c => !string.Equals(c.ExpressionId, trueId, StringComparison.OrdinalIgnoreCase)))
						{
							if (!(tdm.ParseContext.Expressions?.TryGetValue(@case.ExpressionId, out var ec) ?? false))
							{
								throw new InvalidOperationException(string.Format(Errors.ExpressionWithIdNotFound, @case.ExpressionId));
							}

							if (await ec.Value.EvaluateAsync(tdm, tagOrder, null, ct))
							{
								trueId = @case.ExpressionId;
								break;
							}
						}

						// Single throws if no case has trueId, for example with no default case
						// and no true expression, or if several do. Ids are compared ignoring
						// case.
						var csc = cases.Single(c => string.Equals(c.ExpressionId, trueId, StringComparison.OrdinalIgnoreCase));
						var newTemplateValue = csc.Value.Type switch
						{
							CaseStyleValueType.Requisite => await GetTagStringAsync(csc.Value.Requisite),
							CaseStyleValueType.Constant => csc.Value.Value,
							_ => throw new InvalidOperationException(string.Format(Errors.NotSupportedEnumValue, csc.Value.Type, nameof(CaseStyleValueType)))
						};

						template = template.Replace(bind, newTemplateValue);
						break;
					}
					default:
						throw new InvalidOperationException(string.Format(Errors.NotSupportedEnumValue, csv.Type, nameof(StyleValueType)));
				}
			}

			// The error names the value and the style being calculated, and a null field value
			// becomes an empty string.
			async Task<string> GetTagStringAsync(Parsing.Rpthtml.Field.DataTreeComponent tag)
			{
				return tag is not null
					? (await tdm.CallManager.GetFieldValueAsync(tag, tdm))?.ToString() ?? string.Empty
					: throw new InvalidOperationException(string.Format(Errors.CalculatableStyleRequisiteNotSet, csv.Name, cs.Name));
			}
		}

		// Gives the caller back the position saved before the loop.
		tdm.ParseContext.Structure.Position = currentPosition;

		return template;
	}
}
