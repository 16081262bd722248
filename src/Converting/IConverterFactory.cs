/*
 * Finds converters by an input and output format pair, either with a Try method or directly, and
 * lists the active converters.
 */
using System.Collections.Generic;

namespace Briraria.Platform.PrintService.Converting
{
   public interface IConverterFactory
   {
      bool TryGetConverter(string inputFormat, string outputFormat, out IConverter converter);

      IConverter GetConverter(string inputFormat, string outputFormat);

      IReadOnlyList<IConverter> GetActiveConverters();
   }
}
