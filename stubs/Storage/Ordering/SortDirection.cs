// Замена кода платформы Briraria.Platform.Storage.Ordering: направление сортировки.
namespace Briraria.Platform.Storage.Ordering;

public enum SortDirection
{
    Asc,
    Desc
}
