using System.IO;
using Briraria.Platform.PrintService.Template.Page;
using Microsoft.Extensions.Logging;
using AsposePdf = Aspose.Pdf;

namespace Briraria.Platform.PrintService.Converting.Aspose
{
    /// <summary>
    /// Конвертация HTML в PDF на основе библиотеки Aspose.Pdf (первый шаг конвертации в TIFF).
    /// </summary>
    public static class AsposeToPdfConverter
    {
        /// <summary>
        /// Конвертировать HTML из <paramref name="source"/> в PDF в <paramref name="destination"/>
        /// с размерами, ориентацией и полями страницы из <paramref name="arguments"/>.
        /// </summary>
        /// <param name="disableFontLicenseVerifications">Отключить проверку FontLicense.Restricted.</param>
        public static void Convert(Stream source, Stream destination, ConverterArguments arguments, bool disableFontLicenseVerifications, ILogger log)
        {
            var pageParams = arguments.PageParameters;
            // Размеры страницы заданы в мм (после PageParameters.Validate), поля — в см.
            var margins = pageParams.Margins ?? new MarginSettings(0, 0, 0, 0);
            var loadOptions = new AsposePdf::HtmlLoadOptions
            {
                PageInfo =
                {
                    Width = AsposeHelper.MmToPt(pageParams.Size.Width.GetValueOrDefault()),
                    Height = AsposeHelper.MmToPt(pageParams.Size.Height.GetValueOrDefault()),
                    IsLandscape = pageParams.Orientation == PageOrientation.Landscape,
                    Margin = new AsposePdf::MarginInfo(
                        AsposeHelper.CmToPt(margins.Left),
                        AsposeHelper.CmToPt(margins.Bottom),
                        AsposeHelper.CmToPt(margins.Right),
                        AsposeHelper.CmToPt(margins.Top))
                }
            };

            var fixedHTML = AsposeHelper.TryCalculateCssFunction(source, log);
            using var fixedHtmlStream = new MemoryStream();
            AsposeHelper.WriteHtmlToStream(fixedHtmlStream, fixedHTML, log);

            log.LogTrace("Начинается конвертация в PDF...");
            using var document = new AsposePdf::Document(fixedHtmlStream, loadOptions)
            {
                DisableFontLicenseVerifications = disableFontLicenseVerifications
            };
            document.Save(destination);

            log.LogInformation("Завершена конвертация документа в PDF.");
        }
    }
}
