/*
 * A format converter with an identifier and lists of the input and output formats it accepts. It
 * asynchronously converts a source stream into a destination stream using supplied arguments.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Converting
{
   public interface IConverter
   {
      string ConverterId { get; }

      IReadOnlyList<string> InputFormats { get; }

      IReadOnlyList<string> OutputFormats { get; }

      Task ConvertAsync(Stream source, Stream destination, ConverterArguments arguments, CancellationToken cancellationToken = default);
   }
}
