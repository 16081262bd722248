/*
 * Callback a tag parser receives to continue parsing: parse context, tag reader, output stream,
 * and the name of the tag whose closing ends the parse.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document
{
   public delegate Task DocumentParserCallback (IDocumentParseContext context, HtmlTagReader tagReader, Stream destination, string parseUntilClosingOfTagName, CancellationToken cancellationToken = default);
}
