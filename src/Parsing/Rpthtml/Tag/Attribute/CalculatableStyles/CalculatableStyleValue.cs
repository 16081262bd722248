/*
 * Represents a style value whose payload type depends on Type: a Requisite holds a string and a
 * Switch holds a CaseStyleContainer array. The attached converter reads Type to choose what Value
 * deserializes into. Clone copies the payload according to the same Type switch.
 */
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles.SwitchCase;
using Briraria.Platform.PrintService.Serialization;
using System.Text.Json.Serialization;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles
{
    [JsonConverter(typeof(CalculatableStyleValueConverter))]
    public class CalculatableStyleValue : ICloneable
    {
        #region Public Properties

        public string Name { get; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public StyleValueType Type { get; }

        /// <summary>
        /// Settable and not a constructor argument, so neither JSON construction nor Clone fills
        /// it; a clone always starts with Requisite null.
        /// </summary>
        public DataTreeComponent? Requisite { get; set; }

        /// <summary>
        /// Declared as object; its runtime type follows Type, as chosen by DefineTypeFromMember in
        /// the converter below.
        /// </summary>
        public object Value { get; }
        #endregion

        #region Constructor

        [JsonConstructor]
        public CalculatableStyleValue(
            string name,
            StyleValueType type,
            object value)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(name);

            Name = name;
            Type = type;
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A Requisite payload is passed through as is. A Switch array is cloned element by
        /// element, and the cast throws if Value is not a CaseStyleContainer array. Any other Type
        /// throws InvalidOperationException with a localized message.
        /// </summary>
        public object Clone()
        {
            return new CalculatableStyleValue(
                Name,
                Type,
                Type switch
                {
                    StyleValueType.Requisite => Value,
                    StyleValueType.Switch => ((CaseStyleContainer[])Value)
                        .Select(csc => (CaseStyleContainer)csc.Clone())
                        .ToArray(),
                    _ => throw new InvalidOperationException(
                        string.Format(Errors.NotSupportedEnumValue, Type, nameof(StyleValueType))
                    )
                }
            );
        }

        #endregion
    }

    public class CalculatableStyleValueConverter : DefaultJsonConverter<CalculatableStyleValue>
    {
        #region Public Properties

        /// <summary>
        /// Builds a new array on each read. The single entry is the member whose value
        /// DefineTypeFromMember reads from typeMemberValues[0].
        /// </summary>
        public override string[] TypeMemberNames => new[]
        {
            nameof(CalculatableStyleValue.Type)
        };

        #endregion

        /// <summary>
        /// Maps Requisite to string and Switch to CaseStyleContainer[]; any other enum value
        /// throws, so adding a StyleValueType needs a case here and in Clone.
        /// </summary>
        protected override Type DefineTypeFromMember(string propName, params object[] typeMemberValues)
        {
            var type = (StyleValueType)typeMemberValues[0];

            return type switch
            {
                StyleValueType.Requisite => typeof(string),
                StyleValueType.Switch => typeof(CaseStyleContainer[]),

                _ => throw new InvalidOperationException(
                    string.Format(Errors.NotSupportedEnumValue, type, nameof(StyleValueType))
                )
            };
        }
    }
}
