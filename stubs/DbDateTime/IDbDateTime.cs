// Замена кода платформы Briraria.Platform.DbDateTime: время базы данных (проектом только хранится, членов не вызывает).
namespace Briraria.Platform.DbDateTime;

/// <summary>
/// Текущее время по часам базы данных.
/// </summary>
public interface IDbDateTime
{
}
