// Замена кода платформы Briraria.Platform.Logging: ILogContext как область (scope) Microsoft.Extensions.Logging.

using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Logging;

/// <summary>
/// Открывает область журнала со свойствами; области общие для всех логгеров фабрики
/// и действуют в текущем асинхронном потоке исполнения.
/// </summary>
public class LoggerScopeLogContext(ILogger<LoggerScopeLogContext> logger) : ILogContext
{
    private readonly ILogger _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    public IDisposable SetProperties(params (string Name, object Value)[] properties)
    {
        var state = new Dictionary<string, object>();
        foreach ((string name, object value) in properties ?? [])
            state[name] = value;

        return _logger.BeginScope(state) ?? EmptyScope.Instance;
    }

    private sealed class EmptyScope : IDisposable
    {
        public static readonly EmptyScope Instance = new();
        public void Dispose() { }
    }
}
