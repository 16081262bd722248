/*
 * Describes one running title: its visibility, optional height, margins and content text. Clone
 * copies Margins through MarginSettings.Clone, so the copy's margins change independently.
 * ToString reports only whether Content is empty, not its text.
 */
using System;

namespace Briraria.Platform.PrintService.Template.Page;

public class RunningTitleParameters : ICloneable
{
    public bool Visible { get; set; }
    public double? Height { get; set; }
    public MarginSettings Margins { get; set; }
    public string Content { get; set; }

    #region ICloneable

    public object Clone()
    {
        return new RunningTitleParameters
        {
            Visible = Visible,
            Height = Height,
            Margins = (MarginSettings)Margins?.Clone(),
            Content = Content
        };
    }

    #endregion

    public override string ToString()
    {
        return $"{{ " +
            $"{nameof(Visible)}: {Visible}; " +
            $"{nameof(Height)}: {Height}; " +
            $"{nameof(Margins)}: {Margins}; " +
            $"{nameof(Content)}: {(string.IsNullOrEmpty(Content) ? "Empty" : "Not empty")} " +
            $"}}";
    }
}
