using System.Linq;
using Briraria.Platform.Metadata;
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Requisites.Models
{
    /// <summary>
    /// Свойство модели, доступное для привязки в шаблоне.
    /// </summary>
    public class ModelProperty : BindingModelBase
    {
        /// <summary>
        /// Тип данных свойства.
        /// </summary>
        public PropertyType? Type { get; set; }

        /// <summary>
        /// Контрол ввода значения свойства.
        /// </summary>
        public ControlType? ControlType { get; set; }

        /// <summary>
        /// Тип хранения свойства в БД.
        /// </summary>
        public DataType? StorageType { get; set; }

        /// <summary>
        /// Идентификатор модели (для <see cref="PropertyType.Object"/>) или перечисления (для <see cref="PropertyType.Enum"/>).
        /// </summary>
        public string ObjectId { get; set; }

        /// <summary>
        /// Свойство - коллекция.
        /// </summary>
        public bool IsArray { get; set; }

        /// <summary>
        /// Свойство - ключ модели.
        /// </summary>
        public bool? IsId { get; set; }

        /// <summary>
        /// Свойство ссылается на модели разных типов.
        /// </summary>
        public bool IsPolymorph { get; set; }

        /// <summary>
        /// Свойство - навигация на другую модель.
        /// </summary>
        public bool IsNavigation => Type == PropertyType.Object;

        /// <summary>
        /// Отображение свойства в дереве реквизитов.
        /// </summary>
        public DisplayMode? DisplayAs { get; set; }

        /// <summary>
        /// Имя папки реквизитов <see cref="RequisiteFolder.Name"/>, в которой показывается свойство.
        /// </summary>
        public string FolderName { get; set; }

        /// <summary>
        /// Форматтеры, доступные для свойства.
        /// </summary>
        public CustomFormatter[] Formatters { get; set; }

        public ModelProperty()
        {
        }

        public ModelProperty(string id) : base(id)
        {
        }

        /// <summary>
        /// Копия того же типа со всеми полями свойства; форматтеры клонируются.
        /// </summary>
        public override ModelProperty Clone()
        {
            var clone = (ModelProperty)MemberwiseClone();
            clone.Formatters = Formatters?.Select(f => (CustomFormatter)f.Clone()).ToArray();
            return clone;
        }
    }
}
