// Замена кода платформы Briraria.Platform.Storage.Exceptions: ошибка бизнес-логики (по вине клиента).
namespace Briraria.Platform.Storage.Exceptions;

/// <summary>
/// Ошибка бизнес-логики: запрос клиента не может быть выполнен.
/// </summary>
public class BusinessLogicException : Exception
{
    public BusinessLogicException(string message, Exception? originalException = null)
        : base(message, originalException)
    {
    }
}
