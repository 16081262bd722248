/*
 * Turns a briraria-report-meta tag whose parent in the parse structure is also
 * briraria-report-meta into a style element in the output stream. On the opening tag it checks
 * that parent, makes sure page parameters exist, and writes the start tag between the BeforeTag
 * and BeforeContent extenders. On the closing tag it validates and then normalizes the page
 * parameters before the shared closing logic writes the end tag. It names the outer meta parser as
 * its linked parser, with After activation, and marks that link mandatory.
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
    using Briraria.Platform.PrintService.Template;
    using Briraria.Platform.PrintService.Template.Page;

    /// <summary>
    /// Parses the inner briraria-report-meta tag that appears nested inside the outer
    /// briraria-report-meta and emits it as a style element. Both parsers share the tag name, so
    /// only the parent check tells them apart.
    /// </summary>
    public class BrirariaReportMetaStyleTagParser : TagParserBase
    {
        /// <summary>
        /// This is the same string as the outer meta parser's TagName, so CanParse accepts both
        /// tags and only the parent check in ApplyInnerLogicAsync rejects a misplaced one.
        /// </summary>
        public const string TagName = "briraria-report-meta";
        public const string ReplacesWithTagName = "style";

        private readonly FontManager _fontManager;

        public BrirariaReportMetaStyleTagParser(FontManager fontManager, ITagParserExtendersFactory tagParserExtendersFactory)
            : base(tagParserExtendersFactory)
        {
            _fontManager = fontManager ?? throw new ArgumentNullException(nameof(fontManager));
        }

        /// <summary>
        /// This links the parser to the outer meta parser with After activation and marks the link
        /// mandatory; the outer parser declares the reverse link with Before activation.
        /// </summary>
        public override Type LinkedParser => typeof(BrirariaReportMetaTagParser);

        public override ActivationType? LinkActivation => ActivationType.After;

        public override bool MandatoryLink => true;

        /// <inheritdoc />
        public override string TagNameReplacer => ReplacesWithTagName;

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
                // The null-forgiving operator depends on an opening tag having run first: both
                // meta opening branches fill PageParameters when it is null. Validation runs
                // before normalization here.
                context.PageParameters!.Validate(); // страховка
                context.PageParameters.Normalize(); // страховка

                // The closing is handed to the shared base logic, with </style> as the text it
                // emits.
                await ParseCommonClosingTagAsync(context, destination, closingTag: "</style>", cancellationToken: cancellationToken);
            }
            else
            {
                // The check uses a constant pattern, so a null parent also fails it and throws,
                // just like a parent with any other name.
                if (context.Structure.Current.Parent?.TagName is not TagName)
                {
                    throw new TemplateStructureException(string.Format(Errors.TagMustBeNestedInTag, tag.Name, TagName));
                }

                // Like the outer meta parser, this fallback also creates FixedElements, so the
                // fixed page parts can be filled in from style content.
                context.PageParameters ??= new PageParameters
                {
                    Size = new PageSize(),
                    FixedElements = new FixedDocElementsRaw(),
                    Numeration = new NumerationParameters(1, 1),
                };

                // BeforeTag extender output is written ahead of the start tag, and BeforeContent
                // output right after it.
                await ApplyExtendersAsync(context, destination, InjectionOrder.BeforeTag, cancellationToken);
                await destination.WriteAsync("<style>".ToReadOnlyMemoryBytes(), cancellationToken);
                await ApplyExtendersAsync(context, destination, InjectionOrder.BeforeContent, cancellationToken);
            }
        }

        #endregion
    }
}
