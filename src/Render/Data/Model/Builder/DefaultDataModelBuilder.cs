/*
 * Builds the print data model for a models-filter print body. It loads the root entities for the
 * filter and user and fails with a user-facing message when none come back. It then enriches that
 * entity list with polymorphic navigations, time zone and string fixes, and runs the loaders the
 * data loader factory picks for the tree. The result is a dictionary keyed by the root model name,
 * and each later step works on that one dictionary or its entity list, so the order of steps
 * matters. Progress is reported after each stage.
 */
using System.Linq;
using Briraria.Platform.Identity.Extensions;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.PrintService.Render.Data.Selector;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.User;
using Briraria.Platform.PrintService.Utils;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

public class DefaultDataModelBuilder : IDataModelBuilder
{
    public static readonly Guid IdConst = new("51f1c68e-13fe-4c33-8a21-da97080d2ba6");

    private readonly ILogger<DefaultDataModelBuilder> _logger;

    private readonly ITargetDbAdapter _targetDbAdapter;

    private readonly IKeyedEntityLoader _entityLoader;

    private readonly IPolymorphComponentHandler _polymorphComponentHandler;

    private readonly IModelQuerySelectorFactory _querySelectorFactory;

    private readonly IBindingCustomizationProvider _customizationProvider;
    
    private readonly IDataLoaderFactory _dataLoaderFactory;
    
    public DefaultDataModelBuilder(
        ILogger<DefaultDataModelBuilder> logger,
        ITargetDbAdapter dbAdapter,
        IKeyedEntityLoader entityLoader,
        IPolymorphComponentHandler polymorphComponentHandler,
        IModelQuerySelectorFactory querySelectorFactory,
        IBindingCustomizationProvider customizationProvider,
        IDataLoaderFactory dataLoaderFactory)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _targetDbAdapter = dbAdapter ?? throw new ArgumentNullException(nameof(dbAdapter));
        _entityLoader = entityLoader ?? throw new ArgumentNullException(nameof(entityLoader));
        _polymorphComponentHandler = polymorphComponentHandler ??
                                     throw new ArgumentNullException(nameof(polymorphComponentHandler));
        _querySelectorFactory = querySelectorFactory ?? throw new ArgumentNullException(nameof(querySelectorFactory));
        _customizationProvider = customizationProvider ??
                                 throw new ArgumentNullException(nameof(customizationProvider));
        _dataLoaderFactory = dataLoaderFactory ?? throw new ArgumentNullException(nameof(dataLoaderFactory));
    }

    public async Task<Dictionary<string, object>> BuildAsync(
        PrintBody printBody,
        IDocumentParseContext parseContext,
        MiddlewareCtxConfigBase middlewareContextConfig,
        IProgress<PrintJobOperationRecord> progress = null,
        CancellationToken cancellationToken = default)
    {
        // Only ModelsFilterPrintBody is accepted, and any other body type fails before any data
        // access.
        if (printBody is not ModelsFilterPrintBody body)
            throw new NotSupportedException(
                string.Format(Errors.NotSupportedPrintBody, nameof(DefaultDataModelBuilder), printBody.GetType().Name));

        var filter = body.ModelsFilter;
        ArgumentNullException.ThrowIfNull(filter, nameof(filter));
        ArgumentNullException.ThrowIfNull(parseContext, nameof(parseContext));
        ArgumentNullException.ThrowIfNull(middlewareContextConfig, nameof(middlewareContextConfig));

        _logger.LogInformation("Загрузка дерева данных отчёта...");
        _logger.LogTrace(
            "Шаблон: {templateId}; Корневая модель: {rootModelName}; Фильтр: {modelsFilter}; Идентификатор пользователя: {userId}.",
            parseContext.Template?.Id,
            parseContext.RootModel?.Name,
            filter,
            parseContext.User?.Principal?.GetUserIdRegular());

        //Даём команду EF-у не отслеживать выдаваемые сущности.
        _targetDbAdapter.Db.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;

        //Загрузка сущностей-экземпляров в соответствии с заданным фильтром.
        var rootDtc = parseContext.RootModel.DataTree.GetRootComponent();
        // The no-tracking setting above stays on the adapter's context, which the data loaders
        // also receive later.
        var entities = await _entityLoader
            .LoadAsync(
                _targetDbAdapter,
                filter,
                parseContext.User.Principal,
                rootDtc,
                middlewareContextConfig,
                cancellationToken);

        // This is reported before the empty check, so a build that then fails has still reported
        // this stage.
        progress?.Report(new PrintJobOperationRecord(
            typeof(IKeyedEntityLoader).FullName,
            "Загрузка корневых экземпляров",
            1));
        
        _logger.LogDebug(
            "Загружено {entitiesCount} экземпляров корневой сущности по фильтру {modelsFilter}.",
            entities?.Count,
            filter);
        // The null-conditional Count above allows for a null result; NullableAny treats null and
        // empty alike and sends both to the failure branch.
        if (entities.NullableAny())
        {
            // The filter's ordering replaces the loaded list, and the sorted list is the one
            // stored in the dictionary.
            entities = filter.OrderByFilter(entities).ToList();
        }
        else
        {
            // With no entities returned, a second query asks whether any exist for the filter at
            // all: if so, the access-denied message is used, otherwise the not-found message, both
            // naming the customized root model name.
            var provider = _querySelectorFactory.GetProvider(filter);
            bool any = await provider.AnyAsync(rootDtc.Name, filter);

            var rootModelName = _customizationProvider.GetModelName(rootDtc.Name, true);
            var errMsg = string.Format(any ? Errors.AcessDenied : Errors.EntitiesNotFound, rootModelName);

            // The inner exception carries the root model name and the filter, while the outer
            // PrintFailureException carries the chosen message.
            var ex = new InvalidOperationException(
                string.Format(Errors.EntitiesNotFoundByFilter, parseContext.RootModel.Name, filter));
            throw new PrintFailureException(errMsg, ex);
        }

        // The dictionary holds this same list, so entity changes made by the steps below show up
        // in the returned model.
        var printDict = new Dictionary<string, object> { { parseContext.RootModel.Name, entities } };

        //Если имеются дочерние полиморфные навигации, то идем на их обогащение данными.
        var polyComponents = rootDtc
            .Accept(new PolymorphComponentVisitor(), new DTCVisitorStateList<DataTreeComponent>())
            .ResultList;
        if (polyComponents.Any())
        {
            // Components are handled one at a time, each over the whole root entity list.
            foreach (var polymorph in polyComponents)
            {
                await _polymorphComponentHandler.LoadAndSetAsync(
                    _targetDbAdapter,
                    parseContext,
                    entities,
                    polymorph,
                    null,
                    cancellationToken);
            }
        }

        progress?.Report(new PrintJobOperationRecord(
            typeof(IPolymorphComponentHandler).FullName,
            "Загрузка полиморфных навигаций",
            0.3));

        //Заполним часовые пояса DateTime-полям.
        var setDateVisitorState = new SetDateTimezonesVisitorState(rootDtc, parseContext.User.TimeZone);

        // Both states are created once and passed through every entity, each Accept returning the
        // state used for the next entity; the string visitor instance is reused, while a new time
        // zone visitor is made per entity.
        var stringReplacerVisitorState = new StringReplaceVisitorState(rootDtc);
        var stringReplacerVisitor = new StringReplaceVisitor();
        foreach (var e in entities)
        {
            setDateVisitorState = e.Accept(new SetDateTimezonesVisitor(), setDateVisitorState);
            stringReplacerVisitorState = e.Accept(stringReplacerVisitor, stringReplacerVisitorState);
        }

        progress?.Report(new PrintJobOperationRecord(
            typeof(SetDateTimezonesVisitor).FullName,
            "Коррекция часовых поясов",
            0.1));
        
        //Обогащение данными вспомогательными загрузчиками.
        _logger.LogDebug("Вызов вспомогательных загрузчиков данных...");
        // The loaders come back sorted by Order, or null when none are registered, which the
        // NullableAny check skips.
        var loaders = _dataLoaderFactory.GetLoaders(rootDtc);
        if (loaders.NullableAny())
        {
            foreach (var dataLoader in loaders)
            {
                // Loaders run one after another in that order, each getting the shared dictionary
                // and the untracked context, so a loader sees entries added by earlier ones.
                await dataLoader.LoadAsync(
                    printDict,
                    _targetDbAdapter.Db,
                    parseContext,
                    middlewareContextConfig,
                    cancellationToken);
                
                _logger.LogTrace("Отработал вспомогательный загрузчик {loaderId}.", dataLoader.Id);
            }
        }

        // This is reported even when no loader ran.
        progress?.Report(new PrintJobOperationRecord(
            typeof(IDataLoader).FullName,
            "Загрузка дополнительных данных",
            1));

        _logger.LogInformation("Построена модель данных отчёта.");

        return printDict;
    }
}
