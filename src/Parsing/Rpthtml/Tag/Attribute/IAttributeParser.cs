/*
 * Parses the attributes of tags it accepts: CanParse checks a tag, and ParseAsync returns the
 * parsed attributes, with an optional document parser callback.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
   public interface IAttributeParser
   {
      bool CanParse (HtmlTag tag);

      Task<IEnumerable<IParsedAttribute>> ParseAsync (HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, DocumentParserCallback callback = null, CancellationToken cancellationToken = default);
   }
}
