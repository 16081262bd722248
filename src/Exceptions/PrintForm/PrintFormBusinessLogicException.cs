/*
 * Adds a print-form error code and template and model details to a BusinessLogicException, which
 * the class summary describes as a client-caused failure. The two-argument constructor chains to
 * the first with a null inner exception, so a code can be set without a cause.
 */
using System;
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Platform.PrintService.Exceptions.PrintForm
{
    /// <summary>
    /// Исключение, вызываемое при ошибке бизнес-логики (провал по вине клиента).
    /// </summary>
    public class PrintFormBusinessLogicException: BusinessLogicException, IPrintFormException
    {
        /// <inheritdoc/>
        public PrintFormErrorCode? ErrorCode { get; set; }
        /// <inheritdoc/>
        public string? TemplateName { get; set; }
        /// <inheritdoc/>
        public string? TemplateExtension { get; set; }
        /// <inheritdoc/>
        public string? ModelType { get; set; }

        /// <inheritdoc />
        public PrintFormBusinessLogicException(string message, Exception? originalException = null, PrintFormErrorCode? errorCode = null) 
            : base(message, originalException)
        {
            // Only ErrorCode is set here; TemplateName, TemplateExtension and ModelType stay null
            // until assigned through their setters.
            ErrorCode = errorCode;
        }

        /// <inheritdoc />
        public PrintFormBusinessLogicException(string message, PrintFormErrorCode? errorCode)
            : this(message, null, errorCode) { }
    }
}
