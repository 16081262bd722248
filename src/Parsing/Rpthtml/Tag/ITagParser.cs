/*
 * Parses one tag asynchronously within the parse context, reading through the tag reader and
 * writing to the destination stream, with an optional callback for continuing the document parse.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
   public interface ITagParser
   {
      Task ParseAsync (HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination, DocumentParserCallback callback = null, CancellationToken cancellationToken = default);
   }
}
