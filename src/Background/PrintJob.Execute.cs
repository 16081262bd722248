/*
 * Runs one print job from start to finish. It resolves the user and the storage directory, fetches
 * the template, picks a print engine and an optional converter, prints into a storage file named
 * after the job id, and then records success in the print protocol. Progress is reported after
 * each stage. Any failure is logged, recorded as a print failure together with whatever user and
 * result were reached, and rethrown.
 */
using Briraria.Platform.PrintService.Converting;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Template.Engine;
using Briraria.Platform.PrintService.Template.Provider;
using Briraria.Platform.PrintService.User;

namespace Briraria.Platform.PrintService.Background;

public partial class PrintJob
{
    /// <summary>
    /// Исполнение задачи: пользователь и хранилище, шаблон, движок печати и конвертер,
    /// печать в файл хранилища с именем по идентификатору задачи, протокол печати.
    /// </summary>
    private async Task<PrintResult> ExecuteAsync(
        MiddlewareCtxConfigBase cfg,
        PrintBody args,
        CancellationToken ct,
        IProgress<PrintJobOperationRecord> progress)
    {
        string component = GetType().FullName!;
        PrintServiceUser user = null;
        // user and result stay null until their stages succeed, so the failure record gets only
        // what was reached; a missing template, for example, arrives with a user and a null
        // result.
        PrintResult result = null;
        try
        {
            user = await _userProvider.GetUserAsync(cfg.GetPrincipal(), ct);
            string storagePath = await BuildFileStoragePathAsync(ct);
            progress.Report(new PrintJobOperationRecord(component, "Получение хранилища и пользователя",
                PrintJobOperationTimecosts.GetStorageAndUser));

            // A null template turns into PrintFormException, and the template id appears in the
            // message only when args is a DefaultPrintBody.
            IPrintTemplate template = await _templateProvider.GetPrintTemplateAsync(args, cfg, ct)
                ?? throw new PrintFormException(string.Format(Errors.TemplateNotFound, (args as DefaultPrintBody)?.TemplateId));
            progress.Report(new PrintJobOperationRecord(component, "Получение шаблона печати",
                PrintJobOperationTimecosts.GetPrintTemplate));

            args.Validate();
            IPrintEngine engine = _printEngineFactory.GetPrintEngine(template.Extension);
            // Конвертер нужен, только если запрошен формат, отличный от формата движка.
            IConverter converter = args.ConvertToFormat == null
                ? null
                : _converterFactory.GetConverter(engine.DefaultOutputFormat, args.ConvertToFormat);

            // The extension comes from the requested format or the engine default, so the stored
            // file is "<job id>" plus that extension, and a template "Invoice.html" printed to
            // ".docx" is offered as "Invoice.docx".
            string extension = args.ConvertToFormat ?? engine.DefaultOutputFormat;
            result = new PrintResult
            {
                FilePath = Path.GetFullPath(Path.Combine(storagePath, _descriptor.Id + extension)),
                FileName = Path.GetFileNameWithoutExtension(template.Name) + extension,
                Extension = extension,
                TemplateName = template.Name
            };

            PrintEngineOutput output;
            // File.Create replaces any existing file at this path, and disposing the stream before
            // the protocol call leaves the file complete when success is recorded.
            await using (FileStream file = File.Create(result.FilePath))
            {
                output = await engine.PrintAsync(template, user, args, file, cfg, converter, progress, ct);
            }
            progress.Report(new PrintJobOperationRecord(component, "Запись файла в хранилище",
                PrintJobOperationTimecosts.WriteFileToDisk));

            await _protocolService.RecordPrintSuccessAsync(args, output, result, user, ct);
            progress.Report(new PrintJobOperationRecord(component, "Запись протокола печати",
                PrintJobOperationTimecosts.WriteProt));
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Исполнение задачи {jobId} завершилось ошибкой.", _descriptor.Id);
            // CancellationToken.None lets the failure be recorded even when the job was cancelled
            // through ct.
            await _protocolService.RecordPrintFailAsync(ex, args, result, user, CancellationToken.None);
            throw;
        }
    }
}
