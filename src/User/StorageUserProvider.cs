/*
 * Finds the print user for a claims principal. It takes the user id from the claims, loads the
 * matching "User" entity from storage without tracking, and builds a PrintServiceUser from that
 * row with its name and optional time zone; a missing user ends in an Unauthorized business-logic
 * exception.
 */
using System.Security.Claims;
using Briraria.Platform.Identity.Extensions;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.PrintService.User;

/// <summary>
/// Пользователь печати из хранилища, по идентификатору пользователя из утверждений.
/// </summary>
public class StorageUserProvider(IDbContext dbContext) : IUserProvider
{
    /// <summary>Модель пользователей в хранилище.</summary>
    public const string UserModel = "User";

    public async Task<PrintServiceUser> GetUserAsync(ClaimsPrincipal user, CancellationToken cancellationToken = default)
    {
        string userId = user.GetUserIdRegular();
        // A non-numeric id such as "abc" skips the query and leaves entity null, so it ends in the
        // same not-found error as an id that has no row.
        IKeyedEntity entity = long.TryParse(userId, out long id)
            ? await dbContext.FindCollection(UserModel, [id]).AsNoTracking().FirstOrDefaultAsync(cancellationToken)
            : null;
        if (entity == null)
            throw new PrintFormBusinessLogicException($"Пользователь {userId} не найден.", PrintFormErrorCode.Unauthorized);

        // The zone is looked up only when TimeZone holds a string; FindSystemTimeZoneById throws
        // for an unknown id, and any other value leaves the zone null.
        var timeZone = entity["TimeZone"] is string zone ? TimeZoneInfo.FindSystemTimeZoneById(zone) : null;
        return new PrintServiceUser(user, entity, user.GetUserName((string)entity["Name"]), timeZone);
    }
}
