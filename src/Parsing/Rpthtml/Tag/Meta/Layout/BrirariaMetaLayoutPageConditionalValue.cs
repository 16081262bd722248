/*
 * Links an expression id to a page-layout value. Clone copies the id and deep-clones the value
 * through the value's own Clone, leaving a null value null.
 */
using Briraria.Platform.PrintService.Template.Page;
using System;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.Layout
{
    public class BrirariaMetaLayoutPageConditionalValue : ICloneable
    {
        public string ExpressionId { get; set; }
        public BrirariaMetaLayoutPageValue Value { get; set; }

        public object Clone()
        {
            return new BrirariaMetaLayoutPageConditionalValue
            {
                ExpressionId = ExpressionId,
                Value = (BrirariaMetaLayoutPageValue)Value?.Clone()
            };
        }

        public override string ToString()
        {
            return $"{{ {nameof(ExpressionId)}: {ExpressionId}; {nameof(Value)}: {Value}; }}";
        }
    }
}
