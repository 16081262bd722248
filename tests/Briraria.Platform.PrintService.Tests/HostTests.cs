/*
 * Runs print jobs end to end against one seeded PrintHost that every test in the class shares.
 * Each test adds its own template with AddTemplateAsync and submits a request through
 * PrintHost.PrintAsync. That call returns the job id and a state whose Status and Error are
 * checked. The test then fetches the result with DownloadAsync. Templates are assembled as strings
 * from the Meta, Report and Bind helpers. Body always asks for orders 2 then 1, so most outputs
 * are expected to show order A-2 before A-1.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag;

namespace Briraria.Platform.PrintService.Tests;

/// <summary>
/// Задачи печати через запущенную службу: запрос, опрос состояния, выгрузка результата, ошибки.
/// </summary>
public class HostTests : IClassFixture<HostTests.Host>
{
    /// <summary>
    /// xUnit creates this fixture once for the class. InitializeAsync seeds the service before the
    /// first test and DisposeAsync disposes it after the last, so seeded data and added templates
    /// accumulate across tests.
    /// </summary>
    public sealed class Host : IAsyncLifetime
    {
        public PrintHost Service { get; } = new();
        public Task InitializeAsync() => Service.SeedAsync();
        public Task DisposeAsync() { Service.Dispose(); return Task.CompletedTask; }
    }

    /// <summary>
    /// Tests get only the PrintHost from the fixture, not the fixture itself.
    /// </summary>
    private readonly PrintHost _host;

    public HostTests(Host host) => _host = host.Service;

    /// <summary>
    /// Request body for a print job. ObjectIds are listed as 2 then 1 so the tests can check that
    /// the output follows the requested order rather than id order. A null convertToFormat leaves
    /// the result as HTML, which is what Result_DownloadsAsFileNamedAfterTemplate expects as
    /// text/html.
    /// </summary>
    private static object Body(long templateId, string? convertToFormat = null, object? variables = null) => new
    {
        templateId,
        modelsFilter = new { TypeName = "IdCollectionFilter", ObjectIds = new long[] { 2, 1 } },
        variableValues = variables,
        convertToFormat
    };

    /// <summary>
    /// Format string for one meta tag: {0} is the meta id and {1} is a JSON value. The value sits
    /// in single quotes so the JSON's double quotes need no escaping.
    /// </summary>
    private const string Meta = "<briraria-meta meta-id=\"{0}\" meta-value='{1}'></briraria-meta>";

    /// <summary>Шаблон над заказами: страница A4, привязка к Order, метаданные <paramref name="metas"/> и тело <paramref name="body"/>.</summary>
    private static string Report(string body, string metas = "") =>
        "<briraria-report><briraria-report-meta>" + string.Format(Meta, "layout-page", "{\"Format\":\"A4\"}") +
        string.Format(Meta, "data-binding", "{\"ModelId\":\"Order\",\"ModelBind\":\"\"}") + metas +
        "</briraria-report-meta><briraria-report-body>" + body + "</briraria-report-body></briraria-report>";

    /// <summary>
    /// Builds a span bound to one property of the Order model. propertyData, when given, must start
    /// with a space because it is pasted straight into the tag after the type attribute.
    /// </summary>
    private static string Bind(string property, string type, string propertyData = "") =>
        $"<span briraria-data-bind briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"{property}\" briraria-data-bind-property-type=\"{type}\"{propertyData}></span>";

    /// <summary>
    /// Заказ: переменная, номер, дата и сумма с форматтерами, строки, условие (сумма больше 1000),
    /// колонтитулы с номером заказа.
    /// </summary>
    private static readonly string OrderTemplate =
        "<briraria-report><briraria-report-meta>" +
        string.Format(Meta, "layout-page", "{\"Format\":\"A4\"}") +
        string.Format(Meta, "layout-header", "{\"Show\":true,\"Height\":1.5}") +
        string.Format(Meta, "layout-footer", "{\"Show\":true,\"Height\":1}") +
        string.Format(Meta, "data-binding", "{\"ModelId\":\"Order\",\"ModelBind\":\"\"}") +
        string.Format(Meta, "data-variables", "[{\"Name\":\"Title\",\"Type\":\"String\",\"IsArray\":false,\"IsRequisite\":false}]") +
        string.Format(Meta, "data-expressions", "[{\"Id\":\"big\",\"Value\":{\"Type\":\"Greater\",\"Value\":[" +
            "{\"Type\":\"Requisite\",\"Value\":\"Order.Amount\"},{\"Type\":\"Constant\",\"Value\":{\"Type\":\"Double\",\"Value\":1000}}]}}]") +
        "</briraria-report-meta>" +
        "<briraria-report-header><p>Шапка " + Bind("Number", "String") + "</p></briraria-report-header>" +
        "<briraria-report-footer><p>Подвал</p></briraria-report-footer>" +
        "<briraria-report-body>" +
        "<h1 briraria-data-bind briraria-data-bind-variable=\"Title\"></h1>" +
        "<p>Заказ " + Bind("Number", "String") +
        " от " + Bind("Date", "Date", " briraria-data-bind-property-data='{\"HandlerKey\":\"DefaultDateFormatter\",\"Args\":\"yyyy-MM-dd\"}'") +
        " на " + Bind("Amount", "Double", " briraria-data-bind-property-data='{\"HandlerKey\":\"DefaultDoubleFormatter\",\"Args\":{\"Digits\":3,\"Round\":\"Math\"}}'") + "</p>" +
        "<ul><li briraria-data-bind-iterator briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Lines\">" +
        Bind("Lines.Product", "String") + " x " + Bind("Lines.Quantity", "Int") + "</li></ul>" +
        "<div briraria-data-bind-condition briraria-data-bind-expression=\"big\">Крупный заказ</div>" +
        "</briraria-report-body></briraria-report>";

    /// <summary>Значение переменной Title: словарь, а не анонимный тип, чтобы имя не перевелось в camelCase.</summary>
    private static readonly Dictionary<string, string> Title = new() { ["Title"] = "Сводка" };

    /// <summary>
    /// Reads the body whatever the status code, so tests can inspect failed downloads (such as the
    /// 404 for a failed job) as well as successful ones.
    /// </summary>
    private static async Task<(HttpResponseMessage Response, string Text)> DownloadAsync(HttpClient client, Guid id)
    {
        var response = await client.GetAsync($"/api/print/{id}/result");
        return (response, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Print_ToHtml_ShowsOrdersInRequestedOrder_WithFormatsLinesVariableAndCondition()
    {
        var client = _host.CreateUserClient();
        var template = await _host.AddTemplateAsync("Заказ.rpthtml", ".rpthtml", OrderTemplate);

        // Title is passed as the variable values so the h1 bound to the Title variable gets a
        // value.
        var (id, state) = await PrintHost.PrintAsync(client, Body(template, variables: Title));
        var (_, html) = await DownloadAsync(client, id);

        Assert.Equal(PrintJobStatus.Completed, state.Status);
        // second is where order A-1 starts. A-2 must occur at an index from 0 up to second, so it
        // comes first. If A-1 is missing, second is -1 and the range check fails.
        int second = html.IndexOf("<span>A-1</span>", StringComparison.Ordinal);
        Assert.InRange(html.IndexOf("<span>A-2</span>", StringComparison.Ordinal), 0, second);
        // Splitting at second gives everything printed for order 2 and everything printed for
        // order 1.
        var (order2, order1) = (html[..second], html[second..]);
        // Split yields one more piece than there are matches, so 3 pieces means the variable
        // heading is repeated once per order.
        Assert.Equal(2, html.Split("<h1>Сводка</h1>").Length - 1);
        // Expected amounts use ToString("F3") under the current culture, which matches Digits 3 in
        // the DefaultDoubleFormatter args without fixing a decimal separator.
        Assert.Contains($"от <span>2026-12-02</span> на <span>{99.9m.ToString("F3")}</span>", order2);
        Assert.Contains("<li><span>Шайба</span> x <span>1</span></li></ul>", order2);
        // Expression big is Order.Amount > 1000. That is false for 99.9 in order 2 and true for
        // 1234.5 in order 1, so the conditional div shows only in order 1.
        Assert.DoesNotContain("Крупный заказ", order2);
        Assert.Contains($"от <span>2026-12-01</span> на <span>{1234.5m.ToString("F3")}</span>", order1);
        Assert.Contains("<li><span>Болт</span> x <span>10</span></li><li><span>Гайка</span> x <span>5</span></li></ul><div>Крупный заказ</div>", order1);
        // Колонтитулы выводит только конвертер постраничных форматов.
        Assert.DoesNotContain("Шапка", html);
        Assert.DoesNotContain("Подвал", html);
        // Every briraria- tag and attribute must be stripped from the final HTML.
        Assert.DoesNotContain("briraria-", html);
    }

    [Fact]
    public async Task Print_ToDocx_WritesOrdersWithTheirRunningTitles()
    {
        var client = _host.CreateUserClient();
        var template = await _host.AddTemplateAsync("Заказ.rpthtml", ".rpthtml", OrderTemplate);

        // ".docx" selects a converter to a paged format, which also renders the header and footer.
        var (id, state) = await PrintHost.PrintAsync(client, Body(template, ".docx", Title));
        var (response, text) = await DownloadAsync(client, id);

        Assert.Equal(PrintJobStatus.Completed, state.Status);
        Assert.Equal("application/vnd.openxmlformats-officedocument.wordprocessingml.document", response.Content.Headers.ContentType?.MediaType);
        Assert.Equal("Заказ.docx", response.Content.Headers.ContentDisposition?.FileNameStar);
        // The converted text is expected to contain the word unlicensed.
        Assert.Contains("unlicensed", text);
        // Каждый заказ на своей странице со своей шапкой; разметка разрывов элементов не попадает в текст.
        int[] positions = new[] { "Шапка A-2", "Заказ A-2 от 2026-12-02", "Шайба x 1", "Шапка A-1", "Заказ A-1 от 2026-12-01", "Болт x 10", "Крупный заказ" }
            .Select(part => text.IndexOf(part, StringComparison.Ordinal)).ToArray();
        // IndexOf gives -1 for a missing part, so this checks that every part is present before
        // checking their order.
        Assert.DoesNotContain(-1, positions);
        // The positions must already be ascending. Header, body and lines of order A-2 come first,
        // then those of order A-1, with the large-order note last.
        Assert.Equal(positions.Order(), positions);
        // Three pieces means exactly two footers, one for each order's page.
        Assert.Equal(2, text.Split("Подвал").Length - 1);
        // The item break marker class used between orders must not leak into the document text.
        Assert.DoesNotContain(FixedElementTagParser.ItemBreakClassName, text);
    }

    /// <summary>
    /// Order 1 has an amount above 1000, so the conditional layout (A5, Landscape) applies to it.
    /// Order 2 keeps the base A4 portrait page from Report.
    /// </summary>
    [Theory]
    [InlineData(1, "Custom 419.5x595.3 pt, Landscape")]
    [InlineData(2, "Custom 595.3x841.9 pt, Portrait")]
    public async Task Print_ToDocx_AppliesConditionalPageLayout_ByRequisiteOfPrintedOrder(long orderId, string page)
    {
        var client = _host.CreateUserClient();
        var template = await _host.AddTemplateAsync("Макет.rpthtml", ".rpthtml",
            Report("<p>" + Bind("Number", "String") + "</p>", string.Format(Meta, "data-expressions", "[{\"Id\":\"big\",\"Value\":{\"Type\":\"Greater\",\"Value\":[" +
                "{\"Type\":\"Requisite\",\"Value\":\"Order.Amount\"},{\"Type\":\"Constant\",\"Value\":{\"Type\":\"Double\",\"Value\":1000}}]}}]") +
                string.Format(Meta, "layout-page-conditional", "{\"ExpressionId\":\"big\",\"Value\":{\"Format\":\"A5\",\"Orientation\":\"Landscape\"}}")));

        // The filter holds a single id, so the document has exactly one page and its layout
        // reflects only that order.
        var (id, state) = await PrintHost.PrintAsync(client, new
        {
            templateId = template, convertToFormat = ".docx", modelsFilter = new { TypeName = "IdCollectionFilter", ObjectIds = new[] { orderId } }
        });

        Assert.Equal(PrintJobStatus.Completed, state.Status);
        // The page description line in the converted text shows the page size and orientation that
        // were chosen.
        Assert.Contains($"=== Page 1 of 1: {page}, margins", (await DownloadAsync(client, id)).Text);
    }

    [Fact]
    public async Task Print_ToTiff_PlacesFloatingElementsOnTheirPages()
    {
        var client = _host.CreateUserClient();
        // The first floating element has no page index and repeats on every page. The second has
        // page index [2] and appears only on the second page.
        var template = await _host.AddTemplateAsync("Штамп.rpthtml", ".rpthtml",
            Report("<p>Заказ " + Bind("Number", "String") + "</p>" +
            "<div briraria-floating-element briraria-floating-element-position=\"absolute\" style=\"left: 2cm; top: 3cm; width: 5cm; height: 2cm\">Штамп " + Bind("Number", "String") + "</div>" +
            "<div briraria-floating-element briraria-floating-element-position=\"absolute\" briraria-floating-element-page-index=\"[2]\" style=\"left: 2cm; top: 6cm; width: 5cm; height: 2cm\">Стр. 2</div>"));

        var (id, state) = await PrintHost.PrintAsync(client, Body(template, ".tiff"));

        Assert.Equal(PrintJobStatus.Completed, state.Status);
        // Line endings are normalised to \n so the regex matches on any platform. The two
        // FloatingBox lines per page show each box's position and size in points.
        Assert.Matches("=== Page 1 of 2:.*\nЗаказ A-2\n\\[FloatingBox 59.5;87.9 136.1x51 pt] Штамп A-2\n" +
            "=== Page 2 of 2:.*\nЗаказ A-1\n\\[FloatingBox 59.5;87.9 136.1x51 pt] Штамп A-1\n\\[FloatingBox 59.5;172.9 136.1x51 pt] Стр. 2",
            (await DownloadAsync(client, id)).Text.ReplaceLineEndings("\n"));
    }

    [Fact]
    public async Task Print_ToFormatWithoutConverter_FailsWithItsFormats()
    {
        var client = _host.CreateUserClient();
        var template = await _host.AddTemplateAsync("Заказ.rpthtml", ".rpthtml", OrderTemplate);

        // The template yields HTML, and no converter is expected from .html to .pdf, so the job
        // fails instead of completing.
        var (_, state) = await PrintHost.PrintAsync(client, Body(template, ".pdf", Title));

        Assert.Equal(PrintJobStatus.Failed, state.Status);
        // The error text is Errors.HasNoMatchConverter filled with the source format first and the
        // target second.
        Assert.Equal(string.Format(Errors.HasNoMatchConverter, ".html", ".pdf"), state.Error);
    }

    [Fact]
    public async Task Result_DownloadsAsFileNamedAfterTemplate()
    {
        var client = _host.CreateUserClient();
        var template = await _host.AddTemplateAsync("Акт сверки.rpthtml", ".rpthtml",
            Report("<p>" + Bind("Number", "String") + "</p>"));

        // Without convertToFormat the result stays HTML. The download name is the template name
        // with its extension replaced.
        var (done, _) = await PrintHost.PrintAsync(client, Body(template));
        var (response, html) = await DownloadAsync(client, done);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("text/html", response.Content.Headers.ContentType?.MediaType);
        Assert.Equal("Акт сверки.html", response.Content.Headers.ContentDisposition?.FileNameStar);
        // Each order renders its own body, in requested order, and the bodies follow one another
        // directly.
        Assert.Contains("<p><span>A-2</span></p><p><span>A-1</span></p>", html);
    }

    [Fact]
    public async Task Print_PathBackToRoot_LoadsEveryOrderOfTheCustomer()
    {
        var client = _host.CreateUserClient();
        // The iterator walks from the order to its customer and back to all of that customer's
        // orders.
        var template = await _host.AddTemplateAsync("Заказы покупателя.rpthtml", ".rpthtml",
            Report("<ul><li briraria-data-bind-iterator briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Customer.Orders\">" +
            Bind("Customer.Orders.Number", "String") + "</li></ul>"));

        var (id, state) = await PrintHost.PrintAsync(client, Body(template));

        Assert.Equal(PrintJobStatus.Completed, state.Status);
        // Both orders share one customer, so each of the two printed orders lists A-1 and A-2, and
        // the sequence matches twice.
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches((await DownloadAsync(client, id)).Text,
            "<li><span>A-1</span></li><li><span>A-2</span></li>").Count);
    }

    [Fact]
    public async Task Print_IteratorOverArrayVariable_PrintsEachValueAsItem()
    {
        var client = _host.CreateUserClient();
        // tags is declared as an array variable. The iterator repeats the li once per value, and
        // the inner span binds to the current value.
        var template = await _host.AddTemplateAsync("Метки.rpthtml", ".rpthtml",
            Report("<ul><li briraria-data-bind-iterator briraria-data-bind-variable=\"tags\"><span briraria-data-bind briraria-data-bind-variable=\"tags\"></span></li></ul>",
                string.Format(Meta, "data-variables", "[{\"Name\":\"tags\",\"Type\":\"String\",\"IsArray\":true,\"IsRequisite\":false}]")));

        var (id, state) = await PrintHost.PrintAsync(client, Body(template, variables: new Dictionary<string, string[]> { ["tags"] = ["срочно", "хрупкое"] }));

        Assert.Equal(PrintJobStatus.Completed, state.Status);
        // The variable is the same for every order, so the whole list appears once per order,
        // twice in total.
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches((await DownloadAsync(client, id)).Text,
            "<ul><li><span>срочно</span></li><li><span>хрупкое</span></li></ul>").Count);
    }

    [Fact]
    public async Task Print_PolymorphicPayments_ShowsEachOrdersOwn()
    {
        var client = _host.CreateUserClient();
        // Payments is the polymorphic collection according to the designer test. Each order must
        // list only its own payments.
        var template = await _host.AddTemplateAsync("Оплаты.rpthtml", ".rpthtml",
            Report("<ul><li briraria-data-bind-iterator briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Payments\">" +
            Bind("Payments.Kind", "String") + "</li></ul>"));

        var (id, state) = await PrintHost.PrintAsync(client, Body(template));

        Assert.Equal(PrintJobStatus.Completed, state.Status);
        // Line endings are removed before matching. Order 2 has one Cash payment and order 1 has
        // Card then Cash.
        Assert.Contains("<ul><li><span>Cash</span></li></ul><ul><li><span>Card</span></li><li><span>Cash</span></li></ul>",
            (await DownloadAsync(client, id)).Text.ReplaceLineEndings(""));
    }

    [Fact]
    public async Task Designer_GetsModelTypes_AndOrderBindingWithNavigationsAndEnumValues()
    {
        var client = _host.CreateUserClient();

        // PrintHost.Json is used for reading, so the lower-case keys below ("models", "id",
        // "properties") match the service's JSON naming.
        var types = await client.GetFromJsonAsync<string[]>("/api/print/models", PrintHost.Json);
        var binding = (await client.GetFromJsonAsync<JsonNode>("/api/print/binding/Order", PrintHost.Json))!;

        Assert.Equal(["Order", "Customer"], types);
        // The binding for Order lists several models. The Order entry is picked out by id.
        var order = binding["models"]!.AsArray().Single(m => (string?)m!["id"] == "Order")!;
        Assert.Equal("Order", (string?)order["title"]);
        var properties = order["properties"]!.AsArray().ToDictionary(p => (string)p!["id"]!, p => p!);
        Assert.Equal(("String", "Date", "Double", "Enum"),
            ((string?)properties["Number"]["type"], (string?)properties["Date"]["type"], (string?)properties["Amount"]["type"], (string?)properties["Status"]["type"]));
        Assert.All(new[] { "Number", "Date", "Amount", "Status", "Customer", "Lines" }, p => Assert.Equal(p, (string?)properties[p]["title"]));
        // Customer is a single navigation and Lines is a collection navigation. isArray tells them
        // apart, while isNavigation is true for both.
        Assert.Equal(("Customer", false, true), ((string?)properties["Customer"]["objectId"], (bool)properties["Customer"]["isArray"]!, (bool)properties["Customer"]["isNavigation"]!));
        Assert.Equal(("OrderLine", true, true), ((string?)properties["Lines"]["objectId"], (bool)properties["Lines"]["isArray"]!, (bool)properties["Lines"]["isNavigation"]!));
        Assert.Equal((false, true), ((bool)properties["Lines"]["isPolymorph"]!, (bool)properties["Payments"]["isPolymorph"]!));
        // Внешний ключ связи скрыт самой связью.
        Assert.DoesNotContain("CustomerId", properties.Keys);
        Assert.Equal("OrderStatus", (string?)properties["Status"]["objectId"]);
        var status = binding["enums"]!.AsArray().Single(e => (string?)e!["id"] == "OrderStatus")!;
        // Enum values keep declaration order: id is the numeric value as a string and localized is
        // the display text.
        Assert.Equal(["New", "Paid", "Shipped", "Cancelled"], status["values"]!.AsArray().Select(v => (string?)v!["localized"]));
        Assert.Equal(["0", "1", "2", "3"], status["values"]!.AsArray().Select(v => (string?)v!["id"]));
    }

    [Fact]
    public async Task Print_FailsReadably_ForMissingTemplateAndUnknownTemplateType_WithoutResult()
    {
        var client = _host.CreateUserClient();
        var unknownType = await _host.AddTemplateAsync("Акт.txt", ".txt", "текст");

        // No template has id 9999. The id of this failed job is kept to show that a failed job has
        // no result to download.
        var (failed, missing) = await PrintHost.PrintAsync(client, Body(9999));
        var (_, unsupported) = await PrintHost.PrintAsync(client, Body(unknownType));

        Assert.Equal(PrintJobStatus.Failed, missing.Status);
        Assert.Equal(string.Format(Errors.TemplateNotFound, 9999), missing.Error);
        Assert.Equal(PrintJobStatus.Failed, unsupported.Status);
        // A template whose type has no print engine fails with its extension in the message.
        Assert.Equal(string.Format(Errors.HasNoMatchPrintEngine, ".txt"), unsupported.Error);
        // A failed job answers its result download with 404 rather than an empty file.
        Assert.Equal(HttpStatusCode.NotFound, (await DownloadAsync(client, failed)).Response.StatusCode);
    }

    [Fact]
    public async Task Requests_AreRefusedWithoutUser_AndUnknownJobIsNotFound()
    {
        // CreateClient sends requests with no user, unlike CreateUserClient.
        var anonymous = _host.CreateClient();
        var client = _host.CreateUserClient();

        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("/api/print/models")).StatusCode);
        var unknown = await client.GetAsync($"/api/print/{Guid.NewGuid()}");
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        // An unknown job id gives 404 with Errors.PrintJobNotFound as the plain body text.
        Assert.Equal(Errors.PrintJobNotFound, await unknown.Content.ReadAsStringAsync());
    }
}
