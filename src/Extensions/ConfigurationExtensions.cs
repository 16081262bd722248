using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.PrintService.Extensions;

/// <summary>
/// Методы расширения для <see cref="IConfiguration"/>
/// </summary>
public static class ConfigurationExtensions
{
	/// <summary>
	/// Получить абсолютный путь к корневому каталогу данных.
	/// </summary>
	public static string? GetBaseVarDirPath(this IConfiguration configuration)
	{
		// Returns null when the key is absent.
		return configuration.GetValue<string>("Briraria:BaseVarDirPath");
	}

	/// <summary>
	/// Получить значение настройки:
	///         "Briraria:Print:JobPoolTasksLimitPerProcessor"	Максимальное кол-во активных задач на один процессорный поток, одновременно выполняемых пулом задач.
	/// </summary>
	public static int? GetJobPoolTasksLimitPerProcessor(this IConfiguration configuration)
	{
		// Null means the setting is absent. A present but non-integer value makes GetValue throw.
		return configuration.GetValue<int?>("Briraria:Print:JobPoolTasksLimitPerProcessor");
	}

	/// <summary>
	/// Получить значение настройки:
	///			"Briraria:Print:JobPoolTasksTotalLimit"	Максимальное кол-во активных задач, одновременно выполняемых пулом задач.
	/// </summary>
	public static int? GetJobPoolTasksTotalLimit(this IConfiguration configuration)
	{
		return configuration.GetValue<int?>("Briraria:Print:JobPoolTasksTotalLimit");
	}
}
