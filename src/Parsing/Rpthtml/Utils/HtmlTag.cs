/*
 * Parses one HTML-like tag from a character reader into a name, opening, closing and self-closing
 * flags, an attribute dictionary and the exact source text. It can then edit attributes so that
 * the dictionary and SourceString stay in step. Build reads one character at a time and keeps
 * every consumed character in a buffer that becomes SourceString and error text. Names end at a
 * breaking symbol, comments are read through to "-->", and attributes go through a small state
 * machine. The edit methods rewrite SourceString with a regex built from the value currently
 * stored for the key, so the regex must be built before the dictionary changes. Structural errors
 * are raised as TagStructureExteption through two helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.IO;
using Briraria.Platform.PrintService.Localization;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Utils
{
    /// <summary>
    /// Данные тега html.
    /// </summary>
    public class HtmlTag
    {
        /// <summary>
        /// Prefix of a comment tag's name. Build keeps it in Name, so "&lt;!-- x --&gt;" gives Name
        /// "!-- x --", and IsComment tests for it.
        /// </summary>
        private const string CommentStart = "!--";
        /// <summary>
        /// The comment scan looks for this sequence in a sliding window of three characters.
        /// </summary>
        private const string CommentEnd = "-->";

        /// <summary>
        /// Символы кавычек, в которые может заключаться значение аттрибута.
        /// </summary>
        public static readonly IReadOnlyList<char> QuoteMarkTypes = ImmutableArray.Create('`', '\'', '\"');

        /// <summary>
        /// Символы, которые являются разделителями для формирования тега.
        /// </summary>
        public static readonly IReadOnlyList<char> BreakingSymbols = new[] { ' ', '>', '/', '=' }.Concat(QuoteMarkTypes).ToArray();

        /// <summary>
        /// Build replaces this dictionary as a whole after a successful attribute parse, and the
        /// attribute edit methods change it in place. Attributes exposes whichever dictionary it
        /// currently holds.
        /// </summary>
        private Dictionary<string, string> _attributes = new Dictionary<string, string>();

        /// <summary>
        /// Имя тега.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Тег открыт.
        /// </summary>
        public bool IsOpened { get; private set; }

        /// <summary>
        /// Является ли тег закрывающим.
        /// </summary>
        public bool IsClosing { get; private set; }

        /// <summary>
        /// Атрибуты.
        /// </summary>
        public IReadOnlyDictionary<string, string> Attributes => _attributes;

        /// <summary>
        /// Исходная строка тега.
        /// </summary>
        public string SourceString { get; private set; }

        /// <summary>
        /// Можно ли записывать что- то в данный тег
        /// </summary>
        public bool IsNonWritable { get; set; }

        /// <summary>
        /// Конструктор данных html тега.
        /// </summary>
        /// <param name="source">Источник для считывания. Должен быть не null.</param>
        /// <param name="tagNameFirsChar">Первый символ тега, если известен (для слува, если был прочитан в том же потоке).</param>
        /// <exception cref="ArgumentNullException">Источник для считывания равен null.</exception>
        /// <exception cref="TagStructureExteption">Ошибка формирования тега. Неверное значение имени тега или аттрибутов или другие проблемы.</exception>
        public static HtmlTag Build(ITemplateReader source, char? tagNameFirsChar = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // If the caller has not already consumed "<" and the first name character, the reader
            // must start at '<'. A null from Read is treated as end of input.
            if (tagNameFirsChar == null)
            {
                var read = source.Read();
                ThrowIfNull(read);

                if ((int?)read != '<')
                {
                    throw new TagStructureExteption(string.Format(Errors.TagOpeningUnexpected, read));
                }

                read = source.Read();
                ThrowIfNull(read, new[] { '<' });

                // '/' is the only breaking symbol allowed right after '<', and it marks a closing
                // tag. "< a" or "<=" throw here.
                if (read != '/' && BreakingSymbols.Contains(read!.Value))
                {
                    throw new TagStructureExteption(string.Format(Errors.TagOpeningUnexpected, $"<{read}"));
                }

                tagNameFirsChar = read!.Value;
            }
            else if (tagNameFirsChar != '/' && BreakingSymbols.Contains(tagNameFirsChar.Value))
            {
                throw new TagStructureExteption(string.Format(Errors.TagOpeningUnexpected, $"<{tagNameFirsChar}"));
            }

            // For a closing tag, Name starts empty, so "</p>" yields Name "p" with IsClosing true.
            // IsOpened starts true only for non-closing tags and is cleared later for self-closing
            // and comment tags.
            bool tagIsClosing = (int?)tagNameFirsChar == '/';
            var result = new HtmlTag()
            {
                Name = tagIsClosing ? string.Empty : tagNameFirsChar.Value.ToString(),
                IsClosing = tagIsClosing,
                IsOpened = !tagIsClosing
            };

            // tagString collects every consumed character and feeds both SourceString and the text
            // quoted in error messages.
            var tagString = new List<char>
                {
                    '<',
                    tagNameFirsChar.Value
                };
            char? nextRead;
            // The name runs up to the first breaking symbol. That symbol stays in nextRead and
            // selects the branch below.
            while ((nextRead = source.Read()) != null && !BreakingSymbols.Contains(nextRead!.Value))
            {
                tagString.Add(nextRead!.Value);
                result.Name += nextRead;
            }

            ThrowIfNull(nextRead, tagString);

            // A name starting with "!--" is a comment, and everything up to and including "-->" is
            // appended to Name.
            if (result.Name.StartsWith(CommentStart))
            {
                // The window starts with up to three name characters after "!--", so the dashes of
                // the opener never count toward the end. Because of this, "<!-->" does not close
                // at its first '>'. For "<!--a--" read so far, the window is "a--".
                var lastSymbols = result.Name.Skip(3).TakeLast(3).ToArray();
                // Fewer than three characters are right-aligned, with '\0' padding at the front,
                // so the window always has three slots.
                if (lastSymbols.Length < 3)
                {
                    var temp = lastSymbols;
                    var arrayOffset = 3 - lastSymbols.Length;

                    lastSymbols = new char[3];
                    for (int i = 0; i < temp.Length; i++)
                    {
                        lastSymbols[i + arrayOffset] = temp[i];
                    }
                }

                var commentEnd = CommentEnd.ToArray();
                // The first pass shifts in the breaking symbol that ended the name before anything
                // more is read. For "<!--a-->", the window "a--" plus '>' becomes "-->" and the
                // loop stops at once.
                do
                {
                    lastSymbols[0] = lastSymbols[1];
                    lastSymbols[1] = lastSymbols[2];
                    lastSymbols[2] = nextRead!.Value;
                    result.Name += nextRead;

                    if (commentEnd.SequenceEqual(lastSymbols))
                    {
                        break;
                    }
                }
                while ((nextRead = source.Read()) != null);

                // End of input before "-->" throws TagNotClosed.
                ThrowIfNull(nextRead, tagString);

                // The final '>' is stripped, so Name holds "!--", the content and "--".
                // SourceString stays empty for comments.
                if (result.Name.EndsWith(">"))
                {
                    result.Name = new string(result.Name.SkipLast(1).ToArray());
                }

                result.SourceString = string.Empty;
                result.IsOpened = false;
                return result;
            }

            // Name is empty for "</>" or "</ ". It can also be whitespace, such as a tab, because
            // only ' ' is a breaking symbol.
            if (string.IsNullOrWhiteSpace(result.Name))
            {
                throw new TagStructureExteption(Errors.TagMustHaveName);
            }

            // After the name, only ' ', '/' or '>' may follow, so "<a=" or "<a'" throw. A closing
            // tag may not use '/', so "</a/" throws.
            if (nextRead != ' ' && nextRead != '/' && nextRead != '>' || result.IsClosing && nextRead == '/')
            {
                throw ThrowUnexpectedStructure(tagString.Append(nextRead!.Value));
            }

            // A closing tag allows only spaces up to '>'. Those spaces are kept in SourceString,
            // as in "</p  >".
            if (result.IsClosing)
            {
                while (nextRead != null && nextRead != '>')
                {
                    if (nextRead != ' ')
                    {
                        throw ThrowUnexpectedStructure(tagString.Append(nextRead!.Value));
                    }

                    tagString.Add(nextRead!.Value);
                    nextRead = source.Read();
                }

                ThrowIfNull(nextRead, tagString);

                if (nextRead != '>')
                {
                    throw ThrowUnexpectedStructure(tagString.Append(nextRead!.Value));
                }

                tagString.Add(nextRead!.Value);

                result.SourceString = new string(tagString.ToArray());
                return result;
            }

            // This is the "<br/>" form. '/' is added to tagString only here because the name loop
            // did not add it.
            if (nextRead == '/')
            {
                nextRead = source.Read();
                ThrowIfNull(nextRead, tagString);

                if (nextRead != '>')
                {
                    throw ThrowUnexpectedStructure(tagString.Append(nextRead!.Value));
                }

                tagString.AddRange(new[] { '/', nextRead!.Value });

                result.SourceString = new string(tagString.ToArray());
                result.IsOpened = false;
                return result;
            }

            // For "<p>" there are no attributes, and _attributes stays the empty initial
            // dictionary.
            if (nextRead == '>')
            {
                tagString.Add(nextRead!.Value);

                result.SourceString = new string(tagString.ToArray());
                return result;
            }

            // The name ended with a space, so attributes follow. curAttrKey holds a key being read
            // or one waiting for a value. valsDelimiter is '=' after an equals sign, '\'' as a
            // marker after any quoted value, and null otherwise. endOfKey is true when whitespace
            // followed the last key character.
            tagString.Add(nextRead!.Value);
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            string curAttrKey = null;
            char? valsDelimiter = null;
            bool endOfKey = true;

            while ((nextRead = source.Read()) != null)
            {
                // A run of spaces is consumed here and sets endOfKey. The first non-space
                // character then falls through to the checks below in the same iteration.
                if (nextRead == ' ')
                {
                    tagString.Add(nextRead!.Value);

                    while ((nextRead = source.Read()) == ' ')
                    {
                        tagString.Add(nextRead!.Value);
                    }

                    ThrowIfNull(nextRead, tagString);

                    endOfKey = true;
                }

                if (!BreakingSymbols.Contains(nextRead!.Value))
                {
                    // A name character directly after a closing quote, as in a='1'b, throws, so a
                    // space must separate attributes.
                    if ((valsDelimiter == '=' && curAttrKey == null)
                        || (valsDelimiter == '\'' && !endOfKey))
                    {
                        throw ThrowUnexpectedStructure(tagString.Append(nextRead!.Value));
                    }

                    tagString.Add(nextRead!.Value);

                    // This reads an unquoted value up to the next breaking symbol, so "a=1 b"
                    // gives a="1". A trailing space is consumed here, and any other ending symbol
                    // is handled by the checks further down.
                    if (valsDelimiter == '=')
                    {
                        string curAttrVal = string.Empty + nextRead;

                        while ((nextRead = source.Read()) != null && !BreakingSymbols.Contains(nextRead!.Value))
                        {
                            tagString.Add(nextRead!.Value);
                            curAttrVal += nextRead;
                        }

                        ThrowIfNull(nextRead, tagString);

                        // Dictionary.Add throws ArgumentException for a repeated key, such as "a=1
                        // a=2", and so do the other Add calls in this loop.
                        attributes.Add(curAttrKey, curAttrVal);
                        curAttrKey = null;
                        if (nextRead == ' ')
                        {
                            tagString.Add(nextRead!.Value);
                        }

                        endOfKey = nextRead == ' ';
                    }
                    else if (curAttrKey != null && endOfKey)
                    {
                        // A new key character after whitespace means the previous key had no
                        // value. In "a b", 'b' stores "a" with a null value and starts key "b".
                        attributes.Add(curAttrKey, null);
                        curAttrKey = string.Empty + nextRead;
                        endOfKey = false;
                    }
                    else
                    {
                        // Otherwise the character extends the current key. Concatenating onto a
                        // null key gives a one-character string.
                        curAttrKey += nextRead;
                        endOfKey = false;
                    }

                    // Any key or value character clears the delimiter, so the after-quote marker
                    // blocks only the character directly after a quote.
                    valsDelimiter = null;
                }

                // '>' or '/' ends the attribute list, and a pending key becomes a bare attribute,
                // as in "<input disabled>".
                if (nextRead == '>' || nextRead == '/')
                {
                    // An equals sign with no value, as in "a=>", throws.
                    if (valsDelimiter == '=')
                    {
                        throw ThrowUnexpectedStructure(tagString.Append(nextRead!.Value));
                    }

                    if (!string.IsNullOrEmpty(curAttrKey))
                    {
                        attributes.Add(curAttrKey, null);
                    }

                    tagString.Add(nextRead!.Value);

                    // '/' must be followed directly by '>', which makes the tag self-closing.
                    if (nextRead == '/')
                    {
                        nextRead = source.Read();
                        ThrowIfNull(nextRead, tagString);

                        if (nextRead != '>')
                        {
                            throw ThrowUnexpectedStructure(tagString.Append(nextRead!.Value));
                        }

                        tagString.Add(nextRead!.Value);
                        result.IsOpened = false;
                    }

                    // After the break, nextRead holds '>', so the check after the loop fails only
                    // when input ran out inside the tag.
                    break;
                }
                else if (nextRead == '=')
                {
                    // '=' with no key throws, as in "<a =1>" or a second '=' after a value.
                    if (curAttrKey == null)
                    {
                        throw ThrowUnexpectedStructure(tagString.Append(nextRead!.Value));
                    }

                    tagString.Add(nextRead!.Value);
                    // Spaces around '=' are allowed, so "a = 1" gives a="1": neither '=' nor the
                    // value character requires endOfKey to be false.
                    valsDelimiter = nextRead;
                    endOfKey = false;
                }
                else if (QuoteMarkTypes.Contains(nextRead!.Value))
                {
                    // A quote is allowed only after '=' for a key, with optional spaces between.
                    if (valsDelimiter != '=' || curAttrKey == null)
                    {
                        throw ThrowUnexpectedStructure(tagString.Append(nextRead!.Value));
                    }

                    tagString.Add(nextRead!.Value);
                    valsDelimiter = '\'';

                    char quoteStart = nextRead!.Value;

                    List<char> attrVal = new List<char>();
                    // Reading stops at the same quote character that opened the value, and other
                    // quote marks are kept literally. A backslash before any quote mark is dropped
                    // from both the value and tagString, so 'it\'s' gives it's and SourceString
                    // loses the backslash.
                    while ((nextRead = source.Read()) != null && (nextRead != quoteStart || tagString.Last() == '\\'))
                    {
                        if (QuoteMarkTypes.Contains(nextRead!.Value) && tagString.Last() == '\\')
                        {
                            tagString.RemoveAt(tagString.Count - 1);
                            attrVal.RemoveAt(attrVal.Count - 1);
                        }

                        tagString.Add(nextRead!.Value);
                        attrVal.Add(nextRead!.Value);
                    }

                    // Input that ends inside quotes throws TagNotClosed.
                    ThrowIfNull(nextRead, tagString);

                    tagString.Add(nextRead!.Value);
                    attributes.Add(curAttrKey, new string(attrVal.ToArray()));
                    curAttrKey = null;
                    endOfKey = false;
                }
            }

            ThrowIfNull(nextRead, tagString);
            result.SourceString = new string(tagString.ToArray());
            result._attributes = attributes;

            return result;
        }

        /// <summary>
        /// Конструктор данных html тега.
        /// </summary>
        /// <param name="tag">Строка тега.</param>
        /// <param name="enc">Кодировка строки. [UTF-8]</param>
        /// <exception cref="TagStructureExteption">Ошибка формирования тега. Неверное значение имени тега или аттрибутов или другие проблемы.</exception>
        public static HtmlTag Build(string tag, Encoding enc = null)
        {
            // A null encoding becomes UTF-8. Only the first tag in the string is parsed, and any
            // characters after its closing '>' are ignored. The stream is disposed only after
            // Build has finished reading.
            enc ??= Encoding.UTF8;
            using var memStream = new MemoryStream(enc.GetBytes(tag));
            return Build(new TemplateReader(memStream, enc));
        }

        /// <summary>
        /// Сделать тег самозакрывающимся (если тег уже закрыт или является закрывающим, то ничего не будет сделано).
        /// </summary>
        public void MakeSelfClosing()
        {
            // Comment tags are not opened, so they are also left unchanged. "<br>" becomes "<br/>"
            // because the last character of SourceString is taken to be '>'.
            if (!IsOpened || IsClosing)
            {
                return;
            }

            IsOpened = false;
            SourceString = SourceString.Substring(0, SourceString.Length - 1) + "/>";
        }

        /// <summary>
        /// Удалить аттрибут.
        /// </summary>
        /// <param name="attributeKey">Имя аттрибута.</param>
        /// <exception cref="InvalidOperationException">Аттрибут не найден в имеющихся атрибутах.</exception>
        public void RemoveAttribute(string attributeKey)
        {
            // This throws when the key is absent, while TryRemoveAttribute does the same removal
            // but returns silently.
            if (!_attributes.TryGetValue(attributeKey, out string _))
            {
                throw new InvalidOperationException(string.Format(Errors.TagAttributesHaveNotKey, attributeKey, SourceString));
            }

            TryRemoveAttribute(attributeKey);
        }

        /// <summary>
        /// Попытаться удалить аттрибут.
        /// </summary>
        /// <param name="attributeKey">Имя аттрибута.</param>
        public void TryRemoveAttribute(string attributeKey)
        {
            if (!_attributes.TryGetValue(attributeKey, out string _))
            {
                return;
            }

            // The regex comes from the stored value, so it is built before the key leaves the
            // dictionary.
            var regex = GetRegexForAttrOperation(attributeKey);

            // A valued match spans leading through trailing whitespace. It becomes one space if
            // other attributes remain and nothing for the last one: "<a x='1' y='2'>" minus x
            // gives "<a y='2'>", and "<a x='1'>" gives "<a>".
            string addSpace = _attributes.Count == 1 ? string.Empty : " ";
            if (_attributes[attributeKey] != null)
            {
                SourceString = regex.Replace(SourceString, addSpace, 1);
            }
            else
            {
                // For a bare key, a '/' or '>' after the name is kept. "<a x y>" minus y matches "
                // y>" and becomes "<a x >", and "<a x>" becomes "<a>".
                SourceString = regex.Replace(SourceString, m => addSpace + (m.Value.Last() == ' ' ? string.Empty : m.Value.Last()), 1);
            }

            _attributes.Remove(attributeKey);
        }

        /// <summary>
        /// Заменить значение аттрибута.
        /// </summary>
        /// <param name="attributeKey">Имя аттрибута.</param>
        /// <param name="newValue">Новое значение.</param>
        public void ReplaceAttributeValue(string attributeKey, string newValue)
        {
            // A missing key returns silently here. TryReplaceAttributeValue is the variant that
            // throws.
            if (!_attributes.TryGetValue(attributeKey, out string _))
            {
                return;
            }

            // The new value is always written in single quotes; a single quote in it is written as
            // \', which Build reads back as '.
            string newAttributeString = attributeKey + "='" + newValue?.Replace("'", "\\'") + "'";

            var regex = GetRegexForAttrOperation(attributeKey);

            // The valued match becomes " key='new'", plus one space if the match ended in a space.
            // "<a x='1' y>" with x set to "2" gives "<a x='2' y>".
            if (_attributes[attributeKey] != null)
            {
                SourceString = regex.Replace(SourceString, m => " " + newAttributeString + (m.Value.Last() == ' ' ? ' ' : string.Empty), 1);
            }
            else
            {
                // For a bare key, " x>" in "<a x>" becomes " x='1' >". The '/' or '>' after the
                // name is kept after a space.
                SourceString = regex.Replace(SourceString, m => " " + newAttributeString + (m.Value.Last() == ' ' ? " " : " " + m.Value.Last()), 1);
            }

            // The dictionary is updated only after the rewrite because the regex needed the old
            // value.
            _attributes[attributeKey] = newValue;
        }

        /// <summary>
        /// Попытаться заменить значение аттрибута.
        /// </summary>
        /// <param name="attributeKey">Имя аттрибута.</param>
        /// <param name="newValue">Новое значение.</param>
        /// <exception cref="InvalidOperationException">Аттрибут не найден в имеющихся атрибутах.</exception>
        public void TryReplaceAttributeValue(string attributeKey, string newValue)
        {
            if (!_attributes.TryGetValue(attributeKey, out string _))
            {
                throw new InvalidOperationException(string.Format(Errors.TagAttributesHaveNotKey, attributeKey, SourceString));
            }

            ReplaceAttributeValue(attributeKey, newValue);
        }

        /// <summary>
        /// Добавить аттрибут.
        /// </summary>
        /// <param name="key">Имя аттрибута.</param>
        /// <param name="value">Значение аттрибута.</param>
        /// <exception cref="InvalidOperationException">Нельзя добавить аттрибут в закрывающий тег.</exception>
        public void AddAttribute(string key, string value)
        {
            if (IsClosing)
            {
                throw new InvalidOperationException(string.Format(Errors.ClosingTagMustntHaveAttributes, Name));
            }

            // Dictionary.Add throws if the key already exists, before SourceString is changed. Only
            // the final ">" (or "/>") of SourceString is replaced; a single quote in the value is
            // written as \', as in ReplaceAttributeValue.
            _attributes.Add(key, value);
            value = value?.Replace("'", "\\'");
            // "<img>" with ("src", "a") becomes "<img src='a' >", and "<br/>" becomes "<br src='a'
            // />".
            SourceString = IsOpened ? SourceString[..^1] + $" {key}='{value}' >" : SourceString[..^2] + $" {key}='{value}' />";
        }

        /// <summary>
        /// Строка всех аттрибутов. Если есть, аттрибуты разделены пробелом; двойная кавычка в значении
        /// пишется как \", так ее читает Build.
        /// </summary>
        public string GetAttributesString => string.Join(" ", _attributes.Select(a => a.Key + "=\"" + a.Value?.Replace("\"", "\\\"") + "\""));

        /// <summary>
        /// Тег является комментарием.
        /// </summary>
        /// <returns>Тег является комментарием.</returns>
        public bool IsComment()
        {
            // This is true exactly when Build took its comment branch, because Build chooses that
            // branch with the same prefix test and Name is set only there.
            return Name.StartsWith(CommentStart);
        }

        /// <summary>
        /// Both patterns begin with \s+, so they need whitespace before the name in SourceString,
        /// as Build and AddAttribute leave it. The pattern depends on the value currently stored
        /// for the key.
        /// </summary>
        private Regex GetRegexForAttrOperation(string attrKey)
        {
            if (_attributes[attrKey] != null)
            {
                // The value is matched literally, in the same quotes (or none) on both sides; a
                // single quote in it may be written as \', as ReplaceAttributeValue and AddAttribute
                // write it. The name must follow whitespace, so "id" does not match inside "grid";
                // callers replace the first match only.
                return new Regex($"\\s+{Regex.Escape(attrKey)}\\s*=\\s*(?<q>'|`|\"|){Regex.Escape(_attributes[attrKey]).Replace("'", @"\\?'")}\\k<q>\\s*");
            }

            // Bare key: the name must follow whitespace and be followed by whitespace, '/' or '>',
            // so "x" does not match inside "xy" or "yx".
            return new Regex("\\s+" + Regex.Escape(attrKey) + @"(\s+|/|>)");
        }

        /// <summary>
        /// A null read means the input ended, and the message quotes the text consumed so far.
        /// </summary>
        private static void ThrowIfNull(char? read, IEnumerable<char> tagString = null)
        {
            if (read == null)
            {
                throw new TagStructureExteption(string.Format(Errors.TagNotClosed, tagString != null ? new string(tagString.ToArray()) : string.Empty));
            }
        }

        /// <summary>
        /// This method always throws itself. Its exception return type lets callers write "throw
        /// ThrowUnexpectedStructure(...)" so the compiler treats those paths as ending, and the
        /// outer throw never runs.
        /// </summary>
        private static TagStructureExteption ThrowUnexpectedStructure(IEnumerable<char> tagString)
        {
            throw new TagStructureExteption(string.Format(Errors.TagStructureAfterNameUnexpected, new string(tagString.ToArray())));
        }
    }
}
