/*
 * Handles a table that iterates the root data without briraria-data-bind-table-iterator. On the
 * opening tag it flags the structure entry, parses the table iteration attributes, declares a
 * tabled root array and, in a new RootEntity scope, a row item. It then writes a C# fragment with
 * root and table-iterator variables. The flag lets the matching closing tag be routed back here,
 * and every tag ends in ApplyBindTagLogicAsync.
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
	/// Parses a table iterating over root data without data binding. Tables that carry
	/// briraria-data-bind-table-iterator go to the combined parser instead.
	/// </summary>
	public class TableIterationTagParser : TableIterationTagParserBase
{
	#region Помощники

		public const string IsRootTableIterationFlag = "IsRootTableIterationFlag";
		public const string IsCombinedTableIterationFlag = "IsCombinedTableIterationFlag";

		public TableIterationTagParser(ITagParserExtendersFactory tagParserExtendersFactory, IEnumerable<IAttributeParser> attributeParsers) : base(tagParserExtendersFactory, attributeParsers)
	{
	}

	public static bool IsRootTableIteration(ITagParseInfo tagInfo)
	{
		// False for a null tagInfo or null OutputAttributes, e.g. a closing tag with no recorded
		// pair.
		return tagInfo?.OutputAttributes?.ContainsKey(IsRootTableIterationFlag) == true;
	}
	#endregion

	public override bool CanParse(HtmlTag tag)
	{
		return tag.Name == "table";
	}

	public override bool CanParse(HtmlTag tag, IDocumentParseContext context)
	{
		// A table carrying the iterator attribute is never accepted here; otherwise it matches
		// when its id equals RootModel.TagId or when it closes an entry flagged
		// IsRootTableIterationFlag.
		return CanParse(tag) && !tag.Attributes.ContainsKey("briraria-data-bind-table-iterator") && (
			   tag.Attributes.TryGetValue("id", out var brirariaTagId)
			&& brirariaTagId == context.RootModel.TagId
			||
			tag.IsClosing
			&& IsRootTableIteration(context.Structure.FindPair(tag.Name)));
	}

	protected override async Task ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination, DocumentParserCallback callback = null, CancellationToken cancellationToken = default)
	{
		var currentTag = context.Structure.Current;

		// Only the opening tag declares variables and writes the fragment; the closing tag goes
		// straight to the bind logic.
		if (currentTag.IsOpened)
		{
			// The dictionary is created only when absent, keeping entries already stored on the
			// tag.
			currentTag.OutputAttributes ??= new Dictionary<string, object>();
			// помечаем итератор, как основной
			currentTag.OutputAttributes.Add(IsRootTableIterationFlag, default);
			// обработка атрибутов
			DataBindTableIteratorAttributeParser.ParseTableIterationAttributes(tag, context);
			// объявляем переменные
			var rootIterationVariables = context.Structure.DeclareTabledArray(
				field: context.RootModel.DataTree,
				name: $"RootElements_{context.RootModel.Name}");

			// объявляем вложенный скоуп
			context.Structure.DeclareScope(ScopeType.RootEntity);
			// объявляем переменные для итерирования в табличном итераторе
			context.Structure.DeclareArrayItem(
				field: context.RootModel.DataTree,
				name: context.RootModel.Name);

			// установка значений переменных для корневого итератора
			var codeBuilder = new RazorSyntaxBuilder(currentTag.Scope.Depth);
			
			// Root-iteration setup is shared with ModelIterationTagParserBase and written into the
			// same builder, so one fragment holds both parts.
			ModelIterationTagParserBase.DeployRootIterationVariables(context, rootIterationVariables, codeBuilder);

			// This runs after ParseTableIterationAttributes. If the entry is missing, the indexer
			// throws, and the unboxing cast accepts only a boxed int.
			int countOfItemsInRow = (int)currentTag.OutputAttributes["TableIteratorCountOfItemsInRowKey"];
			// The count goes with the tabled array into the emitted table-iterator variables.
			DataBindTableIteratorAttributeParser.DeployTableIteratorVariables(context, rootIterationVariables, codeBuilder, countOfItemsInRow);

			codeBuilder.CloseCSharpFragment(true);

			await destination.WriteAsync(codeBuilder.ToString().ToReadOnlyMemoryBytes(), cancellationToken);
		}

		// Reached for the closing tag too, which skips the declarations above.
		await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
	}
}
}
