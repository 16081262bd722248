using System;

namespace Briraria.Platform.PrintService.Requisites.Models
{
    /// <summary>
    /// Значение перечисления <see cref="EnumData"/>.
    /// </summary>
    public class EnumValue : ICloneable
    {
        /// <summary>
        /// Хранимое значение.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Имя значения.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Локализованное имя значения.
        /// </summary>
        public string Localized { get; set; }

        /// <inheritdoc/>
        public object Clone() => new EnumValue { Id = Id, Value = Value, Localized = Localized };
    }
}
