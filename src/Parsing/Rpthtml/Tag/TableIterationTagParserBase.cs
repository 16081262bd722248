/*
 * Base for the table iteration parsers, with a default check that accepts a table only while the
 * latest opened table in the structure is a table iterator; both derived parsers replace this
 * check with their own.
 */
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Extensions;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
	public abstract class TableIterationTagParserBase : TagParserBase
	{
		protected TableIterationTagParserBase(ITagParserExtendersFactory tagParserExtendersFactory, IEnumerable<IAttributeParser> attributeParsers = null) : base(tagParserExtendersFactory, attributeParsers)
		{
		}

		public override bool CanParse(HtmlTag tag, IDocumentParseContext context)
		{
			if (CanParse(tag))
			{
				// With no opened table, currentTag is null and the ?. comparison yields false.
				var currentTag = context.Structure.LastOrDefault(x => x.TagName == "table" && x.IsOpened);
				return currentTag?.IsTableIterator() == true;
			}
			return false;
		}
	}

}
