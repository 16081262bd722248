/*
 * Base print-form exception on System.Exception, carrying an error code and template and model
 * details through IPrintFormException, the interface the business-logic variant also implements.
 */
using System;

namespace Briraria.Platform.PrintService.Exceptions.PrintForm
{
    /// <summary>
    /// Базовое исключение печатной формы.
    /// </summary>
    public class PrintFormException: Exception, IPrintFormException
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
        public PrintFormException(string message, Exception? originalException = null, PrintFormErrorCode? errorCode = null)
            : base(message, originalException)
        {
            // Passing a bare null as the second argument matches both constructors, so callers
            // cast it, as HttpErrorResponseException does with (PrintFormErrorCode?)null.
            ErrorCode = errorCode;
        }
        /// <inheritdoc />
        public PrintFormException(string message, PrintFormErrorCode? errorCode)
            : this(message, null, errorCode) { }
    }
}
