using System;
using System.Net;
using Briraria.Platform.PrintService.Exceptions.PrintForm;

namespace Briraria.Platform.PrintService.Exceptions
{
    /// <summary>
    /// Исключение вызывается при появлении HTTP-Exception.
    /// </summary>
    [Serializable]
    public class HttpErrorResponseException: PrintFormException
    {
        /// <summary>
        /// Код состояния ошибки Http.
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="HttpErrorResponseException"/> с заданным сообщением и исходным исключением.
        /// </summary>
        /// <param name="statusCode">Код состояния ошибки Http.</param>
        /// <param name="message">Сообщение об ошибке.</param>
        /// <param name="originalException">Исходное исключение.</param>
        public HttpErrorResponseException(HttpStatusCode statusCode, string message, Exception? originalException = null)
            : base(message, originalException)
        {
            // Set after the base constructor, so the base never sees StatusCode.
            StatusCode = statusCode;
        }

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="HttpErrorResponseException"/> с заданным сообщением.
        /// </summary>
        /// <param name="statusCode">Код состояния ошибки Http.</param>
        /// <param name="message">Сообщение об ошибке.</param>
        public HttpErrorResponseException(HttpStatusCode statusCode, string message) : base(message, (PrintFormErrorCode?)null)
        {
            // This overload passes a null error code explicitly, keeping the call distinct from
            // the message-and-inner-exception constructor; no inner exception is recorded.
            StatusCode = statusCode;
        }
    }
}
