using System;
using Briraria.Platform.PrintService.Exceptions.PrintForm;

namespace Briraria.Platform.PrintService.Exceptions
{
    /// <summary>
    /// Исключение, вызываемое при ошибке структуры шаблона.
    /// </summary>
    [Serializable]
    public class TemplateStructureException : StructureException
    {
        /// <inheritdoc />
        public TemplateStructureException(string message, Exception? originalException = null, PrintFormErrorCode? errorCode = null)
            : base(message, originalException, errorCode)
        {
        }

        /// <inheritdoc />
        public TemplateStructureException(string message, PrintFormErrorCode? errorCode)
            : base(message, errorCode) { }

        /// <inheritdoc />
        public TemplateStructureException(string message, params object?[]? args)
            : this(string.Format(message, args), null, null) { }
    }
}
