using System.Security.Claims;
using System.Text;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.PrintService.Template.Engine;
using Briraria.Platform.PrintService.Template.Provider;
using Briraria.Platform.PrintService.User;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Briraria.Platform.PrintService.Tests;

/// <summary>
/// Ошибки движка печати .rpthtml, полученного из служб хоста через фабрику движков.
/// </summary>
public class PrintEngineTests : IClassFixture<PrintEngineTests.Host>
{
    public sealed class Host : WebApplicationFactory<Program>
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "print-engine-tests", Guid.NewGuid().ToString());

        protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
        {
            builder.UseSetting("ConnectionStrings:Briraria", $"Data Source={Path.Combine(_dir, "db.sqlite")};Pooling=False");
            builder.UseSetting("Briraria:BaseVarDirPath", _dir);
        }
    }

    private const string Template =
        "<briraria-report><briraria-report-meta>" +
        "<briraria-meta meta-id=\"layout-page\" meta-value='{\"Format\":\"A4\"}'></briraria-meta>" +
        "<briraria-meta meta-id=\"data-binding\" meta-value='{\"ModelId\":\"Order\",\"ModelBind\":\"\"}'></briraria-meta>" +
        "<briraria-meta meta-id=\"data-variables\" meta-value='[{\"Name\":\"Title\",\"Type\":\"String\",\"IsArray\":false,\"IsRequisite\":false}]'></briraria-meta>" +
        "</briraria-report-meta>" +
        "<briraria-report-body><h1 briraria-data-bind briraria-data-bind-variable=\"Title\"></h1></briraria-report-body>" +
        "</briraria-report>";

    private readonly Host _host;

    public PrintEngineTests(Host host) => _host = host;

    private async Task<Exception> PrintAsync(PrintKind kind, bool readBefore)
    {
        using var scope = _host.Services.CreateScope();
        var engine = scope.ServiceProvider.GetRequiredService<IPrintEngineFactory>().GetPrintEngine(".rpthtml");
        var template = new PrintTemplate(7, Encoding.UTF8.GetBytes(Template)) { Name = "Заказ", Extension = ".rpthtml" };
        if (readBefore)
        {
            await template.GetContentsAsync();
        }

        var user = new PrintServiceUser(new ClaimsPrincipal(), new BusinessModel.User { Id = 1, Name = "Иванов" }, "Иванов");
        var body = new DefaultPrintBody(7, new IdCollectionFilter { ObjectIds = [10] }, printKind: kind);

        return await Record.ExceptionAsync(() => engine.PrintAsync(template, user, body, new MemoryStream(), null));
    }

    [Fact]
    public async Task UnsupportedPrintKind_Throws()
    {
        var e = await PrintAsync(PrintKind.Template, false);

        Assert.Equal(Errors.PrintEngineNotSupportPrintKind, Assert.IsType<PrintFormException>(e).Message);
    }

    [Fact]
    public async Task TemplateAlreadyRead_Throws()
    {
        var e = await PrintAsync(PrintKind.Report, true);

        Assert.Equal(Errors.TemplateContentsMissing, Assert.IsType<PrintFormException>(e).Message);
    }

    [Fact]
    public async Task RequiredVariableWithoutValue_Throws()
    {
        var e = await PrintAsync(PrintKind.Report, false);

        Assert.Equal(Errors.CantPrintMissedVars, Assert.IsType<PrintFailureException>(e).Message);
    }
}
