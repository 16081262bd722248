using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.TagReadingStrategies
{
    /// <summary>
    /// Правила чтения тегов шаблона <see cref="HtmlTagReader"/>: что считается началом тега, какие
    /// теги не имеют закрывающей пары и какие объявления передаются дальше как текст.
    /// </summary>
    public static class TagReadingStrategy
    {
        /// <summary>
        /// Объявление типа документа (&lt;!DOCTYPE ...&gt;), передается в результат как текст.
        /// </summary>
        public const string DocTypeDeclaration = "!DOCTYPE";

        /// <summary>
        /// Элементы без содержимого и закрывающего тега (HTML void elements).
        /// </summary>
        public static readonly IReadOnlySet<string> VoidElements =
            new HashSet<string>(["br", "img", "meta", "hr", "input", "col", "link"], StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Символ после "&lt;" начинает тег: буква имени, "/" закрывающего тега или "!" комментария
        /// и объявления. Иначе "&lt;" остается текстом (например, "a &lt; b" или "&lt;?xml").
        /// </summary>
        public static bool IsTagStart(char lookahead) =>
            char.IsAsciiLetter(lookahead) || lookahead == '/' || lookahead == '!';

        /// <summary>
        /// Открытый (не самозакрытый) тег элемента без содержимого.
        /// </summary>
        public static bool IsUnclosedVoidElement(HtmlTag tag) =>
            tag.IsOpened && !tag.IsClosing && VoidElements.Contains(tag.Name);
    }
}
