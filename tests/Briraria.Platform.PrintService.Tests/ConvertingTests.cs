using System.Reflection;
using System.Text;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Daemon.Interfaces;
using Briraria.Platform.PrintService.Converting;
using Briraria.Platform.PrintService.Converting.Aspose;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag;
using Briraria.Platform.PrintService.Template.Engine;
using Briraria.Platform.PrintService.Template.Page;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

namespace Briraria.Platform.PrintService.Tests;

public class ConvertingTests
{
    private record FakeConverter(string ConverterId, IReadOnlyList<string> InputFormats, IReadOnlyList<string> OutputFormats) : IConverter
    {
        public Task ConvertAsync(Stream source, Stream destination, ConverterArguments arguments, CancellationToken cancellationToken = default)
            => Task.CompletedTask;
    }

    private static ConverterFactory Factory(string active)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(active.Split(',')
            .Select((id, i) => KeyValuePair.Create($"Briraria:Print:ActiveConverters:{i}", (string?)id))).Build();
        return new ConverterFactory(
        [
            new FakeConverter("A", [".html"], [".docx"]),
            new FakeConverter("B", [".html"], [".docx", ".pdf", ".xlsx"]),
            new FakeConverter("C", [".html", ".htm"], [".docx", ".odt", ".pdf", ".tiff"]),
        ], config);
    }

    [Theory]
    [InlineData("A", ".html", ".docx", "A")]
    [InlineData("A,B", ".HTML", ".Docx", "B")] // more formats first; formats ignore case
    [InlineData("A,B,C", ".html", ".docx", "C")]
    [InlineData("A,B,C", ".html", ".xlsx", "B")]
    public void ConverterFactory_PicksActiveConverterWithMostFormats(string active, string input, string output, string expected)
        => Assert.Equal(expected, Factory(active).GetConverter(input, output).ConverterId);

    [Theory]
    [InlineData("A,B", ".html", ".tiff")] // only the inactive C converts to tiff
    [InlineData("a,b,c", ".html", ".docx")] // converter ids are case-sensitive
    public void ConverterFactory_NoMatch_Throws(string active, string input, string output)
    {
        var ex = Assert.Throws<NotSupportedException>(() => Factory(active).GetConverter(input, output));
        Assert.Equal(string.Format(Errors.HasNoMatchConverter, input, output), ex.Message);
    }

    public class NullProxy : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => null;
    }

    private static readonly AsposeConverter Converter = new(DispatchProxy.Create<IDaemonHost, NullProxy>(),
        new ConfigurationAppSettingsService(new ConfigurationBuilder().Build()), NullLogger<AsposeConverter>.Instance);

    private static ConverterArguments Args(string format, FixedDocElementsRendered rendered, bool withTitles = true, NumerationParameters numeration = null)
    {
        var raw = new FixedDocElementsRaw();
        raw.AddRunningTitle(new RunningTitleParameters { Visible = true, Height = 1, Margins = new MarginSettings(0.2, 0, 0.2, 0) }, RunningTitleType.Header);
        raw.AddRunningTitle(new RunningTitleParameters { Visible = true, Height = 1 }, RunningTitleType.Footer);
        var page = new PageParameters { Format = PageFormat.A4, Margins = new MarginSettings(1, 1, 1, 1), FixedElements = withTitles ? raw : null, Numeration = numeration };
        return new ConverterArguments("report", ".html", format, page, rendered);
    }

    private static async Task<string[]> ConvertAsync(string html, ConverterArguments args)
    {
        using var output = new MemoryStream();
        await Converter.ConvertAsync(new MemoryStream(Encoding.UTF8.GetBytes(html)), output, args);
        return Encoding.UTF8.GetString(output.ToArray()).Split('\n', StringSplitOptions.TrimEntries);
    }

    [Theory]
    [InlineData("width: calc(100 - 20)", "width: 80")] // unitless operands
    [InlineData("width: calc(400pt - 20px)", "width: 385pt")] // the second operand is converted to the first one's unit
    [InlineData("width: calc(2cm + 10mm)", "width: 3cm")]
    [InlineData("width: calc(2000px - 1000px)", "width: 1000px")] // four-digit second operand
    public void CalcInStyle_IsComputedInTheFirstOperandsUnit(string style, string expected)
    {
        var html = AsposeHelper.TryCalculateCssFunction(new MemoryStream(Encoding.UTF8.GetBytes($"<p style='{style}'>x</p>")), NullLogger.Instance);

        Assert.Equal(expected, html.QuerySelector("p")!.GetAttribute("style"));
    }

    private const string ThreePages = "<p>Один</p><div style='page-break-after: always'></div><p>Два</p><p style='page-break-before: always'>Три</p>";

    [Fact]
    public async Task Convert_PageNumbersStartAtStartPageAndCountAllPages()
    {
        var lines = await ConvertAsync(ThreePages, Args(".docx",
            new FixedDocElementsRendered("<p>Стр. $PAGENUMBER$</p>", "<p>Всего $PAGECOUNT$</p>"), numeration: new NumerationParameters(10, 2)));

        Assert.Equal(3, lines.Count(l => l.StartsWith("=== Page")));
        Assert.Equal(new[] { "[HeaderPrimary] Стр.", "[HeaderPrimary] Стр. 10", "[HeaderPrimary] Стр. 11" }, lines.Where(l => l.StartsWith("[Header")));
        Assert.Equal(Enumerable.Repeat("[FooterPrimary] Всего 3", 3), lines.Where(l => l.StartsWith("[Footer")));
    }

    [Fact]
    public async Task Convert_ListRunningTitlesFollowItemBreaks()
    {
        const string html = "<style>div.item-break-indicator { page-break-after: always; }</style>"
            + "<div class='item-break-indicator'>item-break-indicator1</div><p>A1</p><p style='page-break-before: always'>A2</p>"
            + "<div class='item-break-indicator' style='page-break-before: always'>item-break-indicator2</div><p>B1</p>";
        var titles = new Dictionary<string, (string Header, string Footer)> { ["1"] = ("<p>Счёт 1, стр. $PAGENUMBER$</p>", null), ["2"] = ("<p>Счёт 2, стр. $PAGENUMBER$</p>", null) };

        var lines = await ConvertAsync(html, Args(".odt", new FixedDocElementsRendered(titles)));

        // Marker pages are dropped; numbering runs through the whole document.
        Assert.Equal(new[] { "A1", "A2", "B1" }, lines.Where(l => l is "A1" or "A2" or "B1" || l.StartsWith("item-break")));
        Assert.Equal(new[] { "[HeaderPrimary] Счёт 1, стр. 1", "[HeaderPrimary] Счёт 1, стр. 2", "[HeaderPrimary] Счёт 2, стр. 3" }, lines.Where(l => l.StartsWith("[Header")));

        titles.Remove("2");
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => ConvertAsync(html, Args(".docx", new FixedDocElementsRendered(titles))));
        Assert.Equal(string.Format(Errors.Converter_CantFindRunningTitleWithId, "2"), ex.Message);
    }

    [Fact]
    public async Task Convert_WithoutRunningTitleParameters_WritesBodyOnly()
    {
        var lines = await ConvertAsync(ThreePages, Args(".docx", new FixedDocElementsRendered("<p>Шапка</p>"), withTitles: false));

        Assert.DoesNotContain(lines, l => l.StartsWith("[Header"));
        Assert.Contains($"Author: {AsposeHelper.BrirariaAuthorName}; Company: {AsposeHelper.BrirariaAuthorFullName}", lines[1]);
        Assert.Contains("Три", lines);
    }

    [Fact]
    public void ConvertToTiff_OnePagePerItemWithItsHeaderAndNoBreakPages()
    {
        // Body as the parser emits it for a paged format: each item opens with its break marker, alone on its page.
        static string Item(int key) => $"<div class=\"item-break-indicator\" style=\"font-size: 1px;\">item-break-indicator{key}</div><p>Заказ {key}</p>";
        var html = $"<style>{FixedElementTagParser.GetItemBreakStyle()}</style>{Item(1)}<div style=\"page-break-after: always;\"></div>{Item(2)}";
        var titles = new Dictionary<string, (string Header, string Footer)> { ["1"] = ("<p>Счёт 1, стр. $PAGENUMBER$ из $PAGECOUNT$</p>", null), ["2"] = ("<p>Счёт 2, стр. $PAGENUMBER$ из $PAGECOUNT$</p>", null) };
        var args = Args(".tiff", new FixedDocElementsRendered(titles));
        args.PageParameters.Validate();
        using var output = new MemoryStream();

        Converter.ConvertToTiff(new MemoryStream(Encoding.UTF8.GetBytes(html)), output, args, false);

        var lines = Encoding.UTF8.GetString(output.ToArray()).Split('\n', StringSplitOptions.TrimEntries);
        Assert.Contains("600x600 dpi", lines[0]);
        // A4; the top margin holds the header band (1 cm + 1 cm); the footer has no content, so no band.
        Assert.Equal(2, lines.Count(l => l.StartsWith("=== Page") && l.EndsWith(": 595.3x841.9 pt, margins 56.7 28.3 28.3 28.3 pt ===")));
        Assert.DoesNotContain(lines, l => l.Contains("item-break-indicator"));
        Assert.Equal(new[] { "[Header] Счёт 1, стр. 1 из 2", "Заказ 1", "[Header] Счёт 2, стр. 2 из 2", "Заказ 2" },
            lines.Where(l => l.StartsWith("[Header") || l.StartsWith("Заказ")));
    }
}
