/*
 * Formats double, float and decimal values as fixed-point strings with a set number of fractional
 * digits, rounding to nearest (midpoints away from zero), down or up. Arguments come from
 * serialized property data or, when that is blank, from DefaultValue, which also supplies the
 * defaults the Descriptor advertises. Null yields an empty string, and other types pass through
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.Double
{
    public class DoubleBindFormatterPart : FieldFormatterPartBase<DoubleBindFormatterPartArgs>
    {
        public const string Key = "DefaultDoubleFormatter";

        /// <summary>
        /// Descriptor reads its advertised defaults from this instance, and InvokeAsync uses it
        /// when no property data is given, so a change here affects both.
        /// </summary>
        public readonly DoubleBindFormatterPartArgs DefaultValue = new()
        {
            Round = DoubleBindFormatterPartRounding.Math,
            Digits = 2                
        };

        #region Overrides of FieldFormatterPartBase<DoubleBindFormatterPartArgs>
       
        public override IReadOnlyList<PropertyType> DefaultForTypes => new[] {PropertyType.Double, PropertyType.Decimal};

        public override CustomFormatter Descriptor => new CustomFormatter
        {
            Id = Key,
            Name = RequisitesText.DefaultDoubleFormatter_Name,
            Arguments = new []
            {
                new CustomFormatterArgument
                {
                    Name = "Digits",
                    Title = RequisitesText.DefaultDoubleFormatter_Digits_Title,
                    Type = PropertyType.Int,
                    ControlType = ControlType.NumberInt,
                    DefaultValue = DefaultValue.Digits
                },

                new CustomFormatterArgument
                {
                    Name = "Round",
                    Title = RequisitesText.DefaultDoubleFormatter_Round_Title,
                    Description = RequisitesText.DefaultDoubleFormatter_Round_Description,
                    Type = PropertyType.Enum,
                    ControlType = ControlType.Select,
                    DefaultValue = DefaultValue.Round
                }
            }
        };

        public override Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder, string propertyData)
        {
            if (fieldValue == null)
            {
                return Task.FromResult((object) string.Empty);
            }

            // Integers, strings and any other type are returned as they are, without digit
            // formatting.
            if (fieldValue is not double && fieldValue is not float && fieldValue is not decimal)
            {
                return Task.FromResult(fieldValue);
            }            
           
            var args = string.IsNullOrWhiteSpace(propertyData) ? DefaultValue : DeserializeArgs(propertyData);

            // Convert.ToInt64 rounds to the nearest integer instead of truncating, so intPart can
            // exceed val and the fraction below can be negative. The floor and ceiling formulas
            // still hold, because intPart + floor((val - intPart) * m) / m equals floor(val * m) /
            // m. Values outside the long range throw OverflowException here, whichever rounding
            // mode is set.
            var intPart = Convert.ToInt64(fieldValue);
            var magnitude = Math.Pow(10, args.Digits);
            
            string stringResult;

            if (fieldValue is float or double)
            {
                var val = Convert.ToDouble(fieldValue);
                var floatingPoints = (val - intPart) * magnitude;

                // Example with 2.746 and Digits 2: intPart is 3 and floatingPoints is about -25.4.
                // ToLower then gives 3 + (-26) / 100 = 2.74, ToUpper gives 3 + (-25) / 100 = 2.75,
                // and Math gives 2.75. For double, Math.Round accepts only 0 to 15 digits. A Round
                // value that no arm matches throws IndexOutOfRangeException.
                var doubleResult = args.Round switch
                {
                    DoubleBindFormatterPartRounding.Math => Math.Round(val, args.Digits, MidpointRounding.AwayFromZero),
                    DoubleBindFormatterPartRounding.ToLower => intPart + Math.Floor(floatingPoints) / magnitude,
                    DoubleBindFormatterPartRounding.ToUpper => intPart + Math.Ceiling(floatingPoints) / magnitude,
                    _ => throw new IndexOutOfRangeException("Round")
                };

                // The F format writes exactly Digits decimals with the current culture's
                // separator, so 2.7 with Digits 2 prints 2.70.
                stringResult = doubleResult.ToString($"F{args.Digits}");
            }
            else
            {
                var val = Convert.ToDecimal(fieldValue);
                // This branch does the same steps in decimal arithmetic, which keeps binary
                // fraction error out; here Math.Round allows 0 to 28 digits.
                var localMagnitude = Convert.ToDecimal(magnitude);
                var floatingPoints = (val - intPart) * localMagnitude;

                var doubleResult = args.Round switch
                {
                    DoubleBindFormatterPartRounding.Math => Math.Round(val, args.Digits, MidpointRounding.AwayFromZero),
                    DoubleBindFormatterPartRounding.ToLower => intPart + Math.Floor(floatingPoints) / localMagnitude,
                    DoubleBindFormatterPartRounding.ToUpper => intPart + Math.Ceiling(floatingPoints) / localMagnitude,
                    _ => throw new IndexOutOfRangeException("Round")
                };

                stringResult = doubleResult.ToString($"F{args.Digits}");
            }
            
            return Task.FromResult((object)stringResult);
        }
        #endregion


    }

    public class DoubleBindFormatterPartArgs
    {
        /// <summary>
        /// The rounding mode is read and written as its member name, such as "ToLower", instead of
        /// a number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter<DoubleBindFormatterPartRounding>))]
        public DoubleBindFormatterPartRounding Round { get; set; }
            
        public int Digits { get; set; }
    }
}
