namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
    using System.Globalization;
    using Briraria.Platform.PrintService.Extensions;
    using Briraria.Platform.PrintService.Parsing.HTML.Helpers;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

    /// <summary>
    /// Handles only img tags whose style mentions rotate. It rotates inline PNG data or passes the
    /// angle to the bound image formatter.
    /// </summary>
    public class ImgTagParser : TagParserBase
    {
        public const string FromStyleImgFormatterArgsKey = "FromStyleImgFormatterArgsKey";

        public ImgTagParser(
            ITagParserExtendersFactory tagParserExtendersFactory,
            IEnumerable<IAttributeParser> attributeParsers)
            : base(tagParserExtendersFactory,
                   attributeParsers)
        {
        }

        #region Overrides of TagParserBase

        public override bool CanParse(HtmlTag tag)
        {
            return tag.Name == "img" &&
                   tag.Attributes.TryGetValue("style", out var style) &&
                   style.Contains("rotate");
        }

        protected override async Task ApplyInnerLogicAsync(
            HtmlTag tag,
            IDocumentParseContext context,
            HtmlTagReader tagReader,
            Stream destination,
            DocumentParserCallback? callback = null,
            CancellationToken cancellationToken = default)
        {
            var current = context.Structure.Current;
            if (!tag.Attributes.ContainsKey("src"))
            {
                await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
                return;
            }

            var htmlStyle = new HtmlStyleAttribute(tag.Attributes["style"]);
            var imgSrc = tag.Attributes["src"];

            var toBind = tag.Attributes.TryGetValue("briraria-data-bind-target", out var bindTarget) &&
                         bindTarget == "src";

            // Only bound sources or inline base64 PNGs can be rotated. Any other image is bound
            // unchanged, and its rotate style is left in place.
            if (!toBind && imgSrc?.Trim().StartsWith("data:image/png;base64,") != true)
            {
                await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
                return;
            }

            // 1. пробуем прочитать поворот
            if (!htmlStyle.TryGetAndRemoveRotationDeg_Z(out var rotationDeg_Z) ||
                !rotationDeg_Z.HasValue ||
                rotationDeg_Z % 360 == 0)
            {
                await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
                return;
            }

            // 2. выравнивание поворота
            if (Math.Abs(rotationDeg_Z.Value % 180) == 90)
            {
                htmlStyle.TryGetWidth(out var width);
                htmlStyle.TryGetHeight(out var height);

                var changedWidth = false;
                var changedHeight = false;

                // Size from the style takes precedence. A width or height attribute is used only
                // when the style has none, and it is converted to centimetres.
                if (!width.HasValue && tag.Attributes.TryGetValue("width", out var w))
                {
                    width = CssHelper.ParseNumericAsCM(w);
                    changedWidth = true;
                }

                if (!height.HasValue && tag.Attributes.TryGetValue("height", out var h))
                {
                    height = CssHelper.ParseNumericAsCM(h);
                    changedHeight = true;
                }

                // Sizes are rewritten only when both are known, formatted with two decimals in cm
                // whatever the server locale, for example 3.5 becomes "3.50cm". The turned image
                // swaps its sides, so the width takes the height and the height the width; each
                // goes back where it came from.
                if (width.HasValue && height.HasValue)
                {
                    var newWidth = height.Value.ToString("F2", CultureInfo.InvariantCulture) + "cm";
                    var newHeight = width.Value.ToString("F2", CultureInfo.InvariantCulture) + "cm";

                    if (changedWidth)
                    {
                        tag.ReplaceAttributeValue("width", newWidth);
                    }
                    else
                    {
                        htmlStyle["width"].ReplaceValue(newWidth);
                    }

                    if (changedHeight)
                    {
                        tag.ReplaceAttributeValue("height", newHeight);
                    }
                    else
                    {
                        htmlStyle["height"].ReplaceValue(newHeight);
                    }
                }
            }

            // The style is written back in every case, which also commits the removal of the
            // rotation: the image itself is turned below, so the style must not turn it again.
            tag.ReplaceAttributeValue("style", HtmlSerializer.SerializeTextToAttribute(htmlStyle.Value));

            // 3. если с изображением - сохраняем параметры, средствами form-img будем поворачивать изображение
            if (toBind)
            {
                var args = new ImgFormatterArguments
                {
                    RotateDeg_Z = rotationDeg_Z.Value
                };

                // The arguments go on the current structure element, so the bound image formatter
                // can read them under FromStyleImgFormatterArgsKey.
                var scopedVar = current;
                (scopedVar.OutputAttributes ??= new Dictionary<string, object?>())[FromStyleImgFormatterArgsKey] = args;
            }
            // 4. если в имеющемся изображении, то сразу поворачиваем
            else
            {
                // The prefix was checked earlier with Trim, so it is cut from the trimmed value
                // too; leading whitespace does not shift the cut.
                var rotated = ImgFormatterPart.RotateImage(imgSrc.Trim().Substring("data:image/png;base64,".Length), rotationDeg_Z.Value);
                tag.ReplaceAttributeValue("src", "data:image/png;base64," + rotated);
            }

            await ApplyBindTagLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
        }

        #endregion
    }
}
