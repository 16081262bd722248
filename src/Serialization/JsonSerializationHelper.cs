/*
 * Turns JSON into CLR objects, either from a JsonElement typed by a PropertyType value or from a
 * document or raw string with a caller's serializer options, and can build a converter from a
 * member's JsonConverterAttribute. The converter from GetJsonConverterByAttribute can be passed as
 * the optional jsonConverter of either DeserializeProperty overload.
 */
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Serialization
{
    public class JsonSerializationHelper
    {
        /// <summary>
        /// Only six PropertyType values are accepted, and any other throws NotSupportedException.
        /// isArray turns the mapped type into its array type, so Int with isArray true reads a JSON
        /// array. No options are passed, so System.Text.Json defaults apply.
        /// </summary>
        public static object DeserializeObjectValue(JsonElement value, PropertyType type, bool isArray)
        {
            if (type is not (PropertyType.Object or PropertyType.Int or PropertyType.Double
                or PropertyType.Decimal or PropertyType.Date or PropertyType.Bool))
            {
                throw new NotSupportedException(string.Format(Errors.DeserializationOfPropertyTypeNotSupported, type));
            }

            var systemType = type.ToSystemType();
            if (isArray)
            {
                systemType = systemType.MakeArrayType();
            }

            return value.Deserialize(systemType);
        }

        public static object DeserializeProperty(JsonDocument jsonDocument, Type type,
            JsonSerializerOptions options, JsonConverter jsonConverter = null)
        {
            // The converter is added to a copy, so the caller's options object keeps its own
            // converter list.
            JsonSerializerOptions tempOptions = new(options);
            if (jsonConverter != null)
            {
                tempOptions.Converters.Add(jsonConverter);
            }

            return jsonDocument.Deserialize(type, tempOptions);
        }

        public static object DeserializeProperty(string rawJsonValue, Type type,
            JsonSerializerOptions options, JsonConverter jsonConverter = null)
        {
            JsonSerializerOptions tempOptions = new(options);
            if (jsonConverter != null)
            {
                tempOptions.Converters.Add(jsonConverter);
            }

            return JsonSerializer.Deserialize(rawJsonValue, type, tempOptions);
        }

        /// <summary>
        /// Returns null when the member has no attribute or the attribute names no converter type.
        /// Otherwise the type needs a parameterless constructor, and the result must cast to
        /// JsonConverter.
        /// </summary>
        public static JsonConverter GetJsonConverterByAttribute(MemberInfo member)
        {
            var attribute = member.GetCustomAttribute<JsonConverterAttribute>();
            return attribute?.ConverterType == null
                ? null
                : (JsonConverter)Activator.CreateInstance(attribute.ConverterType);
        }
    }
}
