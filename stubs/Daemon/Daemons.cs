// Заглушка хоста демонов платформы (Briraria.Platform.Daemon): хост платформы не воссоздаётся.
// Здесь только то, что вызывают демоны службы печати: базовые классы BaseDaemon и BaseDispatcher,
// которые исполняются внутри процесса с их задержками и отменой, и описание запущенных экземпляров.
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Daemon.Exceptions
{
    /// <summary>Отсутствует конфигурация, нужная демону.</summary>
    public class NoConfigException(string message) : Exception(message);
}

namespace Briraria.Platform.Daemon.Interfaces
{
    /// <summary>Тип демона, описанный хостом.</summary>
    public record DaemonInfo(Type Type);

    /// <summary>Виртуальный экземпляр демона: его тип и профиль конфигурации.</summary>
    public record VirtualInstance(DaemonInfo Info, string ConfigProfile);

    /// <summary>Запущенный экземпляр демона.</summary>
    public record DaemonInstance(VirtualInstance VirtualInstance);

    /// <summary>Виртуальный хост с его экземплярами демонов.</summary>
    public interface IVirtualHost
    {
        IReadOnlyDictionary<string, DaemonInstance> Instances { get; }
    }

    /// <summary>Хост демонов.</summary>
    public interface IDaemonHost
    {
        IServiceProvider ServiceProvider { get; }

        IReadOnlyDictionary<string, IVirtualHost> VirtualHosts { get; }
    }
}

namespace Briraria.Platform.Daemon.Types
{
    using Briraria.Platform.Daemon.Interfaces;

    /// <summary>Пауза между проходами демона.</summary>
    public class DaemonDelay
    {
        public double Seconds { get; set; }

        public double Hours { get => Seconds / 3600; set => Seconds = value * 3600; }
    }

    /// <summary>Общее для демонов: контекст хоста, задержка, отмена и отметки о состоянии.</summary>
    public abstract class DaemonBase
    {
        public IDaemonHost DaemonHost { get; internal set; }

        public DaemonInstance CurrentInstance { get; internal set; }

        public IServiceProvider ServiceProvider => DaemonHost.ServiceProvider;

        public ILogger Logger { get; internal set; }

        public CancellationTokenSource CancellationToken { get; internal set; }

        public DaemonDelay Delay { get; } = new();

        protected void MarkInfoMessage(string message)
        {
            Logger.LogInformation("{daemon}: {message}", GetType().Name, message);
        }

        protected void MarkInfoError(string message)
        {
            Logger.LogError("{daemon}: {message}", GetType().Name, message);
        }

        protected void CheckCancel() => CancellationToken.Token.ThrowIfCancellationRequested();

        protected Task WaitAsync() => Task.Delay(TimeSpan.FromSeconds(Delay.Seconds), CancellationToken.Token);

        protected abstract void Aborted(ThreadAbortException ex);
        protected abstract void Cancelled(OperationCanceledException ex);
        protected abstract void Exception(Exception ex);
        protected abstract void Finished();

        /// <summary>Один проход работы демона.</summary>
        private protected abstract Task PassAsync();

        /// <summary>Подготовка демона перед первым проходом.</summary>
        private protected abstract Task StartAsync();

        /// <summary>Исполняет демон: проходы с задержкой между ними, пока его не отменят.</summary>
        public async Task RunAsync()
        {
            try
            {
                await StartAsync();
                while (true)
                {
                    try
                    {
                        await PassAsync();
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        Exception(ex);
                    }
                    await WaitAsync();
                }
            }
            catch (OperationCanceledException ex)
            {
                Cancelled(ex);
            }
            catch (Exception ex)
            {
                Exception(ex);
            }
            finally
            {
                Finished();
            }
        }
    }

    /// <summary>Демон, сам управляющий своим циклом работы.</summary>
    public abstract class BaseDaemon : DaemonBase
    {
        protected abstract Task InitializeAsync();
        protected abstract Task WorkProcessAsync();

        private protected override Task StartAsync() => InitializeAsync();
        private protected override Task PassAsync() => WorkProcessAsync();
    }
}

namespace Briraria.Platform.Daemon.Base
{
    using Briraria.Platform.Daemon.Types;

    /// <summary>Демон-диспетчер: перед каждым проходом заполняет параметры, затем работает.</summary>
    public abstract class BaseDispatcher : DaemonBase
    {
        protected abstract Task InitAsync();
        protected abstract Task FillParamsAsync();
        protected abstract Task WorkAsync();

        private protected override Task StartAsync() => InitAsync();

        private protected override async Task PassAsync()
        {
            await FillParamsAsync();
            await WorkAsync();
        }
    }
}
