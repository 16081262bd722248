// Замена кода платформы Briraria.Platform.Metadata: имя класса из полного имени типа.
namespace Briraria.Platform.Metadata;

public static class MetadataStringExtensions
{
    /// <summary>
    /// Имя класса без пространства имен и сборки:
    /// "Briraria.Platform.BusinessModel.Order, Briraria.Platform.Stubs" → "Order", "System.DateTime?" → "DateTime?".
    /// </summary>
    public static string GetClassName(this string typeName)
    {
        if (typeName == null)
        {
            return null;
        }
        var comma = typeName.IndexOf(',');
        var name = (comma < 0 ? typeName : typeName[..comma]).Trim();
        return name[(name.LastIndexOfAny(['.', '+']) + 1)..];
    }
}
