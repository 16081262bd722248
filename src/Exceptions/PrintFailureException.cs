using System;
using Briraria.Platform.PrintService.Exceptions.PrintForm;

namespace Briraria.Platform.PrintService.Exceptions
{
    /// <summary>
    /// Исключение, вызываемое при ошибке печатания.
    /// </summary>
    [Serializable]
    public class PrintFailureException: PrintFormBusinessLogicException
    {
        /// <inheritdoc />
        public PrintFailureException(string message, Exception? originalException = null, PrintFormErrorCode? errorCode = null)
            : base(message, originalException, errorCode) { }

        /// <inheritdoc />
        public PrintFailureException(string message, PrintFormErrorCode? errorCode)
            : base(message, errorCode) { }
    }
}
