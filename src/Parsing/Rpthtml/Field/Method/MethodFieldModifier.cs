/*
 * Holds a method modifier as a required key plus an optional raw argument string, with value
 * equality over both so modifier lists can be compared element by element with SequenceEqual.
 */
using System;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method
{
    /// <summary>
    /// Модификатор метода.
    /// </summary>
    public class MethodFieldModifier : IFieldModifier, IEquatable<IFieldModifier>, ICloneable
    {
        /// <inheritdoc />
        public string Key { get; private set; }

        private readonly string _args;

        /// <inheritdoc />
        public object Args => _args;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="key">Ключ модификатора.</param>
        /// <param name="args">Аргументы метода.</param>
        public MethodFieldModifier(string key, string args)
        {
            // Key must not be null because equality and GetHashCode read it; args may be null, and
            // GetHashCode maps null args to an empty string, so null and "" args share a hash
            // while staying unequal.
            Key = key ?? throw new ArgumentNullException(nameof(key));
            _args = args;
        }

        /// <inheritdoc />
        public object Clone() => new MethodFieldModifier(Key, _args);

        /// <inheritdoc />
        public bool Equals(IFieldModifier other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            var point = other as MethodFieldModifier;

            // Equality holds only against another MethodFieldModifier with the same key and args;
            // any other IFieldModifier implementation compares unequal, and null args equal only
            // null args.
            return !(point is null) && point.Key == Key && point._args == _args;
        }

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is IFieldModifier variable && Equals(variable);

        /// <inheritdoc />
        public override int GetHashCode() => Key.GetHashCode() ^ (_args ?? string.Empty).GetHashCode();

        /// <inheritdoc />
        public static bool operator ==(MethodFieldModifier x, object y) => x?.Equals(y) ?? (y == null);

        /// <inheritdoc />
        public static bool operator !=(MethodFieldModifier x, object y) => !(x == y);
    }
}
