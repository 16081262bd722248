using System;
using Briraria.Platform.PrintService.Exceptions.PrintForm;

namespace Briraria.Platform.PrintService.Exceptions
{
    /// <summary>
    /// Исключение, вызываемое при отсутствии PrintJob.
    /// </summary>
    public class PrintJobNotFoundException: PrintFormException
    {
        /// <inheritdoc />
        public PrintJobNotFoundException(string message, Exception? originalException = null, PrintFormErrorCode? errorCode = null)
            : base(message, originalException, errorCode) { }

        /// <inheritdoc />
        public PrintJobNotFoundException(string message, PrintFormErrorCode? errorCode)
            : base(message, errorCode) { }
        /// <inheritdoc />
        public PrintJobNotFoundException(string message, params object?[]? args)
            : this(string.Format(message, args), null, null) { }
    }
}
