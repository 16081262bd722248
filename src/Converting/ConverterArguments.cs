using System;
using Briraria.Platform.PrintService.Template.Engine;
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Converting
{
    /// <summary>
    /// Holds one conversion request; every constructor argument must be non-null, otherwise
    /// ArgumentNullException is thrown.
    /// </summary>
    public class ConverterArguments
    {
        /// <summary>
        /// Путь к файлу, который нужно конвертировать.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Формат входного файла. См. также <see cref="BaseConvertManager.SupportedInputFormats"/> и <see cref="BaseConvertManager.IsSupportedInput(string?)"/>.
        /// </summary>
        public string InputFormat { get; }

        /// <summary>
        /// Формат выходного файла. См. также <see cref="BaseConvertManager.SupportedOutputFormats"/> и <see cref="BaseConvertManager.IsSupportedOutput(string?)"/>.
        /// </summary>
        public string OutputFormat { get; }

        /// <summary>
        /// Параметры-оболочки страницы.
        /// </summary>
        public PageParameters PageParameters { get; }

        /// <summary>
        /// Элементы фиксированного документа в плоском представлении.
        /// </summary>
        public FixedDocElementsRendered FixedElements { get; init; } = null!;

        /// <summary>
        /// Empty strings pass the null checks; format validation is left to the converter lookup,
        /// which rejects blank formats.
        /// </summary>
        public ConverterArguments(string fileName, string inputFormat, string outputFormat, PageParameters pageParameters, FixedDocElementsRendered fixedElements)
        {
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            InputFormat = inputFormat ?? throw new ArgumentNullException(nameof(inputFormat));
            OutputFormat = outputFormat ?? throw new ArgumentNullException(nameof(outputFormat));
            PageParameters = pageParameters ?? throw new ArgumentNullException(nameof(pageParameters));
            // Assigned here even though the property is init-only with a null-forgiving default,
            // so an object initializer could still replace it after the check.
            FixedElements = fixedElements ?? throw new ArgumentNullException(nameof(fixedElements));
        }


        /// <summary>
        /// FixedElements is left out of the text form.
        /// </summary>
        public override string ToString() => $"{{ {nameof(FileName)}: {FileName}; {nameof(InputFormat)}: {InputFormat}; {nameof(OutputFormat)}: {OutputFormat}; {nameof(PageParameters)}: {PageParameters}; }}";
    }
}
