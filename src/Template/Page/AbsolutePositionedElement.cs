using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles;
using System;
using System.Linq;

namespace Briraria.Platform.PrintService.Template.Page
{
    /// <summary>
    /// Абсолютно спозиционированный элемент, данные которого уже вставлены.
    /// </summary>
    public class AbsolutePositionedElement : AbsolutePositionedElementBase, ICloneable
    {
        /// <inheritdoc/>
        public override string Content { get; protected set; }

        /// <summary>
        /// Id условия
        /// </summary>
        public string ConditionId { get; init; }

        /// <summary>
        /// Optional; Clone copies it through MixedClone, and the null-conditional there allows a
        /// null value.
        /// </summary>
        public CalculatableStyle[] CalculatableStyles { get; init; }

        /// <summary>
        /// Создает новый экземпляр элемента.
        /// </summary>
        /// <param name="id">Идентификатор элемента тега.</param>
        /// <param name="sourceTagOrder">порядок следования исходного тега, указывающего новый элемент тега.</param>
        /// <param name="marginLeft">Смещение по горизонтали от левого края.</param>
        /// <param name="marginTop">Смещение по вертикали от верхнего края листа.</param>
        /// <param name="width">Ширина элемента блока.</param>
        /// <param name="height">Высота элемента блока.</param>
        /// <param name="pageSelection">Выбор, на каких страницах отображается этот элемент.</param>
        /// <param name="content">Элемент шаблона, который будет заменен значением.</param>
        /// <param name="customPageSelection">Индексы страниц выбора страниц. Обязательно, если pageSelection = Custom</param>
        public AbsolutePositionedElement(
            int id,
            int sourceTagOrder,
            double marginLeft,
            double marginTop,
            double width,
            double height,
            PageSelection pageSelection,
            string content,
            int[] customPageSelection = null)
            : base(id, sourceTagOrder, marginLeft, marginTop, width, height, pageSelection, customPageSelection)
        {
            // Content must be non-blank: the element exists to be replaced by a value, so an empty
            // one fails at construction.
            ArgumentException.ThrowIfNullOrWhiteSpace(content, nameof(content));
            Content = content;
        }

        /// <summary>
        /// Debug text; CustomPageSelection prints as the array type name, not its indices, and
        /// CalculatableStyles are left out.
        /// </summary>
        public override string ToString()
        {
            return $"{{ {nameof(Id)}: {this.Id}; " +
                $"{nameof(SourceTagOrder)}: {this.SourceTagOrder}; " +
                $"{nameof(Height)}: {this.Height}; " +
                $"{nameof(Width)}: {this.Width}; " +
                $"{nameof(MarginLeft)}: {this.MarginLeft}; " +
                $"{nameof(MarginTop)}: {this.MarginTop}; " +
                $"{nameof(PageSelection)}: {this.PageSelection}; " +
                $"{nameof(CustomPageSelection)}: {this.CustomPageSelection}; " +
                $"{nameof(Content)}: {this.Content}; " +
                $"{nameof(ConditionId)}: {this.ConditionId}; " +
                $"{nameof(BorderStyle)}: {BorderStyle}; " +
                $"{nameof(BorderThickness)}: {BorderThickness}; " +
                $"{nameof(BorderColor)}: {BorderColor}; " +
                $"{nameof(Padding)}: {Padding}; " +
                $"{nameof(BackgroundColor)}: {BackgroundColor};" +
                $" }}";
        }

        public object Clone()
        {
            // Going through the constructor runs the same content and base checks, so cloning an
            // element whose state no longer passes them throws.
            var cloned = new AbsolutePositionedElement(
                  Id,
                  SourceTagOrder,
                  MarginLeft,
                  MarginTop,
                  Width,
                  Height,
                  PageSelection,
                  Content,
                  CustomPageSelection)
            {
                ConditionId = ConditionId,
                CalculatableStyles = CalculatableStyles.MixedClone()?.ToArray(),
                BorderStyle = BorderStyle,
                BorderThickness = BorderThickness,
                BorderColor = BorderColor,
                Padding = Padding,
                BackgroundColor = BackgroundColor
            };
            return cloned;
        }
    }
}
