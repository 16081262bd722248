using System.Globalization;
using System.Text;

namespace Briraria.Platform.PrintService.IO {
    public class TemplateReader : ITemplateReader, IDisposable {
        public Encoding TemplateEncoding { get; }

        public long Position { get; private set; }
        public long Line { get; private set; }

        private readonly Stream _template;
        private char _previousRead;

        private readonly UnicodeCategory[] _nonRenderingCharCategories = [
            UnicodeCategory.Control,// - Cc
            UnicodeCategory.OtherNotAssigned,// - Cn
			UnicodeCategory.Surrogate,// - Cs
		];
        private Queue<byte> _readBuffer = new();
        private Queue<char> _charBuffer = new();

        public TemplateReader(Stream template, Encoding? enc = null)
        {
            this.TemplateEncoding = enc ?? Encoding.UTF8;
            _template = template;
            if (template.CanSeek && template.Position != 0)
                Line = -1;// Reliable line counting not known
            else
                Line = 0;
        }

		/// <summary>
		/// Reads one Unicode char
		/// </summary>
		public char? Read() {
			char? result = null;
            if (_charBuffer.Any()) {
                result = _charBuffer.Dequeue();
            }
            else {
                int bytesToRead = 4 - _readBuffer.Count;
                byte[] buffer = new byte[bytesToRead];
                int readLen = _template!.Read(buffer, 0, bytesToRead);
                if (readLen == 0) {//EOF
                    if (_readBuffer.Any()) {
                        _charBuffer = new Queue<char>(TemplateEncoding.GetChars(_readBuffer.ToArray()));
                        _readBuffer = new Queue<byte>();
                        result = _charBuffer.Dequeue();
                    }
                    else
                        return null;
                }
                else {
                    for (int i = 0; i < readLen; i++)
                        _readBuffer.Enqueue(buffer[i]);
                    if (Position == 0) {
                        byte[] preamble = TemplateEncoding.GetPreamble();
                        for (int i = 0; i < preamble.Length && i < bytesToRead; i++)
                        {
                            if (buffer[i] != preamble[i])
                                break;// Preamble not found
                            _readBuffer.Dequeue();
                        }
                    }
                    char[]? newChars = TemplateEncoding.GetChars(_readBuffer.ToArray());
                    if (newChars.Any()) {
                        var processedBytes = TemplateEncoding.GetByteCount(newChars[..1]);
                        for (int i = 0; i < processedBytes; i++)
                            _readBuffer.Dequeue();
                        if (readLen < bytesToRead) {
                            _charBuffer = new Queue<char>(newChars!);
                            _readBuffer = new Queue<byte>();//Všechny bajty byly zpracované
                        }
                        else
                            _charBuffer.Enqueue(newChars![0]);

                        result = _charBuffer.Dequeue();
                    }
                }
            }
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
            if (c == '\r' || (c == '\n' && _previousRead != '\r'))
                Line++;
            _previousRead = c;
        }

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
