using System.Text;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.IO;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.TagReadingStrategies;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Utils
{
    /// <summary>
    /// Читает шаблон по частям: текст до очередного тега и сам тег.
    /// Комментарии отбрасываются, элементы без содержимого (br, img...) делаются самозакрытыми,
    /// &lt;!DOCTYPE&gt; и &lt;?xml?&gt; остаются текстом, "@" в тексте удваивается для Razor.
    /// </summary>
    public class HtmlTagReader
    {
        private readonly LookaheadReader _source;

        public HtmlTagReader(ITemplateReader source)
        {
            _source = new LookaheadReader(source ?? throw new ArgumentNullException(nameof(source)));
        }

        /// <summary>
        /// Строка источника.
        /// </summary>
        public long Line => _source.Line;

        /// <summary>
        /// Позиция в источнике.
        /// </summary>
        public long Position => _source.Position;

        /// <summary>
        /// Читает текст до следующего тега и тег. В конце шаблона тег равен null, а текст содержит
        /// остаток (или null, если его нет).
        /// </summary>
        /// <exception cref="TagStructureExteption">Ошибка формирования тега (со строкой и позицией).</exception>
        public (StringBuilder? TextBefore, HtmlTag? Tag) Read()
        {
            StringBuilder? text = null;
            char? read;
            while ((read = _source.Read()) != null)
            {
                if (read != '<')
                {
                    // Razor читает "@" как начало кода, в тексте он экранируется удвоением.
                    (text ??= new StringBuilder()).Append(read == '@' ? "@@" : read.ToString());
                    continue;
                }

                var lookahead = _source.Read();
                if (lookahead == null || !TagReadingStrategy.IsTagStart(lookahead.Value))
                {
                    (text ??= new StringBuilder()).Append('<');
                    if (lookahead != null)
                    {
                        _source.Unread(lookahead.Value);
                    }

                    continue;
                }

                if (lookahead == '!' && TryReadDocType(out var docType))
                {
                    (text ??= new StringBuilder()).Append(docType);
                    continue;
                }

                HtmlTag tag;
                try
                {
                    tag = HtmlTag.Build(_source, lookahead);
                }
                catch (Exception x) when (x is TagStructureExteption or ArgumentException)
                {
                    throw new TagStructureExteption(string.Format(Errors.ExceptionDuringTagBuilding, x.Message, Line, Position), x);
                }

                if (tag.IsComment())
                {
                    continue;
                }

                if (TagReadingStrategy.IsUnclosedVoidElement(tag))
                {
                    tag.MakeSelfClosing();
                }

                return (text, tag);
            }

            return (text, null);
        }

        /// <summary>
        /// После "&lt;!" читает объявление &lt;!DOCTYPE ...&gt; целиком. Если это не оно, прочитанные
        /// символы возвращаются в источник.
        /// </summary>
        private bool TryReadDocType(out string docType)
        {
            var read = new StringBuilder("<!");
            char? c;
            for (var i = 1; i < TagReadingStrategy.DocTypeDeclaration.Length; i++)
            {
                if ((c = _source.Read()) == null || char.ToUpperInvariant(c.Value) != TagReadingStrategy.DocTypeDeclaration[i])
                {
                    if (c != null)
                    {
                        read.Append(c.Value);
                    }

                    _source.Unread(read.ToString()[2..]);
                    docType = null;
                    return false;
                }

                read.Append(c.Value);
            }

            while ((c = _source.Read()) != null)
            {
                read.Append(c.Value);
                if (c == '>')
                {
                    break;
                }
            }

            docType = read.ToString();
            return true;
        }

        /// <summary>
        /// Источник с возвратом прочитанных символов (для заглядывания вперед).
        /// </summary>
        private sealed class LookaheadReader : ITemplateReader
        {
            private readonly ITemplateReader _source;
            private readonly Stack<char> _returned = new();

            public LookaheadReader(ITemplateReader source) => _source = source;

            public Encoding TemplateEncoding => _source.TemplateEncoding;

            public long Position => _source.Position;

            public long Line => _source.Line;

            public char? Read() => _returned.Count > 0 ? _returned.Pop() : _source.Read();

            public void Unread(char c) => _returned.Push(c);

            public void Unread(string chars)
            {
                for (var i = chars.Length - 1; i >= 0; i--)
                {
                    _returned.Push(chars[i]);
                }
            }

            public async Task<string> ReadToEndAsync(CancellationToken cancellationToken = default)
            {
                var sb = new StringBuilder();
                while (_returned.Count > 0)
                {
                    sb.Append(_returned.Pop());
                }

                return sb.Append(await _source.ReadToEndAsync(cancellationToken)).ToString();
            }

            public void Dispose() => _source.Dispose();
        }
    }
}
