using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Briraria.Platform.BusinessModel;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.Double;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Render.Data.Model.Builder;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.PrintService.Template.Page;
using Briraria.Platform.PrintService.User;
using Briraria.Platform.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Briraria.Platform.PrintService.Tests;

/// <summary>
/// Данные печати: модель данных шаблона из строк базы, фильтр объектов, форматеры и методы полей.
/// </summary>
public class DataTests
{
    private static readonly MiddlewareCtxConfig Config = new("1", "session-1", "Иванов");

    /// <summary>
    /// Временная база с заказами 10, 11, 12 (покупатели и строки) и службами печати, как их регистрирует служба.
    /// </summary>
    private static async Task<IServiceScope> CreateScopeAsync()
    {
        var scope = await TestServices.CreateDatabaseScopeAsync();
        var db = scope.ServiceProvider.GetRequiredService<StorageDbContext>();
        var alpha = new Customer { Id = 1, Name = "Альфа" };
        var beta = new Customer { Id = 2, Name = "Бета" };
        db.Users.Add(new BusinessModel.User { Id = 1, Name = "Иванов" });
        db.Orders.AddRange(
            new Order { Id = 10, Number = "A-10", Date = new DateTime(2024, 5, 1), Amount = 7m, Customer = alpha,
                Lines = [new OrderLine { Id = 100, Product = "Чай", Quantity = 2, Price = 3.5m }, new OrderLine { Id = 101, Product = "Мёд", Quantity = 1, Price = 5m }] },
            new Order { Id = 11, Number = "A-11", Date = new DateTime(2024, 5, 2), Amount = 1m, Customer = alpha },
            new Order { Id = 12, Number = "A-12", Date = new DateTime(2024, 5, 3), Amount = 2m, Customer = beta, ShippedAt = new DateTime(2024, 5, 3, 10, 15, 0),
                Lines = [new OrderLine { Id = 120, Product = "Сахар", Quantity = 1, Price = 2m }] });
        await db.SaveChangesAsync();
        db.ChangeTracker.Clear();
        return scope;
    }

    /// <summary>
    /// Модель данных шаблона с корнем Order и переменными-реквизитами по путям, построенная по фильтру <paramref name="ids"/>.
    /// </summary>
    private static Task<TemplateDataModel> BuildModelAsync(IServiceProvider services, long[] ids, params string[] paths) =>
        BuildModelAsync(services, ids, TimeZoneInfo.Utc, paths);

    private static async Task<TemplateDataModel> BuildModelAsync(IServiceProvider services, long[] ids, TimeZoneInfo timeZone, params string[] paths)
    {
        var requisites = services.GetRequiredService<IRequisitesManager>();
        await requisites.InitializeAsync("Order");
        var context = new DocumentParseContext
        {
            User = new PrintServiceUser(Config.GetPrincipal(), new BusinessModel.User { Id = 1, Name = "Иванов" }, "Иванов", timeZone),
            RootModel = new BindModelData { Name = "Order", DataTree = new DataTreeComponent(requisites, "Order") },
            PageParameters = new PageParameters(),
        };
        if (paths.Length > 0)
        {
            context.Structure.DeclareTemplateVariables(paths.Select((p, i) => new Variable { Name = "v" + i, IsRequisite = true, Value = p }).ToArray());
        }
        var model = new TemplateDataModel(new DefaultPrintBody(1, new IdCollectionFilter { ObjectIds = ids.ToList() }),
            services.GetRequiredService<IFieldCallManager>(), requisites, services);

        await model.InitAsync(context, Config);

        return model;
    }

    [Fact]
    public async Task TemplateDataModel_HoldsRootsInRequestedOrder_WithNavigationAndCollection()
    {
        using var scope = await CreateScopeAsync();

        var model = await BuildModelAsync(scope.ServiceProvider, [12, 99, 10], "Order.Customer.Name", "Order.Lines.Product");

        var orders = model.GetRootEntities<Order>();
        Assert.Equal([12L, 10L], orders.Select(o => o.Id));
        Assert.Equal(["Бета", "Альфа"], orders.Select(o => o.Customer?.Name));
        Assert.Equal(["Сахар", "Мёд,Чай"], orders.Select(o => string.Join(",", o.Lines.Select(l => l.Product).Order())));
    }

    [Fact]
    public async Task TemplateDataModel_NoRowsForFilter_FailsAsNotFound()
    {
        using var scope = await CreateScopeAsync();

        var e = await Assert.ThrowsAsync<PrintFailureException>(() => BuildModelAsync(scope.ServiceProvider, [99]));

        Assert.IsType<InvalidOperationException>(e.InnerException);
        Assert.Contains("99", e.InnerException.Message);
    }

    [Fact]
    public async Task TemplateDataModel_FailedRequisitesInit_FailsAgainOnRetry()
    {
        using var scope = await CreateScopeAsync();
        var services = scope.ServiceProvider;
        var requisites = services.GetRequiredService<IRequisitesManager>();
        await requisites.InitializeAsync("Order");
        var context = new DocumentParseContext { RootModel = new BindModelData { Name = "Invoice", DataTree = new DataTreeComponent(requisites, "Order") } };
        // Менеджер реквизитов без данных привязки для Invoice: его инициализация падает при каждом вызове.
        var model = new TemplateDataModel(new DefaultPrintBody(1, new IdCollectionFilter { ObjectIds = [10] }),
            services.GetRequiredService<IFieldCallManager>(), ActivatorUtilities.CreateInstance<RequisitesManager>(services), services);

        await Assert.ThrowsAsync<InvalidOperationException>(() => model.InitAsync(context, Config));
        await Assert.ThrowsAsync<InvalidOperationException>(() => model.InitAsync(context, Config));
    }

    private sealed class MandatoryLoader(long order) : IDataLoader
    {
        public Guid? Id => null;
        public bool IsMandatory => true;
        public long Order => order;
        public Task LoadAsync(Dictionary<string, object?> loadedData, IDbContext dataContext, IDocumentParseContext parseContext,
            MiddlewareCtxConfigBase middlewareContextConfig, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }

    [Fact]
    public async Task DataLoaderFactory_GivesMandatoryLoadersInTheirOrder()
    {
        using var scope = TestServices.CreateScope();
        var requisites = scope.ServiceProvider.GetRequiredService<IRequisitesManager>();
        await requisites.InitializeAsync("Order");

        var loaders = new DefaultDataLoaderFactory([new MandatoryLoader(2), new MandatoryLoader(1)]).GetLoaders(new DataTreeComponent(requisites, "Order"));

        Assert.Equal([1L, 2L], loaders.Select(l => l.Order));
    }

    [Fact]
    public async Task FixedElement_FailedCondition_LeavesStructureAsItWas()
    {
        using var scope = await CreateScopeAsync();
        var model = await BuildModelAsync(scope.ServiceProvider, [10]);
        var structure = model.ParseContext.Structure;
        structure.AddOpened("div", blockType: DocumentBlockType.Root);
        structure.DeclareScope(ScopeType.Root);
        structure.AddOpened("div");
        structure.DeclareScope(ScopeType.RootEntity);
        structure.Position = 1;
        var item = structure.DeclareArrayItem(model.ParseContext.RootModel.DataTree, "order");
        structure.Position = 0;
        var element = new AbsolutePositionedElement(1, 1, 0, 0, 1, 1, PageSelection.All, "x") { ConditionId = "нет" };

        await Assert.ThrowsAsync<InvalidOperationException>(() => element.ResolveSettingsAsync(model, model.GetRootEntities<Order>()[0]));

        Assert.Equal((0, null), (structure.Position, item.Getter));
    }

    [Fact]
    public async Task TemplateDataModel_ShiftsStoredDateTimesToUserTimeZone_ButNotDates()
    {
        using var scope = await CreateScopeAsync();

        var model = await BuildModelAsync(scope.ServiceProvider, [12], TimeZoneInfo.CreateCustomTimeZone("UTC+5", TimeSpan.FromHours(5), "UTC+5", "UTC+5"),
            "Order.ShippedAt", "Order.Date");

        var order = model.GetRootEntities<Order>().Single();
        Assert.Equal((new DateTime(2024, 5, 3, 15, 15, 0), new DateTime(2024, 5, 3)), (order.ShippedAt, order.Date));
    }

    [Fact]
    public async Task FieldInitializer_GivesValuesOfVariables()
    {
        using var scope = await CreateScopeAsync();
        var model = await BuildModelAsync(scope.ServiceProvider, [10], "Order.Lines");
        var structure = model.ParseContext.Structure;
        structure.DeclareTemplateVariables(new Variable { Name = "title", Value = "Счёт" });
        structure.AddOpened("div", blockType: DocumentBlockType.Root);
        structure.DeclareScope(ScopeType.Root);
        // Перебор строк заказа: реквизит-массив "Order.Lines" берется из его переменной как есть.
        var lines = structure.DeclareArray(model.ParseContext.RootModel.DataTree.Find("Order.Lines"), "lines");
        lines.Getter = () => model.GetRootEntities<Order>()[0].Lines;

        var title = await model.CallManager.GetFieldValueAsync(model.ParseContext.Variables["title"], model);
        var requisite = await model.CallManager.InvokeCollectionAsync("BRIRARIAPrintService_DefaultFieldInitializer", model, "v0", 0, 1);

        Assert.Equal("Счёт", title);
        Assert.Equal(["Мёд", "Чай"], requisite.Cast<OrderLine>().Select(l => l.Product).Order());
    }

    [Theory]
    [InlineData("Order.Date", "03.05.2024")] // дата без времени: часы и минуты убираются из формата
    [InlineData("Order.ShippedAt", "03.05.2024 14:30")]
    [InlineData(null, "03.05.2024 14:30")] // тег без объявленных полей
    public async Task DateFormatter_DropsTimeOnlyForDateStoredField(string? declaredPath, string expected)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        using var scope = await CreateScopeAsync();
        var model = await BuildModelAsync(scope.ServiceProvider, [12]);
        var structure = new DocumentStructure();
        structure.AddOpened("span", blockType: DocumentBlockType.Root);
        structure.DeclareScope(ScopeType.Root);
        if (declaredPath != null)
        {
            structure.DeclareValue(model.ParseContext.RootModel.DataTree.GetOrAddComponentIgnoreMethods(
                scope.ServiceProvider.GetRequiredService<IRequisitesManager>(), declaredPath), "d");
        }
        model.ParseContext.Structure = structure;

        var text = await new DateBindFormatterPart().InvokeAsync(model, new DateTime(2024, 5, 3, 14, 30, 0), 0, null);

        Assert.Equal(expected, text);
    }

    [Theory]
    [InlineData("0.29", true, "ToLower", 2, "0.29")] // decimal считается точно: 0.29 * 100 = 29, а не 28.999...
    [InlineData("1.005", true, "Math", 2, "1.01")]
    [InlineData("3.14159", false, "ToUpper", 2, "3.15")]
    public async Task DoubleFormatter_RoundsAsArgumentsSay(string value, bool isDecimal, string round, int digits, string expected)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        object fieldValue = isDecimal ? decimal.Parse(value, CultureInfo.InvariantCulture) : double.Parse(value, CultureInfo.InvariantCulture);

        var text = await new DoubleBindFormatterPart().InvokeAsync(null, fieldValue, 0, $"{{\"Round\":\"{round}\",\"Digits\":{digits}}}");

        Assert.Equal(expected, text);
    }

    [Theory]
    [InlineData("Take", "2", "a,b")]
    [InlineData("Take", "9", "a,b,c")]
    [InlineData("Skip", "1", "b,c")]
    [InlineData("First", null, "a")]
    [InlineData("Last", null, "c")]
    [InlineData("Length", null, "3")]
    public async Task MethodParts_ProcessCollectionValue(string method, string? args, string expected)
    {
        var field = new PrecodedFieldPointer("items", PropertyType.String, "items", [new MethodFieldModifier(method, args)]);
        var part = MethodParts().OfType<IFieldModifierProcessor>().Single(p => p.CanProcess(field, 0));

        var result = await part.ProcessAsync(new List<string> { "a", "b", "c" }, field, 0, null!);

        Assert.Equal(expected, result is IEnumerable<object> items ? string.Join(",", items) : Convert.ToString(result));
        Assert.Null(await part.ProcessAsync(null, field, 0, null!));
    }

    [Theory]
    [InlineData("Take", "2", PropertyType.Object, true)]
    [InlineData("Skip", "1", PropertyType.Object, true)]
    [InlineData("Where", "e1", PropertyType.Object, true)]
    [InlineData("First", null, PropertyType.Object, false)]
    [InlineData("Last", null, PropertyType.Object, false)]
    [InlineData("Length", null, PropertyType.Int, false)]
    public void MethodProcessor_FieldInfo_FollowsLastMethod(string method, string? args, PropertyType type, bool isArray)
    {
        var lines = new Variable { Name = "lines", Type = PropertyType.Object, ObjectId = "OrderLine", IsArray = true };
        lines.AddModifier(new MethodFieldModifier(method, args));

        var info = new MethodFieldProcessor(MethodParts()).TryGetFieldInfo(lines);

        Assert.Equal((type, isArray), (info.Type, info.IsArray));
    }

    [Theory]
    [InlineData("Take", "3", "src?.Take(3)")]
    [InlineData("First", null, "src?.Take(1)")]
    [InlineData("Length", null, "src?.Count()")]
    [InlineData("Where", "e1", "(await Model.ParseContext.Expressions[\"e1\"].Value.EvaluateWhereAsync(src, Model, 0))")]
    public void MethodParts_BuildCall(string method, string? args, string expected)
    {
        var context = new DocumentParseContext { Expressions = new() { ["e1"] = new() { Id = "e1" } } };
        context.Structure.AddOpened("span", blockType: DocumentBlockType.Root);
        var field = new PrecodedFieldPointer("src", null, "src", [new MethodFieldModifier(method, args)]);
        var call = "src";

        MethodParts().Single(p => p.MethodName == method).BuildCall(context, field, 0, true, ref call);

        Assert.Equal(expected, call);
    }

    /// <summary>
    /// Печатает шаблон заказа (переменные-реквизиты amt и num, выражения q: Quantity строки больше 2 и
    /// n: num равно "A-2") по заказам <paramref name="ids"/> через запущенную службу.
    /// </summary>
    private static async Task<string> PrintOrdersAsync(string body, params long[] ids)
    {
        using var host = new PrintHost();
        await host.SeedAsync();
        var client = host.CreateUserClient();
        var template = await host.AddTemplateAsync("Заказ.rpthtml", ".rpthtml", "<briraria-report><briraria-report-meta>" +
            "<briraria-meta meta-id=\"layout-page\" meta-value='{\"Format\":\"A4\"}'></briraria-meta>" +
            "<briraria-meta meta-id=\"data-binding\" meta-value='{\"ModelId\":\"Order\",\"ModelBind\":\"\"}'></briraria-meta>" +
            "<briraria-meta meta-id=\"data-variables\" meta-value='[{\"Name\":\"amt\",\"Type\":\"Double\",\"IsArray\":false,\"IsRequisite\":true,\"Value\":\"Order.Amount\"}," +
            "{\"Name\":\"num\",\"Type\":\"String\",\"IsArray\":false,\"IsRequisite\":true,\"Value\":\"Order.Number\"}]'></briraria-meta>" +
            "<briraria-meta meta-id=\"data-expressions\" meta-value='[{\"Id\":\"q\",\"Value\":{\"Type\":\"Greater\",\"Value\":[{\"Type\":\"Requisite\",\"Value\":\"Order.Lines.Quantity\"}," +
            "{\"Type\":\"Constant\",\"Value\":{\"Type\":\"Int\",\"Value\":2}}]}},{\"Id\":\"n\",\"Value\":{\"Type\":\"Equal\",\"Value\":[{\"Type\":\"Variable\",\"Value\":\"num\"}," +
            "{\"Type\":\"Constant\",\"Value\":{\"Type\":\"String\",\"Value\":\"A-2\"}}]}}]'></briraria-meta>" +
            "</briraria-report-meta><briraria-report-body>" + body + "</briraria-report-body></briraria-report>");

        var (id, state) = await PrintHost.PrintAsync(client, new { templateId = template, modelsFilter = new { TypeName = "IdCollectionFilter", ObjectIds = ids } });

        Assert.Equal(PrintJobStatus.Completed, state.Status);
        return await client.GetStringAsync($"/api/print/{id}/result");
    }

    private static string Bind(string property, string type) =>
        $"<span briraria-data-bind briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"{property}\" briraria-data-bind-property-type=\"{type}\"></span>";

    [Fact]
    public async Task Print_IteratorAfterValueOfSameCollection_IteratesItsItems()
    {
        var html = await PrintOrdersAsync("<p>" + Bind("Lines.$Length", "Int") + "</p><ul><li briraria-data-bind-iterator briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Lines\">" +
            Bind("Lines.Product", "String") + "</li></ul>", 1);

        Assert.Contains("<p><span>2</span></p><ul><li><span>Болт</span></li><li><span>Гайка</span></li></ul>", html);
    }

    /// <summary>
    /// Значения заказов 1 (строки с количеством 10 и 5) и 2 (одна строка с количеством 1): методы пути вне
    /// итератора (разные методы одной коллекции), путь строки назад к заказу, переменная в двух тегах со своими
    /// форматерами, переменная-реквизит в условии.
    /// </summary>
    [Theory]
    [InlineData("<p><span briraria-data-bind briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Lines.$Where:q.$Length\" briraria-data-bind-property-type=\"Int\"></span></p>",
        "<p><span>2</span></p><p><span>0</span></p>")]
    [InlineData("<p><span briraria-data-bind briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Lines.$Length\" briraria-data-bind-property-type=\"Int\"></span>" +
        "<span briraria-data-bind briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Lines.$First.Product\" briraria-data-bind-property-type=\"String\"></span>" +
        "<span briraria-data-bind briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Lines.$Last.Product\" briraria-data-bind-property-type=\"String\"></span></p>",
        "<p><span>2</span><span>Болт</span><span>Гайка</span></p><p><span>1</span><span>Шайба</span><span>Шайба</span></p>")]
    [InlineData("<ul><li briraria-data-bind-iterator briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Lines\">" +
        "<span briraria-data-bind briraria-data-bind-model=\"Order\" briraria-data-bind-property=\"Lines.Order.Customer.Name\" briraria-data-bind-property-type=\"String\"></span></li></ul>",
        "<ul><li><span>ООО Ромашка</span></li><li><span>ООО Ромашка</span></li></ul>")]
    [InlineData("<p><span briraria-data-bind briraria-data-bind-variable=\"amt\" briraria-data-bind-property-data='{\"HandlerKey\":\"DefaultDoubleFormatter\",\"Args\":{\"Digits\":0,\"Round\":\"Math\"}}'></span>" +
        "<span briraria-data-bind briraria-data-bind-variable=\"amt\" briraria-data-bind-property-data='{\"HandlerKey\":\"DefaultDoubleFormatter\",\"Args\":{\"Digits\":0,\"Round\":\"ToLower\"}}'></span></p>",
        "<p><span>1235</span><span>1234</span></p><p><span>100</span><span>99</span></p>")]
    [InlineData("<p briraria-data-bind-condition briraria-data-bind-expression=\"n\">2</p>", "<body><p>2</p></body>")]
    [InlineData("<p>1</p><div briraria-floating-element briraria-floating-element-position=\"absolute\" style=\"left: 2cm; top: 3cm; width: 5cm; height: 2cm; border-style: \">Штамп</div>",
        "<p>1</p>")] // пустой стиль рамки - как не заданный
    public async Task Print_ValuesOfOrders_ByPathMethodsAndVariables(string body, string expected)
    {
        Assert.Contains(expected, await PrintOrdersAsync(body, 1, 2));
    }

    [Theory]
    [InlineData(EqualityOperator.Less, true)]
    [InlineData(EqualityOperator.Equal, false)]
    [InlineData(EqualityOperator.GreaterOrEqual, false)]
    public void Compare_Dates_ByTheirTime(EqualityOperator op, bool expected)
    {
        Assert.Equal(expected, new DateTime(2024, 5, 2, 23, 0, 0).Compare(new DateTime(2024, 5, 3), op));
    }

    [Theory]
    [InlineData(-1e30, EqualityOperator.Less, true)] // ниже диапазона decimal
    [InlineData(double.NegativeInfinity, EqualityOperator.Less, true)]
    [InlineData(double.NaN, EqualityOperator.Equal, false)]
    public void Compare_DoublesOutsideDecimalRange_AsDoubles(double left, EqualityOperator op, bool expected)
    {
        Assert.Equal(expected, left.Compare(1, op));
    }

    [Fact]
    public void IdCollectionFilter_OrdersByObjectIds_UnknownFirst()
    {
        var filter = new IdCollectionFilter { ObjectIds = [3, 1, 2] };

        var ordered = filter.OrderByFilter([new Order { Id = 1 }, new Order { Id = 2 }, new Order { Id = 4 }, new Order { Id = 3 }]);

        Assert.Equal([4L, 3L, 1L, 2L], ordered.Select(e => (long)e.KeyValues[0]));
    }

    [Theory]
    [InlineData("{\"templateId\":5,\"modelsFilter\":{\"typeName\":\"IdCollectionFilter\",\"objectIds\":[3,1]}}", "3,1")]
    [InlineData("{\"TemplateId\":5,\"ModelsFilter\":{\"ObjectIds\":[3,1],\"TypeName\":\"IdCollectionFilter\"}}", "3,1")]
    [InlineData("{\"templateId\":5,\"modelsFilter\":{\"typeName\":\"NoSuchFilter\",\"objectIds\":[3]}}", null)]
    [InlineData("{\"templateId\":5,\"modelsFilter\":{\"objectIds\":[3]}}", null)]
    public void PrintBody_ReadsModelsFilterByTypeName(string json, string? ids)
    {
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        if (ids == null)
        {
            Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<DefaultPrintBody>(json, options));
            return;
        }

        var body = JsonSerializer.Deserialize<DefaultPrintBody>(json, options)!;
        Assert.Equal(ids, Assert.IsType<IdCollectionFilter>(body.ModelsFilter).ToString());
        Assert.Contains("\"modelsFilter\":{\"typeName\":\"IdCollectionFilter\",\"objectIds\":[3,1]}", JsonSerializer.Serialize(body, options));
    }

    /// <summary>
    /// Части метода поля в порядке их регистрации в службе.
    /// </summary>
    private static IMethodFieldProcessorPart[] MethodParts()
    {
        var requisites = DispatchProxy.Create<IRequisitesManager, NotUsed>();
        return
        [
            new TakeMethodFieldProcessorPart(requisites), new SkipMethodFieldProcessorPart(requisites), new LengthMethodFieldProcessorPart(),
            new FirstOrDefaultMethodFieldProcessorPart(requisites), new LastOrDefaultMethodFieldProcessorPart(requisites),
            new WhereMethodFieldProcessorPart(requisites),
        ];
    }

    public class NotUsed : DispatchProxy
    {
        protected override object Invoke(MethodInfo? targetMethod, object?[]? args) => throw new NotSupportedException(targetMethod?.Name);
    }
}
