/*
 * Builds a dependency-injection container the way the print service does, from an in-memory
 * configuration whose connection string points at a chosen data source and whose requisites
 * options allow only the Order model type. Tests resolve services from the returned scope; the
 * database variant first starts every registered hosted service against a fresh file.
 */
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Template;
using Briraria.Platform.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Briraria.Platform.PrintService.Tests;

/// <summary>
/// Службы разбора шаблонов и данных печати, зарегистрированные так же, как в Program, над базой заказов.
/// </summary>
public static class TestServices
{
    public static IServiceScope CreateScope(string dataSource = ":memory:")
    {
        // The indexed key ending in :0 binds as the first element of the AllowedModelTypes list.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection([
            KeyValuePair.Create("ConnectionStrings:Briraria", (string?)$"Data Source={dataSource}"),
            KeyValuePair.Create("RequisitesGenerationOptions:AllowedModelTypes:0", (string?)"Order")]).Build();
        var services = new ServiceCollection().AddLogging().AddPlatformStorage(configuration)
            .AddRequisitesServices(configuration).AddPrintDataServices()
            .AddSingleton<FontManager>().AddScoped<IMiddlewareContextAdapter, DefaultMiddlewareContextAdapter>();
        services.AddBrirariaHtmlParsingServices();
        return services.BuildServiceProvider().CreateScope();
    }

    /// <summary>Те же службы над новой временной базой, схема которой создана, как при запуске службы.</summary>
    public static async Task<IServiceScope> CreateDatabaseScopeAsync()
    {
        // A new GUID file name gives each call its own database, so tests share no data.
        var scope = CreateScope(Path.Combine(Path.GetTempPath(), "print-tests", Guid.NewGuid() + ".db") + ";Pooling=False");
        // Hosted services are started in registration order with no cancellation, and nothing here
        // stops them.
        foreach (var hostedService in scope.ServiceProvider.GetServices<IHostedService>())
            await hostedService.StartAsync(default);
        return scope;
    }
}
