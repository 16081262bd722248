/*
 * Holds an immutable named style built from a template and an array of values, created through the
 * JSON constructor. The constructor rejects a blank name or template. When NullableAny reports
 * false for the values, it throws ArgumentNullException. Clone makes a deep copy by cloning each
 * value separately.
 */
using Briraria.Platform.PrintService.Extensions;
using System.Text.Json.Serialization;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles
{
    public class CalculatableStyle : ICloneable
    {
        #region Public Properties

        public string Name { get; }

        public string Template { get; }

        public CalculatableStyleValue[] Values { get; }

        #endregion

        #region Constructor

        [JsonConstructor]
        public CalculatableStyle(
            string name,
            string template,
            CalculatableStyleValue[] values)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(name);
            ArgumentException.ThrowIfNullOrWhiteSpace(template);

            if (!values.NullableAny())
            {
                throw new ArgumentNullException(nameof(values));
            }

            Name = name;
            Template = template;
            Values = values!;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The copy is built through the constructor, so the same validation runs again, and no
        /// value objects are shared with the original.
        /// </summary>
        public object Clone()
        {
            return new CalculatableStyle(
                Name,
                Template,
                Values.Select(v => (CalculatableStyleValue)v.Clone()).ToArray()
            );
        }

        #endregion
    }
}
