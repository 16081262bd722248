/*
 * Abstract print body that adds a required data model filter to the base print body fields. The
 * filter is serialized with ModelsFilterConverter.
 */
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.PrintService.Template.Engine;

using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Briraria.Platform.PrintService.Background;

/// <summary>Тело запроса печати с фильтрами для моделей данных.</summary>
public abstract class ModelsFilterPrintBody : PrintBody
{
	/// <summary>Фильтры для моделей данных.</summary>
	[JsonConverter(typeof(ModelsFilterConverter))]
	public ModelsFilter ModelsFilter { get; }

	/// <summary>
	/// targetServices defaults to null, but the base constructor throws on null, so callers must
	/// pass it. DefaultPrintBody fills in a default before calling here.
	/// </summary>
	public ModelsFilterPrintBody(ModelsFilter modelsFilter, TargetPrintServices targetServices = null, IReadOnlyDictionary<string, JsonElement> variableValues = null,
		PrintKind printKind = PrintKind.Report, string convertToFormat = null)
		:
		base(targetServices, variableValues, printKind, convertToFormat)
	{
		// A missing filter is rejected when the body is constructed, not later when it is used.
		ModelsFilter = modelsFilter ?? throw new ArgumentNullException(nameof(modelsFilter));
	}
}
