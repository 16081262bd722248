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
        /// Копирует поля модели в <paramref name="target"/>; свойства клонируются.
        /// </summary>
        protected TModel CopyTo<TModel>(TModel target) where TModel : Model
        {
            target.Id = Id;
            target.Title = Title;
            target.Description = Description;
            target.Visible = Visible;
            target.Order = Order;
            target.PluralName = PluralName;
            target.IsTab = IsTab;
            target.Properties = Properties?.Select(p => p.Clone()).ToArray();
            return target;
        }

        /// <inheritdoc/>
        public override Model Clone() => CopyTo(new Model());
    }
}
