/*
 * Loads a print form template for a DefaultPrintBody. It creates a middleware query context for
 * the caller's user and configures it. Under that context it looks up the print form record by
 * TemplateId and reads the record's template file into memory. The bytes are returned as a
 * PrintTemplate carrying the form's name, file extension and file timestamp. A missing record
 * yields null. A missing content stream, or an extension that cannot be determined, raises an
 * exception.
 */
using Briraria.Platform.PrintForm.Model;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Template.Provider
{
    /// <summary>
    /// Загрузчик шаблонов печатных форм из БД.
    /// </summary>
    public class DefaultPrintTemplateProvider : IPrintTemplateProvider
    {
        /// <summary>
        /// Static, so every instance reports the same identifier through Id.
        /// </summary>
        public static readonly Guid IdConst = Guid.Parse("39f38c09-faa4-4d1f-8bdc-06b7cc209e5a");

        private readonly ILogger<DefaultPrintTemplateProvider> _logger;
        private readonly IPrintFormDataContext _dataContext;
        private readonly IServiceProvider _serviceProvider;
        private readonly IHandleStreamAccessor _handleStreamAccessor;
        private readonly IMiddlewareContextFactory _middlewareContextFactory;
        private readonly IMiddlewareContextAdapter _middlewareContextAdapter;

        public Guid Id => IdConst;

        /// <summary>
        /// Создает новый экземпляр загрузчика.
        /// </summary>
        public DefaultPrintTemplateProvider(
            ILogger<DefaultPrintTemplateProvider> logger,
            IServiceProvider serviceProvider,
            IPrintFormDataContext dataContext,
            IHandleStreamAccessor handleStreamAccessor,
            IMiddlewareContextFactory middlewareContextFactory,
            IMiddlewareContextAdapter middlewareContextAdapter)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _dataContext = dataContext ?? throw new ArgumentNullException(nameof(dataContext));
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _handleStreamAccessor = handleStreamAccessor ?? throw new ArgumentNullException(nameof(handleStreamAccessor));
            _middlewareContextFactory = middlewareContextFactory ?? throw new ArgumentNullException(nameof(middlewareContextFactory));
            _middlewareContextAdapter = middlewareContextAdapter ?? throw new ArgumentNullException(nameof(middlewareContextAdapter));
        }

        /// <summary>
        /// Загружает шаблон печатной формы.
        /// </summary>
        /// <param name="printBody">Параметры печати.</param>
        /// <param name="middlewareContextConfig">параметры запроса</param>
        /// <param name="cancellationToken">токен отмены</param>
        public async Task<IPrintTemplate> GetPrintTemplateAsync(
            PrintBody printBody,
            MiddlewareCtxConfigBase middlewareContextConfig,
            CancellationToken cancellationToken)
        {
            // Any other PrintBody subtype is rejected with a message naming this provider and the
            // body's runtime type.
            if (printBody is not DefaultPrintBody defaultPrintBody)
            {
                throw new NotSupportedException(string.Format(Errors.NotSupportedPrintBody, nameof(DefaultPrintTemplateProvider), printBody.GetType().Name));
            }

            _logger.LogInformation("Начинается загрузка печатной формы по идентификатору {templateId}...", defaultPrintBody.TemplateId);

            // The context is created for the requesting user and configured from the same settings
            // before use; both the record query and the stream read below run under it.
            var context = await _middlewareContextFactory.CreateQueryContextAsync<IPrintForm>(middlewareContextConfig.UserId, null, cancellationToken);

            
            await _middlewareContextAdapter.ConfigureMiddlewareContextAsync(context, middlewareContextConfig, cancellationToken);
            var printForm = await _dataContext.PrintForms
                .Where(p => p.Id == defaultPrintBody.TemplateId)
                .FirstOrDefaultAsync(_serviceProvider, context);

            // A missing record is signalled by returning null rather than throwing, so callers
            // must check the result.
            if (printForm == null)
            {
                _logger.LogInformation("По идентификатору {templateId} печатной формы не найдено.", defaultPrintBody.TemplateId);
                return null;
            }

            // The null-coalescing throw covers a record whose template file yields no stream; the
            // stream is disposed asynchronously when the method exits.
            await using var contents = await _handleStreamAccessor.GetStreamAsync(printForm.TemplateFile, context)
                ?? throw new PrintFormException(string.Format(Errors.PrintFormHasNoContent, printForm.Name));

            await using var buffer = new MemoryStream();
            // Copying into a MemoryStream gives the whole file as a byte array, which the
            // PrintTemplate constructor requires.
            await contents.CopyToAsync(buffer, cancellationToken);

            // The stored extension takes precedence; otherwise it comes from the form name, so
            // "report.html" gives ".html" and "report" gives "", which the check below rejects.
            var extension = printForm.TemplateFileExtension ?? Path.GetExtension(printForm.Name);

            // Path.GetExtension returns a leading dot, so this also rejects a stored extension
            // written without one, such as "html".
            if (string.IsNullOrWhiteSpace(extension) || !extension.Contains('.'))
            {
                throw new InvalidOperationException(string.Format(Errors.WrongPrintFormExtension, defaultPrintBody.TemplateId, extension));
            }

            // ToArray copies the bytes, so the template keeps its data after the buffer is
            // disposed.
            var result = new PrintTemplate(defaultPrintBody.TemplateId, buffer.ToArray())
            {
                Name = printForm.Name,
                Extension = extension,
                UpdatedAt = printForm.TemplateFileTimestamp
            };

            _logger.LogInformation("По идентификатору {templateId} загружена печатная форма {printFormName}.", defaultPrintBody.TemplateId, printForm.Name);

            return result;
        }
    }
}
