using System;
using Briraria.Platform.PrintService.Exceptions.PrintForm;

namespace Briraria.Platform.PrintService.Exceptions
{
    /// <summary>
    /// Исключение, вызываемое при ошибке структуры.
    /// </summary>
    [Serializable]
    public class StructureException : PrintFormBusinessLogicException
    {
        /// <inheritdoc />
        public StructureException(string message, Exception? originalException = null, PrintFormErrorCode? errorCode = null)
            : base(message, originalException, errorCode)
        {
        }

        /// <inheritdoc />
        public StructureException(string message, PrintFormErrorCode? errorCode)
            : base(message, errorCode) { }
    }
}
