/*
 * Base for elements placed at a fixed position on a page, carrying identity, source order,
 * geometry, page selection and optional border, padding and background. Derived classes supply
 * Content. One constructor builds an element from raw values and checks that the page selection
 * and the custom page list agree. The other copies every value except Content from an existing
 * element.
 */
using System;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.HTML.Enums;
using SkiaSharp;

namespace Briraria.Platform.PrintService.Template.Page;

public abstract class AbsolutePositionedElementBase
{
    public int Id { get; }

    public int SourceTagOrder { get; }

    public abstract string Content { get; protected set; }

    public double MarginLeft { get; protected init; }
    public double MarginTop { get; protected init; }
    public double Width { get; protected init; }
    public double Height { get; protected init; }

    public PageSelection PageSelection { get; }
    public int[] CustomPageSelection { get; }

    public BorderStyle? BorderStyle { get; init; }
    public double? BorderThickness { get; init; }
    public SKColor? BorderColor { get; init; }
    public MarginSettings Padding { get; init; }
    public SKColor? BackgroundColor { get; init; }

    /// <summary>
    /// Custom requires a page list and every other selection forbids one. Either mismatch throws
    /// ArgumentException before CustomPageSelection is set.
    /// </summary>
    protected AbsolutePositionedElementBase(int id, int sourceTagOrder, double marginLeft, double marginTop, double width, double height,
        PageSelection pageSelection, int[] customPageSelection = null)
    {
        Id = id;
        SourceTagOrder = sourceTagOrder;
        PageSelection = pageSelection;

        MarginLeft = marginLeft;
        MarginTop = marginTop;
        Height = height;
        Width = width;

        if ((pageSelection == PageSelection.Custom && customPageSelection == null)
            || (pageSelection != PageSelection.Custom && customPageSelection != null))
        {
            throw new ArgumentException(string.Format(Errors.AbsoluteElement_CustomPageArg,
                nameof(customPageSelection)));
        }

        CustomPageSelection = customPageSelection;
    }

    /// <summary>
    /// CustomPageSelection and Padding are reference types, so the copy shares the same array and
    /// MarginSettings instance, and changing their contents affects both elements.
    /// </summary>
    protected AbsolutePositionedElementBase(AbsolutePositionedElementBase @default)
    {
        Id = @default.Id;
        SourceTagOrder = @default.SourceTagOrder;
        PageSelection = @default.PageSelection;

        MarginLeft = @default.MarginLeft;
        MarginTop = @default.MarginTop;
        Height = @default.Height;
        Width = @default.Width;

        CustomPageSelection = @default.CustomPageSelection;

        BorderStyle = @default.BorderStyle;
        BorderThickness = @default.BorderThickness;
        BorderColor = @default.BorderColor;
        Padding = @default.Padding;
        BackgroundColor = @default.BackgroundColor;
    }
}
