/*
 * Parses rpthtml templates with the registered IDocumentParser and checks the generated cshtml
 * text and the DocumentParseContext: root model, tag structure and page parameters. Two tests
 * instead run a full print through PrintHost and check the HTML that comes back. Template wraps a
 * body in report markup whose metas default to an Order data binding followed by an A4 page
 * layout. ParseAsync defines expression e1 as a constant true before parsing, because condition
 * tags refer to it. ParsedModel lets static print helpers run against a parse context without
 * loading data. Rule tests unwrap the thrown TemplateStructureException and compare the innermost
 * message with the Errors resources.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.BusinessModel;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.IO;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Render.Data.Model.Builder;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.PrintService.Template;
using Briraria.Platform.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using Xunit;

namespace Briraria.Platform.PrintService.Tests;

/// <summary>
/// Парсеры тегов, метатегов и атрибутов через <see cref="IDocumentParser"/>, как они зарегистрированы
/// (AddBrirariaHtmlParsingServices), с реквизитами модели заказов.
/// </summary>
public class TagParsersTests
{
    /// <summary>
    /// ModelBind is empty here. The table iterator test replaces it with the id of its table.
    /// </summary>
    private const string DataBinding = "<briraria-meta meta-id=\"data-binding\" meta-value='{\"ModelId\":\"Order\",\"ModelBind\":\"\"}'/>";

    /// <summary>
    /// A span bound to Order.Number as a String; after parsing, none of its data-bind attributes
    /// may remain in the output.
    /// </summary>
    private const string Number = "<span briraria-data-bind briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Number\" briraria-data-bind-property-type=\"String\"></span>";

    /// <summary>
    /// A format string iterating Order.Lines: placeholder {0} takes extra attributes for the li and
    /// {1} its content.
    /// </summary>
    private const string LinesIterator = "<ul><li briraria-data-bind-iterator briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Lines\"{0}>{1}</li></ul>";

    /// <summary>Модель данных шаблона над разобранным контекстом, без загрузки данных.</summary>
    private sealed class ParsedModel : TemplateDataModel
    {
        /// <summary>
        /// Setting ParseContext lets helpers such as OrderByOptionsAsync and
        /// TryPrintIteratorBorderDivider see the parsed structure and expressions.
        /// </summary>
        public ParsedModel(IServiceProvider services, IDocumentParseContext context)
            : base(new DefaultPrintBody(1, new IdCollectionFilter { ObjectIds = [1] }), services.GetRequiredService<IFieldCallManager>(),
                services.GetRequiredService<IRequisitesManager>(), services)
            => ParseContext = context;
    }

    private static IServiceScope CreateScope() => TestServices.CreateScope();

    /// <summary>
    /// beforeBody goes between the meta block and the body, which is where the header and footer
    /// test puts its elements.
    /// </summary>
    private static string Template(string body, string metas = DataBinding, string beforeBody = "") =>
        "<briraria-report><briraria-report-meta>" + metas +
        "<briraria-meta meta-id=\"layout-page\" meta-value='{\"Format\":\"A4\"}'/>" +
        "</briraria-report-meta>" + beforeBody +
        "<briraria-report-body>" + body + "</briraria-report-body></briraria-report>";

    /// <summary>
    /// TargetFormat changes what the parser writes; for example, .docx adds item break markers.
    /// </summary>
    private static async Task<(string Cshtml, DocumentParseContext Context)> ParseAsync(IServiceScope scope, string template, string format = ".html")
    {
        var context = new DocumentParseContext { TargetFormat = format };
        // Всегда истинное условие для тегов с условием.
        context.Expressions["e1"] = new ExpressionContainer
        {
            Id = "e1",
            Value = new Expression { Type = ExpressionType.Constant, Value = new ExpressionConstant { Type = PropertyType.Bool, Value = true } }
        };
        // The template is read from UTF-8 bytes, and the cshtml is collected in memory and decoded
        // the same way.
        using var reader = new TemplateReader(new MemoryStream(Encoding.UTF8.GetBytes(template)));
        using var cshtml = new MemoryStream();

        await scope.ServiceProvider.GetRequiredService<IDocumentParser>().ParseAsync(context, reader, cshtml);

        return (Encoding.UTF8.GetString(cshtml.ToArray()), context);
    }

    /// <summary>
    /// Splitting on the part yields one more piece than there are occurrences; for example, "a{b{c"
    /// split on "{" gives 3 pieces, hence 2.
    /// </summary>
    private static int Count(string text, string part) => text.Split(part).Length - 1;

    /// <summary>
    /// Only the paged .docx format should get item break markers; .html should not.
    /// </summary>
    [Theory]
    [InlineData(".html", false)]
    [InlineData(".docx", true)]
    public async Task DataBinding_SetsMainModel_AndBodyIteratesItsInstances(string format, bool itemBreaks)
    {
        using var scope = CreateScope();

        var (cshtml, context) = await ParseAsync(scope, Template("<p>" + Number + "</p>"), format);

        // Both the root model and its data tree take the name Order from the data-binding meta.
        Assert.Equal("Order", context.RootModel.Name);
        Assert.Equal("Order", context.RootModel.DataTree.Name);
        // The body is wrapped in a loop over the root instances. The loop runs zero times when
        // RootElements_Order is null, and the parse context is reset for each instance.
        Assert.Contains("for (Model.InstanceIndex = 0; Model.InstanceIndex < (RootElements_Order?.Count ?? 0); Model.InstanceIndex++)", cshtml);
        Assert.Contains("RootElements_Order_Counter++;", cshtml);
        Assert.Contains("Model.ParseContext.Reset();", cshtml);
        // Разрыв перед каждым экземпляром нужен конвертеру постраничных форматов.
        Assert.Equal(itemBreaks, cshtml.Contains("class=\"item-break-indicator\""));
        Assert.DoesNotContain("briraria-data-bind", cshtml);
        // The generated page must open its body before closing it.
        Assert.True(cshtml.IndexOf("<body>", StringComparison.Ordinal) < cshtml.IndexOf("</body>", StringComparison.Ordinal));
    }

    [Fact]
    public async Task Iteration_WithOrderByAndCounter_SortsItemsAndNumbersRows()
    {
        using var scope = CreateScope();
        // Lines are sorted by product, descending.
        var orderBy = " briraria-data-bind-iterator-orderby='[{\"PropertyPath\":\"Order.Lines.Product\",\"Direction\":\"Desc\"}]'";
        // The counter sits inside the iterator, and the amount tag follows it with target prev,
        // meaning the iterator just before it.
        var body = string.Format(LinesIterator, orderBy, "<b briraria-data-bind-counter></b>") +
                   "<i briraria-data-bind-iterator-amount briraria-data-bind-iterator-amount-target=\"prev\"></i>";

        var (cshtml, context) = await ParseAsync(scope, Template(body));

        Assert.Contains("DataBindIteratorAttributeParserBase.OrderByOptionsAsync(", cshtml);
        // The counter prints its zero-based variable plus one, so rows are numbered from 1.
        Assert.Matches(@"<b\s*>@\(\s*\w+_Counter \+ 1\s*\)</b>", cshtml);
        Assert.Matches(@"DataBindIteratorAmountAttributeParser\.GetIteratorAmount\(Model, ""\w+"", \d+\)", cshtml);

        // The iterator is found by its stored orderby attribute, and its Order is passed to
        // OrderByOptionsAsync just as the generated code does at print time.
        var iterator = context.Structure.Single(t => t.OutputAttributes?.ContainsKey(DataBindIteratorAttributeParserBase.BrirariaDataBindOrderByAttributeName) == true);
        // Sorting these three products descending must give В, Б, А.
        List<OrderLine> lines = [new() { Id = 1, Product = "Б" }, new() { Id = 2, Product = "В" }, new() { Id = 3, Product = "А" }];
        var sorted = await DataBindIteratorAttributeParserBase.OrderByOptionsAsync(lines, iterator.Order, new ParsedModel(scope.ServiceProvider, context));

        Assert.Equal(["В", "Б", "А"], sorted.Select(l => l.Product));
    }

    /// <summary>
    /// One row is a plain condition block; the other is a data-bind span that also carries an
    /// expression.
    /// </summary>
    [Theory]
    [InlineData("<div briraria-data-bind-condition briraria-data-bind-expression=\"e1\">x</div>")]
    [InlineData("<span briraria-data-bind briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Number\" briraria-data-bind-property-type=\"String\" briraria-data-bind-expression=\"e1\"></span>")]
    public async Task Condition_WrapsTagInItsExpressionOnce(string body)
    {
        using var scope = CreateScope();

        var (cshtml, _) = await ParseAsync(scope, Template(body));

        // The expression check must appear exactly once. Wrapping the tag twice would print it
        // under two nested conditions.
        Assert.Equal(1, Count(cshtml, "if (await Model.ParseContext.Expressions[\"e1\"].Value.EvaluateAsync(Model, "));
        Assert.DoesNotContain("briraria-data-bind", cshtml);
        // Equal counts of opening and closing braces show that every generated block is closed.
        Assert.Equal(Count(cshtml, "{"), Count(cshtml, "}"));
    }

    /// <summary>
    /// Значение switch вычисляемого стиля дает код шаблона: печать не требует его у запроса как значение
    /// переменной; случай по умолчанию, где бы он ни стоял, замыкает цепочку, а константа с кавычками
    /// остается текстом.
    /// </summary>
    [Theory]
    [InlineData("color", "{\"ExpressionId\":\"big\",\"Value\":{\"Type\":\"Constant\",\"Value\":\"red\"}},{\"ExpressionId\":\"default\",\"Value\":{\"Type\":\"Constant\",\"Value\":\"green\"}}", "green", "red")]
    [InlineData("color", "{\"ExpressionId\":\"default\",\"Value\":{\"Type\":\"Constant\",\"Value\":\"green\"}},{\"ExpressionId\":\"big\",\"Value\":{\"Type\":\"Constant\",\"Value\":\"red\"}}", "green", "red")]
    [InlineData("font-family", "{\"ExpressionId\":\"big\",\"Value\":{\"Type\":\"Constant\",\"Value\":\"\\&quot;Times New Roman\\&quot;, serif\"}},{\"ExpressionId\":\"default\",\"Value\":{\"Type\":\"Constant\",\"Value\":\"Arial\"}}", "Arial", "\"Times New Roman\", serif")]
    public async Task CalculatableStyleSwitch_Prints_ByItsExpressionPerOrder(string name, string cases, string small, string big)
    {
        // PrintHost runs the whole service with seeded data; templates are stored in it and
        // printed through its HTTP API by a user client.
        using var host = new PrintHost();
        await host.SeedAsync();
        // Expression big is true when Order.Amount is greater than 1000.
        var expressions = "<briraria-meta meta-id=\"data-expressions\" meta-value='[{\"Id\":\"big\",\"Value\":{\"Type\":\"Greater\",\"Value\":[" +
                          "{\"Type\":\"Requisite\",\"Value\":\"Order.Amount\"},{\"Type\":\"Constant\",\"Value\":{\"Type\":\"Double\",\"Value\":1000}}]}}]'/>";
        // The style template $(c) is replaced by variable c, whose value comes from the first
        // switch case whose expression holds, or from the default case.
        var style = $"[{{\"Name\":\"{name}\",\"Template\":\"$(c)\",\"Values\":[{{\"Name\":\"c\",\"Type\":\"Switch\",\"Value\":[{cases}]}}]}}]";
        var template = await host.AddTemplateAsync("Стиль.rpthtml", ".rpthtml", Template($"<p style-calculatable='{style}'>{Number}</p>", DataBinding + expressions));
        var client = host.CreateUserClient();

        // Orders are requested as 2 then 1, and the result keeps that order.
        var (id, state) = await PrintHost.PrintAsync(client, new { templateId = template, modelsFilter = new { TypeName = "IdCollectionFilter", ObjectIds = new long[] { 2, 1 } } });

        Assert.Equal(PrintJobStatus.Completed, state.Status);
        var html = await client.GetStringAsync($"/api/print/{id}/result");
        // Each order's paragraph gets its own style value. In the font-family row the escaped
        // quotes come out as plain double quotes.
        Assert.Contains($"<p style='{name}: {small};' ><span>A-2</span></p><p style='{name}: {big};' ><span>A-1</span></p>", html);
    }

    [Fact]
    public async Task CalculatableStyleSwitch_WithOnlyDefaultCaseInAnyLetterCase_IsRejected()
    {
        using var scope = CreateScope();
        // The only case is Default with a capital letter, which still counts as the default case.
        var style = "[{\"Name\":\"color\",\"Template\":\"$(c)\",\"Values\":[{\"Name\":\"c\",\"Type\":\"Switch\",\"Value\":[" +
                    "{\"ExpressionId\":\"Default\",\"Value\":{\"Type\":\"Constant\",\"Value\":\"green\"}}]}]}]";

        var e = await Assert.ThrowsAsync<InvalidOperationException>(() => ParseAsync(scope, Template($"<p style-calculatable='{style}'>x</p>")));

        Assert.Equal(Errors.CalculatableStyleSwitchCantHasOnlyDefaultCase, e.Message);
    }

    /// <summary>
    /// Табличный итератор строк на корневой таблице (по одной в ряд) печатает строки каждого заказа
    /// отобранными (количество больше 2) и упорядоченными, а не только строки первого заказа; строка
    /// подвала таблицы печатается целой.
    /// </summary>
    [Theory]
    [InlineData(new long[] { 1, 2 })]
    [InlineData(new long[] { 2, 1 })]
    public async Task CombinedTableIterator_FiltersAndSortsLinesOfEveryOrder(long[] ids)
    {
        using var host = new PrintHost();
        await host.SeedAsync();
        var expressions = "<briraria-meta meta-id=\"data-expressions\" meta-value='[{\"Id\":\"q\",\"Value\":{\"Type\":\"Greater\",\"Value\":[" +
                          "{\"Type\":\"Requisite\",\"Value\":\"Order.Lines.Quantity\"},{\"Type\":\"Constant\",\"Value\":{\"Type\":\"Int\",\"Value\":2}}]}}]'/>";
        // The table repeats its single body row once per line. Expression q keeps only lines with
        // quantity above 2, the orderby sorts them by product descending, and a footer row
        // follows.
        var table = "<table id=\"t1\" briraria-data-bind-table-iterator briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Lines\" briraria-data-bind-table-iterator-group-count=\"1\"" +
                    " briraria-data-bind-expression=\"q\" briraria-data-bind-iterator-orderby='[{\"PropertyPath\":\"Order.Lines.Product\",\"Direction\":\"Desc\"}]'><tbody><tr><td>" +
                    "<span briraria-data-bind briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Lines.Product\" briraria-data-bind-property-type=\"String\"></span></td></tr></tbody><tfoot><tr><td>Итого</td></tr></tfoot></table>";
        // ModelBind set to t1 ties the main model binding to this table.
        var template = await host.AddTemplateAsync("Строки.rpthtml", ".rpthtml", Template(table, DataBinding.Replace("\"ModelBind\":\"\"", "\"ModelBind\":\"t1\"") + expressions));
        var client = host.CreateUserClient();

        var (id, state) = await PrintHost.PrintAsync(client, new { templateId = template, modelsFilter = new { TypeName = "IdCollectionFilter", ObjectIds = ids } });

        Assert.Equal(PrintJobStatus.Completed, state.Status);
        var html = await client.GetStringAsync($"/api/print/{id}/result");
        // Both request orders give the same two products in the same sequence, so lines of every
        // order are printed, filtered and sorted, not just those of the first order.
        Assert.Equal(["Гайка", "Болт"], Regex.Matches(html, "<span>([^<]*)</span>").Select(m => m.Groups[1].Value));
        // The footer row must be written once and whole, right after the body rows.
        Assert.Contains("</tbody><tfoot><tr><td>Итого</td></tr></tfoot></table>", html);
    }

    [Fact]
    public async Task HeaderAndFooter_AreSeparateDocuments_WhenShown()
    {
        using var scope = CreateScope();
        // The header is shown with height 1.5, and the footer is hidden.
        var metas = DataBinding +
                    "<briraria-meta meta-id=\"layout-header\" meta-value='{\"Show\":true,\"Height\":1.5}'/>" +
                    "<briraria-meta meta-id=\"layout-footer\" meta-value='{\"Show\":false}'/>";
        // The header includes the bound Number span, so its content must refer to the current
        // instance.
        var titles = "<briraria-report-header><p>Шапка " + Number + "</p></briraria-report-header>" +
                     "<briraria-report-footer><p>Подвал</p></briraria-report-footer>";

        var (cshtml, context) = await ParseAsync(scope, Template("<p>Тело</p>", metas, titles));

        var fixedElements = context.PageParameters.FixedElements;
        Assert.Equal(1.5, fixedElements.Header.Height);
        // The header content is a separate HTML document starting with its own head and style.
        Assert.StartsWith("<html><head><style>", fixedElements.Header.Content);
        Assert.Contains("Шапка", fixedElements.Header.Content);
        // The header picks the current order through RootElements_Order indexed by InstanceIndex.
        Assert.Contains("RootElements_Order[Model.InstanceIndex]", fixedElements.Header.Content);
        // A hidden footer is not rendered at all, so its content stays null.
        Assert.False(fixedElements.Footer.Visible);
        Assert.Null(fixedElements.Footer.Content);
        // Neither header nor footer text may leak into the body document.
        Assert.DoesNotContain("Шапка", cshtml);
        Assert.DoesNotContain("Подвал", cshtml);
    }

    [Fact]
    public async Task PageNumbers_BecomePlaceholders_AndSelfClosingTagKeepsTheRest()
    {
        using var scope = CreateScope();

        // One page number tag has a closing tag and the other is self-closing. Both must become
        // anchors with placeholders, and the paragraph after the self-closing tag must survive.
        var (cshtml, _) = await ParseAsync(scope,
            Template("<p><briraria-page-number></briraria-page-number> из <briraria-pages-number/></p><p>хвост</p>"));

        Assert.Matches(@"<a\s*>\$PAGENUMBER\$</a> из <a\s*>\$PAGECOUNT\$</a></p><p>хвост</p>", cshtml);
    }

    [Fact]
    public async Task IteratorDivider_OnVoidTag_IsStoredOnTheIterator_AndKeepsTheRest()
    {
        using var scope = CreateScope();

        var (cshtml, context) = await ParseAsync(scope,
            Template(string.Format(LinesIterator, "", "<i>x</i><hr briraria-data-bind-iterator-divider>") + "<p>хвост</p>"));

        // The iterator is the opening tag that carries the iterator attribute; the closing tag is
        // excluded.
        var iterator = context.Structure.Single(t => t.OutputAttributes?.ContainsKey(DataBindIteratorAttributeParserBase.BrirariaDataBindIteratorAttributeName) == true && !t.IsClosing);
        // The divider is not written in place; it is stored on the iterator under Between as a
        // self-closed hr.
        Assert.Equal("<hr/>", iterator.OutputAttributes!["Between"]);
        Assert.Contains("<p>хвост</p>", cshtml);
        // Без разделителя Border проверка при печати возвращает курсор структуры на место.
        var position = context.Structure.Position;
        Assert.Null(DataBindIteratorAttributeParser.TryPrintIteratorBorderDivider(new ParsedModel(scope.ServiceProvider, context), iterator.Order));
        // Nothing is printed, and the structure position must be the same as before the call, so
        // later tag lookups are not shifted.
        Assert.Equal(position, context.Structure.Position);
    }

    [Fact]
    public async Task PageBreak_IsWrittenBeforeTheTag_WhichStaysWhole()
    {
        using var scope = CreateScope();

        var (cshtml, _) = await ParseAsync(scope, Template("<div briraria-page-break>x</div>"));

        // The break is an empty div written before the tag, and the tag keeps its own content.
        Assert.Matches("<div style=\"page-break-after: always;\"></div><div\\s*>x</div>", cshtml);
    }

    /// <summary>
    /// The bitmap is 2 by 1. At 90 degrees the image becomes 1 by 2, and the style swaps the sizes,
    /// written with two decimals. At 45 and 180 degrees the image keeps its size. In every row the
    /// transform is dropped from the style. The 180 degree row also puts a leading space before the
    /// data URI, and that space is gone in the output.
    /// </summary>
    [Theory]
    [InlineData("transform: rotate(90deg); width: 2cm; height: 1cm", 1, 2, "width: 1.00cm;height: 2.00cm;", "")]
    [InlineData("transform: rotate(45deg); width: 2cm; height: 1cm", 2, 1, "width: 2cm;height: 1cm;", "")]
    [InlineData("transform: rotate(180deg); width: 2cm; height: 1cm", 2, 1, "width: 2cm;height: 1cm;", " ")]
    public async Task RotatedImg_IsTurnedItself_AndItsStyleNoLongerTurnsIt(string style, int width, int height, string newStyle, string lead)
    {
        // Служба может работать с русскими региональными настройками: размеры в стиле пишутся с точкой.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("ru-RU");
        using var scope = CreateScope();
        // A 2 by 1 bitmap makes a 90 degree turn show up as a swapped width and height.
        using var bitmap = new SKBitmap(2, 1);
        var png = Convert.ToBase64String(SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray());

        var (cshtml, _) = await ParseAsync(scope, Template($"<img src=\"{lead}data:image/png;base64,{png}\" style=\"{style}\"/>"));

        // The output img uses single quotes; the groups capture the base64 data and the style.
        var match = Regex.Match(cshtml, "<img src='data:image/png;base64,([^']+)' style='([^']*)'");
        using var rotated = SKBitmap.Decode(Convert.FromBase64String(match.Groups[1].Value));
        Assert.Equal((width, height), (rotated.Width, rotated.Height));
        Assert.Equal(newStyle, match.Groups[2].Value);
    }

    [Fact]
    public async Task PluginMetas_AreNotWritten_AndMayHaveNoId()
    {
        using var scope = CreateScope();
        // One plugin info has an id and one does not; neither may break parsing.
        var plugins = "<briraria-plugin-metas><briraria-plugin-info>секрет</briraria-plugin-info><briraria-plugin-info id=\"p\">секрет</briraria-plugin-info></briraria-plugin-metas>";

        var (cshtml, _) = await ParseAsync(scope, Template("<p>x</p>", DataBinding + plugins));

        // Neither the plugin contents nor any tag or attribute named plugin reaches the output.
        Assert.DoesNotContain("секрет", cshtml);
        Assert.DoesNotContain("plugin", cshtml);
    }

    [Fact]
    public async Task MetaChecks_SeeTheMetaTagsOfTheHead()
    {
        using var scope = CreateScope();
        // The conditional page layout refers to expression missing, which no meta defines, so the
        // check of head metas fails.
        var metas = DataBinding + "<briraria-meta meta-id=\"layout-page-conditional\" meta-value='{\"ExpressionId\":\"missing\",\"Value\":{\"Format\":\"A3\"}}'/>";

        var e = await Assert.ThrowsAsync<InvalidOperationException>(() => ParseAsync(scope, Template("<p>x</p>", metas)));

        Assert.Equal(string.Format(Errors.ExpressionWithIdNotFound, "missing"), e.Message);
    }

    /// <summary>
    /// Each row holds a body, metas, the Errors key expected as the innermost message, and the
    /// format arguments for that message. The last row misspells the property type.
    /// </summary>
    [Theory]
    [InlineData("", "<briraria-meta meta-id=\"data-binding\" meta-value='{\"ModelBind\":\"\"}'/>", nameof(Errors.MissingModelName))]
    [InlineData("", DataBinding + DataBinding, nameof(Errors.TagCantCallMoreThanOneMainModel))]
    [InlineData("<div briraria-data-bind-iterator-divider>-</div>", DataBinding, nameof(Errors.DividerNeedToBeInsideIterator))]
    [InlineData("<div briraria-data-bind-condition>x</div>", DataBinding, nameof(Errors.ConditionBlockWithoutExpression))]
    [InlineData("<i briraria-data-bind-iterator-amount></i>", DataBinding, nameof(Errors.DataBindIteratorAmountTargetRequired))]
    [InlineData("<i briraria-data-bind-iterator-amount briraria-data-bind-iterator-amount-target=\"prev\"></i>", DataBinding, nameof(Errors.DataBindIteratorAmountPrevIsNotFound))]
    [InlineData("<ul><li briraria-data-bind-iterator briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Lines\"><b briraria-data-bind-counter briraria-data-bind-counter-start-value=\"prev\"></b></li></ul>",
        DataBinding, nameof(Errors.CounterStartValuePrevIteratorNotFound))]
    [InlineData("<span briraria-data-bind briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Number\" briraria-data-bind-property-type=\"Strng\"></span>",
        DataBinding, nameof(Errors.NotSupportedEnumValue), "Strng", nameof(PropertyType))]
    public async Task TemplateRules_AreChecked(string body, string metas, string errorKey, params string[] args)
    {
        using var scope = CreateScope();

        // ThrowsAnyAsync also accepts exceptions derived from TemplateStructureException.
        var e = await Assert.ThrowsAnyAsync<TemplateStructureException>(() => ParseAsync(scope, Template(body, metas)));

        // The specific rule message lies at the bottom of the InnerException chain, so the loop
        // walks down to the last exception.
        Exception innermost = e;
        while (innermost.InnerException != null)
        {
            innermost = innermost.InnerException;
        }

        // The resource is looked up by its key name and formatted with the row's arguments; rows
        // without arguments format the text as it is.
        Assert.Equal(string.Format(Errors.ResourceManager.GetString(errorKey)!, args), innermost.Message);
    }
}
