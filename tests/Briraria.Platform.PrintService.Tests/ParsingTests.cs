using System.Text;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.BusinessModel;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.IO;
using Briraria.Platform.PrintService.Parsing.HTML.Enums;
using Briraria.Platform.PrintService.Parsing.HTML.Helpers;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.Double;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.String;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Render.Data.Model.Builder;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.PrintService.Template;
using Briraria.Platform.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using Xunit;

namespace Briraria.Platform.PrintService.Tests;

/// <summary>
/// Чтение шаблона (TemplateReader, HtmlTagReader, HtmlTag), разбор в Razor через DocumentParser и
/// помощники CSS.
/// </summary>
public class ParsingTests
{
    private static TemplateReader Reader(string text, bool bom = false) =>
        new(new MemoryStream([.. (bom ? Encoding.UTF8.GetPreamble() : []), .. Encoding.UTF8.GetBytes(text)]));

    private static List<(string? Text, HtmlTag? Tag)> ReadAll(string text)
    {
        var reader = new HtmlTagReader(Reader(text));
        var parts = new List<(string?, HtmlTag?)>();
        while (reader.Read() is var (textBefore, tag))
        {
            parts.Add((textBefore?.ToString(), tag));
            if (tag == null)
                break;
        }

        return parts;
    }

    [Fact]
    public async Task RussianTemplate_ParsesToRazorSource_AsRegistered()
    {
        using var scope = TestServices.CreateScope();
        const string template =
            "<briraria-report><briraria-report-meta>@page { size: A4; }\n" +
            "<briraria-meta meta-id=\"data-binding\" meta-value='{\"ModelId\":\"Order\",\"ModelBind\":\"\"}'/>" +
            "<briraria-meta meta-id=\"layout-page\" meta-value='{\"Format\":\"A4\"}'/>" +
            "</briraria-report-meta>\n<!-- Заголовок отчета -->\n" +
            "<briraria-report-body><h1 class=\"заголовок\" title=\"Счёт № 1\">Счёт на оплату</h1>\n" +
            "<p grid=\"12\" id=\"строка\">Итого: сто рублей<br></p></briraria-report-body></briraria-report>";
        var context = new DocumentParseContext { TargetFormat = ".html" };
        using var cshtml = new MemoryStream();

        await scope.ServiceProvider.GetRequiredService<IDocumentParser>().ParseAsync(context, Reader(template, bom: true), cshtml);

        var razor = Encoding.UTF8.GetString(cshtml.ToArray());
        Assert.StartsWith("<html><head><style>@@page { size: A4; }", razor);
        Assert.Contains("<h1 class=\"заголовок\" title=\"Счёт № 1\">Счёт на оплату</h1>", razor);
        Assert.Contains("<p grid=\"12\" >Итого: сто рублей<br/></p>", razor);
        Assert.DoesNotContain("Заголовок отчета", razor);
        Assert.Equal("Order", context.RootModel.Name);
    }

    [Theory]
    // Комментарий отбрасывается, текст вокруг остается.
    [InlineData("a<!-- <b> -->c<i>", "ac", "<i>")]
    // Элементы без содержимого делаются самозакрытыми.
    [InlineData("<br><IMG src=\"x.png\"><hr/>", "", "<br/>|<IMG src=\"x.png\"/>|<hr/>")]
    // DOCTYPE и объявление xml остаются текстом, "<" без имени тега тоже.
    [InlineData("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0//EN\"><?xml version=\"1.0\"?>1 < 2<p>", "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0//EN\"><?xml version=\"1.0\"?>1 < 2", "<p>")]
    // "@" в тексте удваивается для Razor, в аттрибутах нет.
    [InlineData("@media print<a href=\"mailto:a@b.ru\">a@b.ru</a>", "@@media print|a@@b.ru", "<a href=\"mailto:a@b.ru\">|</a>")]
    public void Reader_SplitsTextAndTags(string template, string texts, string tags)
    {
        var parts = ReadAll(template);

        Assert.Equal(texts, string.Join("|", parts.Select(p => p.Text).Where(t => t != null)));
        Assert.Equal(tags, string.Join("|", parts.Select(p => p.Tag?.SourceString).Where(t => t != null)));
        Assert.Null(parts[^1].Tag);
    }

    [Fact]
    public void Reader_TagError_NamesLineAndPosition()
    {
        var e = Assert.Throws<TagStructureExteption>(() => ReadAll("<p>\nстрока\n<a x='1'y>"));

        Assert.Contains("(строка 2, позиция 18)", e.Message);
        Assert.IsType<TagStructureExteption>(e.InnerException);
    }

    [Theory]
    [InlineData("Привет, мир", true)]
    [InlineData("Смайл 😀 и 𝄞", true)]
    [InlineData("😀", false)]
    public async Task TemplateReader_ReadsBomAndCharsOutsideBasicPlane(string text, bool bom)
    {
        using var reader = Reader(text, bom);

        Assert.Equal(text, await reader.ReadToEndAsync());
    }

    [Theory]
    [InlineData("<div grid=\"12\" id=\"1\">", "id", "<div grid=\"12\" >")]
    [InlineData("<div id='1' grid='1'>", "id", "<div grid='1'>")]
    [InlineData("<div grid id>", "id", "<div grid >")]
    public void HtmlTag_TryRemoveAttribute_RemovesOnlyThatAttribute(string source, string key, string expected)
    {
        var tag = HtmlTag.Build(source);

        tag.TryRemoveAttribute(key);

        Assert.Equal(expected, tag.SourceString);
        Assert.False(tag.Attributes.ContainsKey(key));
    }

    [Theory]
    [InlineData("<a title=\"a>b\">", "<a title=\"a>b\" style='x' >")]
    [InlineData("<a title=\"a/>b\"/>", "<a title=\"a/>b\" style='x' />")]
    public void HtmlTag_AddAttribute_ChangesOnlyTheTagEnd(string source, string expected)
    {
        var tag = HtmlTag.Build(source);

        tag.AddAttribute("style", "x");

        Assert.Equal(expected, tag.SourceString);
    }

    [Fact]
    public void HtmlTag_WrittenQuotes_ReadBackByTheTagReader()
    {
        var tag = HtmlTag.Build("<p style=\"a\" title='say \"hi\"'>");

        tag.ReplaceAttributeValue("style", "font-family: 'X'");
        tag.AddAttribute("lang", "it's");

        var read = HtmlTag.Build(tag.SourceString).Attributes;
        Assert.Equal(("font-family: 'X'", "it's"), (read["style"], read["lang"]));
        Assert.Equal("say \"hi\"", HtmlTag.Build($"<a {tag.GetAttributesString}>").Attributes["title"]);
        var source = tag.SourceString;
        Assert.Throws<ArgumentException>(() => tag.AddAttribute("lang", "x"));
        Assert.Equal(source, tag.SourceString);
        tag.TryRemoveAttribute("style");
        Assert.DoesNotContain("font-family", tag.SourceString);
    }

    [Fact]
    public void HtmlTag_BuildFromString_UsesGivenEncoding()
    {
        var tag = HtmlTag.Build("<p title=\"Привет\">", Encoding.Unicode);

        Assert.Equal("Привет", tag.Attributes["title"]);
    }

    [Theory]
    [InlineData("rgb(0,0,0)", 0, 0, 0, 255)]
    [InlineData("rgb(10, 0, 5)", 10, 0, 5, 255)]
    [InlineData("rgb(255 0 0 / 0.5)", 255, 0, 0, 128)]
    public void ColorHelper_ParsesRgbArguments(string input, byte r, byte g, byte b, byte a)
    {
        Assert.True(ColorHelper.TryParse(input, out var color));
        Assert.Equal(new SKColor(r, g, b, a), color);
    }

    [Fact]
    public void ColorHelper_UnsetInAnyCase_IsNoColour()
    {
        Assert.True(ColorHelper.TryParse("Unset", out var color));
        Assert.Null(color);
    }

    [Theory]
    [InlineData("2px dotted", BorderStyle.Dotted, false)]
    [InlineData("0", BorderStyle.None, false)]
    [InlineData("2 solid", null, true)]
    public void CssHelper_ParseBorder_ReadsNumbersNotAsStyle(string input, BorderStyle? style, bool throws)
    {
        if (throws)
        {
            Assert.Throws<TemplateStructureException>(() => CssHelper.ParseBorder(input));
            return;
        }

        Assert.Equal(style, CssHelper.ParseBorder(input).Style);
    }

    [Fact]
    public void CssHelper_ParsePadding_UnsetIsZero()
    {
        var padding = CssHelper.ParsePadding("unset 1cm");

        Assert.Equal(0, padding.Top);
        Assert.Equal(1, padding.Left, 3);
    }

    [Fact]
    public void HtmlStyleAttribute_ReadsAndWritesProperties()
    {
        var style = new HtmlStyleAttribute("width: 2cm; /* note */ background: url('a;b.png'); FONT-family: 'Times New Roman'");

        style["font-family"]!.ReplaceValue("Arial");
        style.TryRemoveAttribute("width");

        Assert.Equal("background: url('a;b.png');FONT-family: Arial;", style.Value);
        Assert.Null(style["width"]);
    }

    [Fact]
    public void HtmlSerializer_AttributeTextRoundTrips()
    {
        var text = "font-family: 'Times & Co'";

        var serialized = HtmlSerializer.SerializeTextToAttribute(text);

        Assert.DoesNotContain("'", serialized);
        Assert.Equal(text, HtmlSerializer.DeserializeTextFromAttribute(serialized));
        Assert.Equal(["a", "b"], HtmlSerializer.DeserializeFromAttribute<string[]>("[&quot;a&quot;,&quot;b&quot;]"));
    }

    [Fact]
    public void DocumentStructure_TagInFirstRootScope_FindsItAndDeclaresUnnamedValue()
    {
        var structure = new DocumentStructure();
        structure.AddOpened("body", blockType: DocumentBlockType.Root);
        structure.DeclareScope(ScopeType.Root);
        structure.AddOpened("p");

        Assert.Equal(ScopeType.Root, structure.FindParentScopeBy(ScopeType.Root)?.Type);
        Assert.Equal("sum_0_Value", structure.DeclareValue(new PrecodedFieldPointer("sum", PropertyType.Double, "sum")).Name);
    }

    [Fact]
    public void FormatterModifiers_CompareByKeyAndArguments()
    {
        var modifier = new FormatterFieldModifier(DoubleBindFormatterPart.Key, "{}");

        Assert.True(modifier == new FormatterFieldModifier(DoubleBindFormatterPart.Key, "{}"));
        Assert.True(modifier != null);
    }

    private class NoDefaultsFormatterPart : FieldFormatterPartBase<string>
    {
        public override CustomFormatter Descriptor => new() { Id = "NoDefaults" };

        public override Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder, string propertyData) =>
            Task.FromResult(fieldValue);
    }

    [Fact]
    public async Task FieldFormatter_DefaultsAndArguments()
    {
        var formatter = new FieldFormatter([new NoDefaultsFormatterPart(), new DoubleBindFormatterPart(), new SubstringBindFormatterPart()]);
        var field = new PrecodedFieldPointer("sum", PropertyType.Double, "sum");

        formatter.ModifyField(HtmlTag.Build("<span>"), new DocumentParseContext(), field);

        Assert.Equal(DoubleBindFormatterPart.Key, Assert.Single(field.Modifiers).Key);
        // Отрицательная длина подстроки ограничивается нулем.
        Assert.Equal("", await formatter.InvokeAsync(null, "abcdef", 0, SubstringBindFormatterPart.Key, "{\"StartIndex\":1,\"Length\":-1}"));
        // Форматер без частей возвращает значение как есть.
        Assert.Equal(5, await new FieldFormatter().InvokeAsync(null, 5, 0));
    }

    private class FirstParser : IExactTagParser
    {
        public virtual Type LinkedParser => null;
        public virtual ActivationType? LinkActivation => null;
        public bool MandatoryLink => false;
        public bool CanParse(HtmlTag tag, IDocumentParseContext context) => false;
        public Task ParseAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination,
            DocumentParserCallback callback = null, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }

    private class BeforeFirstParser : FirstParser
    {
        public override Type LinkedParser => typeof(FirstParser);
        public override ActivationType? LinkActivation => ActivationType.Before;
    }

    private class AlsoBeforeFirstParser : BeforeFirstParser;

    [Fact]
    public void OrderTagParsers_LinkToTakenEndOfChain_NamesThatEnd()
    {
        var e = Assert.Throws<InvalidOperationException>(() =>
            DocumentParser.OrderTagParsers([new FirstParser(), new BeforeFirstParser(), new AlsoBeforeFirstParser()]));

        Assert.StartsWith($"У парсера тегов «{nameof(FirstParser)}»", e.Message);
    }
}
