/*
 * Runs project services against a temporary SQLite database. CreateScopeAsync seeds a user, one
 * customer, two orders with one line each, a template blob and a print form that points at it. It
 * then clears the change tracker, so later queries build new entities from the database instead of
 * returning tracked ones. The loader test adds requisite paths to a DataTreeComponent and loads
 * orders through IKeyedEntityLoader with the user's principal. The template test reads a print
 * form's blob through DefaultPrintTemplateProvider.
 */
using System.Text;
using Briraria.Platform.BusinessModel;
using Briraria.Platform.PrintForm.Model;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.PrintService.Render.Data.Model.Builder;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Template.Provider;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.PrintService.Tests;

/// <summary>
/// Правила хранилища (EF Core + SQLite), на которые опирается код проекта: загрузка сущностей под контекстом
/// пользователя, чтение шаблона печатной формы.
/// </summary>
public class StorageTests
{
    /// <summary>
    /// Временная база: пользователь 1, покупатель, заказы 10 и 11 со строками, печатная форма 7 с шаблоном.
    /// </summary>
    private static async Task<IServiceScope> CreateScopeAsync()
    {
        // Each call gets its own database and scope, which the caller must dispose.
        var scope = await TestServices.CreateDatabaseScopeAsync();
        var db = scope.ServiceProvider.GetRequiredService<StorageDbContext>();
        // One customer instance is shared by both orders, so saving inserts one customer row that
        // both orders reference.
        var customer = new Customer { Id = 1, Name = "ООО Ромашка" };
        db.Users.Add(new BusinessModel.User { Id = 1, Name = "Иванов" });
        db.Orders.AddRange(
            new Order { Id = 10, Number = "A-10", Date = new DateTime(2024, 5, 1), Amount = 7m, Status = OrderStatus.Paid, Customer = customer,
                Lines = [new OrderLine { Id = 100, Product = "Чай", Quantity = 2, Price = 3.5m }] },
            new Order { Id = 11, Number = "A-11", Date = new DateTime(2024, 5, 2), Amount = 1m, Customer = customer,
                Lines = [new OrderLine { Id = 110, Product = "Сахар", Quantity = 1, Price = 1m }] });
        // Print form 7 refers to blob 5 through TemplateFile. Id 99, used by the tests, matches no
        // form and no order.
        db.Blobs.Add(new BlobRecord { Id = 5, Content = Encoding.UTF8.GetBytes("<html>шаблон</html>") });
        db.PrintForms.Add(new PrintFormRecord { Id = 7, Name = "Акт.rpthtml", TemplateFile = 5 });
        await db.SaveChangesAsync();
        db.ChangeTracker.Clear();
        return scope;
    }

    /// <summary>
    /// Results are sorted before comparison, so request order does not matter, and the missing id
    /// 99 is simply absent from the loaded set.
    /// </summary>
    [Theory]
    [InlineData(new long[] { 11, 10, 99 }, new long[] { 10, 11 })] // видимых ключей меньше запрошенных: отбор по ним
    [InlineData(new long[] { 10 }, new long[] { 10 })]
    [InlineData(new long[] { 99 }, new long[0])]
    public async Task Loader_LoadsRowsWithNavigationsUnderUserContext(long[] requested, long[] expected)
    {
        using var scope = await CreateScopeAsync();
        var services = scope.ServiceProvider;
        var requisites = services.GetRequiredService<IRequisitesManager>();
        await requisites.InitializeAsync("Order");
        // Adding the Lines.Product and Customer.Name paths to the tree is what lets the loaded
        // orders carry these navigations, as the assertions below check.
        var root = new DataTreeComponent(requisites, "Order");
        root.GetOrAddComponentIgnoreMethods(requisites, "Order.Lines.Product");
        root.GetOrAddComponentIgnoreMethods(requisites, "Order.Customer.Name");
        // User id 1 is the seeded user. GetPrincipal turns this context into the principal the
        // loader receives.
        var config = new MiddlewareCtxConfig("1", "session-1");

        var loaded = await services.GetRequiredService<IKeyedEntityLoader>().LoadAsync(services.GetRequiredService<ITargetDbAdapter>(),
            new IdCollectionFilter { ObjectIds = requested.ToList() }, config.GetPrincipal(), root, config);

        // KeyValues[0] is the order's Id key, boxed, so it is cast back to long.
        Assert.Equal(expected, loaded.Select(e => (long)e.KeyValues[0]).Order());
        Assert.All(loaded, order =>
        {
            // Navigations are read through the entity's name indexer. Each order must have its
            // customer loaded and exactly its one seeded line.
            Assert.Equal("ООО Ромашка", ((Customer)order["Customer"]).Name);
            Assert.Single((IEnumerable<OrderLine>)order["Lines"]);
        });
    }

    [Theory]
    [InlineData(7L, "<html>шаблон</html>")]
    [InlineData(99L, null)]
    public async Task TemplateProvider_ReadsTemplateBlobOfPrintForm(long templateId, string? expected)
    {
        using var scope = await CreateScopeAsync();
        // ActivatorUtilities creates the provider with its dependencies resolved from the seeded
        // scope.
        var provider = ActivatorUtilities.CreateInstance<DefaultPrintTemplateProvider>(scope.ServiceProvider);

        var template = await provider.GetPrintTemplateAsync(new DefaultPrintBody(templateId, new IdCollectionFilter { ObjectIds = [10] }),
            new MiddlewareCtxConfig("1", "session-1"), default);

        // An unknown form id yields a null template. Otherwise the content stream is read with
        // StreamReader's default UTF-8, which matches how the blob bytes were encoded.
        Assert.Equal(expected, template is null ? null : new StreamReader(await template.GetContentsAsync()).ReadToEnd());
        // Без сохраненного расширения оно берется из имени печатной формы.
        Assert.Equal(expected is null ? null : ".rpthtml", template?.Extension);
    }
}
