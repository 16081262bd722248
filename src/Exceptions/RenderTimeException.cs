using System;
using Briraria.Platform.PrintService.Exceptions.PrintForm;

namespace Briraria.Platform.PrintService.Exceptions
{
    /// <summary>
    /// Исключение, вызываемое при возникновении ошибки времени исполнения (провал во время выполнения).
    /// </summary>
    [Serializable]
    public class RenderTimeException : PrintFormBusinessLogicException
    {
        /// <inheritdoc />
        public RenderTimeException(string message, Exception? originalException = null, PrintFormErrorCode? errorCode = null)
            : base(message, originalException, errorCode) { }

        /// <inheritdoc />
        public RenderTimeException(string message, PrintFormErrorCode? errorCode)
            : base(message, errorCode) { }
    }
}
