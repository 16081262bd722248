using System.Globalization;
using System.Text;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Template;
using Briraria.Platform.PrintService.Template.Engine;
using Briraria.Platform.PrintService.Template.Page;
using Briraria.Platform.Storage;

#nullable enable

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;

/// <summary>
/// Дописывает в конец блока стилей отчета стили страницы: шрифт по умолчанию, размер и поля страницы,
/// разрывы между экземплярами данных. Перед рендером применяет условные макеты страницы, выражения которых
/// истинны для данных печати.
/// </summary>
public class BrirariaReportMetaStyleAfterContentTagExtender : ITagParserExtender, IPreRenderAction
{
    private readonly FontManager _fontManager;

    public BrirariaReportMetaStyleAfterContentTagExtender(FontManager fontManager)
    {
        _fontManager = fontManager ?? throw new ArgumentNullException(nameof(fontManager));
    }

    public OutputPosition Position => OutputPosition.OnlyLast;

    /// <summary>
    /// Runs before the closing style tag, once the page parameters are validated and normalized.
    /// </summary>
    public InjectionOrder InjectionOrder => InjectionOrder.AfterContent;

    public Type ExpandsTagParser => typeof(BrirariaReportMetaStyleTagParser);

    /// <summary>
    /// Оборачивает содержимое отдельно выводимого элемента (колонтитула, плавающего блока) в собственный
    /// html-документ со шрифтом по умолчанию.
    /// </summary>
    public static string WrapSeparateCshtml(string cshtml, IDocumentParseContext context, FontManager fontManager)
    {
        return $"<html><head><style>{GetFontStyle(context.PageParameters, fontManager)}</style></head><body>{cshtml}</body></html>";
    }

    public async Task InjectAsync(IDocumentParseContext context, Stream destination, CancellationToken cancellationToken = default)
    {
        var style = new StringBuilder()
            .Append(GetFontStyle(context.PageParameters, _fontManager))
            .Append(GetPageStyle(context.PageParameters))
            .Append(FixedElementTagParser.GetItemBreakStyle());

        await destination.WriteAsync(style.ToString().ToReadOnlyMemoryBytes(), cancellationToken);
    }

    /// <summary>
    /// Conditional layouts are applied in their order, so a later matching layout overrides the
    /// values of an earlier one. The page layout serves the whole document, so the expressions are
    /// evaluated at the root model iteration over its first item, as fixed elements printed once are.
    /// </summary>
    public async Task ExecuteAsync(TemplateDataModel tdm, IReadOnlyDictionary<string, AbsolutePositionedElementRendered[]>? absoluteElements = null, CancellationToken ct = default)
    {
        var context = tdm.ParseContext;
        var pageParameters = context?.PageParameters;
        if (pageParameters == null || !pageParameters.ConditionalPageParams.NullableAny())
        {
            return;
        }

        var iterationTag = context!.Structure.First(ModelIterationTagParserBase.IsModelIterationTag);
        var rootItemVar = DataBindIteratorAttributeParserBase.GetArrayItemVar(iterationTag);
        rootItemVar.Getter = () => tdm.GetRootEntities<IKeyedEntity>()?.FirstOrDefault();
        var applied = false;
        foreach (var conditional in pageParameters.ConditionalPageParams)
        {
            if (!await context.Expressions[conditional.ExpressionId].Value!.EvaluateAsync(tdm, iterationTag.Order + 1, cancellationToken: ct))
            {
                continue;
            }

            var layout = conditional.Value;
            // A new format or size brings its own size and orientation; the rest is taken from the
            // layout when it sets it.
            if (layout.Format != null || layout.Size != null)
            {
                pageParameters.Format = layout.Format ?? pageParameters.Format;
                pageParameters.Size = (PageSize)layout.Size?.Clone()!;
                pageParameters.Orientation = layout.Orientation;
            }
            else
            {
                pageParameters.Orientation = layout.Orientation ?? pageParameters.Orientation;
            }

            pageParameters.Margins = (MarginSettings?)layout.Margins?.Clone() ?? pageParameters.Margins;
            pageParameters.Numeration = layout.Numeration ?? pageParameters.Numeration;
            applied = true;
        }

        rootItemVar.Getter = null;

        if (applied)
        {
            pageParameters.Validate();
            pageParameters.Normalize();
        }
    }

    private static string GetFontStyle(PageParameters? pageParameters, FontManager fontManager)
    {
        var font = pageParameters?.DefaultFont;
        if (font == null || string.IsNullOrWhiteSpace(font.Family) && font.Size == null)
        {
            return string.Empty;
        }

        var style = new StringBuilder("body {");
        if (!string.IsNullOrWhiteSpace(font.Family))
        {
            // The family is replaced by an installed one, as the style attribute parser does.
            style.Append($" font-family: '{fontManager.GetInstalledFontFamily(font.Family)}';");
        }

        if (font.Size != null)
        {
            style.Append($" font-size: {font.Size.Value.ToString(CultureInfo.InvariantCulture)}pt;");
        }

        return style.AppendLine(" }").ToString();
    }

    /// <summary>
    /// Page size is in millimetres and margins in centimetres. The "@" is doubled for Razor.
    /// </summary>
    private static string GetPageStyle(PageParameters? pageParameters)
    {
        if (pageParameters?.Size?.Width == null || pageParameters.Size.Height == null)
        {
            return string.Empty;
        }

        var (shortSide, longSide) = (Math.Min(pageParameters.Size.Width.Value, pageParameters.Size.Height.Value),
            Math.Max(pageParameters.Size.Width.Value, pageParameters.Size.Height.Value));
        var (width, height) = pageParameters.Orientation == PageOrientation.Landscape ? (longSide, shortSide) : (shortSide, longSide);

        var style = new StringBuilder($"@@page {{ size: {width}mm {height}mm;");
        if (pageParameters.Margins != null)
        {
            var m = pageParameters.Margins;
            style.Append(string.Format(CultureInfo.InvariantCulture, " margin: {0}cm {1}cm {2}cm {3}cm;", m.Top, m.Right, m.Bottom, m.Left));
        }

        return style.AppendLine(" }").ToString();
    }
}
