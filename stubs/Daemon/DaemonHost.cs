// Заглушка хоста демонов платформы: запускает зарегистрированные демоны внутри процесса службы
// как фоновую службу ASP.NET Core и описывает их как единственный виртуальный хост.
using Briraria.Platform.Daemon.Interfaces;
using Briraria.Platform.Daemon.Types;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Daemon
{
    public class DaemonHost : BackgroundService, IDaemonHost, IVirtualHost
    {
        private readonly Dictionary<string, DaemonInstance> _instances;
        private readonly ILoggerFactory _loggerFactory;

        public DaemonHost(IServiceProvider serviceProvider, IEnumerable<VirtualInstance> instances, ILoggerFactory loggerFactory)
        {
            ServiceProvider = serviceProvider;
            _loggerFactory = loggerFactory;
            _instances = instances.ToDictionary(i => i.Info.Type.FullName + ":" + i.ConfigProfile, i => new DaemonInstance(i));
            VirtualHosts = new Dictionary<string, IVirtualHost> { [Environment.MachineName] = this };
        }

        public IServiceProvider ServiceProvider { get; }

        public IReadOnlyDictionary<string, IVirtualHost> VirtualHosts { get; }

        public IReadOnlyDictionary<string, DaemonInstance> Instances => _instances;

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            return Task.WhenAll(_instances.Values.Select(instance =>
            {
                var daemon = (DaemonBase)ActivatorUtilities.CreateInstance(ServiceProvider, instance.VirtualInstance.Info.Type);
                daemon.DaemonHost = this;
                daemon.CurrentInstance = instance;
                daemon.Logger = _loggerFactory.CreateLogger(instance.VirtualInstance.Info.Type);
                daemon.CancellationToken = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
                return Task.Run(daemon.RunAsync, stoppingToken);
            }));
        }
    }

    public static class DaemonHostExtensions
    {
        /// <summary>Регистрирует демон, исполняемый хостом на указанном профиле конфигурации.</summary>
        public static IServiceCollection AddDaemon<TDaemon>(this IServiceCollection services, string configProfile)
            where TDaemon : DaemonBase
        {
            services.AddSingleton(new VirtualInstance(new DaemonInfo(typeof(TDaemon)), configProfile));
            if (services.All(d => d.ServiceType != typeof(DaemonHost)))
            {
                services.AddSingleton<DaemonHost>();
                services.AddSingleton<IDaemonHost>(sp => sp.GetRequiredService<DaemonHost>());
                services.AddHostedService(sp => sp.GetRequiredService<DaemonHost>());
            }
            return services;
        }
    }
}
