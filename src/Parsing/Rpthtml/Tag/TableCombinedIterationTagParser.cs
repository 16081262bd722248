/*
 * Handles a table that is both the root-data iterator and a briraria-data-bind-table-iterator. On
 * the opening tag it flags the structure entry, declares the root array, opens a RootEntity scope
 * holding one row variable, and writes a C# fragment that seeds that row. Every tag, opening or
 * closing, then goes through ApplyBindTagLogicAsync, and the stored flag lets the closing tag be
 * routed back here.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Extensions;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
	/// <summary>
	/// Parses a root-data table that also carries briraria-data-bind-table-iterator, combining root
	/// iteration with data binding.
	/// </summary>
	public class TableCombinedIterationTagParser : TableIterationTagParserBase
{
	/// <summary>
	/// Only the presence of this key in OutputAttributes matters; the stored value is default.
	/// </summary>
	public const string IsCombinedTableIterationFlag = "IsCombinedTableIterationFlag";

		public TableCombinedIterationTagParser(ITagParserExtendersFactory tagParserExtendersFactory, IEnumerable<IAttributeParser> attributeParsers = null) : base(tagParserExtendersFactory, attributeParsers)
	{
	}

		public static bool IsCombinedTableIteration(ITagParseInfo tagInfo)
		{
			// True only when tagInfo and its OutputAttributes are non-null and hold the flag, so a
			// null pair for an unmatched closing tag gives false.
			return tagInfo?.OutputAttributes?.ContainsKey(IsCombinedTableIterationFlag) == true;
		}

		public override bool CanParse(HtmlTag tag)
	{
		return tag.Name == "table";
	}

	public override bool CanParse(HtmlTag tag, IDocumentParseContext context)
	{
		// Since && binds tighter than ||, a table matches if it opens with the iterator attribute
		// and an id equal to RootModel.TagId, or if it is a closing tag whose paired opening entry
		// carries the combined flag.
		return CanParse(tag) && (
			   tag.Attributes.ContainsKey("briraria-data-bind-table-iterator")
			&& tag.Attributes.TryGetValue("id", out var brirariaTagIdInner)
			&& brirariaTagIdInner == context.RootModel.TagId
			||
			tag.IsClosing
			&& IsCombinedTableIteration(context.Structure.FindPair(tag.Name)));
	}

	protected override async Task ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination, DocumentParserCallback callback = null, CancellationToken cancellationToken = default)
	{
		var currentTag = context.Structure.Current;

		// IsOpened separates the opening tag from the closing one, so the declarations and
		// fragment below are produced once per table.
		if (currentTag.IsOpened)
		{
			// помечаем итератор, как главный итератор и объявляем переменные для работы с итерациями данных
			(currentTag.OutputAttributes ??= new Dictionary<string, object>()).Add(IsCombinedTableIterationFlag, default);

			// The array is declared before DeclareScope, and the row item after it inside the new
			// scope; a root named Order gives RootElements_Order and Order.
			var tagRootIterationVariables = context.Structure.DeclareArray(
				field: context.RootModel.DataTree,
				name: $"RootElements_{context.RootModel.Name}");

			// объявляем вложенный скоуп
			context.Structure.DeclareScope(ScopeType.RootEntity);
			// объявляем переменные для итерирования в табличном итераторе
			var tableIteratorCurrentRowVariables = context.Structure.DeclareArrayItem(
				field: context.RootModel.DataTree,
				name: context.RootModel.Name);

			// установка значений переменных для корневого итератора
			var codeBuilder = new RazorSyntaxBuilder(currentTag.Scope.Depth);
			ModelIterationTagParserBase.DeployRootIterationVariables(context, tagRootIterationVariables, codeBuilder);

			// These comments are emitted into the generated template for readers of the output.
			codeBuilder.LineBreak();
			codeBuilder.AppendComment("ВАЖНО!!!");
			codeBuilder.AppendComment("При комбинированном табличном итераторе (ITagParseInfo.OutputAttributes итератора содержит ключ IsCombinedTableIterationFlag)");
			codeBuilder.AppendComment("управление итерациями корневого итератора осуществляется в методе DataBindTableIteratorAttributeParser.GetCurrentIterationItemsAsync");

			// установка значений переменных для первой итерации в табличном итераторе
			codeBuilder.DeclareVar(tableIteratorCurrentRowVariables.Name, $"{tagRootIterationVariables.Name}?.FirstOrDefault()");
			// The row starts as the array's first element, or null when the array is null or empty
			// through ?.; DeployGetterSet then uses this tag's Order.
			tableIteratorCurrentRowVariables.DeployGetterSet(codeBuilder, currentTag.Order);
			codeBuilder.DeclareVar(tableIteratorCurrentRowVariables.IsNotEmptyFlagName, "false");

			codeBuilder.CloseCSharpFragment(true);

			// Written before the bind logic runs, so this preamble precedes whatever that logic
			// emits for the tag.
			await destination.WriteAsync(codeBuilder.ToString().ToReadOnlyMemoryBytes(), cancellationToken);
		}

		await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
	}
	}
}
