/*
 * A disposable character reader over a template. It exposes its encoding, position and line, and
 * reads one nullable char at a time or the remaining text asynchronously.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.IO
{
   public interface ITemplateReader: IDisposable
   {
      Encoding TemplateEncoding { get; }

      long Position { get; }
      
      long Line { get;  }
      
      char? Read();

      Task<string> ReadToEndAsync (CancellationToken cancellationToken = default);
   }
}
