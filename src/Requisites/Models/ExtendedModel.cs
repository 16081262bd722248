namespace Briraria.Platform.PrintService.Requisites.Models
{
    /// <summary>
    /// Модель с дополнительными параметрами привязки.
    /// </summary>
    public class ExtendedModel : Model
    {
        /// <summary>
        /// Статическая модель: добавляется в данные привязки, даже если корневая модель на неё не ссылается.
        /// </summary>
        public bool IsStatic { get; set; }

        /// <summary>
        /// Показывать только кастомизированные свойства; прочие сгенерированные свойства скрываются.
        /// </summary>
        public bool ShowOnlyCustomizedProperties { get; set; }

        public ExtendedModel()
        {
        }

        public ExtendedModel(string id) : base(id)
        {
        }

        /// <inheritdoc/>
        public override ExtendedModel Clone() => (ExtendedModel)base.Clone();
    }
}
