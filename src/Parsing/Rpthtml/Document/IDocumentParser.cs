/*
 * Single entry point for parsing. It reads a template through a template reader within a parse
 * context and writes the result to a destination stream asynchronously.
 */
using Briraria.Platform.PrintService.IO;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document
{
   public interface IDocumentParser
   {
      Task ParseAsync (IDocumentParseContext context, ITemplateReader source, Stream destination, CancellationToken canellationToken = default);
   }
}
