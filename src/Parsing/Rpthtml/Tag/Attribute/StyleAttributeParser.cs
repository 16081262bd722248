/*
 * Checks tags whose style attribute mentions font-family, and replaces a font family that
 * FontManager reports as not installed with the family FontManager supplies instead. The tag is
 * changed in place, and the returned task always carries null, so no parsed attribute is produced.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Template;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
    public class StyleAttributeParser : IAttributeParser
    {
        #region Private Properties

        private readonly FontManager _fontManager;

        #endregion

        #region Constructor

        public StyleAttributeParser(FontManager fontManager)
        {
            _fontManager = fontManager ?? throw new ArgumentNullException(nameof(fontManager));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A plain substring test on the whole style text, so a mention of "font-family" anywhere
        /// in it counts. A tag with no attributes or no style yields false.
        /// </summary>
        public bool CanParse(HtmlTag tag)
        {
            return tag.Attributes?.TryGetValue(
                "style", out string value
            ) is true &&
            value.Contains("font-family");
        }

        public Task<IEnumerable<IParsedAttribute>?> ParseAsync(
            HtmlTag tag,
            IDocumentParseContext context,
            HtmlTagReader tagReader,
            DocumentParserCallback? callback = default,
            CancellationToken cancellationToken = default)
        {
            #region Generate HTML attribute

            var attribute = new HtmlStyleAttribute(tag.Attributes["style"]);
            // SingleOrDefault throws if the style declares font-family more than once, and yields
            // null if the substring matched but no property is named exactly "font-family".
            var fontFamilyProperty = attribute.Properties.SingleOrDefault(p => p.Name == "font-family");

            #endregion

            if (fontFamilyProperty != null &&
                !_fontManager.IsFontFamilyInstalled(fontFamilyProperty.Value))
            {
                var suitableFont = _fontManager.GetInstalledFontFamily(
                    fontFamilyProperty.Value
                );

                fontFamilyProperty.ReplaceValue(suitableFont);
                // Writes the updated style text back to the tag, encoded for use in an attribute
                // by HtmlSerializer.
                tag.ReplaceAttributeValue(
                    "style",
                    HtmlSerializer.SerializeTextToAttribute(attribute.Value)
                );
            }

            // Returns a completed task holding null, because this parser only rewrites the tag.
            return Task.FromResult<IEnumerable<IParsedAttribute>?>(default);
        }

        #endregion
    }
}
