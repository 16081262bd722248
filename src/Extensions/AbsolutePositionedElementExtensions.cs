using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Template.Engine;
using Briraria.Platform.PrintService.Template.Page;
using Briraria.Platform.Storage;

namespace Briraria.Platform.PrintService.Extensions;

/// <summary>
/// Методы расширения для <see cref="AbsolutePositionedElement"/>
/// </summary>
public static class AbsolutePositionedElementExtensions
{
	/// <summary>
	/// Определить параметры рендеринга с учётом видимости, условий, связанных с данными и тд.
	/// </summary>
	public static async Task<AbsolutePositionedElementRendered> ResolveSettingsAsync(this AbsolutePositionedElement @default, TemplateDataModel tdm, IKeyedEntity? curRootItem, CancellationToken ct = default)
	{
		// The structure position is moved to the element's source tag and the array item getter is
		// bound to curRootItem. Both are undone at the end, so conditions and styles evaluate in
		// the element's own data scope.
		ArgumentNullException.ThrowIfNull(@default, nameof(@default));
		ArgumentNullException.ThrowIfNull(tdm, nameof(tdm));

		var currentStructure = tdm.ParseContext.Structure;
		var currentPosition = currentStructure.Position;
		// Position must be set before GetArrayItemVar reads currentStructure.Current, otherwise
		// the variable of another tag would be bound.
		currentStructure.Position = @default.SourceTagOrder;
		var arrayItemVar = DataBindIteratorAttributeParserBase.GetArrayItemVar(currentStructure.Current);
		arrayItemVar.Getter = () => curRootItem;

		try
		{
			//Пользователь может настроить, чтобы фантом не печатался на основании каких-либо переменных
			var isVisible = true;
			ExpressionContainer ec;
			if (!string.IsNullOrWhiteSpace(@default.ConditionId))
			{
				// A condition id that names no expression, or a null expression table, is an error
				// rather than a silent "visible".
				if (!(tdm.ParseContext.Expressions?.TryGetValue(@default.ConditionId, out ec) ?? false))
				{
					throw new InvalidOperationException(string.Format(Errors.ExpressionWithIdNotFound, @default.ConditionId));
				}

				// The condition is evaluated at the tag after the source tag, SourceTagOrder + 1,
				// while styles below use SourceTagOrder itself.
				isVisible = await ec.Value.EvaluateAsync(tdm, @default.SourceTagOrder + 1, null, ct);
			}

			//Учтём все атрибуты, которые могли поменяться, в зависимости от образца данных
			Dictionary<string, string>? altered = null;
			// Styles are skipped for hidden elements, and altered then stays null. A style that yields
			// empty or whitespace is left out, so the default value applies. A repeated style name
			// makes Add throw.
			if (isVisible && (@default.CalculatableStyles?.NullableAny() ?? false))
			{
				altered = new(StringComparer.InvariantCultureIgnoreCase);
				foreach (var cs in @default.CalculatableStyles)
				{
					var newValue = await cs.CalculateAsync(tdm, @default.SourceTagOrder, ct);
					if (!string.IsNullOrWhiteSpace(newValue))
					{
						altered.Add(cs.Name, newValue);
					}
				}
			}

			return new AbsolutePositionedElementRendered(@default, isVisible, altered);
		}
		finally
		{
			// The getter is cleared and the position restored on every path, so an exception
			// above leaves neither changed.
			arrayItemVar.Getter = null;
			currentStructure.Position = currentPosition;
		}
	}
}
