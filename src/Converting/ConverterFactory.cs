/*
 * Picks a converter for an input/output format pair from the injected converters, keeping only
 * those whose ConverterId appears in the Briraria:Print:ActiveConverters configuration array. The
 * constructor validates and filters once, and every later lookup scans the stored list in order,
 * so that list's order decides which converter wins when several match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Localization;
using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.PrintService.Converting
{
    /// <summary>
    /// Chooses a converter by input and output format among those enabled under
    /// Briraria:Print:ActiveConverters.
    /// </summary>
    public class ConverterFactory : IConverterFactory
    {
        /// <summary>
        /// Active converters sorted by descending total format count (inputs plus outputs).
        /// </summary>
        private readonly IReadOnlyList<IConverter> _converters;

        public ConverterFactory(IEnumerable<IConverter> converters, IConfiguration configuration)
        {
            // Get<string[]> returns null when the section is absent, which the next line turns
            // into an ArgumentNullException.
            var availableConverters = configuration.GetSection("Briraria:Print:ActiveConverters").Get<string[]>();
            ArgumentNullException.ThrowIfNull(availableConverters, nameof(availableConverters));
            ArgumentNullException.ThrowIfNull(converters, nameof(converters));
            // The duplicate check runs over all injected converters, including ones the
            // configuration leaves inactive.
            ThrowIfHasDuplicateId(converters);
            // The active-id check is case-sensitive, while format matching is not. The descending
            // sort puts broader converters first: one with 3 inputs and 2 outputs (5) precedes one
            // with 1 and 1 (2), so if both handle the requested pair, the first is returned. Ties
            // keep injection order because OrderByDescending is stable.
            _converters = converters
                .Where(cnv => availableConverters.Contains(cnv.ConverterId))
                .OrderByDescending(cnv => cnv.InputFormats.Count + cnv.OutputFormats.Count).ToList();
        }

        public bool TryGetConverter(string inputFormat, string outputFormat, out IConverter converter)
        {
            ThrowIfArgsNull(inputFormat, outputFormat);
            // The first match in sorted order is taken, so "PDF" and "pdf" are treated alike.
            converter = _converters.FirstOrDefault(c =>
                c.InputFormats.Contains(inputFormat, StringComparer.OrdinalIgnoreCase) &&
                c.OutputFormats.Contains(outputFormat, StringComparer.OrdinalIgnoreCase));
            return converter != null;
        }

        public IConverter GetConverter(string inputFormat, string outputFormat)
        {
            ThrowIfArgsNull(inputFormat, outputFormat);
            TryGetConverter(inputFormat, outputFormat, out var converter);
            // No match leads to NotSupportedException rather than null.
            return converter ?? throw new NotSupportedException(string.Format(Errors.HasNoMatchConverter, inputFormat, outputFormat));
        }

        private static void ThrowIfArgsNull(string inputFormat, string outputFormat)
        {
            // Blank or whitespace-only formats such as " " are rejected as ArgumentNullException,
            // like null.
            if (string.IsNullOrWhiteSpace(inputFormat))
                throw new ArgumentNullException(nameof(inputFormat));
            if (string.IsNullOrWhiteSpace(outputFormat))
                throw new ArgumentNullException(nameof(outputFormat));
        }

        private static void ThrowIfHasDuplicateId(IEnumerable<IConverter> converters)
        {
            // Grouping uses default string equality, so "A" and "a" do not count as duplicates.
            var duplicatesId = converters
                .GroupBy(x => x.ConverterId)
                .Where(x => x.Count() > 1);
            // The message lists each repeated id once, joined with ", ".
            if (duplicatesId.Any())
                throw new InvalidOperationException(string.Format(
                    Errors.HasDuplicateConvertersId,
                    string.Join(", ", duplicatesId.Select(el => el.Key))));
        }

        /// <summary>
        /// Returns the stored list itself, in lookup order.
        /// </summary>
        public IReadOnlyList<IConverter> GetActiveConverters() => _converters;
    }
}
