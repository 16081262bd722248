using Briraria.Platform.AppCache;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Daemon.Controllers.ViewModels;
using Briraria.Platform.Daemon.Enums;
using Briraria.Platform.Daemon.Interfaces;
using Briraria.Platform.Daemon.Interfaces.Services;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Print.Client.Daemon;
using Briraria.Platform.PrintService.Print.Client.WcfService;
using Briraria.Platform.PrintService.Print.Client.WebService;
using Briraria.Platform.Storage;

using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Background;

/// <inheritdoc cref="IAppHostRoutingHelper"/>
public class AppHostRoutingHelper<TDbContext, TDbContextCaching> : BaseSingleObjectCachingService<TDbContext, TDbContextCaching, string[]>, IAppHostRoutingHelper
	where TDbContext : IDbContext
	where TDbContextCaching : IDbContext
{
	const string _serviceName = "AppHostRoutingHelper";

	/// <inheritdoc/>
	protected override TimeSpan? DefaultAbsoluteExpirationRelativeToNow => TimeSpan.FromMinutes(1);

	/// <inheritdoc/>
	protected override string ServiceName => _serviceName;

	/// <inheritdoc cref="IDbDateTime"/>
	protected readonly IDbDateTime DbDateTime;

	/// <inheritdoc cref="IDaemonHost"/>
	protected readonly IDaemonHost DaemonHost;

	/// <inheritdoc cref="IDaemonInteractionService"/>
	protected readonly IDaemonInteractionService DaemonInteractionService;

	/// <inheritdoc cref="Random"/>
	protected readonly Random Random = Random.Shared;

	/// <summary>Создаёт экзмпляр класса <see cref="AppHostRoutingHelper{TDbContext,TDbContextCaching}"/>.</summary>
	public AppHostRoutingHelper(
		BaseCachingServiceDependencies dependencies,
		IDbDateTime dbDateTime,
		IDaemonHost daemonHost,
		IDaemonInteractionService daemonInteractionService,
		IDictionary<string, (string CacheSettingsSection, bool Measured)> entityInterfaces = null)
		: base(dependencies, entityInterfaces)
	{
		// Every dependency is required, so a null argument fails construction rather than the
		// first call.
		DbDateTime = dbDateTime ?? throw new ArgumentNullException(nameof(dbDateTime));
		DaemonHost = daemonHost ?? throw new ArgumentNullException(nameof(daemonHost));
		DaemonInteractionService = daemonInteractionService ?? throw new ArgumentNullException(nameof(daemonInteractionService));
	}

	/// <inheritdoc/>
	public Task<bool> IsLocalHostAsync(string hostBaseAddress, CancellationToken cancellationToken = default)
	{
		Logger.LogInformation("Выполняется определение, является ли хост локальным...");

		// Only the local daemon host settings are used here; the cached host list is not read.
		var localHostUrl = FormHostBaseAddress();

		Logger.LogInformation(
			"Проверяемый хост: {hostBaseAddress}; Локальный хост: {localHost}",
			hostBaseAddress,
			localHostUrl);

		return Task.FromResult(string.Equals(hostBaseAddress, localHostUrl, StringComparison.InvariantCultureIgnoreCase));
	}

	/// <inheritdoc/>
	public async Task<(string LocalHostBaseAddress, bool HasActiveDaemons)> GetLocalHostBaseAddressAsync(
		CancellationToken cancellationToken = default)
	{
		Logger.LogInformation("Построение Url хоста ФЗ локальной машины...");

		var localHostUrl = FormHostBaseAddress();
		// May rebuild the list through GetFunc if the one-minute entry has expired.
		var hostBaseAddresses = await GetOrAddAsync(cancellationToken);
		// True only when some cached entry equals the local address, meaning an active daemon
		// instance runs on this machine.
		var hasActiveDaemons = hostBaseAddresses.NullableAny(url => string.Equals(url, localHostUrl, StringComparison.InvariantCultureIgnoreCase));

		Logger.LogInformation(
			"Url хоста ФЗ локальной машины: {localHost}; Признак наличия ФЗ: {hasAvtiveDaemon}",
			localHostUrl,
			hasActiveDaemons);

		return (localHostUrl, hasActiveDaemons);
	}

	/// <inheritdoc/>
	public async Task UpdateHostListAsync(CancellationToken cancellationToken = default)
	{
		Logger.LogInformation("Идёт обновление списка доступных хостов...");

		// Removing the key before reading forces GetFunc to run now instead of waiting for the
		// one-minute expiry.
		LazyCache.Remove(GetCacheKey());
		await GetOrAddAsync(cancellationToken);

		Logger.LogInformation("Обновлён список доступных хостов.");
	}

	/// <inheritdoc/>
	public async Task<string> GetPrintReadyHostBaseAddressAsync(CancellationToken cancellationToken = default)
	{
		Logger.LogInformation("Подбор доступного для обращения хоста...");

		var availableHosts = await GetOrAddAsync(cancellationToken);

		// Next's upper bound is exclusive, so with 3 hosts the index is 0, 1 or 2. An empty list
		// yields null. The list is not deduplicated, so a host running two active instances
		// appears twice and is twice as likely to be chosen.
		var printReadyHostAddress = availableHosts.Any() ? availableHosts[Random.Next(0, availableHosts.Length)] : null;

		Logger.LogTrace("Список доступных хостов: {availableHosts}.", string.Join(", ", availableHosts));
		Logger.LogInformation("Подобранный хост: {selectedHost}.", printReadyHostAddress);

		return printReadyHostAddress;
	}

	/// <inheritdoc/>
	protected override async Task<string[]> GetFunc(TDbContextCaching dbContext, CancellationToken cancellationToken)
	{
		Logger.LogDebug("Идёт обновление кэшированного списка хостов...");

		// Instances are looked up by the full type name of the daemon class.
		var daemonInstances = await DaemonInteractionService.GetAllDaemonInstancesAsync(typeof(PrintJobExecutionDaemon).FullName);
		// Only RunningNow and WaitingNow count as active, and a null result from the service stays
		// null.
		var activeDaemonInstances = daemonInstances?
			.Where(di => di.DaemonInstance.DaemonState is DaemonState.RunningNow or DaemonState.WaitingNow)
			.ToList();

		Logger.LogTrace(
			"Загружена информация о активных инстансах ФЗ: {activeDaemonsInfo}.",
			string.Join(", ", activeDaemonInstances?.Select(di => $"{{ {di.DaemonInstance.DaemonInstanceIsn}, {di.DaemonInstance.DaemonState} }}") ?? []));

		// When there are no active instances, an empty array is returned and cached, so no host is
		// offered until a refresh or expiry.
		if (!activeDaemonInstances.NullableAny())
		{
			return [];
		}

		// One host URL lookup is started per instance, all at once rather than one after another.
		var tasks = activeDaemonInstances
			.Select(di => DaemonInteractionService.GetHostUrlAsync(di.DaemonInstance.HostInstanceIsn))
			.ToArray();

		await Task.WhenAll(tasks);

		// Result does not block because WhenAll has finished. Addresses keep the order of the
		// instances. If any lookup fails, the exception surfaces at the await above and no list is
		// returned.
		var availableHostAddresses = tasks.Select(t => t.Result).ToArray();

		Logger.LogDebug("Выполнено обновление кэшированного списка хостов.");

		return availableHostAddresses;
	}

	private string FormHostBaseAddress()
	{
		return FormHostBaseAddress(
			DaemonHost.HostConfig.BindingType,
			DaemonHost.HostInstance.ComputerName,
			DaemonHost.HostConfig.BindingPort);
	}

	private static string FormHostBaseAddress(string bindingType, string computerName, long bindingPort)
	{
		return $"{bindingType}://{computerName}:{bindingPort}";
	}
}
