using System;
using Briraria.Platform.PrintService.Serialization;

namespace Briraria.Platform.PrintService.Expressions
{
    /// <summary>
    /// Представляет класс, содержащий выражение.
    /// </summary>
    public class ExpressionContainer: ICloneable
    {
        /// <summary>
        /// Идентификатор.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Заголовок.
        /// </summary>
        public string? Title { get; set; }

        /// <summary>
        /// Выражение.
        /// </summary>
        public Expression? Value { get; set; }

        /// <inheritdoc/>
        public object Clone() =>
            new ExpressionContainer
            {
                Id = Id,
                Title = Title,
#pragma warning disable CA2021
                Value = (Expression?)Value?.Clone()
#pragma warning restore CA2021
            };
    }
}
