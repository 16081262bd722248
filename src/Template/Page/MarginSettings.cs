/*
 * Four mutable side values in top, right, bottom, left order. They can be built from numbers or
 * from a space-separated string, and Clone and ToString work on the values.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Briraria.Platform.PrintService.Localization;

namespace Briraria.Platform.PrintService.Template.Page;

public class MarginSettings : ICloneable
{
    public double Top { get; set; }
    public double Right { get; set; }
    public double Bottom { get; set; }
    public double Left { get; set; }

    public MarginSettings() { }
    public MarginSettings(double top, double right, double bottom, double left)
    {
        Top = top;
        Right = right;
        Bottom = bottom;
        Left = left;
    }
    public MarginSettings(string marginsString)
    {
        if (string.IsNullOrWhiteSpace(marginsString))
        {
            throw new ArgumentNullException(nameof(marginsString));
        }

        // Splitting on single spaces keeps empty pieces, so "1  2 3 4" yields five parts and
        // throws. "1 2 3 4" gives Top 1, Right 2, Bottom 3, Left 4.
        string[] strs = marginsString.Split(' ');
        if (strs.Length != 4)
        {
            throw new InvalidOperationException(string.Format(Errors.MarginSettingsFormatWrong, marginsString));
        }

        Top = StringToDouble(strs[0]);
        Right = StringToDouble(strs[1]);
        Bottom = StringToDouble(strs[2]);
        Left = StringToDouble(strs[3]);

        // Invariant culture requires a dot as the decimal separator, and text that is not a number
        // makes double.Parse throw.
        static double StringToDouble(string s) => double.Parse(s, CultureInfo.InvariantCulture);
    }

    #region ICloneable

    /// <inheritdoc/>
    public object Clone()
    {
        return new MarginSettings {Top = Top, Right = Right, Bottom = Bottom, Left = Left};
    }

    #endregion

    /// <inheritdoc/>
    public override string ToString()
    {
        return $"{{ {nameof(Top)}: {Top}; {nameof(Right)}: {Right}; {nameof(Bottom)}: {Bottom}; {nameof(Left)}: {Left}; }}";
    }
}
