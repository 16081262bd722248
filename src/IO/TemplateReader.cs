/*
 * Reads a template stream one character at a time while tracking a visible-character count and a
 * line count. Read decodes through a StreamReader and feeds line tracking. It adds to Position
 * unless the character is a line break, or is not whitespace and falls in a non-rendering
 * category. ReadToEndAsync simply loops over Read.
 */
using System.Globalization;
using System.Text;

namespace Briraria.Platform.PrintService.IO {
    public class TemplateReader : ITemplateReader, IDisposable {
        public Encoding TemplateEncoding { get; }

        public long Position { get; private set; }
        public long Line { get; private set; }

        private readonly Stream _template;
        private char _previousRead;

        /// <summary>
        /// Whitespace such as tab still counts even though it is a control character. Each
        /// surrogate half is excluded, so a character outside the Basic Multilingual Plane adds
        /// nothing.
        /// </summary>
        private readonly UnicodeCategory[] _nonRenderingCharCategories = [
            UnicodeCategory.Control,// - Cc
            UnicodeCategory.OtherNotAssigned,// - Cn
			UnicodeCategory.Surrogate,// - Cs
		];
        private readonly StreamReader _reader;

        public TemplateReader(Stream template, Encoding? enc = null)
        {
            this.TemplateEncoding = enc ?? Encoding.UTF8;
            _template = template;
            _reader = new StreamReader(template, TemplateEncoding, detectEncodingFromByteOrderMarks: true);
            // If the stream starts partway through, line numbers cannot be known, so Line stays -1
            // for the life of the reader.
            if (template.CanSeek && template.Position != 0)
                Line = -1;// Reliable line counting not known
            else
                Line = 0;
        }

		/// <summary>
		/// Reads one Unicode char
		/// </summary>
		public char? Read() {
			var read = _reader.Read();
			char? result = read < 0 ? null : (char)read;
            if (result!=null) {
                if (result != 13 && result != 10 ) {
                    if (char.IsWhiteSpace(result.Value)) {
                        Position++;
                    }
                    else if (!_nonRenderingCharCategories!.Contains(char.GetUnicodeCategory(result.Value)))
                        Position++;
                }
                IncreaseLineIfMet(result.Value);
            }
			return result;
        }

        private void IncreaseLineIfMet(char c)
        {
            if (Line == -1)
                return;
            // A CR counts a line and a LF right after it does not, so CRLF, CR and LF each count
            // once; for example, "a\r\nb\nc" leaves Line at 2.
            if (c == '\r' || (c == '\n' && _previousRead != '\r'))
                Line++;
            _previousRead = c;
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task, checking for cancellation
        /// after each character.
        /// </summary>
        public Task<string> ReadToEndAsync(CancellationToken cancellationToken = default) {
            StringBuilder sb = new();
            char? @char;
            while ((@char = Read()) is not null) {
                sb.Append(@char);
                cancellationToken.ThrowIfCancellationRequested();
            }
            return Task.FromResult(sb.ToString());
        }

        public void Dispose() {
            _template.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
