/*
 * Holds one column of a table, with its kind, its flags and the HTML cells it contains.
 */
using System.Collections.Generic;
using AngleSharp.Html.Dom;

namespace Briraria.Platform.PrintService.Template.Engine.PostProcess
{
    internal class VirtualTableColumn
    {
        public VirtualColumnType Type { get; init; }
        public bool IsInnerTableColumn { get; set; }
        /// <summary>
        /// Nullable, so null can mean not set.
        /// </summary>
        public bool? WithHorizontalBorder { get; set; }
        public List<IHtmlTableCellElement> Cells { get; init; } = new();
    }
}
