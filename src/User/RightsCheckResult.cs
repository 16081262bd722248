namespace Briraria.Platform.PrintService.User
{
    /// <summary>
    /// Результат проверки прав пользователя на печать
    /// </summary>
    public class RightsCheckResult
    {
        /// <summary>
        /// Признак того, разрешена ли печать
        /// </summary>
        public bool Allowed { get; }

        /// <summary>
        /// Сообщение о причине запрета на печать
        /// Может содержать информацию, которую можно вывести пользователю
        /// При положительном результате проверки обычно null
        /// </summary>
        public string Message { get; }


        /// <summary>
        /// Создает и инициализирует новый экземпляр <see cref="RightsCheckResult"/>
        /// </summary>
        /// <param name="allowed">Признак того, разрешена ли печать</param>
        /// <param name="message">Сообщение о причине запрета на печать</param>
        public RightsCheckResult(bool allowed, string? message = null)
        {
            // Message is not tied to Allowed: a denied result may carry no message, and an allowed
            // one may carry text.
            Allowed = allowed;
            Message = message;
        }
    }
}
