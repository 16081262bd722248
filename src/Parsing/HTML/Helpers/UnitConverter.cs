/*
 * Converts lengths between centimetres, millimetres, points and CSS pixels, and angles between
 * degrees, grads, radians and turns. Each overload switches on the source unit and then on the
 * target, using fixed ratios. Pairs without a direct ratio go through a shared unit. Any other
 * unit in either position throws an InvalidOperationException with a localized message.
 */
using Briraria.Platform.PrintService.Parsing.HTML.Enums;
using Briraria.Platform.PrintService.Localization;

namespace Briraria.Platform.PrintService.Parsing.HTML.Helpers
{
    public static class UnitConverter
    {
        //https://paperpapers.ru/pt-v-mm/

        public const double PointsPerMillimeter = 2.8346456692913385826771653543307;
        /// <summary>
        /// 72 points per inch divided by 25.4 millimetres per inch gives 2.8346 points per
        /// millimetre; the per-centimetre value is ten times that.
        /// </summary>
        public const double PointsPerCentimetre = 28.346456692913385826771653543307;

        /// <summary>
        /// Matches the 96-per-inch CSS pixel that the pixel ratios below are based on.
        /// </summary>
        public const int DefaultDPI = 96;

        /// <summary>
        /// 96 pixels per inch divided by 25.4 millimetres per inch gives about 3.7795 pixels per
        /// millimetre.
        /// </summary>
        public const double PixelsPerMillimeter = 3.7795275590551185; //https://developer.mozilla.org/ru/docs/Web/CSS/length
        public const double PixelsPerCentimetre = 37.79527559055118; //https://developer.mozilla.org/ru/docs/Web/CSS/length

        public const double MillimetersPerCentimetre = 10.0;

        /// <summary>
        /// A full circle is 400 grads, 2π radians or one turn, so each ratio turns a degree value
        /// into the other unit by multiplication.
        /// </summary>
        public const double DegToGrad = 400.0 / 360;
        public const double DegToRad = double.Pi / 180;
        public const double DegToTurn = 1.0 / 360;

        /// <summary>
        /// Converts measurement units. It is <strong>very</strong> limited.
        /// Current support:<br/>
        /// {px, pt, mm, cm}
        /// </summary>
        public static double Convert(double sourceValue, MeasureUnit sourceKind, MeasureUnit targetKind) 
        {
            InvalidOperationException DefaultEx(MeasureUnit mu) => new InvalidOperationException(string.Format(Errors.NotSupportedMeasurementUnit, mu));
            // Zero and same-unit input return before any unit is checked, so an unsupported unit
            // does not throw in those cases.
            if (sourceValue == 0 || sourceKind == targetKind)
                return sourceValue;
            switch (sourceKind)
            {
                case MeasureUnit.CM:
                    return targetKind switch
                    {
                        MeasureUnit.CM => sourceValue,
                        MeasureUnit.MM => sourceValue * MillimetersPerCentimetre,
                        MeasureUnit.PT => sourceValue * PointsPerCentimetre,
                        MeasureUnit.PX => sourceValue * PixelsPerCentimetre,

                        _ => throw DefaultEx(targetKind),
                    };
                case MeasureUnit.MM:
                    return targetKind switch
                    {
                        MeasureUnit.CM => sourceValue / MillimetersPerCentimetre,
                        MeasureUnit.MM => sourceValue,
                        MeasureUnit.PT => sourceValue * PointsPerMillimeter,
                        MeasureUnit.PX => sourceValue * PixelsPerMillimeter,

                        _ => throw DefaultEx(targetKind),
                    };
                case MeasureUnit.PT:
                    // Points reach pixels through centimetres: 12 / 28.3465 × 37.7953 gives 16 px,
                    // the 72-to-96 per-inch ratio.
                    return targetKind switch
                    {
                        MeasureUnit.CM => sourceValue / PointsPerCentimetre,
                        MeasureUnit.MM => sourceValue / PointsPerMillimeter,
                        MeasureUnit.PT => sourceValue,
                        MeasureUnit.PX => sourceValue / PointsPerCentimetre * PixelsPerCentimetre,

                        _ => throw DefaultEx(targetKind),
                    };
                case MeasureUnit.PX:
                    // The reverse path gives back the same ratio, so 16 px becomes 12 pt.
                    return targetKind switch
                    {
                        MeasureUnit.CM => sourceValue / PixelsPerCentimetre,
                        MeasureUnit.MM => sourceValue / PixelsPerMillimeter,
                        MeasureUnit.PT => sourceValue / PixelsPerCentimetre * PointsPerCentimetre,
                        MeasureUnit.PX => sourceValue,

                        _ => throw DefaultEx(targetKind),
                    };
                default: 
                    throw DefaultEx(sourceKind);
            }
        }

        /// <summary>
        /// Follows the same layout as the length overload, with degrees as the shared unit that
        /// other units pass through.
        /// </summary>
        public static double Convert(double sourceValue, CssAngleValue sourceKind, CssAngleValue targetKind)
        {
            InvalidOperationException DefaultEx(CssAngleValue mu) => new InvalidOperationException(string.Format(Errors.NotSupportedMeasurementUnit, mu));
            if (sourceValue == 0 || sourceKind == targetKind)
                return sourceValue;
            switch (sourceKind)
            {
                case CssAngleValue.Deg:
                    // The runtime's DegreesToRadians applies the same π/180 ratio as DegToRad.
                    return targetKind switch
                    {
                        CssAngleValue.Deg => sourceValue,
                        CssAngleValue.Grad => sourceValue * DegToGrad,
                        CssAngleValue.Rad => double.DegreesToRadians(sourceValue),
                        CssAngleValue.Turn => sourceValue * DegToTurn,

                        _ => throw DefaultEx(targetKind),
                    };
                // Dividing by DegToGrad returns to degrees, so 100 grad gives 90 degrees before
                // any further step.
                case CssAngleValue.Grad:
                    return targetKind switch
                    {
                        CssAngleValue.Deg => sourceValue / DegToGrad,
                        CssAngleValue.Grad => sourceValue,
                        CssAngleValue.Rad => double.DegreesToRadians(sourceValue / DegToGrad),
                        CssAngleValue.Turn => sourceValue / DegToGrad * DegToTurn,

                        _ => throw DefaultEx(targetKind),
                    };
                case CssAngleValue.Rad:
                    return targetKind switch
                    {
                        CssAngleValue.Deg => double.RadiansToDegrees(sourceValue),
                        CssAngleValue.Grad => double.RadiansToDegrees(sourceValue) * DegToGrad,
                        CssAngleValue.Rad => sourceValue,
                        CssAngleValue.Turn => double.RadiansToDegrees(sourceValue) * DegToTurn,

                        _ => throw DefaultEx(targetKind),
                    };
                // Dividing by DegToTurn multiplies by 360, so 0.25 turn gives 90 degrees, 100
                // grad, or π/2 radians.
                case CssAngleValue.Turn:
                    return targetKind switch
                    {
                        CssAngleValue.Deg => sourceValue / DegToTurn,
                        CssAngleValue.Grad => sourceValue / DegToTurn * DegToGrad,
                        CssAngleValue.Rad => double.DegreesToRadians(sourceValue / DegToTurn),
                        CssAngleValue.Turn => sourceValue,

                        _ => throw DefaultEx(targetKind),
                    };
                default:
                    throw DefaultEx(sourceKind);
            }
        }
    }
}
