/*
 * Loads a print form by id through the data context, copies its template file into memory and
 * returns the bytes as a PrintTemplate with the form's name, extension and file timestamp.
 * TryGetPrintTemplateAsync returns null when no form matches, and GetPrintTemplateAsync turns that
 * null into a BusinessLogicException. The same query context is used for the form lookup and the
 * stream fetch, and its cancellation token bounds the copy.
 */
using Briraria.Platform.PrintForm.Model;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

using Microsoft.Extensions.Logging;

// System
using System;
using System.IO;
using System.Threading.Tasks;
using System.Linq;


namespace Briraria.Platform.PrintService.Template.Provider
{
	using Exceptions;
	/// <summary>
	/// Провайдер печатных шаблонов из печатных форм.
	/// </summary>
	public class PrintFormTemplateProvider
	{
		private readonly ILogger<PrintFormTemplateProvider> _logger;
		private readonly IPrintFormDataContext _dataContext;
		private readonly IServiceProvider _serviceProvider;
		private readonly IHandleStreamAccessor _handleStreamAccessor;

		/// <summary>
		/// All four dependencies are required; passing null for any of them throws
		/// ArgumentNullException.
		/// </summary>
		public PrintFormTemplateProvider(ILogger<PrintFormTemplateProvider> logger, IServiceProvider serviceProvider, IPrintFormDataContext dataContext, IHandleStreamAccessor handleStreamAccessor)
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_dataContext = dataContext ?? throw new ArgumentNullException(nameof(dataContext));
			_serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
			_handleStreamAccessor = handleStreamAccessor ?? throw new ArgumentNullException(nameof(handleStreamAccessor));
		}

		/// <inheritdoc/>
		public async Task<IPrintTemplate> TryGetPrintTemplateAsync(long templateId, QueryContext<IPrintForm> context)
		{
			_logger.LogInformation("Начинается загрузка печатной формы по идентификатору {templateId}...", templateId);

			// Takes the first form with this id, or null if there is none.
			var printForm = await _dataContext.PrintForms.Where(p => p.Id == templateId).FirstOrDefaultAsync(_serviceProvider, context);
			if (printForm == null)
			{
				_logger.LogInformation("По идентификатору {templateId} печатной формы не найдено.", templateId);
				return null;
			}

			// A null stream means the form has no template content, which throws
			// PrintFormException with the form name instead of returning null.
			using var contents = await _handleStreamAccessor.GetStreamAsync(printForm.TemplateFile, context) ?? throw new PrintFormException(string.Format(Errors.PrintFormHasNoContent, printForm.Name));
			using var buffer = new MemoryStream();
			// Copying into a MemoryStream lets buffer.ToArray hand the whole template to
			// PrintTemplate as one byte array.
			await contents.CopyToAsync(buffer, context.CancellationToken);

			// The stored extension wins; otherwise it comes from the name, so "act.docx" gives
			// ".docx" and "act" gives an empty string, which the check below rejects.
			var extension = printForm.TemplateFileExtension ?? Path.GetExtension(printForm.Name);
			if (string.IsNullOrWhiteSpace(extension) || !extension.Contains('.'))
			{
				// Такое может случиться только если объект уже не валидный.
				// Либо в БД в нарушение бизнес логики записали.
				// Либо над объектом из БД сотворили "дичь" и объект стал не валидный.
				// P.S. В любом случае защита, потому что мы должны быть уверены заранее, что шаблон найдем.
				throw new InvalidOperationException(string.Format(Errors.WrongPrintFormExtension, templateId, extension));
			}

			var result = new PrintTemplate(templateId, buffer.ToArray())
			{
				Name = printForm.Name,
				Extension = extension,
				UpdatedAt = printForm.TemplateFileTimestamp,
			};

			_logger.LogInformation("По идентификатору {templateId} загружена печатная форма {printFormName}.", templateId, printForm.Name);

			return result;
		}

		/// <inheritdoc/>
		public async Task<IPrintTemplate> GetPrintTemplateAsync(long templateId, QueryContext<IPrintForm> context)
			=> await TryGetPrintTemplateAsync(templateId, context) ?? throw new BusinessLogicException(string.Format(Errors.TemplateNotFound, templateId));
	}
}
