/*
 * Maps each PropertyType to the CLR type that a value of that kind is held as.
 */
using System;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data.Model;

namespace Briraria.Platform.PrintService.Requisites.Utils
{
    public static class PropertyTypeExtensions
    {
        /// <summary>
        /// Int, Double, Decimal, Date and Bool map to their nullable forms, String and HTML both
        /// map to string, and any other value throws IndexOutOfRangeException with a localized
        /// message.
        /// </summary>
        public static Type ToSystemType(this PropertyType type) =>
            type switch
            {
                PropertyType.String => typeof(string),
                PropertyType.Int => typeof(int?),
                PropertyType.Double => typeof(double?),
                PropertyType.Decimal => typeof(decimal?),
                PropertyType.Date => typeof(DateTime?),
                PropertyType.Bool => typeof(bool?),
                PropertyType.Enum => typeof(Enum),
                PropertyType.Object => typeof(object),
                PropertyType.Image => typeof(byte[]),
                PropertyType.HTML => typeof(string),
                PropertyType.Tdm => typeof(TemplateDataModel),
                _ => throw new IndexOutOfRangeException(string.Format(Errors.DeserializationOfPropertyTypeNotSupported, type))
            };
    }
}
