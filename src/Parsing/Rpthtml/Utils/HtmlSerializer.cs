using System.Net;
using System.Text.Json;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Utils
{
    /// <summary>
    /// Чтение и запись значений аттрибутов html тегов.
    /// </summary>
    public static class HtmlSerializer
    {
        /// <summary>
        /// Десериализовать JSON значение аттрибута (html сущности, например &amp;quot;, раскрываются).
        /// </summary>
        /// <typeparam name="T">Тип значения.</typeparam>
        /// <param name="attributeValue">Значение аттрибута.</param>
        public static T DeserializeFromAttribute<T>(string attributeValue)
        {
            ArgumentNullException.ThrowIfNull(attributeValue);

            return JsonSerializer.Deserialize<T>(DeserializeTextFromAttribute(attributeValue));
        }

        /// <summary>
        /// Подготовить текст для записи в аттрибут в одинарных кавычках
        /// (<see cref="HtmlTag.ReplaceAttributeValue"/>): экранируются "&amp;" и "'".
        /// </summary>
        /// <param name="text">Текст.</param>
        public static string SerializeTextToAttribute(string text) =>
            text?.Replace("&", "&amp;").Replace("'", "&#39;");

        /// <summary>
        /// Получить текст из значения аттрибута (обратное <see cref="SerializeTextToAttribute"/>):
        /// html сущности раскрываются.
        /// </summary>
        /// <param name="attributeValue">Значение аттрибута.</param>
        public static string DeserializeTextFromAttribute(string attributeValue) =>
            WebUtility.HtmlDecode(attributeValue);
    }
}
