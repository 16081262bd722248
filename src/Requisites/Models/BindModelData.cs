using System;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;

namespace Briraria.Platform.PrintService.Requisites.Models
{
    /// <summary>
    /// Привязка шаблона к корневой модели.
    /// </summary>
    public class BindModelData : ICloneable
    {
        /// <summary>
        /// Идентификатор корневой модели.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Идентификатор тега, перебирающего корневые объекты (пусто - перебирает тело отчёта).
        /// </summary>
        public string TagId { get; set; }

        /// <summary>
        /// Дерево данных корневой модели.
        /// </summary>
        public DataTreeComponent DataTree { get; set; }

        /// <inheritdoc/>
        public object Clone() =>
            new BindModelData
            {
                Name = Name,
                TagId = TagId,
                DataTree = (DataTreeComponent)DataTree?.Clone()
            };
    }
}
