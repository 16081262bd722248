/*
 * Converts an HTML source into DOCX, DOC, ODT, XLSX or TIFF with the Aspose libraries.
 * ConvertAsync picks a path from the output extension. The Word path loads the HTML, sets page
 * size and margins on every section, and may split the document into one section per page. Each
 * section is then tied to an iterator item key, and that item's running titles (with page number
 * and count filled in) and absolutely positioned text boxes are written into it. XLSX loads the
 * same HTML into a workbook and sizes its sheets. TIFF first renders a PDF in memory and then
 * rasterizes it.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Loading;
using Aspose.Words.Tables;
using AngleSharp.Html.Dom;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Daemon.Interfaces;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.HTML.Enums;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag;
using Briraria.Platform.PrintService.Template.Engine;
using Briraria.Platform.PrintService.Template.Page;
using Briraria.Platform.Settings.PrintService;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AsposeCells = Aspose.Cells;
using AsposePdf = Aspose.Pdf;
using AsposePdfDevices = Aspose.Pdf.Devices;
using WordErrors = Briraria.Platform.PrintService.Localization.Errors;
using HeaderFooterType = Aspose.Words.HeaderFooterType;

namespace Briraria.Platform.PrintService.Converting.Aspose
{
	/// <summary>
	/// Конвертер на основе бибилиотек Aspose.
	/// </summary>
	public class AsposeConverter : IConverter
	{
        /// <summary>
        /// Идентификатор конвертера.
        /// </summary>
        public const string Id = "Aspose";
        /// <summary>
        /// Daemon host and settings service are used only on the TIFF path, to read the current
        /// daemon configuration.
        /// </summary>
        private readonly IDaemonHost _daemonHost;
        private readonly IAppSettingsService _appSettingsService;
		private readonly ILogger<AsposeConverter> _logger;

		/// <inheritdoc/>
		public string ConverterId { get => Id; }
        /// <inheritdoc/>
        public IReadOnlyList<string> InputFormats { get => new List<string>() { ".html" }; }
        /// <inheritdoc/>
        public IReadOnlyList<string> OutputFormats { get => new List<string>() { ".docx", ".doc", ".odt", ".xlsx", ".tiff" }; }

        /// <summary>
        /// Форматы конвертации, обрабатываемые библиотекой Aspose.Words.
        /// </summary>
        public static readonly string[] DocxFormats = new string[] { ".docx", ".doc", ".odt" };

		/// <summary>
		/// Конструктор.
		/// </summary>
		public AsposeConverter(IDaemonHost daemonHost, IAppSettingsService appSettingsService, ILogger<AsposeConverter> logger)
		{
            // Each dependency is required; a null argument fails construction at once.
            _daemonHost = daemonHost ?? throw new ArgumentNullException(nameof(daemonHost));
            _appSettingsService = appSettingsService ?? throw new ArgumentNullException(nameof(appSettingsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Licenses for Words, Cells and Pdf are applied on every construction, before any
            // conversion can run.
            ThirdParty.AsposeLicense.SetAsposeLicense.WordsLicense();
            ThirdParty.AsposeLicense.SetAsposeLicense.CellsLicense();
            ThirdParty.AsposeLicense.SetAsposeLicense.PdfLicense();
        }

        /// <inheritdoc/>
        public async Task ConvertAsync(Stream source, Stream destination, ConverterArguments arguments, CancellationToken cancellationToken = default)
        {
			_logger.LogInformation("Начинается конвертация из {inputFormat} в {outputFormat}...", arguments.InputFormat, arguments.OutputFormat);
			_logger.LogTrace("Детальные параметры конвертации: {arguments}.", arguments);
			arguments.PageParameters.Validate();

            // The leading dot is dropped and case ignored, so ".XLSX" and ".xlsx" both map to
            // "xlsx". Any extension other than xlsx or tiff, including unlisted ones, goes to the
            // Word path.
            switch (arguments.OutputFormat.Substring(1, arguments.OutputFormat.Length - 1).ToLowerInvariant())
            {
				case "xlsx":
                    ConvertToXlsx(source, destination, arguments);
					break;
                case "tiff":
					// The daemon configuration is fetched only for TIFF, because only the PDF step
					// uses its font license flag.
					var daemonConfig = await PrintDaemonConfigurationHelper.GetDaemonCurrentCfgAsync(_daemonHost, _appSettingsService, cancellationToken);
					ConvertToTiff(source, destination, arguments, daemonConfig.DisableFontLicenseVerifications);
					break;
				default:
					ConvertToWordFormat(source, destination, arguments);
                    break;
			}
		}

		/// <summary>
		/// The HTML is preprocessed (CSS functions evaluated), written to a memory stream and
		/// loaded as a Word document. Pages are then configured, stray text and table widths
		/// corrected, document properties set, and the result saved in the format chosen by the
		/// arguments.
		/// </summary>
		private void ConvertToWordFormat(Stream source, Stream destination, ConverterArguments arguments)
		{
			var loadOptions = new HtmlLoadOptions
			{
				LoadFormat = Word.AsposeWordsHelper.GetLoadFormat(arguments),
				Encoding = System.Text.Encoding.UTF8,
				LanguagePreferences =
				{
					DefaultEditingLanguage = EditingLanguage.Russian
				}
			};
			_logger.LogTrace("Установлены язык и кодировка, начинается конвертация...");

            var fixedHTML = AsposeHelper.TryCalculateCssFunction(source, _logger);

            using var fixedHtmlStream = new MemoryStream();
            AsposeHelper.WriteHtmlToStream(fixedHtmlStream, fixedHTML, _logger);

            var doc = new Document(fixedHtmlStream, loadOptions);

			// ConfigurePages can return a new document built from per-page extracts, so the result
			// must be reassigned. Every later step works on that document.
			doc = ConfigurePages(arguments, doc);
            // Удаление лишних \r в сгенерированных документах
            Word.AsposeWordsHelper.RemoveWrongHtmlText(doc, _logger);

            // Widths are corrected after page configuration, so they apply to the document that is
            // actually saved.
            CorrectTableColumnWidths(doc);

            doc.BuiltInDocumentProperties.Author = AsposeHelper.BrirariaAuthorName;
			doc.BuiltInDocumentProperties.Company = AsposeHelper.BrirariaAuthorFullName;
			doc.BuiltInDocumentProperties.Title = arguments.FileName;
			doc.BuiltInDocumentProperties.Subject = arguments.FileName;
			_logger.LogTrace("Параметры документа установлены.");

			doc.Save(destination, Word.AsposeWordsHelper.GetSaveFormat(arguments));

			_logger.LogInformation("Завершена конвертация документа.");
        }

		/// <summary>
		/// The XPath "//Table" selects every table, nested ones included. Tables with a single row
		/// have nothing to align and are skipped.
		/// </summary>
		private void CorrectTableColumnWidths(Document doc)
		{
			_logger.LogTrace("Корректировка размеров ячеек таблиц...");
			foreach (var table in doc.SelectNodes("//Table").OfType<Table>().Where(t => t.Rows.Count > 1))
			{
				var firstRow = (Row)table.Rows.First();

				for (var i = 0; i < firstRow.Cells.Count; i++)
				{
					// Only the first row's point widths are copied down. Percent or automatic
					// widths leave the column untouched.
					var firstRowWidth = firstRow.Cells[i].CellFormat.PreferredWidth;

					if (firstRowWidth.Type == PreferredWidthType.Points)
					{
						foreach (var row in table.Rows.Skip(1).OfType<Row>())
						{
							// A later row with fewer cells yields null here and is skipped, so
							// ragged rows keep their own widths.
							var cell = row.Cells[i];

							if (cell is not null)
							{
								cell.CellFormat.PreferredWidth = PreferredWidth.FromPoints(firstRowWidth.Value);
							}
						}
					}
				}
			}
			_logger.LogTrace("Размеры ячеек таблиц скорректированы.");
		}

		private Document ConfigurePages(ConverterArguments arguments, Document doc)
		{
			// Page size, margins and header/footer distances are applied to every section first,
			// so sections created by splitting inherit them.
			SetSectionSettings(doc, arguments, out var headerParams, out var footerParams);
			var (headerHasNumOrCnt, footerHasNumOrCnt) = HasPageNumberOrCount(arguments);
			// The document is split into one section per page when absolute elements exist, when
			// running titles are used outside list mode, or when a header or footer holds page
			// markers. Splitting lets each page carry its own header, footer and boxes.
			if ((arguments.FixedElements.AbsoluteElements != null || (!arguments.FixedElements.IsList && arguments.FixedElements.RunningTitles != null)) || headerHasNumOrCnt || footerHasNumOrCnt)
			{
				doc = SplitSectionsToPages(doc);
			}

			// Outside list mode, each remaining section gets the key of the iterator item it
			// belongs to, and the marker sections are removed. In list mode the list stays null
			// and every page is treated as one item.
			List<string>? iterationItemKeyBySectionOrder = !arguments.FixedElements.IsList ? GetSectionIterationItemKeys(doc) : null;
			// Without running titles or absolute elements, the page setup and split are all that
			// is needed.
			if (arguments.FixedElements == null || (arguments.FixedElements.RunningTitles == null && arguments.FixedElements.AbsoluteElements == null))
			{
				return doc;
			}

			var docBuilder = new DocumentBuilder(doc);
			// The page count is read after marker sections were removed, so $PAGECOUNT$ counts
			// only real pages.
			var pageCount = doc.PageCount.ToString();
			var pageNumeration = arguments.PageParameters?.Numeration ?? new NumerationParameters(1, 1);
			var pageNumber = pageNumeration.StartValue;
			var itemPages = GetItemPages(iterationItemKeyBySectionOrder, doc.PageCount);
			for (var i = 0; i < doc.Sections.Count; i++)
			{
				var (itemKey, itemSectionIndex, itemTotalSections) = itemPages[i];
				docBuilder.MoveToSection(i);

				// Pages before StartPage get an empty page number. For example, with StartPage 3
				// and StartValue 1, sections 1 and 2 show no number, section 3 shows 1 and section
				// 4 shows 2.
				WriteHeaderFooter(arguments, headerParams, footerParams, pageCount, pageNumber, i + 1 < pageNumeration.StartPage, (type, prms, content) => WriteRunningTitle(docBuilder, arguments, type, prms, content), itemKey);

				// Добавление абсолютно позиционируемых элементов
				TryInsertAbsolutePositionedElements(docBuilder, arguments, itemKey, itemSectionIndex, i, itemTotalSections, doc.PageCount, _logger);

				// The counter starts advancing only once StartPage is reached, so hidden pages do
				// not consume numbers.
				if ((i + 1) >= pageNumeration.StartPage)
				{
					pageNumber++;
				}
			}

			return doc;
		}

		/// <summary>
		/// Есть ли в колонтитулах маркеры номера страницы ($PAGENUMBER$) и числа страниц ($PAGECOUNT$).
		/// </summary>
		internal static (bool Header, bool Footer) HasPageNumberOrCount(ConverterArguments arguments)
		{
			// Only the first running title is inspected. Its markers decide substitution for the
			// headers and footers of every item.
			var firstRT = arguments.FixedElements.RunningTitles?.Values.FirstOrDefault();
			var headerHasNumOrCnt = firstRT?.Header != null && (firstRT.Value.Header!.Contains("$PAGENUMBER$") || firstRT.Value.Header!.Contains("$PAGECOUNT$"));
			var footerHasNumOrCnt = firstRT?.Footer != null && (firstRT.Value.Footer!.Contains("$PAGENUMBER$") || firstRT.Value.Footer!.Contains("$PAGECOUNT$"));
			return (headerHasNumOrCnt, footerHasNumOrCnt);
		}

		/// <summary>
		/// Передает в <paramref name="act"/> верхний и нижний колонтитулы элемента <paramref name="itemKey"/>
		/// с подставленными номером страницы и числом страниц.
		/// </summary>
		internal static void WriteHeaderFooter(ConverterArguments arguments, RTParams headerParams, RTParams footerParams, string pageCount, int pageNumber, bool deleteNumber, Action<HeaderFooterType, RTParams, string?> act, string? itemKey = null)
		{
			// Nothing is written when there are no running titles or no item key.
			if (arguments.FixedElements.RunningTitles == null || itemKey == null)
			{
				return;
			}

			// A key with no matching running title is an error rather than a silent skip.
			if (!arguments.FixedElements.RunningTitles.TryGetValue(itemKey, out var rt))
			{
				throw new InvalidOperationException(string.Format(WordErrors.Converter_CantFindRunningTitleWithId, itemKey));
			}

			var header = rt.Header;
			var footer = rt.Footer;

			// $PAGECOUNT$ is always filled in when substitution applies. $PAGENUMBER$ becomes
			// empty when del is set. Null or empty content is passed through unchanged.
			static string? ReplaceNumAndCntWithValue(bool hasNumOrCnt, string? content, bool del, int num, string cnt)
				=> hasNumOrCnt && !string.IsNullOrEmpty(content)
						? content.Replace("$PAGENUMBER$", del ? string.Empty : num.ToString()).Replace("$PAGECOUNT$", cnt)
						: content;

			var (headerHasNumOrCnt, footerHasNumOrCnt) = HasPageNumberOrCount(arguments);
			header = ReplaceNumAndCntWithValue(headerHasNumOrCnt, header, deleteNumber, pageNumber, pageCount);
			footer = ReplaceNumAndCntWithValue(footerHasNumOrCnt, footer, deleteNumber, pageNumber, pageCount);

			// The header is always handed over before the footer, and both go to the primary
			// header/footer of the builder's current section.
			act(HeaderFooterType.HeaderPrimary, headerParams, header);
			act(HeaderFooterType.FooterPrimary, footerParams, footer);
		}

		/// <summary>
		/// Every section receives a custom paper size with the same dimensions, orientation and
		/// margins. Header and footer distances are set only when the matching running title is
		/// visible.
		/// </summary>
		private static void SetSectionSettings(Document doc, ConverterArguments arguments, out RTParams headerParams, out RTParams footerParams)
		{
			var (height, width, topMargin, rightMargin, bottomMargin, leftMargin, headerDistance, footerDistance) = GetPageSetup(arguments, out headerParams, out footerParams);
			var orientation = arguments.PageParameters.Orientation == PageOrientation.Landscape ? Orientation.Landscape : Orientation.Portrait;

			foreach (var section in doc.Sections.Cast<Section>())
			{
				var settings = section.PageSetup;

				settings.PaperSize = PaperSize.Custom;
				settings.PageHeight = height;
				settings.PageWidth = width;
				settings.Orientation = orientation;
				settings.TopMargin = topMargin;
				settings.RightMargin = rightMargin;
				settings.BottomMargin = bottomMargin;
				settings.LeftMargin = leftMargin;

				if (headerParams.Visible)
				{
					section.PageSetup.HeaderDistance = headerDistance;
				}

				if (footerParams.Visible)
				{
					section.PageSetup.FooterDistance = footerDistance;
				}
			}
		}

		/// <summary>
		/// Размеры страницы, поля и расстояния до колонтитулов (в пунктах) и параметры колонтитулов.
		/// </summary>
		internal static (double Height, double Width, double TopMargin, double RightMargin, double BottomMargin, double LeftMargin, double HeaderDistance, double FooterDistance) GetPageSetup(ConverterArguments arguments, out RTParams headerParams, out RTParams footerParams)
		{
			var pageParams = arguments.PageParameters;
			var headerSource = pageParams.FixedElements?.Header;
			// Visibility depends on the first running title with non-blank header text. If every
			// item leaves it blank, the header counts as hidden even when enabled in the page
			// parameters.
			var headerContent = arguments.FixedElements.RunningTitles?.Values.FirstOrDefault(rtv => !string.IsNullOrWhiteSpace(rtv.Header)).Header;
			headerParams = GetRTParameters(headerSource, headerContent);
			var footerSource = pageParams.FixedElements?.Footer;
			var footerContent = arguments.FixedElements.RunningTitles?.Values.FirstOrDefault(rtv => !string.IsNullOrWhiteSpace(rtv.Footer)).Footer;
			footerParams = GetRTParameters(footerSource, footerContent);

			// Установка размеров страницы
			var pageHeight = pageParams.Size.Height;
			var pageWidth = pageParams.Size.Width;
			// Page height and width must be present in millimetres; a missing value throws here.
			var height = AsposeHelper.MmToPt(pageHeight!.Value);
			var width = AsposeHelper.MmToPt(pageWidth!.Value);

			// Установка полей страницы
			var marginTop = AsposeHelper.CmToPt(pageParams.Margins?.Top ?? 0);
			// A visible header enlarges the top margin by its height so the body starts below it.
			// For example, a 1 cm margin and a 1.5 cm header give CmToPt(1) + CmToPt(1.5).
			var topMargin = marginTop + (headerParams.Visible ? AsposeHelper.CmToPt(pageParams.FixedElements.Header?.Height ?? 0) : 0);
			var rightMargin = AsposeHelper.CmToPt(pageParams.Margins?.Right ?? 0);
			var marginBottom = AsposeHelper.CmToPt(pageParams.Margins?.Bottom ?? 0);
			var bottomMargin = marginBottom + (footerParams.Visible ? AsposeHelper.CmToPt(pageParams.FixedElements.Footer?.Height ?? 0) : 0);
			var leftMargin = AsposeHelper.CmToPt(pageParams.Margins?.Left ?? 0);

			// The header distance adds the header's own top margin to the page top margin. For
			// example, 0.5 cm + 1 cm gives CmToPt(1.5). The footer uses the bottom margins the
			// same way.
			var headerDistance = headerParams.Visible ? AsposeHelper.CmToPt((pageParams.FixedElements.Header!.Margins?.Top ?? 0) + (pageParams.Margins?.Top ?? 0)) : 0;
			var footerDistance = footerParams.Visible ? AsposeHelper.CmToPt((pageParams.FixedElements.Footer!.Margins?.Bottom ?? 0) + (pageParams.Margins?.Bottom ?? 0)) : 0;
			return (height, width, topMargin, rightMargin, bottomMargin, leftMargin, headerDistance, footerDistance);
		}

		/// <summary>
		/// Height is stored in points, while LeftMargin and RightMargin stay in centimetres.
		/// WriteRunningTitle converts them itself.
		/// </summary>
		internal class RTParams
		{
			public RTParams(bool visible, double height, double leftMargin, double rightMargin)
			{
				Visible = visible;
				Height = height;
				LeftMargin = leftMargin;
				RightMargin = rightMargin;
			}

			public bool Visible { get; }
			public double Height { get; }
			public double LeftMargin { get; }
			public double RightMargin { get; }
		}

		/// <summary>
		/// A running title counts as visible only if its parameters exist, are enabled and the
		/// content is non-blank. Otherwise an all-zero hidden value is returned.
		/// </summary>
		private static RTParams GetRTParameters(RunningTitleParameters source, string? content)
		{
			if (source is null || !source.Visible || string.IsNullOrWhiteSpace(content))
			{
				return new RTParams(false, 0, 0, 0);
			}

			// The usable height is the block height minus its top and bottom margins. For example,
			// 2 − 0.3 − 0.2 = 1.5 cm, then converted to points.
			var heightCm = source.Height.GetValueOrDefault() - (source.Margins?.Top ?? 0) - (source.Margins?.Bottom ?? 0);
			var height = AsposeHelper.CmToPt(heightCm);
			var rightMargin = source.Margins?.Right ?? 0;
			var leftMargin = source.Margins?.Left ?? 0;
			return new RTParams(true, height, leftMargin, rightMargin);
		}


		/// <summary>
		/// The new document's default section is removed so the result holds only the appended
		/// pages. Each page is extracted and appended with its source formatting, giving a document
		/// with one section per page.
		/// </summary>
		private static Document SplitSectionsToPages(Document doc)
		{
			var splittedDoc = new Document();
			splittedDoc.RemoveAllChildren();
			for (var i = 0; i < doc.PageCount; i++)
			{
				var pageDoc = doc.ExtractPages(i, 1);
				splittedDoc.AppendDocument(pageDoc, ImportFormatMode.KeepSourceFormatting);
			}

			return splittedDoc;
		}

		/// <summary>
		/// The first section must hold an item-break marker; otherwise it throws. Later sections of
		/// at most one paragraph whose text parses as a marker switch the current key and are
		/// removed. Every other section gets the current key. For example, sections [mark A, p1,
		/// p2, mark B, p3] give keys [A, A, B].
		/// </summary>
		private static List<string> GetSectionIterationItemKeys(Document doc)
		{
			var keys = new List<string>();

			var sectionsToDelete = new List<Section>();
			// Использование ключа для вставки значений сквозных заголовков по ключам итератора
			var firstSection = doc.Sections[0];
			sectionsToDelete.Add(firstSection);
			// Form-feed characters are trimmed so the page-break text around a marker does not
			// stop it from parsing.
			var currentKey = FixedElementTagParser.GetKeyValueFromItemBreakString(firstSection.GetText().Trim('\f'))
				?? throw new InvalidOperationException(WordErrors.Converter_CantFindBreakPage);

			for (var i = 1; i < doc.Sections.Count; i++)
			{
				Section section = doc.Sections[i]!;
				if (section.FirstChild is Body body && body.Paragraphs.Count <= 1)
				{
					var key = FixedElementTagParser.GetKeyValueFromItemBreakString(body.FirstParagraph.GetText().Trim('\f'));
					if (key is not null)
					{
						currentKey = key;
						sectionsToDelete.Add(section);
						continue;
					}
				}
				keys.Add(currentKey);
			}

			// Marker sections are removed only after the loop, so indexing stays stable while
			// scanning.
			foreach (var sectionToDelete in sectionsToDelete)
			{
				sectionToDelete.Remove();
			}

			return keys;
		}

		/// <summary>
		/// The content is written into a single-cell, borderless table whose row height is fixed to
		/// the running title height. The text therefore cannot push the body down.
		/// </summary>
		private static void WriteRunningTitle(DocumentBuilder docBuilder, ConverterArguments args, HeaderFooterType type, RTParams prms, string? content)
		{
			if (!prms.Visible)
			{
				return;
			}

			// Позиционирование и настройка таблицы в верхнем колонтитуле/нижнем колонтитуле
			docBuilder.MoveToHeaderFooter(type);
			var currentTable = docBuilder.StartTable();
			docBuilder.InsertCell();
			currentTable.Alignment = TableAlignment.Left;
			currentTable.LeftIndent = AsposeHelper.CmToPt(prms.LeftMargin);
			currentTable.ClearBorders();

			// The page width in millimetres comes from Width for portrait and Height otherwise. It
			// is divided by 10 to get centimetres. For example, 210 mm with page margins of 2 and
			// 1 cm and title margins of 0.5 cm each gives a 17 cm table.
			var pageWidthMm = args.PageParameters.Orientation is PageOrientation.Portrait
				? args.PageParameters.Size.Width.Value
				: args.PageParameters.Size.Height.Value;
			currentTable.PreferredWidth = PreferredWidth.FromPoints(AsposeHelper.CmToPt(pageWidthMm / 10d
				 - (args.PageParameters.Margins?.Left ?? 0)
				 - (args.PageParameters.Margins?.Right ?? 0)
				 - prms.LeftMargin
				 - prms.RightMargin));

			var rowFormat = docBuilder.RowFormat;
			rowFormat.Height = prms.Height;
			rowFormat.HeightRule = HeightRule.Exactly;

			// Вставка содержимого колонтитула
			docBuilder.InsertHtml(content, false);

			docBuilder.EndRow();
			docBuilder.EndTable();

			// После конца таблицы существует возможность, что содержимое выйдет за ее границы (и границы выделенного промежутка в колонтитуле)
			// Из-за этого могут возникнуть проблемы с печатью документов
			// Чтобы этого не произошло, в конце таблицы записывается граничный элемент (точка)
			// Она будет удалена позже
			docBuilder.Write(".");
			// The story's first child is taken as the table just built. The last paragraph in its
			// cell, left after the inserted HTML, is then removed.
			var currentTableBody = (Table?)docBuilder.CurrentStory!.FirstChild;
			currentTableBody!.FirstRow.FirstCell.LastParagraph.Remove();

			// The trailing paragraph holding the marker dot is shrunk to 1 pt with near-zero line
			// spacing and coloured like the page, so it takes almost no space and is not visible.
			var paragraph = docBuilder.CurrentStory!.LastParagraph;
			paragraph.ParagraphFormat.LineSpacing = 0.1;
			foreach (var run in paragraph.Runs.Cast<Run>())
			{
				run.Font.Size = 1;
				run.Font.Color = docBuilder.Document.PageColor;
			}
		}

		/// <summary>
		/// Страницы (разделы) по порядку: ключ элемента-итератора, индекс страницы в элементе (с 0) и число
		/// страниц элемента. Без ключей (список) все страницы - одного элемента "single".
		/// </summary>
		internal static List<(string Key, int ItemIndex, int ItemCount)> GetItemPages(List<string>? itemKeyByPageOrder, int pageCount)
		{
			var keys = itemKeyByPageOrder ?? Enumerable.Repeat(FixedDocElementsRendered.SingleItemKey, pageCount).ToList();
			// Each entry records the key, the position relative to that key's first occurrence,
			// and how many pages carry the key. For example, [A, A, B, B, B] gives (A,0,2),
			// (A,1,2), (B,0,3), (B,1,3), (B,2,3).
			return keys.Select((key, i) => (key, i - keys.IndexOf(key), keys.Count(k => k == key))).ToList();
		}

		/// <summary>
		/// Видимые абсолютно позиционируемые элементы элемента-итератора <paramref name="itemKey"/>, которые
		/// печатаются на странице, с их прямоугольником в пунктах от краев страницы и толщиной границы.
		/// </summary>
		internal static IEnumerable<(AbsolutePositionedElementRendered Element, double Left, double Top, double Width, double Height, double Border)> GetPrintedAbsoluteElements(
			ConverterArguments arguments, string? itemKey, int itemSectionIndex, int globalSectionIndex, int itemTotalSections, int globalTotalSections)
		{
			var absolutePositionedElements = arguments.FixedElements.AbsoluteElements;
			// With no absolute elements the sequence is empty.
			if (!absolutePositionedElements.NullableAny())
			{
				yield break;
			}

			foreach (var element in absolutePositionedElements![itemKey!])
			{
				// PrintsOn receives 1-based page numbers, both within the whole document and
				// within the item.
				if (!element.IsVisible || !element.PrintsOn(globalSectionIndex + 1, globalTotalSections, itemSectionIndex + 1, itemTotalSections))
				{
					continue;
				}

				var displayBorder = element.BorderStyle is not (BorderStyle.None or BorderStyle.Hidden);
				// В Word объект Shape позиционируется по его внешним краям, включая границу
				var borderOffsetSingle = 0d;
				double borderOffsetTotal = 0; // Смещение, вызванное границами (сверху-снизу, слева-справа)
				if (displayBorder)
				{
					// A visible border defaults to 0.1 cm when no thickness is given.
					borderOffsetSingle = AsposeHelper.CmToPt(element.BorderThickness ?? 0.1);
					borderOffsetTotal = borderOffsetSingle * 2; // Граница справа и слева, сверху и снизу
				}

				// The box moves inward by one border width and shrinks by two. For example, left 2
				// cm, width 5 cm and border 0.1 cm give CmToPt(2) + CmToPt(0.1) and CmToPt(5) −
				// 2·CmToPt(0.1).
				yield return (element, AsposeHelper.CmToPt(element.MarginLeft) + borderOffsetSingle, AsposeHelper.CmToPt(element.MarginTop) + borderOffsetSingle,
					AsposeHelper.CmToPt(element.Width) - borderOffsetTotal, AsposeHelper.CmToPt(element.Height) - borderOffsetTotal, borderOffsetSingle);
			}
		}

		/// <summary>
		/// The position and size values arrive in points from GetPrintedAbsoluteElements. Each
		/// element becomes a text box anchored to the left and top margins, with no text wrapping.
		/// </summary>
		private static void TryInsertAbsolutePositionedElements(DocumentBuilder docBuilder, ConverterArguments arguments, string? itemKey, int itemSectionIndex, int globalSectionIndex, int itemTotalSections, int globalTotalSections, ILogger logger)
		{
			foreach (var (element, marginLeftMm, marginTopMm, widthMm, heightMm, borderOffsetSingle) in
			         GetPrintedAbsoluteElements(arguments, itemKey, itemSectionIndex, globalSectionIndex, itemTotalSections, globalTotalSections))
			{
				// The builder is moved back to the section for each element, because the previous
				// iteration left it inside a text box.
				docBuilder.MoveToSection(globalSectionIndex);

				var displayBorder = element.BorderStyle is not (BorderStyle.None or BorderStyle.Hidden);
				// Only positive padding counts, reduced by the border width. For example, 0.3 cm
				// padding with a 0.1 cm border gives CmToPt(0.3) − CmToPt(0.1). Null or zero
				// padding gives 0.
				double GetBoxMargin(double? margin) => margin is > 0 ? AsposeHelper.CmToPt(margin.Value) - borderOffsetSingle : 0;

				var shape = docBuilder.InsertShape(ShapeType.TextBox, RelativeHorizontalPosition.LeftMargin, marginLeftMm,
					RelativeVerticalPosition.TopMargin, marginTopMm,
					widthMm, heightMm, WrapType.None);

				shape.TextBox.InternalMarginTop = GetBoxMargin(element.Padding?.Top);
				shape.TextBox.InternalMarginRight = GetBoxMargin(element.Padding?.Right);
				shape.TextBox.InternalMarginBottom = GetBoxMargin(element.Padding?.Bottom);
				shape.TextBox.InternalMarginLeft = GetBoxMargin(element.Padding?.Left);

				if (displayBorder)
				{
					shape.Stroked = true;
					shape.StrokeWeight = borderOffsetSingle;
					shape.StrokeColor = AsposeHelper.FromSKColor(element.BorderColor ?? SKColors.Black)!.Value;
					// Dotted and dashed styles map directly. Every other visible style is drawn
					// solid, and Double additionally switches to a double line.
					shape.Stroke.DashStyle = element.BorderStyle switch
					{
						BorderStyle.Dotted => DashStyle.Dot,
						BorderStyle.Dashed => DashStyle.Dash,
						_ => DashStyle.Solid,
					};
					if (element.BorderStyle == BorderStyle.Double)
					{
						shape.Stroke.LineStyle = ShapeLineStyle.Double;
					}
				}
				else
				{
					shape.Stroked = false;
				}

				// Fill is set only for a real background colour; otherwise the shape keeps its
				// default fill.
				if (element.BackgroundColor is not null && element.BackgroundColor != SKColors.Empty)
				{
					shape.FillColor = AsposeHelper.FromSKColor(element.BackgroundColor)!.Value;
				}

				// The HTML content goes into the shape's first paragraph, inside the text box.
				docBuilder.MoveTo(shape.FirstParagraph);
				docBuilder.InsertHtml(element.Content);

				logger.LogTrace("В документ вставлен блок с абсолютным позиционированием: отступ слева {leftMargin}; отступ сверху {topMargin}; ширина {width}; высота {height}.", element.MarginLeft, element.MarginTop, element.Width, element.Height);
			}
		}

		private void ConvertToXlsx(Stream source, Stream destination, ConverterArguments arguments)
		{
			var loadOptions = new AsposeCells::LoadOptions
			{
				LanguageCode = AsposeCells::CountryCode.Russia
			};

			var fixedHTML = AsposeHelper.TryCalculateCssFunction(source, _logger);

            using var fixedHtmlStream = new MemoryStream();
            AsposeHelper.WriteHtmlToStream(fixedHtmlStream, fixedHTML, _logger);

            _logger.LogTrace("Начинается конвертация...");
			var workbook = new AsposeCells::Workbook(fixedHtmlStream, loadOptions);

            // Установка размеров страницы
            var pageSize = arguments.PageParameters?.Size ?? (PageSize)PageFormat.A4;
			// Without page parameters A4 is used. A missing height or width falls back to 210 ×
			// 297 mm on its own.
			PageSize defaultPageSize = new(210, 297);
			var height = pageSize.Height != null ? MillimeterToInches(pageSize.Height.Value) : MillimeterToInches(defaultPageSize.Height!.Value);
			var width = pageSize.Width != null ? MillimeterToInches(pageSize.Width.Value) : MillimeterToInches(defaultPageSize.Width!.Value);

			AsposeCells::Style style = new AsposeCells::CellsFactory().CreateStyle();
			style.IsTextWrapped = true;
			_logger.LogTrace("Установка параметров листа...");

			foreach (var worksheet in workbook.Worksheets)
			{
				// Rows are autofitted after wrap text is applied, so their heights fit the wrapped
				// text.
				worksheet.Cells.Style = style;
				worksheet.Cells.ApplyStyle(style, new AsposeCells::StyleFlag { WrapText = true });
				worksheet.AutoFitRows();

				// The paper size is given in inches, width first, converted from millimetres via
				// points by MillimeterToInches.
				worksheet.PageSetup.CustomPaperSize(width, height);
				worksheet.PageSetup.Orientation = arguments.PageParameters?.Orientation == PageOrientation.Landscape
					? AsposeCells::PageOrientationType.Landscape
					: AsposeCells::PageOrientationType.Portrait;
			}

			_logger.LogTrace("Параметры листа установлены. Сохранение...");
			workbook.Save(destination, AsposeCells::SaveFormat.Xlsx);

			_logger.LogInformation("Завершена конвертация документа.");
		}

		private static double MillimeterToInches(double value) => ConvertUtil.PointToInch(AsposeHelper.MmToPt(value));

        /// <inheritdoc/>
        public void ConvertToTiff(Stream source, Stream destination, ConverterArguments arguments, bool disableFontLicenseVerifications)
        {
            // The PDF is rendered into memory first, and the stream is rewound so the PDF reader
            // starts from its beginning.
            using var memoryStream = new MemoryStream();
            AsposeToPdfConverter.Convert(source, memoryStream, arguments, disableFontLicenseVerifications, _logger);
            memoryStream.Position = 0;
            var tiffSettings = new AsposePdfDevices::TiffSettings
            {
                Compression = AsposePdfDevices::CompressionType.None,
                Depth = AsposePdfDevices::ColorDepth.Default,
                SkipBlankPages = false,
            };

            // Pages are rasterized at 600 dpi with no compression, and blank pages are kept so the
            // TIFF page count matches the PDF.
            var resolution = new AsposePdfDevices::Resolution(600);
            using var document = new AsposePdf::Document(memoryStream);
            new AsposePdfDevices::TiffDevice(resolution, tiffSettings).Process(document, destination);
        }
    }
}
