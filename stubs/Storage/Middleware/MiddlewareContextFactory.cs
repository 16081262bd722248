// Замена кода платформы Briraria.Platform.Storage.Middleware: фабрика контекстов запросов от имени
// пользователя из таблицы Users.
using Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Storage.Middleware;

/// <summary>
/// Создает контекст запроса от имени пользователя, который есть в таблице <c>Users</c>.
/// </summary>
public class MiddlewareContextFactory : IMiddlewareContextFactory
{
    private readonly StorageDbContext _db;

    public MiddlewareContextFactory(StorageDbContext db)
    {
        _db = db ?? throw new ArgumentNullException(nameof(db));
    }

    /// <inheritdoc/>
    /// <exception cref="BusinessLogicException">Пользователь не найден.</exception>
    public async Task<QueryContext<TDataObject>> CreateQueryContextAsync<TDataObject>(string userId, string? brirariaSessionId = null,
        CancellationToken cancellationToken = default)
    {
        var user = long.TryParse(userId, out var id)
            ? await _db.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == id, cancellationToken)
            : null;
        if (user is null)
        {
            throw new BusinessLogicException($"Пользователь {userId} не найден.");
        }
        return new QueryContext<TDataObject>
        {
            RequestSession = new RequestSession
            {
                UserId = userId,
                BrirariaSessionId = brirariaSessionId,
                UserName = user.Name,
            },
            CancellationToken = cancellationToken,
        };
    }
}
