/*
 * Pairs a case style value with the id of the expression that selects it. The constructor rejects
 * a null value or a blank id, and Clone deep-copies the value while keeping the same id.
 */
using System.Text.Json.Serialization;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles.SwitchCase
{
    public class CaseStyleContainer : ICloneable
    {
        #region Public Properties

        public CaseStyleValue Value { get; }

        public string ExpressionId { get; }

        #endregion

        #region Constructor

        [JsonConstructor]
        public CaseStyleContainer(CaseStyleValue value, string expressionId)
        {
            // The value is checked before the id, so when both are bad the null value is the one
            // reported.
            Value = value ?? throw new ArgumentNullException(nameof(value));

            ArgumentException.ThrowIfNullOrWhiteSpace(expressionId);

            ExpressionId = expressionId;
        }

        #endregion

        public object Clone()
        {
            return new CaseStyleContainer((CaseStyleValue)Value.Clone(), ExpressionId);
        }
    }
}
