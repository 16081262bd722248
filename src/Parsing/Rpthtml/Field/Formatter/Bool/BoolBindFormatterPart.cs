/*
 * Turns a bound field value into display text for bool fields, with localized Yes/No fallbacks for
 * true and false, an optional text for blank values, and pass-through for anything else. The
 * arguments come from serialized property data, which the base class decodes into
 * BoolBindFormatterPartArgs, and the Descriptor advertises those same arguments and their
 * defaults.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.Bool
{
    /// <summary>
    /// Bool binder formatter handler
    /// </summary>
    public class BoolBindFormatterPart : FieldFormatterPartBase<BoolBindFormatterPartArgs>
    {
        #region Overrides of FieldFormatterPartBase

        public const string Key = "BoolDefaultFormatter";

        /// <summary>
        /// Types of variables this formatter can/should be applyed
        /// </summary>
        public override IReadOnlyList<PropertyType> DefaultForTypes => new[] { PropertyType.Bool };

        /// <summary>
        /// Descriptor of this formatter to register
        /// </summary>
        public override CustomFormatter Descriptor => new CustomFormatter
        {
            Id = Key,
            Name = RequisitesText.BoolDefaultFormatter_Name,
            Description = RequisitesText.BoolDefaultFormatter_Description,

            Arguments = new[]
            {
                new CustomFormatterArgument
                {
                    // These argument names equal the BoolBindFormatterPartArgs property names
                    // TrueText, FalseText and EmptyText, so renaming one side means renaming the
                    // other.
                    Name = "TrueText",
                    Title = RequisitesText.BoolDefaultFormatter_TrueValue_Title,
                    Description = RequisitesText.BoolDefaultFormatter_TrueValue_Description,
                    Type = PropertyType.String,
                    ControlType = ControlType.Text,
                    DefaultValue = RequisitesText.Bool_Yes
                },
                new CustomFormatterArgument
                {
                    Name = "FalseText",
                    Title = RequisitesText.BoolDefaultFormatter_FalseValue_Title,
                    Description = RequisitesText.BoolDefaultFormatter_FalseValue_Description,
                    Type = PropertyType.String,
                    ControlType = ControlType.Text,
                    DefaultValue = RequisitesText.Bool_No
                },
                new CustomFormatterArgument
                {
                    Name = "EmptyText",
                    Title = RequisitesText.BoolDefaultFormatter_EmptyValue_Title,
                    Description = RequisitesText.BoolDefaultFormatter_EmptyValue_Description,
                    Type = PropertyType.String,
                    ControlType = ControlType.Text,
                    DefaultValue = string.Empty
                }
            }
        };

        /// <summary>
        /// Invokes the formatter
        /// </summary>
        /// <param name="model">Data model</param>
        /// <param name="fieldValue">Input value</param>
        /// <param name="tagOrder">Format tag order</param>
        /// <param name="propertyData">Serialized Custom Format Data</param>
        public override Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder, string propertyData)
        {
            // Null or empty data leaves args null, so the code below uses the localized Yes/No
            // texts and skips the empty-text substitution.
            var args = string.IsNullOrEmpty(propertyData) ? null : DeserializeArgs(propertyData);

            if (fieldValue is bool boolVal)
            {
                // The ?? operator binds tighter than ?:, so each branch falls back on its own: if
                // args exist but TrueText is null, true still prints the localized Yes.
                return Task.FromResult<object>(boolVal ? args?.TrueText ?? RequisitesText.Bool_Yes : args?.FalseText ?? RequisitesText.Bool_No);
            }

            // Only non-bool values reach this point, null included; null, empty or whitespace
            // values become EmptyText only when arguments were supplied, and EmptyText itself may
            // be null.
            if (args != null && string.IsNullOrWhiteSpace(fieldValue?.ToString()))
            {
                return Task.FromResult((object)args.EmptyText);
            }

            // Without arguments, null becomes an empty string, while whitespace or a non-bool
            // value such as the string "true" comes back unchanged.
            return Task.FromResult(fieldValue ?? string.Empty);
        }
        #endregion
    }


    public class BoolBindFormatterPartArgs
    {
        public string TrueText { get; set; }

        public string FalseText { get; set; }

        public string EmptyText { get; set; }
    }
}
