/*
 * Turns an HTML tag marked as an absolutely positioned floating element into an
 * AbsolutePositionedElement and registers it on the document's fixed page elements, so it is not
 * laid out in the flowing body. CanParse selects tags by their floating attributes.
 * ApplyInnerLogicAsync then reads the required box geometry from the style attribute, the page
 * selection, optional border, padding, background, binding expression and calculatable styles, and
 * the inner content. The static IsPositionValid is a separate check of an already resolved element
 * against the printable area of the page.
 */
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.HTML.Enums;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Template;
using Briraria.Platform.PrintService.Template.Engine;
using Briraria.Platform.PrintService.Template.Page;
using SkiaSharp;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
    /// <summary>
    /// Парсер элементов которые позиционируются независимо от парсинга документа и не разрывают страницы
    /// </summary>
    public class AbsoluteElementTagParser : FixedElementTagParser
    {
        /// <summary>
        /// Атрибут элемента помечающий его как плавающий элемент
        /// </summary>
        public const string FloatingElementAttribute = "briraria-floating-element";

        /// <summary>
        /// Атрибут элемента для указания позиции плавающего элемента
        /// </summary>
        public const string ElementPositionAttribute = "briraria-floating-element-position";

        /// <summary>
        /// Атрибут для указания номеров страниц на которых будет отображаться блок
        /// </summary>
        public const string PageIndexAttribute = "briraria-floating-element-page-index";

        /// <summary>
        /// Reports the absolute-element block type to the document parser.
        /// </summary>
        public override DocumentBlockType? BlockType => DocumentBlockType.AbsoluteElement;

        /// <summary>
        /// All dependencies are passed unchanged to the fixed-element base parser.
        /// </summary>
        public AbsoluteElementTagParser(ITagParserExtendersFactory tagParserExtendersFactory, IRequisitesManager requisitesManager, FontManager fontManager) : base(tagParserExtendersFactory, requisitesManager, fontManager)
        {
        }
        
        /// <summary>
        /// Проверяет, что абсолютный элемент расположен полностью в пределах полей документа
        /// Проверка выполняется относительно ТОЛЬКО тела документа без rt и доп.элементов
        /// </summary>
        /// <param name="pageParameters">Параметры страницы</param>
        /// <param name="resolved">Абсолютный элемент после разрешения</param>
        /// <returns></returns>
        public static bool IsPositionValid(PageParameters pageParameters, AbsolutePositionedElementRendered resolved)
        {
            ArgumentNullException.ThrowIfNull(pageParameters, nameof(pageParameters));
            
            // Page size is scaled down by ten before it is compared with the element and margin
            // values.
            var width = pageParameters.Size.Width / 10.0;
            var height = pageParameters.Size.Height / 10.0;
            // Size is stored in portrait terms, so landscape pages swap width and height before
            // the bounds are computed.
            if (pageParameters.Orientation == PageOrientation.Landscape)
            {
                // меняем местами ширину и высоту
                (width, height) = (height, width);
            }

            // A running title reduces the usable area only when it is visible and has an explicit
            // height; otherwise it contributes zero.
            static double GetRTHeightOrZero(RunningTitleParameters by)
            {
                if (by is { Visible: true, Height: not null })
                {
                    return by.Height.Value;
                }

                return 0;
            }
            // Header height is added to the top margin and footer height to the bottom margin, so
            // the allowed area is the body between the running titles; missing margins count as
            // zero.
            var marginTop = (pageParameters.Margins?.Top ?? 0) + GetRTHeightOrZero(pageParameters.FixedElements.Header);
            var marginRight = pageParameters.Margins?.Right ?? 0;
            var marginBottom = (pageParameters.Margins?.Bottom ?? 0) + GetRTHeightOrZero(pageParameters.FixedElements.Footer);
            var marginLeft = pageParameters.Margins?.Left ?? 0;
            
            // Блок не может пересекать левую и верхнюю границы, поэтому это проверки по >=
            if (resolved.MarginLeft >= marginLeft && resolved.MarginTop >= marginTop)
            {
                // отнимаем правую и нижнюю границу так как блок не может пересекать их, поэтому это проверки по <=
                if (resolved.MarginLeft + resolved.Width <= width - marginRight &&
                    resolved.MarginTop + resolved.Height <= height - marginBottom)
                { 
                    // Example: Size.Width 2100 gives width 210; with left margin 20 and right
                    // margin 10, an element at MarginLeft 20 with Width 180 ends at 200, which
                    // equals 210 - 10, so it passes.
                    return true;
                }
            }

            return false;
        }

        public override bool CanParse(HtmlTag tag)
        {
            // Both floating attributes must be present; the position value is parsed
            // case-insensitively, and a value that is not a FloatingElementPosition name makes
            // Enum.Parse throw instead of returning false.
            return tag.Attributes.ContainsKey(FloatingElementAttribute) &&
                   tag.Attributes.ContainsKey(ElementPositionAttribute) &&
                   Enum.Parse<FloatingElementPosition>(
                       tag.Attributes[ElementPositionAttribute], true)
                   == FloatingElementPosition.Absolute;
        }

        protected override async Task ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context,
            HtmlTagReader tagReader, Stream destination, DocumentParserCallback callback = null,
            CancellationToken cancellationToken = default)
        {
            // An absolute element cannot be placed without its style, since width, height, left
            // and top all come from it.
            if (!tag.Attributes.TryGetValue("style", out var styleAttributeRow))
            {
                throw new TemplateStructureException(Errors.AbsoluteElement_HasNoStyle);
            }

            // The current structure entry supplies the source tag order stored on the element.
            var structureInfo = context.Structure.Current;

            if (!tag.Attributes.TryGetValue(PageIndexAttribute, out var pageIndexAttributeValue))
            {
                pageIndexAttributeValue = null;
            }

            /*  <element briraria-floating-element="" briraria-floating-element-position="absolute"></element>
                當eos-floating-element-page-index有值的時候就是index, 否則會是null 
                會有3個值 : [1]表示第一頁顯示
                          number 11 表示第11頁
                          [2 or 3 or 4] 表示第2頁,第3頁與第4頁
            */
            var pages = PageSelection.All;
            int[] customPageIndex = null;
            if (pageIndexAttributeValue != null)
            {
                // A value starting with '[' is read as a JSON array of page numbers, for example
                // "[2,3,4]" gives { 2, 3, 4 }.
                if (pageIndexAttributeValue.StartsWith('['))
                {
                    pages = PageSelection.Custom;
                    customPageIndex = JsonSerializer.Deserialize<int[]>(pageIndexAttributeValue);
                }
                else if (int.TryParse(pageIndexAttributeValue, out var pageIndex))
                {
                    pages = PageSelection.Custom;
                    // Page 0 is treated as page 1, so "0" and "1" both select only the first page.
                    if (pageIndex == 0)
                    {
                        pageIndex = 1;
                    }

                    customPageIndex = new[] { pageIndex };
                }
                else if (Enum.TryParse(pageIndexAttributeValue, out FloatingBlockPageIndex pi))
                {
                    pages = (PageSelection)pi;
                }
                else
                {
                    pages = Enum.Parse<PageSelection>(pageIndexAttributeValue);
                }
            }

            //取得style attribute 也就是html的css
            var styles = new HtmlStyleAttribute(styleAttributeRow);

            // Each of width, height, left and top is mandatory, and the error names the missing
            // property.
            if (!styles.TryGetWidth(out var width))
            {
                throw new TemplateStructureException(Errors.AbsoluteElement_PropNotSet, "width");
            }
            if (!styles.TryGetHeight(out var height))
            {
                throw new TemplateStructureException(Errors.AbsoluteElement_PropNotSet, "height");
            }
            if (!styles.TryGetLeft(out var left))
            {
                throw new TemplateStructureException(Errors.AbsoluteElement_PropNotSet, "left");
            }
            if (!styles.TryGetTop(out var top))
            {
                throw new TemplateStructureException(Errors.AbsoluteElement_PropNotSet, "top");
            }

            // Border, padding and background are optional; a failed read leaves them null and the
            // element gets no such style.
            styles.TryGetBorder(out var border);
            styles.TryGetPadding(out var padding);
            styles.TryGetBackgroundColor(out var backgroundColor);
            
            // The inner content is read here, consuming the tag's children from the reader before
            // the remaining attributes are checked.
            var content = await this.ReadContentAsync(tag, context, tagReader, callback, cancellationToken);
            
            /*
                atrribute : briraria-data-bind-expression
                <text color="black" style="left:4.8mm;top:9.5mm;width:25mm;height:7.1mm" briraria-data-bind-expression="5c3b92b3-d18e-e38e-33ec-9f754e2eace2"></text> 
            */
            if (tag.Attributes.TryGetValue("briraria-data-bind-expression", out var conditionId))
            {
                // The referenced expression must exist in the context; a null expression map
                // counts as not found.
                if (!(context.Expressions?.ContainsKey(conditionId) ?? false))
                {
                    throw new TemplateStructureException(Errors.ExpressionWithIdNotFound, conditionId);
                }
            }

            CalculatableStyle[]? calculatableStyles = null;
            if (tag.Attributes.TryGetValue("style-calculatable", out var calculatableStyleRow))
            {
                // A style-calculatable attribute that is present but blank is rejected rather than
                // ignored.
                if (string.IsNullOrWhiteSpace(calculatableStyleRow))
                {
                    throw new TemplateStructureException(Errors.AttributeRequiresValue, "style-calculatable", tag.Name);
                }
                calculatableStyles = HtmlSerializer.DeserializeFromAttribute<CalculatableStyle[]>(calculatableStyleRow);
                // Calculatable styles are grouped by Name, so two entries with the same name, say
                // "X", raise an error listing "X".
                var duplicates = calculatableStyles.GroupBy(x => x.Name).Where(x => x.Count() > 1).ToArray();
                if (duplicates.Length > 0)
                {
                    throw new TemplateStructureException(Errors.DuplicatedCalculatableStyle, string.Join(", ", duplicates.Select(el => el.Key)));
                }
            }

            // The id is the number of absolute elements already registered, or 0 when that
            // collection is null; geometry values that were read but null default to 0.0.
            var element = new AbsolutePositionedElement(
                 id: context.PageParameters.FixedElements.AbsoluteElements?.Count ?? 0,
                 sourceTagOrder: structureInfo.Order,
                 marginLeft: left ?? 0.0, 
                 marginTop: top ?? 0.0, 
                 width: width ?? 0.0,
                 height: height ?? 0.0,
                 pageSelection: pages,
                 content: content,
                 customPageSelection: customPageIndex)
            {
                ConditionId = conditionId,
                CalculatableStyles = calculatableStyles,
                BorderStyle = border is null ? default(BorderStyle?) : border.Value.Item1,
                BorderThickness = border is null ? default(double?) : border.Value.Item2,
                BorderColor = border is null ? default(SKColor?) : border.Value.Item3,
                Padding = padding,
                BackgroundColor = backgroundColor
            };

            // Registering the element on the page parameters is the only output of this parser;
            // nothing is written to the destination stream.
            context.PageParameters.FixedElements.AddAbsoluteElement(element);
        }
    }
}
