/*
 * Picks a print engine by template file extension from a fixed set of engines given at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Localization;

namespace Briraria.Platform.PrintService.Template.Engine
{
    public class PrintEngineFactory : IPrintEngineFactory
    {
        private readonly IReadOnlyList<IPrintEngine> _printEngines;

        /// <summary>
        /// The sequence is copied into a list once. A null sequence throws, and so do two engines
        /// with an equal extension under default string equality.
        /// </summary>
        public PrintEngineFactory(IEnumerable<IPrintEngine> printEngines)
        {
            _printEngines = printEngines?.ToList() ?? throw new ArgumentNullException(nameof(printEngines));
            if (_printEngines.GroupBy(p => p.TemplateFileExtension).Any(p => p.Count() > 1))
            {
                throw new InvalidOperationException(Errors.OnePrintEnginePerTemplateExtension);
            }
        }

        public bool TryGetPrintEngine(string templateExtension, out IPrintEngine printEngine)
        {
            // Null, empty or whitespace input throws ArgumentNullException, even through
            // GetPrintEngine.
            if (string.IsNullOrWhiteSpace(templateExtension))
            {
                throw new ArgumentNullException(nameof(templateExtension));
            }

            // The match ignores case, and SingleOrDefault throws if more than one engine matches
            // that way.
            printEngine = _printEngines
                .SingleOrDefault(p => p.TemplateFileExtension.Equals(templateExtension, StringComparison.OrdinalIgnoreCase));
            return printEngine != null;
        }

        public IPrintEngine GetPrintEngine(string templateExtension)
        {
            // The bool result is not used, because a null engine already shows that nothing
            // matched.
            TryGetPrintEngine(templateExtension, out var printEngine);
            if (printEngine == null)
            {
                throw new InvalidOperationException(string.Format(Errors.HasNoMatchPrintEngine, templateExtension));
            }

            return printEngine;
        }
    }
}
