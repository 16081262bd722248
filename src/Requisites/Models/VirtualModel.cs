using System;
using Briraria.Platform.PrintService.Localization;

namespace Briraria.Platform.PrintService.Requisites.Models
{
    /// <summary>
    /// Виртуальная модель: не имеет отображения в БД; свойства задаются явно или выводятся из модели-источника.
    /// </summary>
    public class VirtualModel : ExtendedModel
    {
        /// <summary>
        /// Идентификатор модели-источника, из которой выводятся свойства (пусто - модель без источника).
        /// </summary>
        public string SourceModelId { get; set; }

        /// <summary>
        /// Переносить в виртуальную модель непереопределённые свойства модели-источника.
        /// </summary>
        public bool DeriveProperties { get; set; }

        public VirtualModel()
        {
        }

        public VirtualModel(string id) : base(id)
        {
        }

        /// <inheritdoc/>
        public override VirtualModel Clone() => (VirtualModel)base.Clone();

        /// <summary>
        /// Ошибка: обязательный член <paramref name="member"/> свойства <paramref name="propId"/> виртуальной модели пуст.
        /// </summary>
        public Exception CreateInvalidEmptyPropertyException(string member, string propId) =>
            CreateInvalidPropertyException(member, propId, Errors.RequiredVirtualModelPropertyIsEmpty);

        /// <summary>
        /// Ошибка в члене <paramref name="member"/> свойства <paramref name="propId"/> виртуальной модели.
        /// </summary>
        public Exception CreateInvalidPropertyException(string member, string propId, string message) =>
            new InvalidOperationException($"{GetType().Name} '{Id}', {nameof(ModelProperty)} '{propId}', {member}: {message}");

        /// <summary>
        /// Ошибка в свойстве <paramref name="propId"/> виртуальной модели.
        /// </summary>
        public Exception CreateInvalidPropertyException(string propId, string message) =>
            new InvalidOperationException($"{GetType().Name} '{Id}', {nameof(ModelProperty)} '{propId}': {message}");
    }
}
