using Briraria.Platform.PrintService.Template.Engine;

using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Briraria.Platform.PrintService.Background;

/// <summary>Тело запроса печати.</summary>
public abstract class PrintBody
{
	/// <summary>Значения пользовательских переменных.</summary>
	public IReadOnlyDictionary<string, JsonElement> VariableValues { get; }

	/// <summary>Сервисы, использеумые в процессе формирования печатного представления.</summary>
	public TargetPrintServices TargetServices { get; }

	/// <summary>Вид печати.</summary>
	public PrintKind PrintKind { get; }

	/// <summary>Формат выходного файла для конвертации документа.</summary>
	public string ConvertToFormat { get; }

	public PrintBody(TargetPrintServices targetServices, IReadOnlyDictionary<string, JsonElement> variableValues = null, PrintKind printKind = PrintKind.Report,
		string convertToFormat = null)
	{
		// Only the target services are required; subclasses have to supply defaults before calling
		// this constructor.
		TargetServices = targetServices ?? throw new ArgumentNullException(nameof(targetServices));
		// The variables may be null, and readers check them through NullableAny rather than
		// treating null as empty.
		VariableValues = variableValues;
		PrintKind = printKind;
		// The format is stored unchecked here; each subclass checks it in Validate.
		ConvertToFormat = convertToFormat;
	}

	#region new

	/// <summary>Проверить валидность значений параметров.</summary>
	public abstract void Validate();

	#region abstract

	/// <summary>Получить строку с данными для отображения в логах сервисов.</summary>
	/// <returns>Отображаемый текст.</returns>
	public abstract override string ToString();

	/// <summary>Получить данные о печатаемых шаблонах для отображения в логах сервисов.</summary>
	/// <returns>Данные о печатаемых шаблонах.</returns>
	public abstract string GetServicesLogData();

	#endregion abstract

	#endregion new
}
