using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Requisites.Models
{
    /// <summary>
    /// Переменная шаблона: значение приходит из запроса печати (или значение по умолчанию), а у
    /// переменной-реквизита - из модели данных по пути <see cref="Value"/>.
    /// </summary>
    [JsonConverter(typeof(VariableConverter))]
    public class Variable : IFieldPointer
    {
        /// <inheritdoc />
        public string Name { get; set; }

        /// <inheritdoc />
        public PropertyType? Type { get; set; }

        /// <inheritdoc />
        public bool IsArray { get; set; }

        /// <summary>
        /// Переменная - реквизит: <see cref="Value"/> содержит путь к данным модели.
        /// </summary>
        public bool IsRequisite { get; set; }

        /// <summary>
        /// Идентификатор модели или перечисления значения.
        /// </summary>
        public string ObjectId { get; set; }

        /// <summary>
        /// Значение переменной (путь к данным, если переменная - реквизит).
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Значение по умолчанию, если запрос не задал значение.
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Поле данных переменной-реквизита.
        /// </summary>
        [IgnoreDataMember]
        public DataTreeComponent Requisite { get; set; }

        /// <inheritdoc />
        [IgnoreDataMember]
        public IReadOnlyList<IFieldModifier> Modifiers => _modifiers;

        private List<IFieldModifier> _modifiers = new();

        /// <inheritdoc />
        public void AddModifier(IFieldModifier modifier) => _modifiers.Add(modifier);

        /// <inheritdoc />
        public string BuildUniqueName(IParseVariable[] declared)
        {
            // Как у PrecodedFieldPointer: суффикс - число ранее объявленных переменных с тем же именем.
            int count = declared?.Count(x => x.Field is Variable v && v.Name == Name) ?? 0;
            return $"{Name}_{count}";
        }

        /// <inheritdoc />
        public bool BondEqual(IFieldPointer field) => field is Variable && field.Name == Name;

        /// <inheritdoc />
        public bool StrictEqual(IFieldPointer field) => BondEqual(field) && ((!Modifiers.NullableAny() && !field.Modifiers.NullableAny()) ||
            (Modifiers.NullableAny() && field.Modifiers.NullableAny() && Modifiers.SequenceEqual(field.Modifiers)));

        /// <inheritdoc />
        public object Clone() =>
            new Variable
            {
                Name = Name,
                Type = Type,
                IsArray = IsArray,
                IsRequisite = IsRequisite,
                ObjectId = ObjectId,
                Value = Value,
                DefaultValue = DefaultValue,
                Requisite = (DataTreeComponent)Requisite?.Clone(),
                _modifiers = _modifiers.MixedClone()?.ToList() ?? new()
            };
    }
}
