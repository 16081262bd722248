// Замена кода платформы Briraria.Platform.Storage.Blob: чтение содержимого файла (blob) по дескриптору.
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Platform.Storage.Blob;

/// <summary>
/// Доступ к содержимому файлов, хранимых в базе данных, по их дескриптору.
/// </summary>
public interface IHandleStreamAccessor
{
    /// <summary>
    /// Поток с содержимым файла; null, если дескриптора или содержимого нет.
    /// </summary>
    Task<Stream> GetStreamAsync(long? handle, IMiddlewareContext context);
}
