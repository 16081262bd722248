// Замена кода платформы Briraria.Platform.Logging: контекст журналирования (свойства, добавляемые к записям).

namespace Briraria.Platform.Logging;

/// <summary>
/// Добавляет свойства ко всем записям журнала, сделанным до освобождения возвращенного объекта.
/// </summary>
public interface ILogContext
{
    IDisposable SetProperties(params (string Name, object Value)[] properties);
}
