using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Requisites.Models
{
    /// <summary>
    /// Вычисляемое (виртуальное) свойство модели: значение даёт <see cref="Evaluate"/>.
    /// </summary>
    public class ModelVirtualProperty : ModelProperty
    {
        /// <summary>
        /// Тип значения свойства в C#.
        /// </summary>
        public Type CSharpType { get; set; }

        /// <summary>
        /// Функция вычисления значения свойства.
        /// </summary>
        public VirtualPropertyEvaluator Evaluate { get; set; }

        /// <summary>
        /// Идентификатор загрузчика данных, нужного для вычисления свойства.
        /// </summary>
        public Guid? RequiredDataLoaderId { get; set; }

        /// <summary>
        /// Дополнительные пути навигации, загружаемые для вычисления свойства.
        /// </summary>
        public IncludePathContainerBase[] AdditionalPaths { get; set; }

        /// <summary>
        /// Пути полей, заменяющих свойство: ключ - ObjectId родителя ("" - любой родитель), значение - относительный путь.
        /// </summary>
        public IDictionary<string, string> AlterFieldNames { get; set; }

        public ModelVirtualProperty()
        {
        }

        public ModelVirtualProperty(string id) : base(id)
        {
        }

        /// <inheritdoc/>
        public override ModelVirtualProperty Clone()
        {
            var clone = (ModelVirtualProperty)base.Clone();
            clone.AdditionalPaths = AdditionalPaths?.Select(p => (IncludePathContainerBase)p.Clone()).ToArray();
            clone.AlterFieldNames = AlterFieldNames?.ToDictionary(kv => kv.Key, kv => kv.Value);
            return clone;
        }
    }
}
