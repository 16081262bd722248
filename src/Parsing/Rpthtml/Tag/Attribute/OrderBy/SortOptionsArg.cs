/*
 * Describes one sort instruction, as a property path or variable id plus a direction, with the
 * direction written to and read from JSON as the enum member name.
 */
using Briraria.Platform.Storage.Ordering;
using System.Text.Json.Serialization;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.OrderBy
{
    public class SortOptionsArg
    {
        #region Public Properties

        public string? PropertyPath { get; init; }

        public string? VariableId { get; init; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public SortDirection Direction { get; init; }

        #endregion
    }
}
