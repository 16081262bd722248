using System;
using Briraria.Platform.PrintService.Exceptions.PrintForm;

namespace Briraria.Platform.PrintService.Exceptions
{
    /// <summary>
    /// Исключение, вызываемое при ошибке структуры тегов.
    /// </summary>
    [Serializable]
    public class TagStructureExteption : StructureException
    {
        /// <inheritdoc />
        public TagStructureExteption(string message, Exception? originalException = null, PrintFormErrorCode? errorCode = null)
            : base(message, originalException, errorCode)
        {
        }

        /// <inheritdoc />
        public TagStructureExteption(string message, PrintFormErrorCode? errorCode)
            : base(message, errorCode) { }
    }
}
