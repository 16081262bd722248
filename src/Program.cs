/*
 * Configures and runs the print web service. It registers string-named enums for JSON,
 * header-based authentication, the platform and print services, and two print daemons on one
 * configuration profile, and it creates storage mount directories before building the app. One
 * middleware turns PrintJobNotFoundException into a 404 response. Every route under /api/print
 * requires authorization. POST builds a job descriptor from the caller's middleware context and
 * the daemon host's current timeouts, adds it to the repository and returns its id. The GET routes
 * return the job state, the result file, the model types and binding data.
 */
using System.Text.Json.Serialization;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Daemon;
using Briraria.Platform.Daemon.Interfaces;
using Briraria.Platform.Identity.Extensions;
using Briraria.Platform.Logging;
using Briraria.Platform.PrintService.Converting;
using Briraria.Platform.PrintService.Converting.Aspose;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Render.Razor;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Template;
using Briraria.Platform.PrintService.Template.Engine;
using Briraria.Platform.PrintService.Template.Provider;
using Briraria.Platform.PrintService.User;
using Briraria.Platform.Settings.Abstractions;
using Briraria.Platform.Storage;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.StaticFiles;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
var configuration = builder.Configuration;

// Enums in request and response bodies are read and written as their names instead of numbers.
services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));
services.AddHttpContextAccessor();
// The header handler is the default scheme, so the RequireAuthorization call on the route group
// authenticates through it.
services.AddAuthentication(HeaderAuthenticationHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, HeaderAuthenticationHandler>(HeaderAuthenticationHandler.SchemeName, null);
services.AddAuthorization();

// Службы платформы (заглушки, см. README)
services.AddPlatformStorage(configuration);
services.AddSingleton<IAppSettingsService, ConfigurationAppSettingsService>();
services.AddSingleton<ILogContext, LoggerScopeLogContext>();

// Службы печати
services.AddSingleton<PrintJobRepository>();
services.AddSingleton<PrintJobPool>();
services.AddSingleton<FontManager>();
services.AddScoped<IPrintEngineFactory, PrintEngineFactory>();
services.AddScoped<IPrintEngine, RpthtmlPrintEngine>();
services.AddSingleton<IRazorEngine, RazorEngine>();
services.AddSingleton<IConverter, AsposeConverter>();
services.AddSingleton<IConverterFactory, ConverterFactory>();
services.AddKeyedScoped<IPrintTemplateProvider, DefaultPrintTemplateProvider>(DefaultPrintTemplateProvider.IdConst);
services.AddScoped<IUserProvider, StorageUserProvider>();
services.AddScoped<IProtocolService, LogProtocolService>();
services.AddScoped<IMiddlewareContextAdapter, DefaultMiddlewareContextAdapter>();
services.AddBrirariaHtmlParsingServices();
services.AddRequisitesServices(configuration);
services.AddPrintDataServices();

// Демоны печати на профиле конфигурации хоста
string profile = configuration["Briraria:Print:DaemonConfigProfile"];
// Both daemons read the same profile name, taken from Briraria:Print:DaemonConfigProfile.
services.AddDaemon<PrintJobExecutionDaemon>(profile);
services.AddDaemon<PrintJobCleaningDaemon>(profile);

// Каталог хранилища, который на сервере монтирует дистрибутив, здесь создается при запуске.
var storage = configuration.GetSection("AppSettings").GetChildren()
    .Select(section => section.Get<SmbCfg>()?.MountName).Where(mount => mount != null);
// Each AppSettings child section that binds to SmbCfg with a non-null MountName gets a directory
// under the base var directory. CreateDirectory leaves an existing directory as it is.
foreach (string mount in storage)
    Directory.CreateDirectory(Path.Combine(configuration.GetBaseVarDirPath()!, mount));

var app = builder.Build();

// This middleware is registered before the endpoints, so it wraps them. Only
// PrintJobNotFoundException becomes a 404 with the exception message as the body; any other
// exception propagates.
app.Use(async (context, next) =>
{
    try
    {
        await next(context);
    }
    catch (PrintJobNotFoundException ex)
    {
        context.Response.StatusCode = StatusCodes.Status404NotFound;
        await context.Response.WriteAsync(ex.Message);
    }
});

var api = app.MapGroup("/api/print").RequireAuthorization();

api.MapPost("/", async (DefaultPrintBody body, HttpContext context, IMiddlewareContextAdapter adapter,
    IDaemonHost daemonHost, IAppSettingsService appSettings, PrintJobRepository repository) =>
{
    // The request user is captured into a config object so that the job can later rebuild a
    // middleware context for that user.
    var cfg = await adapter.CreateConfigDataAsync(context, body, context.RequestAborted);
    // Daemon settings are read on each request, so a changed value applies to jobs created
    // afterwards.
    var hostCfg = await PrintDaemonConfigurationHelper.GetDaemonCurrentCfgAsync(daemonHost, appSettings, context.RequestAborted);
    // For example, PrintTaskTimeoutSeconds = 90 gives a 1.5-minute task timeout, and
    // PrintJobLifespanMinutes = 30 gives a 30-minute lifespan.
    var descriptor = new PrintJobDescriptor(cfg, body, null,
        TimeSpan.FromSeconds(hostCfg.PrintTaskTimeoutSeconds), TimeSpan.FromMinutes(hostCfg.PrintJobLifespanMinutes));
    repository.Add(descriptor);
    // The client polls GET /api/print/{id} with this id.
    return descriptor.Id;
});

// The guid constraint means a non-guid segment never reaches this handler.
api.MapGet("/{id:guid}", (Guid id, PrintJobRepository repository) => repository.Get(id).GetState());

api.MapGet("/{id:guid}/result", (Guid id, PrintJobRepository repository) =>
{
    // A job with no Result yet also answers 404, the same as when nothing was found.
    if (repository.Get(id).Result is not { } result)
        return Results.NotFound();
    // The content type comes from the file name's extension. For example, "report.pdf" gives
    // application/pdf, and an unknown extension falls back to application/octet-stream.
    new FileExtensionContentTypeProvider().TryGetContentType(result.FileName, out var contentType);
    return Results.File(result.FilePath, contentType ?? "application/octet-stream", result.FileName);
});

api.MapGet("/models", (IRequisitesManager requisites, CancellationToken ct) => requisites.GetModelsTypesAsync(ct));

api.MapGet("/binding/{type}", (string type, IRequisitesManager requisites, CancellationToken ct) =>
    requisites.GetBindingAsync(type, false, ct));

app.Run();

/// <summary>Точка входа службы печати (нужна тестам хоста).</summary>
public partial class Program;
