/*
 * Handles briraria-tag elements by marking each one non-writable and passing it to the
 * model-iteration base's bind logic together with the injected attribute parsers.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

    /// <summary>
    /// Unlike the report parsers, this parser takes attribute parsers and forwards them to its
    /// model-iteration base.
    /// </summary>
    public class BrirariaTagParser : ModelIterationTagParserBase
    {
        public const string TagName = "briraria-tag";

        public BrirariaTagParser(
            ITagParserExtendersFactory tagParserExtendersFactory,
            IEnumerable<IAttributeParser> attributeParsers)
            : base(tagParserExtendersFactory, attributeParsers)
        {
        }

        public override bool CanParse(HtmlTag tag) => tag.Name == TagName;

        protected override async Task ApplyInnerLogicAsync(
            HtmlTag tag,
            IDocumentParseContext context,
            HtmlTagReader tagReader,
            Stream destination,
            DocumentParserCallback? callback = null,
            CancellationToken cancellationToken = default)
        {
            // Set before binding so the briraria-tag markup itself never reaches the destination.
            tag.IsNonWritable = true;
            // Opening and closing tags take the same path, because there is no IsClosing branch
            // here.
            await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
        }
    }
}
