using System;
using System.Collections.Generic;
using System.IO;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag;
using Briraria.Platform.PrintService.Template.Engine;
using Briraria.Platform.PrintService.Template.Page;
using Microsoft.Extensions.Logging;
using AsposePdf = Aspose.Pdf;
using AsposePdfText = Aspose.Pdf.Text;
using HeaderFooterType = Aspose.Words.HeaderFooterType;
using WordErrors = Briraria.Platform.PrintService.Localization.Errors;

namespace Briraria.Platform.PrintService.Converting.Aspose
{
    /// <summary>
    /// Конвертация HTML в PDF на основе библиотеки Aspose.Pdf (первый шаг конвертации в TIFF).
    /// Страницы, колонтитулы, нумерация и абсолютно позиционируемые элементы — по тем же правилам, что у документов
    /// Word в <see cref="AsposeConverter"/>.
    /// </summary>
    public static class AsposeToPdfConverter
    {
        /// <summary>
        /// Конвертировать HTML из <paramref name="source"/> в PDF в <paramref name="destination"/>
        /// с размерами, ориентацией, полями страницы и колонтитулами из <paramref name="arguments"/>.
        /// </summary>
        /// <param name="disableFontLicenseVerifications">Отключить проверку FontLicense.Restricted.</param>
        public static void Convert(Stream source, Stream destination, ConverterArguments arguments, bool disableFontLicenseVerifications, ILogger log)
        {
            // Размеры страницы и поля (с высотой колонтитулов) — как у разделов документа Word.
            var setup = AsposeConverter.GetPageSetup(arguments, out var headerParams, out var footerParams);
            var loadOptions = new AsposePdf::HtmlLoadOptions
            {
                PageInfo =
                {
                    Width = setup.Width,
                    Height = setup.Height,
                    IsLandscape = arguments.PageParameters.Orientation == PageOrientation.Landscape,
                    Margin = new AsposePdf::MarginInfo(setup.LeftMargin, setup.BottomMargin, setup.RightMargin, setup.TopMargin)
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

            // Страницы-разрывы элементов дают ключи следующих за ними страниц и удаляются.
            var iterationItemKeyByPageOrder = !arguments.FixedElements.IsList ? GetPageIterationItemKeys(document) : null;
            if (arguments.FixedElements.RunningTitles != null || arguments.FixedElements.AbsoluteElements != null)
            {
                // Число страниц берется после удаления страниц-разрывов.
                var pageCount = document.Pages.Count.ToString();
                var pageNumeration = arguments.PageParameters.Numeration ?? new NumerationParameters(1, 1);
                var pageNumber = pageNumeration.StartValue;
                var itemPages = AsposeConverter.GetItemPages(iterationItemKeyByPageOrder, document.Pages.Count);
                for (var i = 1; i <= document.Pages.Count; i++)
                {
                    var page = document.Pages[i];
                    var (itemKey, itemPageIndex, itemPageCount) = itemPages[i - 1];
                    // До стартовой страницы нумерации номер страницы стирается, с нее номер растет на 1.
                    AsposeConverter.WriteHeaderFooter(arguments, headerParams, footerParams, pageCount, pageNumber, i < pageNumeration.StartPage,
                        (type, prms, content) => WriteRunningTitle(page, type, prms, content,
                            type == HeaderFooterType.HeaderPrimary ? setup.HeaderDistance : setup.FooterDistance), itemKey);
                    // Абсолютно позиционируемые элементы - по тем же правилам и в тех же прямоугольниках, что в документе Word.
                    foreach (var (element, left, top, width, height, _) in AsposeConverter.GetPrintedAbsoluteElements(arguments, itemKey, itemPageIndex, i - 1, itemPageCount, document.Pages.Count))
                    {
                        page.Paragraphs.Add(new AsposePdf::FloatingBox((float)width, (float)height)
                        {
                            Left = left,
                            Top = top,
                            Paragraphs = { new AsposePdf::HtmlFragment(element.Content) }
                        });
                    }
                    if (i >= pageNumeration.StartPage)
                    {
                        pageNumber++;
                    }
                }
                log.LogTrace("Колонтитулы и абсолютно позиционируемые элементы страниц установлены.");
            }

            document.Save(destination);

            log.LogInformation("Завершена конвертация документа в PDF.");
        }

        /// <summary>
        /// Ключи элементов-итераторов по порядку оставшихся страниц; страницы-разрывы удаляются.
        /// Первая страница должна быть разрывом, иначе конвертация прерывается.
        /// </summary>
        private static List<string> GetPageIterationItemKeys(AsposePdf::Document document)
        {
            var keys = new List<string>();
            var pagesToDelete = new List<int> { 1 };
            var currentKey = GetItemBreakKey(document.Pages[1])
                ?? throw new InvalidOperationException(WordErrors.Converter_CantFindBreakPage);

            for (var i = 2; i <= document.Pages.Count; i++)
            {
                var key = GetItemBreakKey(document.Pages[i]);
                if (key is not null)
                {
                    currentKey = key;
                    pagesToDelete.Add(i);
                    continue;
                }
                keys.Add(currentKey);
            }

            document.Pages.Delete(pagesToDelete.ToArray());
            return keys;
        }

        /// <summary>
        /// Ключ элемента, если страница — разрыв: одна строка текста разрыва (как раздел из одного абзаца в документе Word).
        /// </summary>
        private static string? GetItemBreakKey(AsposePdf::Page page)
        {
            var absorber = new AsposePdfText::TextAbsorber();
            page.Accept(absorber);
            var text = absorber.Text.Trim();
            return text.Contains('\n') ? null : FixedElementTagParser.GetKeyValueFromItemBreakString(text);
        }

        /// <summary>
        /// Колонтитул — HTML-фрагмент в поле страницы на расстоянии <paramref name="distance"/> от ее края,
        /// с боковыми полями страницы и колонтитула.
        /// </summary>
        private static void WriteRunningTitle(AsposePdf::Page page, HeaderFooterType type, AsposeConverter.RTParams prms, string? content, double distance)
        {
            if (!prms.Visible)
            {
                return;
            }

            var isHeader = type == HeaderFooterType.HeaderPrimary;
            var pageMargin = page.PageInfo.Margin;
            var runningTitle = new AsposePdf::HeaderFooter
            {
                Margin = new AsposePdf::MarginInfo(
                    pageMargin.Left + AsposeHelper.CmToPt(prms.LeftMargin),
                    isHeader ? 0 : distance,
                    pageMargin.Right + AsposeHelper.CmToPt(prms.RightMargin),
                    isHeader ? distance : 0),
                // Как строка точной высоты в документе Word: содержимое не выходит за поле колонтитула.
                IsClipExtraContent = true
            };
            runningTitle.Paragraphs.Add(new AsposePdf::HtmlFragment(content ?? string.Empty));

            if (isHeader)
            {
                page.Header = runningTitle;
            }
            else
            {
                page.Footer = runningTitle;
            }
        }
    }
}
