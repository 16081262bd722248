/*
 * Turns the outer briraria-report-meta tag into a head element and reports its block type as Meta.
 * The opening tag accepts only briraria-report as parent. It then creates default page parameters
 * when the context has none and writes the start tag between the BeforeTag and BeforeContent
 * extenders. On the closing tag, each injected meta validation part receives the parse context
 * before the shared closing logic writes the end tag. The parser is linked to the style parser
 * with Before activation, and the link is marked mandatory.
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
    using Briraria.Platform.PrintService.Requisites;
    using Briraria.Platform.PrintService.Template;
    using Briraria.Platform.PrintService.Template.Page;

    /// <summary>
    /// Parses the outer briraria-report-meta tag into a head element and runs the registered meta
    /// checks once the head is closed.
    /// </summary>
    public class BrirariaReportMetaTagParser : TagParserBase
    {
        public const string TagName = "briraria-report-meta";
        public const string ReplacesWithTagName = "head";

        /// <summary>
        /// Парсеры-проверки.
        /// </summary>
        private readonly IReadOnlyList<IMetaValidationLogicPart>? _metaValidationLogicParts;

        public BrirariaReportMetaTagParser(
            ITagParserExtendersFactory tagParserExtendersFactory,
            IEnumerable<IMetaValidationLogicPart>? parts = null)
            : base(tagParserExtendersFactory)
        {
            // ToList reads the injected sequence once, so a later closing tag does not enumerate
            // the source again.
            _metaValidationLogicParts = parts?.ToList();
        }

        public override Type LinkedParser => typeof(BrirariaReportMetaStyleTagParser);

        public override ActivationType? LinkActivation => ActivationType.Before;

        public override bool MandatoryLink => true;

        public override DocumentBlockType? BlockType => DocumentBlockType.Meta;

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
                // Checks run when the head closes, so they see every meta tag parsed inside it.
                if (_metaValidationLogicParts.NullableAny())
                {
                    // Parts run one after another in list order, and each gets the whole context,
                    // including the page parameters set up by the opening branch.
                    foreach (var part in _metaValidationLogicParts!)
                    {
                        part.Validate(context);
                    }
                }

                // The shared base logic emits </head> after all checks have returned.
                await ParseCommonClosingTagAsync(context, destination, closingTag: "</head>", cancellationToken: cancellationToken);
            }
            else
            {
                // The head is accepted only as a direct child of briraria-report. Anywhere else a
                // structure error is thrown.
                if (context.Structure.Current.Parent?.TagName is not BrirariaReportTagParser.TagName)
                {
                    throw new TemplateStructureException(string.Format(Errors.TagMustBeNestedInTag, tag.Name, BrirariaReportTagParser.TagName));
                }

                // An existing PageParameters value is kept. A new one has an empty size, empty
                // fixed elements, and numeration built with (1, 1), the same defaults the inner
                // style parser uses.
                context.PageParameters ??= new PageParameters
                {
                    Size = new PageSize(),
                    FixedElements = new FixedDocElementsRaw(),
                    Numeration = new NumerationParameters(1, 1),
                };

                // The extenders wrap the start tag: BeforeTag output goes ahead of it and
                // BeforeContent output directly after it.
                await ApplyExtendersAsync(context, destination, InjectionOrder.BeforeTag, cancellationToken);
                await destination.WriteAsync("<head>".ToReadOnlyMemoryBytes(), cancellationToken);
                await ApplyExtendersAsync(context, destination, InjectionOrder.BeforeContent, cancellationToken);
            }
        }

        #endregion
    }
}
