#nullable enable
using System.Text.Json.Serialization;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.PrintService.Serialization;

namespace Briraria.Platform.PrintService.Expressions
{
    /// <summary>
    /// Представляет константу, используемую в выражении <see cref="Expression"/>.
    /// </summary>
    [JsonConverter(typeof(DefaultJsonConverter<ExpressionConstant>))]
    public class ExpressionConstant
    {
        /// <summary>
        /// Тип значения константы.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public PropertyType Type { get; set; }

        /// <summary>
        /// Идентификатор объекта, который определяет тип постоянного значения.
        /// </summary>
        public string? ObjectId { get; set; }

        /// <summary>
        /// Значение, указывающее, является ли заданная константа значение массива.
        /// </summary>
        public bool IsArray { get; set; }

        /// <summary>
        /// Данные в формате json.
        /// </summary>
        public object? Value { get; set; }
    }
}
