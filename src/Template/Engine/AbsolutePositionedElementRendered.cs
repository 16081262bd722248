/*
 * Builds the render-time copy of an absolutely positioned element. The constructor copies every
 * layout and style value from the template element through the base copy constructor. It then
 * overrides position, size, background, border and padding from an optional dictionary of style
 * overrides. Content is not copied and stays null until SetContent stores the rendered markup.
 */
using System.Collections.Generic;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.HTML.Enums;
using Briraria.Platform.PrintService.Parsing.HTML.Helpers;
using SkiaSharp;
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Template.Engine;

#pragma warning disable EXP0003

public class AbsolutePositionedElementRendered : Page.AbsolutePositionedElementBase
{
    public override string Content { get; protected set; }
    public bool IsVisible { get; }

    public AbsolutePositionedElementRendered(AbsolutePositionedElement @default, bool isVisible, Dictionary<string, string> alteredStyles = null) : base(@default)
    {
        IsVisible = isVisible;

        bool haveAlteredStyles = alteredStyles.NullableAny();

        if (!haveAlteredStyles)
        {
            return;
        }

        // A missing key keeps the current value. A null current value, or an override for which
        // ParseNumericAsCM returns null, yields 0.
        double th(string key, double? @default)
        {
            return haveAlteredStyles && alteredStyles.TryGetValue(key, out string value)
                    ? CssHelper.ParseNumericAsCM(value).GetValueOrDefault()
                    : @default.GetValueOrDefault();
        }

        // 1. Для всех ключей из h4m:meta-element@briraria-style-to-readonly-precalcs значения задаются в CM без единиц измерения.
        MarginLeft = th("left", MarginLeft);
        MarginTop = th("top", MarginTop);
        Height = th("height", Height);
        Width = th("width", Width);

        BackgroundColor = haveAlteredStyles && alteredStyles.TryGetValue(key: "background-color", out string bkgdColor)
            ? ColorHelper.Parse(bkgdColor)
            : BackgroundColor;

        // The border shorthand replaces all three border values, even with nulls, and the longhand
        // keys are then ignored.
        if (alteredStyles.TryGetValue(key: "border", out var border))
        {
            (BorderStyle? bs, double? bt, SKColor? bc) = CssHelper.ParseBorder(border);
            BorderStyle = bs;
            BorderThickness = bt;
            BorderColor = bc;
        }
        else
        {
            if (alteredStyles.TryGetValue("border-style", out var borderStyle))
            {
                // unset in any letter case clears the style. Any other text must name a
                // BorderStyle member, ignoring case, or Enum.Parse throws.
                BorderStyle = string.Equals(borderStyle, "unset", System.StringComparison.OrdinalIgnoreCase)
                    ? null
                    : System.Enum.Parse<BorderStyle>(borderStyle, true);
            }

            if (alteredStyles.TryGetValue("border-width", out var borderWidth))
            {
                BorderThickness = CssHelper.ParseBorderWidth(borderWidth);
            }

            if (alteredStyles.TryGetValue("border-color", out var borderColor))
            {
                BorderColor = ColorHelper.Parse(borderColor);
            }
        }

        if (alteredStyles.TryGetValue("padding", out var padding))
        {
            Padding = CssHelper.ParsePadding(padding);
        }
        else
        {
            if (alteredStyles.ContainsKey("padding-top") || alteredStyles.ContainsKey("padding-right") ||
                alteredStyles.ContainsKey("padding-bottom") || alteredStyles.ContainsKey("padding-left"))
            {
                // A new MarginSettings leaves the instance shared with @default untouched. Sides
                // without a key keep their old value, or get 0 when Padding was null.
                Padding = new MarginSettings
                (
                    top: th("padding-top", Padding?.Top),
                    right: th("padding-right", Padding?.Right),
                    bottom: th("padding-bottom", Padding?.Bottom),
                    left: th("padding-left", Padding?.Left)
                );
            }
        }
    }

    /// <summary>
    /// Blank markup throws, so SetContent never stores empty or whitespace-only content.
    /// </summary>
    public void SetContent(string renderedContent)
    {
        System.ArgumentException.ThrowIfNullOrWhiteSpace(renderedContent);
        Content = renderedContent;
    }
}
