using Briraria.Platform.Logging;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.PrintService.Template;
using Briraria.Platform.Settings.PrintService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Briraria.Platform.PrintService.Tests;

/// <summary>
/// Правила задач печати: переходы состояний, проверка настроек пула, очередь и очистка репозитория.
/// </summary>
public class BackgroundTests
{
    private static PrintJobDescriptor Job(TimeSpan frame, TimeSpan lifespan, DateTime? registered = null) => new(
        new MiddlewareCtxConfig("1", "s1"), new DefaultPrintBody(1, new IdCollectionFilter { ObjectIds = [1] }),
        null, frame, lifespan, registered: registered);

    [Fact]
    public void Descriptor_CompletesWithFullProgress_AndRejectsLaterSwitches()
    {
        var job = Job(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(10));
        var tokens = new CancellationTokenSource();

        Assert.True(job.TrySwitchToStarting(tokens));
        Assert.True(job.TrySwitchToRunning(tokens));
        job.Update(new PrintJobOperationRecord("test", "step", 0.2));
        Assert.True(job.TrySwitchToCompleted(new PrintResult { FileName = "a.html" }));
        Assert.Equal((PrintJobStatus.Completed, 1d), (job.GetState().Status, job.GetState().Progress));

        // A switch not allowed from Completed fails the job with the reason.
        Assert.False(job.TrySwitchToCanceled());
        Assert.Equal(PrintJobStatus.Failed, job.Status);
        Assert.Equal(string.Format(Errors.CantSwitchJobInThisStateToThat, PrintJobStatus.Completed, PrintJobStatus.Canceled),
            job.GetState().Error);
    }

    [Fact]
    public void Descriptor_PastItsTimeout_FailsAndCancelsTheRun_KeepingTheFirstReason()
    {
        var job = Job(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(10), DateTime.UtcNow.AddMinutes(-2));
        var tokens = new CancellationTokenSource();
        job.TrySwitchToStarting(tokens);
        job.TrySwitchToRunning(tokens);

        var state = job.GetState();
        job.TrySwitchToFailed(new Exception("later"));

        Assert.Equal(PrintJobStatus.Failed, state.Status);
        Assert.Equal(Errors.PrintJobTimeouted, state.Error);
        Assert.True(tokens.IsCancellationRequested);
        Assert.Equal(Errors.PrintJobTimeouted, job.GetState().Error);
        Assert.False(job.IsExpired());
    }

    [Fact]
    public void Descriptor_FailureMessage_NamesTheCausesFromPrintForms()
    {
        var job = Job(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(10));
        var cause = new TemplateStructureException("Тип свойства не совпадает.", new InvalidOperationException("внутренняя"));

        job.TrySwitchToFailed(new TemplateStructureException("Ошибка при разборе тега.", cause));

        Assert.Equal("Ошибка при разборе тега. Тип свойства не совпадает.", job.GetState().Error);
    }

    [Fact]
    public void Descriptor_RejectsTimeoutNotShorterThanLifespan()
    {
        var ex = Assert.Throws<InvalidOperationException>(() => Job(TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(10)));
        Assert.Equal(string.Format(Errors.PrintJobTimeoutMustBeLessThanLifespan, "10", "10"), ex.Message);
    }

    private static PrintJobPool Pool(PrintJobRepository? repository = null) => new(
        new ConfigurationBuilder().AddInMemoryCollection([KeyValuePair.Create("Briraria:Print:JobPoolTasksTotalLimit", (string?)"4")]).Build(),
        repository ?? new PrintJobRepository(NullLogger<PrintJobRepository>.Instance), NullLogger<PrintJobPool>.Instance,
        new LoggerScopeLogContext(NullLogger<LoggerScopeLogContext>.Instance));

    private static PrintHostCfg Cfg(long poolSize = 2, long timeout = 120, long lifespan = 10, long queueWait = 1000) => new()
    {
        TaskPoolSize = poolSize, PrintTaskTimeoutSeconds = timeout, PrintJobLifespanMinutes = lifespan,
        PrintTaskQueueWaitingTimeoutMilliseconds = queueWait
    };

    public static TheoryData<PrintHostCfg, string> InvalidCfgs => new()
    {
        { Cfg(lifespan: 4), Errors.JobRepositoryJobLifespanTooShort },
        { Cfg(timeout: 59), string.Format(Errors.PrintJobTimeoutMustBeMoreThan, 59) },
        { Cfg(timeout: 540), string.Format(Errors.PrintJobTimeoutMustBeLessThanLifespan, "9", 10) },
        { Cfg(queueWait: 400), string.Format(Errors.PrintDaemonPoolInvalidQueueWaitingTimeout, 400) },
        { Cfg(poolSize: 5), string.Format(Errors.PrintDaemonPoolInvalidPoolSize, 5, 4) },
    };

    [Theory]
    [MemberData(nameof(InvalidCfgs))]
    public void PoolCfg_RejectsInvalidSettings(PrintHostCfg cfg, string message)
    {
        var pool = Pool();

        Assert.Equal(message, Assert.Throws<InvalidOperationException>(() => pool.Cfg = cfg).Message);
        Assert.Null(pool.Cfg);
    }

    /// <summary>Фабрика пространств, на которой задача держит слот пула, пока тест ее не отпустит.</summary>
    private sealed class HeldScopeFactory : IServiceScopeFactory
    {
        public SemaphoreSlim Entered { get; } = new(0);
        public SemaphoreSlim Leave { get; } = new(0);
        public IServiceScope CreateScope() { Entered.Release(); Leave.Wait(); throw new InvalidOperationException(); }
    }

    [Fact]
    public async Task Pool_CancelledWhileJobWaitsForSlot_ReturnsTheJobToTheQueue()
    {
        var repository = new PrintJobRepository(NullLogger<PrintJobRepository>.Instance);
        var pool = Pool(repository);
        pool.Cfg = Cfg(poolSize: 1, queueWait: 60000);
        var (running, waiting) = (Job(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(10)), Job(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(10)));
        repository.Add(running);
        repository.Add(waiting);
        var scopes = new HeldScopeFactory();
        using var cancellation = new CancellationTokenSource();

        var run = pool.RunAsync(scopes, cancellation.Token);
        await scopes.Entered.WaitAsync();
        cancellation.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run);
        scopes.Leave.Release();

        Assert.True(repository.TryDequeue(out var requeued));
        Assert.Equal(waiting, requeued);
    }

    [Fact]
    public async Task Repository_QueuesRequeuesAndFlushesExpiredJobsWithTheirFiles()
    {
        var repository = new PrintJobRepository(NullLogger<PrintJobRepository>.Instance);
        var added = new List<Guid>();
        repository.JobAdded += (_, e) => added.Add(e.Added.Id);
        var expired = Job(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), DateTime.UtcNow.AddMinutes(-6));
        var fresh = Job(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5));
        repository.Add(expired);
        repository.Add(fresh);

        Assert.Throws<InvalidOperationException>(() => repository.Add(fresh));
        Assert.True(repository.TryDequeue(out var first) && first == expired);
        Assert.True(repository.TryEnqueue(fresh.Id));
        Assert.False(repository.TryEnqueue(Guid.NewGuid()));
        Assert.Equal([expired.Id, fresh.Id, fresh.Id], added);

        var storage = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(storage, expired.Id + ".html"), "x");
        File.WriteAllText(Path.Combine(storage, fresh.Id + ".html"), "x");
        await repository.FlushAsync(storage);

        Assert.False(repository.TryGet(expired.Id, out _));
        Assert.True(repository.TryGet(fresh.Id, out _));
        Assert.Equal([Path.Combine(storage, fresh.Id + ".html")], Directory.GetFiles(storage));
        Directory.Delete(storage, true);
    }

    [Fact]
    public void FontManager_ReloadWithoutSubstitutions_DropsEarlierOnes()
    {
        var fonts = new FontManager();
        fonts.Update(new PrintHostCfg { FontFamilySubstitutions = [new FontFamilySubstitution { Substituted = "*", Substitutes = "DejaVu Sans" }] });
        Assert.Equal("DejaVu Sans", fonts.GetInstalledFontFamily("Нет такого шрифта"));

        fonts.Update(new PrintHostCfg { FontFamilySubstitutions = [] });

        Assert.Null(fonts.OverallSubstitutions);
    }
}
