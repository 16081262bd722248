/*
 * Holds one case result, as a type and a non-blank string, with an optional data tree link that is
 * set after construction.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using System.Text.Json.Serialization;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles.SwitchCase
{
    public class CaseStyleValue : ICloneable
    {
        #region Public Properties

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public CaseStyleValueType Type { get; }

        public string Value { get; }

        /// <summary>
        /// Not copied by Clone, so a cloned case value starts with Requisite null.
        /// </summary>
        public DataTreeComponent? Requisite { get; set; }

        #endregion

        #region Constructor

        [JsonConstructor]
        public CaseStyleValue(CaseStyleValueType type, string value)
        {
            Type = type;

            ArgumentException.ThrowIfNullOrWhiteSpace(value);

            Value = value;
        }

        #endregion

        /// <summary>
        /// Passes Value back through the constructor, so the non-blank check runs again on the
        /// copy.
        /// </summary>
        public object Clone()
        {
            return new CaseStyleValue(Type, Value);
        }
    }
}
