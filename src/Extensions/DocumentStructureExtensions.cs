using System;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;

namespace Briraria.Platform.PrintService.Extensions;

/// <summary>
/// Методы расширения для <see cref="IDocumentStructure"/>
/// </summary>
public static class DocumentStructureExtensions
{
	/// <summary>
	/// Выполняет итерацию по структуре динамического шаблона в соответствии с переданными параметрами.
	/// </summary>
	/// <param name="structure">Структура динамического шаблона.</param>
	/// <param name="act">Действие, которое выполняется для каждого элемента (уровня) структуры.
	/// act.Param0 - Текущее значение позиции;
	/// act.Param1 - Текущий элемент структуры;
	/// act.Param2 - Сменить позицию;
	/// act.Param3 - Прервать выполнение итерации.
	/// Совет: Если нужно проитерировать только открывающие теги от верхнего к нижнему, можно использовать фильтрацию act.Param1.IsClosing == false.</param>
	/// <param name="fromPosition">Начальная позиция из которой начинается итерация. Если не указанно, принимает следующее значение:
	/// - structure.Position для направления итерации назад;
	/// - 0 для прямого направления итерации.</param>
	/// <param name="toPosition">Последняя позиция в которой заканчивается итерация. Если не указанно, принимает следующее значение:
	/// - 0 для направления итерации назад;
	/// - structure.Position для прямого направления итерации.</param>
	public static void Iterate(this IDocumentStructure structure, Action<int, ITagParseInfo, Action<int>, Action> act, int? fromPosition = default, int? toPosition = default)
	{
		Iterate(structure, act, false, fromPosition, toPosition);
	}

	/// <summary>
	/// Выполняет обратную итерацию по структуре динамического шаблона в соответствии с переданными параметрами. В ходе итерации структура не меняется.
	/// </summary>
	/// <param name="structure">Структура динамического шаблона.</param>
	/// <param name="act">Действие, которое выполняется для каждого элемента (уровня) структуры.
	/// act.Param0 - Текущее значение позиции;
	/// act.Param1 - Текущий элемент структуры;
	/// act.Param2 - Сменить позицию;
	/// act.Param3 - Прервать выполнение итерации.
	/// Совет: Если нужно проитерировать только открывающие теги от нижнего к верхнему, можно использовать фильтрацию act.Param1.IsClosing == false.</param>
	/// <param name="fromPosition">Начальная позиция из которой начинается итерация. Если не указанно, принимает следующее значение:
	/// - structure.Position для направления итерации назад;
	/// - 0 для прямого направления итерации.</param>
	/// <param name="toPosition">Последняя позиция в которой заканчивается итерация. Если не указанно, принимает следующее значение:
	/// - 0 для направления итерации назад;
	/// - structure.Position для прямого направления итерации.</param>
	public static void IterateBackwards(this IDocumentStructure structure, Action<int, ITagParseInfo, Action<int>, Action> act, int? fromPosition = default, int? toPosition = default)
	{
		Iterate(structure, act, true, fromPosition, toPosition);
	}

	/// <summary>
	/// Выполняет итерацию по структуре динамического шаблона в соответствии с переданными параметрами.
	/// </summary>
	/// <param name="structure">Структура динамического шаблона.</param>
	/// <param name="act">Действие, которое выполняется для каждого элемента (уровня) структуры.
	/// act.Param0 - Текущее значение позиции;
	/// act.Param1 - Текущий элемент структуры;
	/// act.Param2 - Сменить позицию;
	/// act.Param3 - Прервать выполнение итерации.
	/// Совет: Если нужно проитерировать только открывающие теги от верхнего к нижнему, можно использовать фильтрацию act.Param1.IsClosing == false.</param>
	/// <param name="isBackwards">Выполнить итерацию в обратном направлении? Значение по умолчанию: false.</param>
	/// <param name="fromPosition">Начальная позиция из которой начинается итерация. Если не указанно, принимает следующее значение:
	/// - structure.Position для направления итерации назад;
	/// - 0 для прямого направления итерации.</param>
	/// <param name="toPosition">Последняя позиция в которой заканчивается итерация. Если не указанно, принимает следующее значение:
	/// - 0 для направления итерации назад;
	/// - structure.Position для прямого направления итерации.</param>
	private static void Iterate(this IDocumentStructure structure, Action<int, ITagParseInfo,
		Action<int>, Action> act, bool isBackwards, int? fromPosition = default, int? toPosition = default)
	{
		// Defaults: forward runs from 0 to Position, backwards runs from Position down to 0. Both
		// bounds are inclusive, so from 3 to 5 visits 3, 4 and 5.
		var start = fromPosition ?? (isBackwards ? structure.Position : 0);
		var end = toPosition ?? (isBackwards ? 0 : structure.Position);
		var criteria = isBackwards ? new Func<int, bool>(i => i >= end) : i => i <= end;
		var increment = isBackwards ? new Func<int, int>(i => i - 1) : i => i + 1;
		var terminate = false;

		for (var i = start; criteria(i); i = increment(i))
		{
			var parseInfo = structure[i];
			// The callback may set i through the third argument. The loop then still applies the
			// increment, so moving forward to n next visits n+1.
			act(i, parseInfo, next => i = next, () => terminate = true);
			if (terminate) break;
			// A tag declaring a Root scope is checked on its opening tag, and a closing tag is
			// checked through its pair. When entering such a scope from outside, i jumps to the
			// pair tag so the root's inner tags are skipped. For example, going forward with a
			// root opening at 4 and closing at 9, the next visited tag is 10. When leaving the
			// scope from inside, the iteration stops there.
			if ((parseInfo.IsClosing ? parseInfo.Pair.DeclaredScopes : parseInfo.DeclaredScopes).NullableAny(s => s.Type == ScopeType.Root))
			{
				// Forward on a closing tag, or backwards on an opening tag, means the walk started
				// inside the root, so it ends at the root boundary.
				if (isBackwards != parseInfo.IsClosing) break;
				i = parseInfo.Pair.Order;
			}
		}
	}
}
