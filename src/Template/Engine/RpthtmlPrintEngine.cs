/*
 * Prints a `.rpthtml` template in a fixed order of steps. The parser fills a
 * `DocumentParseContext` with the root model, page parameters and variables, and writes razor
 * source that is compiled once. Request values are then written into the template variables, and a
 * `TemplateDataModel` is built over the parsed context. The running titles and fixed elements are
 * compiled as a second template and run once per root entity, or once in total, against that data
 * model. The document is rendered to HTML in memory and is then either copied out or handed to the
 * converter. `InstanceIndex` on the data model is the only state changed between steps; both
 * compiled templates are released when the call ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Converting;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.IO;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Render.Razor;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.PrintService.Serialization;
using Briraria.Platform.PrintService.Template.Page;
using Briraria.Platform.PrintService.Template.Provider;
using Briraria.Platform.PrintService.User;
using Briraria.Platform.Storage;

namespace Briraria.Platform.PrintService.Template.Engine;

/// <summary>
/// Печать шаблонов <c>.rpthtml</c>: разбор шаблона в razor-представление, компиляция, построение модели
/// данных, рендер бегущих заголовков и фиксированных элементов по каждому корневому элементу, рендер
/// документа в HTML и конвертация в запрошенный формат.
/// </summary>
public class RpthtmlPrintEngine : IPrintEngine
{
    public const string TemplateExtension = ".rpthtml";
    public const string HtmlFormat = ".html";

    /// <summary>
    /// Способы печати, которые поддерживает движок.
    /// </summary>
    private static readonly PrintKind[] SupportedPrintKinds = [PrintKind.Report];

    private readonly IDocumentParser _parser;
    private readonly IRazorEngine _razorEngine;
    private readonly IFieldCallManager _callManager;
    private readonly IRequisitesManager _requisitesManager;
    private readonly ITargetDbAdapter _targetDbAdapter;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Optional extension points; each list is run in its registration order at its own step of
    /// `PrintAsync`.
    /// </summary>
    private readonly IReadOnlyList<ITemplateParseContextModifier> _parseContextModifiers;
    private readonly IReadOnlyList<IPreRenderAction> _preRenderActions;
    private readonly IReadOnlyList<IDataModelExtractor> _dataModelExtractors;

    public string TemplateFileExtension => TemplateExtension;

    public string DefaultOutputFormat => HtmlFormat;

    public IReadOnlyList<string> OutputFormats { get; } = [HtmlFormat];

    public RpthtmlPrintEngine(
        IDocumentParser parser,
        IRazorEngine razorEngine,
        IFieldCallManager callManager,
        IRequisitesManager requisitesManager,
        ITargetDbAdapter targetDbAdapter,
        IServiceProvider serviceProvider,
        IEnumerable<ITemplateParseContextModifier>? parseContextModifiers = null,
        IEnumerable<IPreRenderAction>? preRenderActions = null,
        IEnumerable<IDataModelExtractor>? dataModelExtractors = null)
    {
        _parser = parser ?? throw new ArgumentNullException(nameof(parser));
        _razorEngine = razorEngine ?? throw new ArgumentNullException(nameof(razorEngine));
        _callManager = callManager ?? throw new ArgumentNullException(nameof(callManager));
        _requisitesManager = requisitesManager ?? throw new ArgumentNullException(nameof(requisitesManager));
        _targetDbAdapter = targetDbAdapter ?? throw new ArgumentNullException(nameof(targetDbAdapter));
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        // A null optional sequence becomes an empty list, so the loops over these lists need no
        // null check.
        _parseContextModifiers = parseContextModifiers?.ToList() ?? [];
        _preRenderActions = preRenderActions?.ToList() ?? [];
        _dataModelExtractors = dataModelExtractors?.ToList() ?? [];
    }

    /// <summary>
    /// Runs steps 0–11 in order and returns the page parameters, the root model name and the
    /// rendered fixed elements along with the output format; the document itself goes only to
    /// `destination`.
    /// </summary>
    public async Task<PrintEngineOutput> PrintAsync(IPrintTemplate printTemplate,
        PrintServiceUser user,
        PrintBody arguments,
        Stream destination,
        MiddlewareCtxConfigBase middlewareContextConfig,
        IConverter? targetConverter = null,
        IProgress<PrintJobOperationRecord>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(printTemplate);
        ArgumentNullException.ThrowIfNull(arguments);
        ArgumentNullException.ThrowIfNull(destination);

        // The full type name labels every progress record sent from this engine.
        string component = GetType().FullName!;

        // 0. Способ печати.
        if (!SupportedPrintKinds.Contains(arguments.PrintKind))
        {
            throw new PrintFormException(Errors.PrintEngineNotSupportPrintKind);
        }

        // 1. Содержимое шаблона выдаётся один раз; повторный вызов возвращает null вместо задачи.
        Task<Stream>? contentsTask = printTemplate.GetContentsAsync(cancellationToken);
        // A null task and a null stream both end in the same missing-contents error.
        Stream? contents = contentsTask == null ? null : await contentsTask;
        if (contents == null)
        {
            throw new PrintFormException(Errors.TemplateContentsMissing);
        }

        // Without a requested format the output is HTML, which needs no converter.
        string outputFormat = arguments.ConvertToFormat ?? DefaultOutputFormat;

        // 2-3. Разбор шаблона в razor-представление.
        var context = new DocumentParseContext
        {
            User = user,
            Template = printTemplate,
            TargetFormat = outputFormat,
            TargetConverter = targetConverter
        };

        string cshtml;
        // The parser writes razor source into a memory stream, which is decoded as UTF-8 before
        // the using block disposes it; the template stream is also closed here, after parsing.
        await using (contents)
        using (var reader = new TemplateReader(contents))
        using (var parsed = new MemoryStream())
        {
            await _parser.ParseAsync(context, reader, parsed, cancellationToken);
            cshtml = Encoding.UTF8.GetString(parsed.ToArray());
        }

        // Later steps read `RootModel` and `PageParameters` without null checks, for example
        // `RootModel.TagId` in fixed-element rendering, so a template without these tags is
        // rejected before any compilation.
        if (context.RootModel == null || context.PageParameters == null)
        {
            throw new TemplateStructureException(Errors.TemplateMissesRequiredTags);
        }

        if (string.IsNullOrWhiteSpace(context.RootModel.Name))
        {
            throw new TemplateStructureException(Errors.MissingModelName);
        }

        progress?.Report(new PrintJobOperationRecord(component, "Разбор шаблона", PrintJobOperationTimecosts.ParseDocument));

        // 4. Компиляция.
        IRazorEngineCompiledTemplate? compiled = null;
        // Both are declared outside `try` so that `finally` can dispose whichever of them was
        // compiled before a failure.
        IRazorEngineCompiledTemplate? compiledFixed = null;
        try
        {
            compiled = await _razorEngine.CompileAsync(cshtml, ConfigureCompilation, cancellationToken);
            progress?.Report(new PrintJobOperationRecord(component, "Компиляция шаблона", PrintJobOperationTimecosts.CompileDocument));

            // 5. Значения пользовательских переменных.
            SetVariableValues(context, arguments);

            // 6. Модель данных (построитель сам сообщает о своих шагах).
            var tdm = new TemplateDataModel(arguments, _callManager, _requisitesManager, _serviceProvider, _parseContextModifiers);
            // The data model is initialised after the variable values are set and before any
            // rendering, because the fixed elements and the document both run against it.
            await tdm.InitAsync(context, middlewareContextConfig, progress, cancellationToken);

            // 7. Бегущие заголовки и фиксированные элементы по каждому корневому элементу.
            FixedDocElementsRaw? fixedRaw = context.PageParameters.FixedElements;
            ElementsConcatKind? kind = null;
            // `GetCSHtmlConcat` returns the razor source of all fixed elements joined together and
            // reports through `kind` which groups it holds; null means there are none, and no
            // second template is compiled.
            string? fixedCshtml = fixedRaw?.GetCSHtmlConcat(out kind);
            if (fixedCshtml != null)
            {
                compiledFixed = await _razorEngine.CompileAsync(fixedCshtml, ConfigureCompilation, cancellationToken);
            }

            // Fixed elements are rendered before the pre-render actions because those actions
            // receive the rendered absolute elements.
            FixedDocElementsRendered fixedElements = await RenderFixedElementsAsync(context, tdm, fixedRaw, compiledFixed, kind, cancellationToken);

            // 8. Действия перед рендером.
            foreach (var action in _preRenderActions)
            {
                // The actions run one after another, awaited, and all share the same data model.
                await action.ExecuteAsync(tdm, fixedElements.AbsoluteElements, cancellationToken);
            }

            // 9. Рендер документа.
            using var html = new MemoryStream();
            await compiled.RunAsync(html, tdm, Encoding.UTF8, cancellationToken);
            // Rewinding is required: both the plain copy and the converter read the HTML from the
            // start of the stream.
            html.Position = 0;
            progress?.Report(new PrintJobOperationRecord(component, "Рендер документа", PrintJobOperationTimecosts.RenderDocument));

            // 10. Конвертация в запрошенный формат или выгрузка HTML как есть.
            if (OutputFormats.Contains(outputFormat, StringComparer.OrdinalIgnoreCase))
            {
                // The format is matched without regard to case, so ".HTML" is also written out as
                // is.
                await html.CopyToAsync(destination, cancellationToken);
            }
            else
            {
                // A non-HTML format without a converter fails only here, after the document has
                // already been rendered.
                if (targetConverter == null)
                {
                    throw new InvalidOperationException(Errors.MissingTargetConverterInContext);
                }

                // The converter receives the template name without its extension (empty if the
                // name yields none), ".html" as the source format, the requested format, and the
                // page parameters with the fixed elements.
                await targetConverter.ConvertAsync(html, destination,
                    new ConverterArguments(Path.GetFileNameWithoutExtension(printTemplate.Name) ?? string.Empty, DefaultOutputFormat, outputFormat, context.PageParameters, fixedElements),
                    cancellationToken);
            }

            progress?.Report(new PrintJobOperationRecord(component, "Конвертация документа", PrintJobOperationTimecosts.ConvertDocument));

            // 11. Результат печати.
            var output = new PrintEngineOutput(outputFormat, context.PageParameters, context.RootModel.Name, fixedElements);
            // Extractors may add data from the model to the output; they run after conversion, so
            // their failure loses the returned output even though the document has already been
            // written.
            foreach (var extractor in _dataModelExtractors)
            {
                extractor.Extract(tdm, output);
            }

            return output;
        }
        finally
        {
            // Each template is disposed only if it was compiled, including when an earlier step
            // threw.
            compiledFixed?.Dispose();
            compiled?.Dispose();
        }
    }

    /// <summary>
    /// Пространства имён и сборки, которые нужны сгенерированному коду шаблона: переменные структуры,
    /// статические методы парсеров атрибутов, расширения, сущности хранилища и интерфейсы бизнес-модели.
    /// </summary>
    private void ConfigureCompilation(IRazorEngineCompilationOptionsBuilder builder)
    {
        // Generated template classes derive from `RazorEngineTemplateBase`; the namespaces below
        // let generated code use types by their short names.
        builder.Inherits(typeof(RazorEngineTemplateBase));

        builder.AddUsing(typeof(IParseVariable).Namespace!);
        builder.AddUsing(typeof(DataBindIteratorAttributeParserBase).Namespace!);
        builder.AddUsing(typeof(TagParseInfoExtensions).Namespace!);
        builder.AddUsing(typeof(IKeyedEntity).Namespace!);

        builder.AddAssemblyReference(typeof(TemplateDataModel));
        builder.AddAssemblyReference(typeof(IKeyedEntity));

        // Модель целевой базы: сборка контекста, типы сущностей и интерфейсы I{Модель} из их сборок.
        IDbContext db = _targetDbAdapter.Db;
        // The assembly of the concrete database context is referenced so that generated code can
        // use its types.
        builder.AddAssemblyReference(db.GetType());
        // The CLR types are de-duplicated, so each entity type is processed once even if several
        // entity entries share it.
        foreach (Type entityType in db.Model.GetEntityTypes().Select(e => e.ClrType).Distinct())
        {
            builder.AddAssemblyReference(entityType);
            AddNamespace(builder, entityType);

            // Only interfaces declared in the entity's own assembly get a using, so framework and
            // platform interfaces of the entity are left out.
            foreach (Type modelInterface in entityType.GetInterfaces().Where(i => i.Assembly == entityType.Assembly))
            {
                AddNamespace(builder, modelInterface);
            }
        }

        // Types in the global namespace have no name to import and are skipped.
        static void AddNamespace(IRazorEngineCompilationOptionsBuilder builder, Type type)
        {
            if (!string.IsNullOrEmpty(type.Namespace))
            {
                builder.AddUsing(type.Namespace);
            }
        }
    }

    /// <summary>
    /// Переносит значения переменных из запроса в переменные шаблона. Переменной-реквизиту значение
    /// даёт модель данных; прочим - запрос, а без него значение по умолчанию. Переменные без типа -
    /// результаты switch вычисляемых стилей (их объявляет <see cref="CalculatableStyleAttributeParser"/>
    /// только по имени): значение им присваивает код шаблона.
    /// </summary>
    private static void SetVariableValues(IDocumentParseContext context, PrintBody arguments)
    {
        // With no variables, or an empty set, there is nothing to fill and printing goes on.
        Dictionary<string, Variable>? variables = context.Variables;
        if (!variables.NullableAny())
        {
            return;
        }

        bool missed = false;
        // Requisite variables get their values from the data model, and typeless ones get theirs
        // from template code, so only typed plain variables are filled here.
        foreach (Variable variable in variables!.Values.Where(v => !v.IsRequisite && v.Type != null))
        {
            if (arguments.VariableValues != null && arguments.VariableValues.TryGetValue(variable.Name, out var value))
            {
                // The raw request value is converted to the variable's declared type, and to an
                // array when `IsArray` is set; a request value takes priority over the default.
                variable.Value = BaseJsonConverter<Variable>.DeserializeObjectValue(value, variable.Type ?? PropertyType.String, variable.IsArray);
            }
            else if (variable.DefaultValue != null)
            {
                variable.Value = variable.DefaultValue;
            }
            else
            {
                // The loop does not stop at the first gap: every variable that can be filled is
                // filled first, and then one error reports the missing values.
                missed = true;
            }
        }

        if (missed)
        {
            throw new PrintFailureException(Errors.CantPrintMissedVars);
        }
    }

    /// <summary>
    /// Рендерит бегущие заголовки и фиксированные элементы для каждого корневого элемента. Для форматов
    /// с разрывами элементов (<see cref="FixedElementTagParser.PagedFormats"/>, итерация по телу документа)
    /// результат собирается по ключам элементов, иначе - один набор по первому элементу.
    /// </summary>
    private static async Task<FixedDocElementsRendered> RenderFixedElementsAsync(
        IDocumentParseContext context,
        TemplateDataModel tdm,
        FixedDocElementsRaw? fixedRaw,
        IRazorEngineCompiledTemplate? compiledFixed,
        ElementsConcatKind? kind,
        CancellationToken cancellationToken)
    {
        // Разрывы элементов выводит итерация корневой модели по всему телу документа (без TagId).
        bool perItem = FixedElementTagParser.PagedFormats.Contains(context.TargetFormat, StringComparer.OrdinalIgnoreCase)
            && string.IsNullOrWhiteSpace(context.RootModel.TagId);
        // A data model without instances, or one that returns no root list, gives an empty list,
        // which leads to the empty result below.
        List<IKeyedEntity> rootEntities = (tdm.DataInstances == null ? null : tdm.GetRootEntities<IKeyedEntity>()) ?? [];

        // The empty result keeps the shape the caller expects: per-item dictionaries for paged
        // output iterated over the body, otherwise a single header and footer. The casts select
        // which constructor overload receives the null values.
        if (compiledFixed == null || fixedRaw == null || kind == null || rootEntities.Count == 0)
        {
            return perItem
                ? new FixedDocElementsRendered(runningTitles: null, absoluteElements: (Dictionary<string, AbsolutePositionedElementRendered[]>?)null)
                : new FixedDocElementsRendered(header: null, footer: null, absoluteElements: (IEnumerable<AbsolutePositionedElementRendered>?)null);
        }

        // `All` sets both flags; each `Only…` kind sets just its own flag.
        bool hasRunningTitles = kind is ElementsConcatKind.All or ElementsConcatKind.OnlyRunningTitles;
        bool hasAbsoluteElements = kind is ElementsConcatKind.All or ElementsConcatKind.OnlyAbsoluteElements;

        var runningTitles = new Dictionary<string, (string Header, string Footer)>();
        var absoluteElements = new Dictionary<string, AbsolutePositionedElementRendered[]>();

        // For example, with three root entities and paged output there are three passes keyed by
        // each entity; for non-paged output there is one pass with the first entity, stored under
        // `SingleItemKey`.
        int itemsToRender = perItem ? rootEntities.Count : 1;
        try
        {
            for (int i = 0; i < itemsToRender; i++)
            {
                IKeyedEntity item = rootEntities[i];
                // The index tells the data model which root entity the fixed template is
                // rendering; the `finally` block resets it to -1 even on error or cancellation.
                tdm.InstanceIndex = i;

                string concatenation;
                using (var rendered = new MemoryStream())
                {
                    await compiledFixed.RunAsync(rendered, tdm, Encoding.UTF8, cancellationToken);
                    rendered.Position = 0;
                    using var reader = new StreamReader(rendered, Encoding.UTF8, true);
                    concatenation = await reader.ReadToEndAsync(cancellationToken);
                }

                (string header, string footer, Dictionary<int, string> pieces) = fixedRaw.SplitConcatenation(concatenation, kind.Value);

                // Entries are written through the dictionary indexer, so two entities with the
                // same key string leave only the later entity's result.
                string key = perItem ? FixedElementTagParser.GetKeyValueString(item) : FixedDocElementsRendered.SingleItemKey;

                if (hasRunningTitles)
                {
                    runningTitles[key] = (header, footer);
                }

                if (hasAbsoluteElements)
                {
                    var elements = new List<AbsolutePositionedElementRendered>();
                    foreach (AbsolutePositionedElement element in fixedRaw.AbsoluteElements)
                    {
                        // Settings such as visibility are resolved for each element and each root
                        // entity separately.
                        AbsolutePositionedElementRendered renderedElement = await element.ResolveSettingsAsync(tdm, item, cancellationToken);
                        string? piece = null;
                        // `pieces` may be null, in which case `piece` stays null for every
                        // element.
                        pieces?.TryGetValue(element.Id, out piece);
                        // Скрытый элемент не выводится, его содержимое может быть пустым.
                        if (renderedElement.IsVisible || !string.IsNullOrWhiteSpace(piece))
                        {
                            renderedElement.SetContent(piece!);
                        }

                        // Hidden elements are still added, with their resolved settings and no
                        // content set.
                        elements.Add(renderedElement);
                    }

                    absoluteElements[key] = elements.ToArray();
                }
            }
        }
        finally
        {
            // -1 returns the data model to its state outside per-item rendering before the
            // document itself is rendered.
            tdm.InstanceIndex = -1;
        }

        if (perItem)
        {
            return new FixedDocElementsRendered(
                runningTitles: hasRunningTitles ? runningTitles : null,
                absoluteElements: hasAbsoluteElements ? absoluteElements : null);
        }

        (string Header, string Footer) single = hasRunningTitles ? runningTitles[FixedDocElementsRendered.SingleItemKey] : default;
        // In the single-item case the loop ran once with `SingleItemKey`, so the lookups succeed;
        // when there are no running titles, the default tuple gives a null header and footer.
        return new FixedDocElementsRendered(
            header: single.Header,
            footer: single.Footer,
            absoluteElements: hasAbsoluteElements ? absoluteElements[FixedDocElementsRendered.SingleItemKey] : null);
    }
}
