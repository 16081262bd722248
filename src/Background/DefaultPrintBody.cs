/*
 * Request body for simple printing of one template against filtered data models. It adds a
 * template id to the filter, variables, print kind and conversion format inherited from the base
 * bodies. When no target services are given, it uses the default template provider and the default
 * data model builder. Validate checks only the conversion format. ToString and GetServicesLogData
 * produce a full and a short text for service logs.
 */
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.PrintService.Render.Data.Model.Builder;
using Briraria.Platform.PrintService.Template.Engine;
using Briraria.Platform.PrintService.Template.Provider;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Briraria.Platform.PrintService.Background;

/// <summary>Тело запроса простой печати.</summary>
public class DefaultPrintBody : ModelsFilterPrintBody
{
	/// <summary>Идентификатор шаблона печати.</summary>
	public long TemplateId { get; }

	/// <summary>Создаёт экземпляр <see cref="DefaultPrintBody"/>.</summary>
	public DefaultPrintBody(long templateId, ModelsFilter modelsFilter, TargetPrintServices targetServices = null,
		IReadOnlyDictionary<string, JsonElement> variableValues = null, PrintKind printKind = PrintKind.Report, string convertToFormat = null)
		: base(modelsFilter, targetServices ?? new TargetPrintServices(DefaultPrintTemplateProvider.IdConst, DefaultDataModelBuilder.IdConst), variableValues, printKind, convertToFormat)
	{
		TemplateId = templateId;
	}

	#region base

	/// <summary>
	/// A null ConvertToFormat means no conversion and passes. A value must be non-blank and contain
	/// a dot: ".pdf" passes, while "pdf" or " " throw InvalidOperationException with the localized
	/// message.
	/// </summary>
	public override void Validate()
	{
		if (ConvertToFormat is not null && (string.IsNullOrWhiteSpace(ConvertToFormat) || !ConvertToFormat.Contains('.')))
		{
			throw new InvalidOperationException(string.Format(Errors.WrongConvertToExtension, ConvertToFormat));
		}
	}

	#region override

	#region new

	/// <summary>Получить строку с данными для отображения в логах сервисов.</summary>
	/// <returns>Отображаемый текст.</returns>
	public override string ToString()
	{
		// Each variable is written as "{ key, value }" and the pairs are joined with commas. Null
		// or empty variables leave the brackets empty, giving "[  ]".
		var variableValuesString = VariableValues.NullableAny()
			? string.Join(", ", VariableValues.Select(vv => $"{{ {vv.Key}, {vv.Value} }}"))
			: null;

		return $"{{ {nameof(TemplateId)}: {TemplateId}" +
			$"; {nameof(ModelsFilter)}: {ModelsFilter}" +
			$"; {nameof(VariableValues)}: [ {variableValuesString} ]" +
			$"; {nameof(PrintKind)}: {PrintKind}" +
			$"; {nameof(ConvertToFormat)}: {ConvertToFormat}; }}";
	}

	/// <summary>Получить данные о печатаемых шаблонах для отображения в логах сервисов.</summary>
	/// <returns>Данные о печатаемых шаблонах.</returns>
	public override string GetServicesLogData()
	{
		// Shorter than ToString: only the template id and the filter are written.
		return $"Идентификатор шаблона: {TemplateId}. Идентификаторы объектов: {ModelsFilter}.";
	}

	#endregion new

	#endregion override

	#endregion base
}
