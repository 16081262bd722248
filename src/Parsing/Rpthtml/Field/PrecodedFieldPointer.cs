/*
 * Points at a field whose code is supplied ready-made as DeployString, next to a name, an optional
 * type and a list of modifiers. It is never an array, BondEqual matches other pointers by name
 * alone, and StrictEqual also requires equal modifier sequences. BuildUniqueName numbers the
 * pointer by how many declared variables already use a precoded pointer of the same name.
 */
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Requisites.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field
{
    /// <summary>
    /// Предварительно сформированный указатель на поле в документе.
    /// </summary>
    public class PrecodedFieldPointer : IFieldPointer, ICloneable
    {
        /// <inheritdoc />
        public string Name { get; set; }

        /// <inheritdoc />
        public PropertyType? Type { get; set; }

        /// <inheritdoc />
        public bool IsArray => false;

        /// <inheritdoc />
        public IReadOnlyList<IFieldModifier> Modifiers => _modifiers;

        /// <summary>
        /// Модификаторы.
        /// </summary>
        private List<IFieldModifier> _modifiers { get; set; }

        /// <summary>
        /// Конструктор, создающий с пустым списком модификаторов.
        /// </summary>
        /// <param name="name">Имя объекта.</param>
        /// <param name="type">Тип данных.</param>
        public PrecodedFieldPointer(string name, PropertyType? type, string deployString)
            : this(name, type, deployString, null) { }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="name">Имя объекта.</param>
        /// <param name="type">Тип данных.</param>
        /// <param name="modifiers">Список модификаторов.</param>
        public PrecodedFieldPointer(string name, PropertyType? type, string deployString, List<IFieldModifier> modifiers)
        {
            // Whitespace-only names are rejected as well as null, both with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            Name = name;
            Type = type;

            // deployString gets the same null-or-whitespace check.
            if (string.IsNullOrWhiteSpace(deployString))
            {
                throw new ArgumentNullException(nameof(deployString));
            }

            DeployString = deployString;
            // A null list becomes an empty one, so AddModifier and Modifiers never see null; a
            // supplied list is kept by reference, so later changes to it show through Modifiers.
            _modifiers = modifiers ?? new List<IFieldModifier>();
        }

        public string DeployString { get; }

        /// <inheritdoc />
        public void AddModifier(IFieldModifier modifier)
        {
            _modifiers.Add(modifier);
        }

        /// <inheritdoc />
        public bool BondEqual(IFieldPointer field)
        {
            // Only the name is compared; type, deploy string and modifiers are ignored.
            return field.Name == Name;
        }

        /// <inheritdoc />
        public string BuildUniqueName(IParseVariable[] declared)
        {
            // Only declared variables whose Field is a PrecodedFieldPointer with this name count:
            // with two such already declared, "total" gives "total_2", and a null array gives
            // "total_0".
            int count = declared?.Count(x => x.Field is PrecodedFieldPointer fp && fp.Name == Name) ?? 0;
            return $"{Name}_{count}";
        }

        /// <inheritdoc />
        public object Clone() => new PrecodedFieldPointer(Name, Type, DeployString,
            _modifiers.MixedClone()?.ToList());

        /// <inheritdoc />
        public bool StrictEqual(IFieldPointer field) => BondEqual(field) && ((!Modifiers.NullableAny() && !field.Modifiers.NullableAny()) ||
            (Modifiers.NullableAny() && field.Modifiers.NullableAny() && Modifiers.SequenceEqual(field.Modifiers)));
    }
}
