/*
 * A parsed attribute's action: its injection order and output position, a flag for exclusive,
 * terminating execution, and the async delegate that writes for a tag to a stream.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
   public interface IParsedAttribute
   {
      InjectionOrder InjectionOrder { get; }

      OutputPosition Position { get; }

      bool ExecuteExclusiveAndTerminate { get; }

      Func<HtmlTag, IDocumentParseContext, Stream, CancellationToken, Task> Execute { get; }
   }
}
