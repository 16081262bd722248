// Замена кода платформы Briraria.Platform.Storage.Blob: чтение содержимого файла из таблицы Blobs.
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Storage.Blob;

/// <summary>
/// Читает содержимое файла из таблицы <c>Blobs</c> по дескриптору (ключу строки).
/// </summary>
public class HandleStreamAccessor : IHandleStreamAccessor
{
    private readonly StorageDbContext _db;

    public HandleStreamAccessor(StorageDbContext db)
    {
        _db = db ?? throw new ArgumentNullException(nameof(db));
    }

    /// <inheritdoc/>
    public async Task<Stream> GetStreamAsync(long? handle, IMiddlewareContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        if (handle is null)
        {
            return null;
        }
        var content = await _db.Blobs.AsNoTracking()
            .Where(b => b.Id == handle)
            .Select(b => b.Content)
            .FirstOrDefaultAsync(context.CancellationToken);
        return content is null ? null : new MemoryStream(content, false);
    }
}
