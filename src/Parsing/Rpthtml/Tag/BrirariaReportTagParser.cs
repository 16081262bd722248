/*
 * Turns the root briraria-report tag into an html element. The opening tag throws a
 * TemplateStructureException when the current structure node has any parent. Otherwise it writes
 * the start tag between the BeforeTag and BeforeContent extenders. The closing tag goes to the
 * shared closing logic with </html>.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
    using Briraria.Platform.PrintService.Exceptions;
    using Briraria.Platform.PrintService.Exceptions.PrintForm;
    using Briraria.Platform.PrintService.Extensions;
    using Briraria.Platform.PrintService.Localization;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

    /// <summary>
    /// Parses the root briraria-report tag into the html element.
    /// </summary>
    public class BrirariaReportTagParser : TagParserBase
    {
        /// <summary>
        /// The meta parser compares its parent's tag name against this constant to require that the
        /// head sits directly under this tag.
        /// </summary>
        public const string TagName = "briraria-report";

        public BrirariaReportTagParser(ITagParserExtendersFactory tagParserExtendersFactory)
            : base(tagParserExtendersFactory)
        {
        }

        #region Overrides of TagParserBase

        public override bool CanParse(HtmlTag tag) => tag.Name == TagName;

        protected override async Task ApplyInnerLogicAsync(
            HtmlTag tag,
            IDocumentParseContext context,
            HtmlTagReader tagReader,
            Stream destination,
            DocumentParserCallback? callback = null,
            CancellationToken cancellationToken = default)
        {
            if (tag.IsClosing)
            {
                await ParseCommonClosingTagAsync(context, destination, closingTag: "</html>", cancellationToken: cancellationToken);
            }
            else
            {
                // Any parent counts as nesting, including another briraria-report, so this tag can
                // only open at the top of the structure.
                if (context.Structure.Current.Parent != null)
                {
                    throw new TemplateStructureException(string.Format(Errors.TagCantBeNested, tag.Name));
                }

                await ApplyExtendersAsync(context, destination, InjectionOrder.BeforeTag, cancellationToken);
                await destination.WriteAsync("<html>".ToReadOnlyMemoryBytes(), cancellationToken);
                await ApplyExtendersAsync(context, destination, InjectionOrder.BeforeContent, cancellationToken);
            }
        }

        #endregion
    }
}
