/*
 * Compiles Razor template text with RazorEngine against RazorEngineTemplateBase and checks three
 * things: rendering into a MemoryStream, stopping on a cancelled token, and reporting compile
 * errors. Models come from NewModel. It builds a TemplateDataModel whose collaborators are Unused
 * proxies, and every call into one of them throws NotSupportedException. These tests therefore
 * render against the model without loading any data.
 */
using System.Reflection;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Render.Data.Model.Builder;
using Briraria.Platform.PrintService.Render.Razor;
using Briraria.Platform.PrintService.Requisites;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Briraria.Platform.PrintService.Tests;

public class RazorTests
{
    /// <summary>
    /// xUnit constructs a new RazorTests instance for every test, so each test compiles with its
    /// own engine.
    /// </summary>
    private readonly RazorEngine _engine = new();

    [Fact]
    public async Task CompiledTemplate_RendersModelAndPartitions_LeavesStreamOpen()
    {
        // One template covers three behaviours. Expressions are evaluated, so InstanceIndex 4
        // gives class n5 and text 4. Markup between HoldPartition and
        // DisposePartition/ReleaseBuffer is left out of the result. A C# loop emits one b element
        // for each of the values 1 and 2.
        using var template = await _engine.CompileAsync(
            "<p class=\"n@(Model.InstanceIndex + 1)\">@Model.InstanceIndex</p>" +
            "@{ HoldPartition(); }<i>dropped</i>@{ DisposePartition(); ReleaseBuffer(); }" +
            "@foreach (var i in Enumerable.Range(1, 2)) {<b>@i</b>}",
            b => b.Inherits(typeof(RazorEngineTemplateBase)));
        var model = NewModel();
        model.InstanceIndex = 4;
        using var html = new MemoryStream();

        await template.RunAsync(html, model);

        // A disposed MemoryStream reports CanWrite as false, so this assertion shows that RunAsync
        // did not close the caller's stream.
        Assert.True(html.CanWrite);
        Assert.Equal("<p class=\"n5\">4</p><b>1</b><b>2</b>", System.Text.Encoding.UTF8.GetString(html.ToArray()));
    }

    [Fact]
    public async Task CompiledTemplate_CancelledToken_StopsRendering()
    {
        using var template = await _engine.CompileAsync("<p>@Model.InstanceIndex</p>", b => b.Inherits(typeof(RazorEngineTemplateBase)));
        using var html = new MemoryStream();

        // The token is cancelled before the call. ThrowsAnyAsync also accepts subclasses such as
        // TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => template.RunAsync(html, NewModel(), ct: new CancellationToken(true)));
    }

    [Fact]
    public void BrokenTemplate_FailsWithCompilerMessages()
    {
        // The model has no NoSuchMember, so compilation fails. The assertion only requires the C#
        // diagnostic id to appear in the exception message.
        var e = Assert.Throws<RazorEngineException>(() => _engine.Compile("<p>@Model.NoSuchMember</p>"));

        Assert.Contains("CS1061", e.Message);
    }

    /// <summary>Модель без загрузки данных (InitAsync не вызывается): сервисы нужны только её конструктору.</summary>
    private static TemplateDataModel NewModel()
    {
        // The keyed builder is the only registration in the container, and its proxy throws if the
        // model ever uses it.
        var services = new ServiceCollection()
            .AddKeyedSingleton(DefaultDataModelBuilder.IdConst, Unused.Of<IDataModelBuilder>())
            .BuildServiceProvider();

        return new TemplateDataModel(new DefaultPrintBody(1, new IdCollectionFilter { ObjectIds = [1] }),
            Unused.Of<IFieldCallManager>(), Unused.Of<IRequisitesManager>(), services);
    }

    /// <summary>
    /// DispatchProxy.Create needs T to be an interface. The proxy routes every call to Invoke,
    /// which throws with the method name so an unexpected call shows which member was used.
    /// </summary>
    public class Unused : DispatchProxy
    {
        public static T Of<T>() => Create<T, Unused>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
            => throw new NotSupportedException(targetMethod.Name);
    }
}
