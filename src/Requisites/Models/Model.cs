using System.Linq;

namespace Briraria.Platform.PrintService.Requisites.Models
{
    /// <summary>
    /// Модель (тип сущности), доступная для привязки в шаблоне, с её свойствами.
    /// </summary>
    public class Model : BindingModelBase
    {
        /// <summary>
        /// Имя набора сущностей модели в контексте БД (по нему загружаются данные).
        /// </summary>
        public string PluralName { get; set; }

        /// <summary>
        /// Модель показывается вкладкой (корневая модель привязки).
        /// </summary>
        public bool? IsTab { get; set; }

        public ModelProperty[] Properties { get; set; }

        public Model()
        {
        }

        public Model(string id) : base(id)
        {
        }

        /// <summary>
        /// Копия того же типа со всеми полями модели; свойства клонируются.
        /// </summary>
        public override Model Clone()
        {
            var clone = (Model)MemberwiseClone();
            clone.Properties = Properties?.Select(p => p.Clone()).ToArray();
            return clone;
        }
    }
}
