using System;
using Briraria.Platform.PrintService.Exceptions.PrintForm;

namespace Briraria.Platform.PrintService.Exceptions
{
    /// <summary>
    /// Исключение, вызываемое при ошибке на стороне сервиса (провал не по вине клиента).
    /// </summary>
    [Serializable]
    public class ServiceFailureException: PrintFormException
    {
        /// <inheritdoc />
        public ServiceFailureException(string message, Exception? originalException = null, PrintFormErrorCode? errorCode = null)
            : base(message, originalException, errorCode) { }


        /// <inheritdoc />
        public ServiceFailureException(string message, PrintFormErrorCode? errorCode)
            : base(message, errorCode) { }
    }
}
