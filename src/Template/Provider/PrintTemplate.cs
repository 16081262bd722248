using Briraria.Platform.PrintService.Localization;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Template.Provider
{
    /// <summary>
    /// Вспомогательный запись для хранения шаблонов печатных форм.
    /// </summary>
    public class PrintTemplate : IPrintTemplate, ICloneable
    {
        /// <summary>
        /// Bytes are handed out once; after the first read this is null and _contentLoaded is
        /// false.
        /// </summary>
        private byte[] _contents;
        private bool _contentLoaded;

        public long Id { get; private set; }

        public string Name { get; set; }

        public string Extension { get; set; }

        public string Version { get; set; }

        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Загружены ли данные шиблона (т.е. можно ли ещё вызывать обращение к GetContents).
        /// </summary>
        public bool ContentLoaded => _contentLoaded;


        /// <summary>
        /// Ссоздает новый экземпляр класса печатной формы.
        /// </summary>
        private PrintTemplate() { }

        /// <summary>
        /// Ссоздает новый экземпляр класса печатной формы с присвоенным на старте файлом.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <param name="contents">Содержимое.</param>
        public PrintTemplate(long id, byte[] contents)
        {
            Id = id;
            _contents = contents ?? throw new ArgumentNullException(nameof(contents));
            _contentLoaded = true;
        }

        /// <summary>
        /// One-shot: the first call returns a stream over the bytes and releases them, and every
        /// later call returns null, not a Task.
        /// </summary>
        public Task<Stream> GetContentsAsync(CancellationToken cancellationToken = default)
        {
            if (_contentLoaded)
            {
                _contentLoaded = false;

                // The stream wraps the array, so clearing the field still leaves the returned
                // stream readable.
                var result = Task.FromResult((Stream)new MemoryStream(_contents));
                _contents = null; // разрешаем сборщику мусора собрать этот объем памяти, чтобы не было утечек

                return result;
            }
            return null;
        }

        /// <summary>
        /// The clone copies metadata only and never has content, so GetContentsAsync on it returns
        /// null.
        /// </summary>
        public object Clone()
        {
            return new PrintTemplate
            {
                Id = this.Id,
                Name = this.Name,
                Extension = this.Extension,
                Version= this.Version,
                UpdatedAt = this.UpdatedAt,
                _contentLoaded = false,
                _contents = null
            };
        }
    }
}
