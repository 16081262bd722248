/*
 * Describes a custom formatter and its tree of arguments, each able to copy itself. An argument
 * holds a type, a control type, current and default values, and may nest child arguments. Clone on
 * either class copies the scalar fields and hands the nested array to MixedClone.
 */
using System;
using System.Linq;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Requisites.Models
{
    public class CustomFormatter : ICloneable
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public CustomFormatterArgument[] Arguments { get; set; }

        public CustomFormatter()
        {
        }

        public CustomFormatter(string id)
        {
            Id = id;
        }

        /// <inheritdoc/>
        public object Clone() =>
            new CustomFormatter
            {
                Id = Id,
                Name = Name,
                Description = Description,
                Arguments = Arguments.MixedClone()?.ToArray()
            };
    }

    public class CustomFormatterArgument : ICloneable
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Title { get; set; }

        /// <summary>Скалярный тип (если IsArray == false) или типы элемента массива</summary>
        public PropertyType Type { get; set; }

        public ControlType ControlType { get; set; }

        /// <summary>Текущее значение. Зависит от типа <see cref="Type"/></summary>
        public object Value { get; set; }

        /// <summary>
        /// Clone copies Value and DefaultValue as references, so a mutable object held in either is
        /// shared between the original and the copy.
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Nested arguments form a tree; Clone reaches them through the same MixedClone call that
        /// CustomFormatter uses for Arguments.
        /// </summary>
        public CustomFormatterArgument[] Children { get; set; }

        /// <summary>
        /// When true, Type names the element type rather than the type of the value itself.
        /// </summary>
        public bool IsArray { get; set; }

        public CustomFormatterArgument()
        {
        }

        public CustomFormatterArgument(string name)
        {
            Name = name;
        }

        /// <inheritdoc/>
        public object Clone() =>
            new CustomFormatterArgument
            {
                Name = Name,
                Description = Description,
                Title = Title,
                Type = Type,
                ControlType = ControlType,
                Value = Value,
                DefaultValue = DefaultValue,
                Children = Children.MixedClone()?.ToArray(),
                IsArray = IsArray
            };
    }

}
