using Briraria.Platform.Storage;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;

namespace Briraria.Platform.PrintService.User
{
    /// <summary>
    /// Пользователь, выполнивший печать формы.
    /// </summary>
    public class PrintServiceUser
    {
        /// <summary>
        /// Claims пользователя.
        /// </summary>
        public ClaimsPrincipal Principal { get; }

        /// <summary>
        /// Имя пользователя в протоколе печати (рнаименование делопроизводителя).
        /// </summary>
        public string PrintName { get; }

        /// <summary>
        /// Сущность пользователя.
        /// </summary>
        public IKeyedEntity User { get; }

        /// <summary>
        /// Часовой пояс пользователя.
        /// </summary>
        public TimeZoneInfo TimeZone { get; }

        /// <summary>
        /// Создает новый экземпляр пользпоавтеля.
        /// </summary>
        /// <param name="principal">Claims.</param>
        /// <param name="user">Сущность пользователя.</param>
        /// <param name="printName">Имя для печати (рнаименование делопроизводителя).</param>
        /// <param name="timeZone">Часовой пояс для пользователя.</param>
        public PrintServiceUser(
            [DisallowNull] ClaimsPrincipal principal,
            [DisallowNull] IKeyedEntity user,
            [DisallowNull] string printName,
            TimeZoneInfo timeZone = null)
        {
            // Principal, user entity and print name are required and fail fast on null; only the
            // time zone is optional.
            Principal = principal ?? throw new ArgumentNullException(nameof(principal));
            User = user ?? throw new ArgumentNullException(nameof(user));
            PrintName = printName ?? throw new ArgumentNullException(nameof(printName));
            // Without an explicit zone the server's local zone is used, so user-facing times
            // follow the host clock unless a zone is passed.
            TimeZone = timeZone ?? TimeZoneInfo.Local;
        }
    }
}
