/*
 * Carries an engine's result: output format, page parameters, rendered fixed elements, model type
 * and a named data dictionary.
 */
using System.Collections.Generic;
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Template.Engine
{
    public class PrintEngineOutput
    {
        public const string SingleRunningTitlesKey = "single";

        public string OutputFormat { get; init; }

        public PageParameters PageParameters { get; init; }

        public FixedDocElementsRendered FixedElements { get; init; }

        public string ModelType { get; init; }

        /// <summary>
        /// Getter-only, but the dictionary itself starts empty and callers can add to it.
        /// </summary>
        public Dictionary<string, object> Datas { get; } = new();

        public PrintEngineOutput(string extension, PageParameters parameters, string modelType,
            FixedDocElementsRendered fixedElements)
        {
            OutputFormat = extension;
            PageParameters = parameters;
            ModelType = modelType;
            FixedElements = fixedElements;
        }

        /// <summary>
        /// FixedElements and Datas are left out of this text.
        /// </summary>
        public override string ToString() => $"{{ {nameof(OutputFormat)}: {OutputFormat}; {nameof(PageParameters)}: {PageParameters}; {nameof(ModelType)}: {ModelType}; }}";
    }
}
