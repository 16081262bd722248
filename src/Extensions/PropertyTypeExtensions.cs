/*
 * Decides whether values of two PropertyType kinds may be compared with each other.
 */
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Extensions;

public static class PropertyTypeExtensions
{
    public static bool IsEquatable(this PropertyType propertyType, PropertyType other)
    {
        // Enum pairs only with Int or Enum, so Int against Enum is true while Double or Decimal
        // against Enum is false in either order; any other kind, Object included, is false even
        // against itself.
        return propertyType switch
        {
            PropertyType.String => other == PropertyType.String,
            PropertyType.Int => other is PropertyType.Int or PropertyType.Double or PropertyType.Decimal or PropertyType.Enum,
            PropertyType.Double or PropertyType.Decimal => other is PropertyType.Int or PropertyType.Double or PropertyType.Decimal,
            PropertyType.Date => other == PropertyType.Date,
            PropertyType.Bool => other == PropertyType.Bool,
            PropertyType.Enum => other is PropertyType.Int or PropertyType.Enum,
            _ => false
        };
    }
}
