using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Template;
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
    /// <summary>
    /// Парсер тегов briraria-report-footer.
    /// </summary>
    public class BrirariaReportFooterTagParser : RunningTitleTagParserBase
    {
        public const string TagName = "briraria-report-footer";

        /// <summary>
        /// Тип блока документа.
        /// </summary>
        public override DocumentBlockType? BlockType => DocumentBlockType.Footer;

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="tagParserExtendersFactory">Фабрика расширений.</param>
        /// <param name="requisitesManager">Менеджер реквизитов.</param>
        /// <param name="fontManager">manager шрифтов.</param>
        public BrirariaReportFooterTagParser(
            ITagParserExtendersFactory tagParserExtendersFactory,
            IRequisitesManager requisitesManager,
            FontManager fontManager) : base(tagParserExtendersFactory, requisitesManager, fontManager)
        {
        }

        /// <summary>
        /// Exact name match; only this tag is treated as the running footer.
        /// </summary>
        public override bool CanParse(HtmlTag tag) =>
            tag.Name == TagName;

        /// <summary>
        /// Параметры блока (footer или header первой страницы, остальных страниц, или чётных страниц).
        /// </summary>
        protected override RunningTitleParameters? GetParameters(IDocumentParseContext context) =>
            context.PageParameters.FixedElements?.Footer;
    }
}
