using System.Text;
using Briraria.Platform.PrintService.Parsing.HTML.Helpers;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Utils
{
    /// <summary>
    /// Значение аттрибута style, разобранное на свойства CSS ("имя: значение;").
    /// </summary>
    public class HtmlStyleAttribute
    {
        private readonly List<HtmlStyleProperty> _properties = new();

        /// <summary>
        /// Разобрать значение аттрибута style. Комментарии CSS отбрасываются, ";" внутри кавычек и
        /// скобок (например, в url(...)) не разделяет свойства.
        /// </summary>
        /// <param name="attributeValue">Значение аттрибута (может быть пустым).</param>
        public HtmlStyleAttribute(string attributeValue)
        {
            var source = CssHelper.RemoveCommentedParts(attributeValue) ?? string.Empty;
            var declaration = new StringBuilder();
            char? quote = null;
            var brackets = 0;

            foreach (var c in source)
            {
                if (quote != null)
                {
                    quote = c == quote ? null : quote;
                }
                else if (c is '\'' or '"')
                {
                    quote = c;
                }
                else if (c == '(')
                {
                    brackets++;
                }
                else if (c == ')' && brackets > 0)
                {
                    brackets--;
                }
                else if (c == ';' && brackets == 0)
                {
                    AddDeclaration(declaration.ToString());
                    declaration.Clear();
                    continue;
                }

                declaration.Append(c);
            }

            AddDeclaration(declaration.ToString());
        }

        /// <summary>
        /// Свойства в порядке записи.
        /// </summary>
        public IEnumerable<HtmlStyleProperty> Properties => _properties;

        /// <summary>
        /// Свойство по имени (без учета регистра) или null.
        /// </summary>
        public HtmlStyleProperty? this[string name] =>
            _properties.LastOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Текущее значение аттрибута style.
        /// </summary>
        public string Value => string.Concat(_properties.Select(p => $"{p.Name}: {p.Value};"));

        /// <summary>
        /// Удалить свойство (все его записи), если оно есть.
        /// </summary>
        /// <param name="name">Имя свойства.</param>
        /// <returns>Свойство было удалено.</returns>
        public bool TryRemoveAttribute(string name) =>
            _properties.RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) > 0;

        public override string ToString() => Value;

        private void AddDeclaration(string declaration)
        {
            var separator = declaration.IndexOf(':');
            if (separator <= 0)
            {
                return;
            }

            var name = declaration[..separator].Trim();
            if (name.Length > 0)
            {
                _properties.Add(new HtmlStyleProperty(name, declaration[(separator + 1)..].Trim()));
            }
        }
    }

    /// <summary>
    /// Свойство CSS в аттрибуте style.
    /// </summary>
    public class HtmlStyleProperty
    {
        public HtmlStyleProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Имя свойства.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Значение свойства.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Заменить значение свойства (изменение видно в <see cref="HtmlStyleAttribute.Value"/>).
        /// </summary>
        /// <param name="value">Новое значение.</param>
        public void ReplaceValue(string value)
        {
            Value = value;
        }
    }
}
