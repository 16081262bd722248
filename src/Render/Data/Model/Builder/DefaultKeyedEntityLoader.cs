/*
 * Loads the entities of one data-tree component from the database as keyed entities, with their
 * navigation branches filled in. LoadAsync finds the component's table and model type, then calls
 * the generic LoadEntitiesAsync by reflection so the queries are typed. LoadEntitiesAsync builds
 * the filtered root query with BuildQuery and may narrow it to keys read through a middleware
 * query context. It then runs one split, untracked query per navigation path, each path cut up by
 * SplitAtStepsBack. The Merge pair grafts the branch of each later result onto the first result,
 * matching elements by KeyValues along the path.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Claims;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.PrintService.Render.Data.Selector;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.Identity.Extensions;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations.Extensions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder
{
    public class DefaultKeyedEntityLoader : IKeyedEntityLoader
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<DefaultKeyedEntityLoader> _logger;
        private readonly IModelQuerySelectorFactory _querySelectorFactory;
        private readonly IMiddlewareContextFactory _middlewareContextFactory;
        private readonly IMiddlewareContextAdapter _middlewareContextAdapter;
        private readonly IRequisitesManager _requisitesManager;

        public DefaultKeyedEntityLoader(
            IServiceProvider serviceProvider,
            ILogger<DefaultKeyedEntityLoader> logger,
            IModelQuerySelectorFactory querySelectorFactory,
            IMiddlewareContextFactory middlewareContextFactory,
            IMiddlewareContextAdapter middlewareContextAdapter,
            IRequisitesManager requisitesManager)
        {
            // Every dependency is required, so a missing one fails when the loader is built rather
            // than during a load.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _querySelectorFactory = querySelectorFactory ?? throw new ArgumentNullException(nameof(querySelectorFactory));
            _middlewareContextFactory = middlewareContextFactory ?? throw new ArgumentNullException(nameof(middlewareContextFactory));
            _middlewareContextAdapter = middlewareContextAdapter ?? throw new ArgumentNullException(nameof(middlewareContextAdapter));
            _requisitesManager = requisitesManager ?? throw new ArgumentNullException(nameof(requisitesManager));
        }

        public async Task<List<IKeyedEntity>> LoadAsync(
            ITargetDbAdapter dbAdapter,
            ModelsFilter filter,
            ClaimsPrincipal user,
            DataTreeComponent componentToLoad,
            MiddlewareCtxConfigBase? middlewareContextConfig = null,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(dbAdapter, nameof(dbAdapter));
            ArgumentNullException.ThrowIfNull(filter, nameof(filter));
            ArgumentNullException.ThrowIfNull(user, nameof(user));
            ArgumentNullException.ThrowIfNull(componentToLoad, nameof(componentToLoad));

            _logger.LogInformation(
                "Подготовка запроса для загрузки сущностей по модели {modelName}.",
                componentToLoad.Name);
            // A root component names its model by its own Name and a child component by
            // PropertyInfo.ObjectId; the table found for that name gives the model interface type.
            var tableName = dbAdapter.Model.GetTableDbNameByEntityName(componentToLoad.IsRoot ? componentToLoad.Name : componentToLoad.PropertyInfo.ObjectId);
            var modelType = dbAdapter.Model.GetTableInterfaceByName(tableName);

            _logger.LogDebug(
                "Имя таблицы: {tableName}; Тип модели: {modelType}.",
                tableName, modelType?.FullName);
            // The model type is known only at run time, so the private generic method is closed
            // over it; the argument array must follow LoadEntitiesAsync's parameter order exactly.
            var method = GetType()
                .GetMethod(nameof(LoadEntitiesAsync), BindingFlags.Instance | BindingFlags.NonPublic)!
                .MakeGenericMethod(modelType!);

            var task = (Task<List<IKeyedEntity>>)method
                .Invoke(this, [dbAdapter.Db, filter, user, componentToLoad, middlewareContextConfig, cancellationToken])!;

            // LoadEntitiesAsync is async, so its exceptions are carried by the task and come out
            // here as thrown, not wrapped by Invoke.
            var result = await task;

            _logger.LogInformation(
                "Запрос для загрузки сущностей по модели {modelName} исполнен.",
                componentToLoad.Name);

            return result;
        }

        /// <summary>
        /// Returns an empty list when the filtered query has no rows or the middleware key read
        /// returns no keys; otherwise returns the root entities with every navigation path loaded.
        /// </summary>
        private async Task<List<IKeyedEntity>> LoadEntitiesAsync<TKeyedEntity>(
            IDbContext dbContext,
            ModelsFilter filter,
            ClaimsPrincipal user,
            DataTreeComponent componentToLoad,
            MiddlewareCtxConfigBase? middlewareContextConfig = null,
            CancellationToken cancellationToken = default)
            where TKeyedEntity : class, IKeyedEntity
        {
            // Looked up with the same root-or-ObjectId choice as LoadAsync, so the model info and
            // TKeyedEntity come from the same name.
            var componentToLoadModelInfo =
                _requisitesManager
                .GetModelInfo(
                    componentToLoad.IsRoot
                        ? componentToLoad.Name
                        : componentToLoad.PropertyInfo.ObjectId);
            var query = BuildQuery<TKeyedEntity>(
                dbContext,
                filter,
                componentToLoad,
                componentToLoadModelInfo);

            // Without a middleware config the only pre-check is an existence test, so an empty
            // selection costs one query and skips all include queries.
            if (middlewareContextConfig is null)
            {
                if (!await query.AnyAsync(cancellationToken))
                {
                    return [];
                }
            }
            else
            {
                // The query context is created for the calling user's id and configured from the
                // supplied config before any key is read.
                var ctx = await _middlewareContextFactory
                    .CreateQueryContextAsync<TKeyedEntity>(
                        user.GetUserIdRegular(),
                        cancellationToken: cancellationToken);

                await _middlewareContextAdapter.ConfigureMiddlewareContextAsync(
                    ctx,
                    middlewareContextConfig,
                    cancellationToken);

                // The property flagged IsId names the key column used with EF.Property<long> both
                // in the key read and in the narrowing filter.
                var primaryKeyName = componentToLoadModelInfo.Properties
                    .SingleOrDefault(p => p.IsId == true)!.Id;
                // Only the keys are projected, boxed as object, and read with the service provider
                // and the configured context; the keys this returns decide which rows remain.
                var ids = await query.ToListAsync(_ => _
                    .Select(pp => (object)EF.Property<long>(pp, primaryKeyName)), _serviceProvider, ctx);
                // Each boxed long is printed and parsed back into a KeyRecord<long>; the sequence
                // is lazy, so each later use enumerates it again.
                var keyRecords = ids.Select(i => new Storage
                    .EntityFrameworkCore
                    .TvpOperations
                    .KeyRecord<long>(long.Parse(i.ToString()!)));

                // A filter other than IdCollectionFilter counts as asking for zero ids, so any
                // non-empty key read narrows the query.
                var objectIds = (filter as IdCollectionFilter)?.ObjectIds ?? [];

                // Example: the filter asks for 5 ids and the read returns 3, so the query is
                // restricted to those 3 by joining a table-valued key set on Item1; with 5 of 5
                // the query is left as built.
                if (keyRecords.Count() != objectIds.Count)
                {
                    var queryable = dbContext.AsQueryable(keyRecords);

                    query = query
                        .Where(e => queryable
                        .Any(q => q.Item1 == EF.Property<long>(e, primaryKeyName)));
                }

                if (!keyRecords.NullableAny())
                {
                    return [];
                }
            }
            var navigationPaths = componentToLoad.Accept(new NavigationPathsVisitor(),
                new NavigationPathsVisitorState(true, false)).ResultList;

            // With no branches to load, one untracked query of the root rows is the whole result.
            if (!navigationPaths.Any())
            {
                return (await query
                    .AsNoTracking()
                    .ToListAsync(cancellationToken))
                    .Cast<IKeyedEntity>()
                    .ToList();
            }

            var nodeLists = new List<List<IKeyedEntity>>();

            var entityType = dbContext.Model.FindEntityType(typeof(TKeyedEntity))!;

            foreach (var navigationPath in navigationPaths)
            {
                // Each path becomes its own query over the same root rows: its include pieces are
                // applied in turn, identity resolution makes a back reference point at the already
                // loaded parent, and split queries load each collection separately.
                var ns = await SplitAtStepsBack(entityType, navigationPath)
                    .Aggregate(query, (q, includePath) => q.Include(includePath))
                    .AsNoTrackingWithIdentityResolution()
                    .AsSplitQuery()
                    .ToListAsync(cancellationToken);

                nodeLists.Add(ns.Cast<IKeyedEntity>().ToList());
            }

            // The first path's list is the base; each later list only donates the branch named by
            // its full dotted path, consumed one segment per level while merging.
            var result = nodeLists[0];

            for (var n = 1; n < nodeLists.Count; n++)
            {
                var path = new Queue<string>(navigationPaths[n].Split("."));

                Merge(result, nodeLists[n], path);
            }

            return result;
        }

        /// <summary>
        /// Finds the context's public property named by the model's PluralName, checks that it can
        /// serve as IQueryable of the model type, and hands it to the selector provider picked for
        /// the filter.
        /// </summary>
        private IQueryable<TKeyedEntity> BuildQuery<TKeyedEntity>(IDbContext dbContext,
            ModelsFilter filter,
            DataTreeComponent componentToLoad,
            Requisites.Models.Model componentToLoadModelInfo)
            where TKeyedEntity : class, IKeyedEntity
        {
            _logger.LogDebug("Построение основного запроса загрузки выборки сущностей {modelType}...",
                componentToLoad.Name);

            var dbSetPropInfo = dbContext.GetType()
                .GetProperty(
                    componentToLoadModelInfo.PluralName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);

            if (dbSetPropInfo is null)
            {
                throw new InvalidOperationException(string.Format(Errors.DataContextDbSetForModelNotFound,
                    componentToLoadModelInfo.Id));
            }

            if (!dbSetPropInfo.PropertyType.IsAssignableTo(typeof(IQueryable<TKeyedEntity>)))
            {
                throw new InvalidOperationException(string.Format(Errors.DataContextDbSetForModelIsNotQueryable,
                    componentToLoadModelInfo.Id));
            }

            var rootDbSet = (IQueryable<TKeyedEntity>)dbSetPropInfo.GetValue(dbContext)!;
            var query = _querySelectorFactory.GetProvider(filter)
                .ApplyFilterToRootQuery(dbContext, filter, rootDbSet, componentToLoadModelInfo);

            return query;
        }

        /// <summary>
        /// Splits a navigation path at each step back to the parent: a reference that is the inverse of
        /// the collection before it (Lines.Order) leads to the record the collection belongs to, which EF
        /// fills by identity resolution and refuses to include. The path goes on from that record, so
        /// "Lines.Order.Customer" gives "Lines" and "Customer".
        /// </summary>
        private static List<string> SplitAtStepsBack(IEntityType entityType, string navigationPath)
        {
            // includePaths collects finished Include strings; chain holds the navigations walked
            // from the current starting record.
            var includePaths = new List<string>();
            var chain = new List<INavigation>();

            foreach (var name in navigationPath.Split('.'))
            {
                // After a step back the chain is shorter, so the next name is resolved on the
                // record the removed collection started from, or on the root type when the chain
                // is empty.
                var navigation = (chain.Count == 0 ? entityType : chain[^1].TargetEntityType).FindNavigation(name)!;

                // Example: A.B.Lines.Order.X emits A.B.Lines when Order is the inverse of Lines,
                // drops Lines, resolves X on B's target, and ends by emitting A.B.X.
                if (chain.Count > 0 && !navigation.IsCollection && chain[^1].Inverse == navigation)
                {
                    includePaths.Add(string.Join(".", chain.Select(n => n.Name)));
                    chain.RemoveAt(chain.Count - 1);
                }
                else
                {
                    chain.Add(navigation);
                }
            }

            // A path that ends on a step back leaves an empty chain and adds nothing more.
            if (chain.Count > 0)
            {
                includePaths.Add(string.Join(".", chain.Select(n => n.Name)));
            }

            return includePaths;
        }

        /// <summary>
        /// Matches each element of main with the secondary element whose KeyValues are equal, then
        /// merges the next path segment into it; when NullableAny rejects main there is nothing to
        /// merge.
        /// </summary>
        private void Merge(List<IKeyedEntity> main, List<IKeyedEntity> secondary, Queue<string> path)
        {
            if (main.NullableAny() is false)
            {
                return;
            }

            var mergeField = path.Dequeue();

            for (var i = 0; i < main.Count; i++)
            {
                var mainElement = main[i];
                // Key values are compared in order; no match gives null, and more than one match
                // makes SingleOrDefault throw.
                var secondaryElement = secondary.SingleOrDefault(
                    s => s.KeyValues.SequenceEqual(mainElement.KeyValues));

                // Each element gets its own copy of the remaining segments, because the
                // element-level merge dequeues from the queue it is given.
                Merge(mainElement, secondaryElement, mergeField, new Queue<string>(path));
            }
        }

        /// <summary>
        /// Keeps main's value at mergeField when it is an entity or a usable list, otherwise takes
        /// secondary's value, and goes deeper only below a value main kept.
        /// </summary>
        private void Merge(IKeyedEntity main, IKeyedEntity secondary, string mergeField, Queue<string> path)
        {
            var firstAnchor = main[mergeField];
            var secondAnchor = secondary[mergeField];

            // True means the value has nothing to offer: null, not enumerable, or a list that
            // NullableAny rejects.
            var firstEnumerable = ToListOfKeyedEntity(firstAnchor, out var firstList);
            var secondEnumerable = ToListOfKeyedEntity(secondAnchor, out var secondList);

            // When neither side has anything, the field is left as it is.
            if (firstEnumerable && secondEnumerable)
            {
                return;
            }

            firstAnchor = !firstEnumerable
                ? firstAnchor //Если он не коллекция, значит лежит образец
                : secondAnchor; //Иначе лежит пусто

            main[mergeField] = firstAnchor;

            // Example: main holds an empty list and secondary a list of 3 lines, so main takes
            // secondary's list with its whole branch and no deeper merge is needed; an exhausted
            // path also ends here.
            if (firstEnumerable || path.Count == 0)
            {
                return;
            }

            // A single entity goes on with the same queue, since only one chain follows it.
            if (firstAnchor is IKeyedEntity firstKeyedEntity)
            {
                Merge(firstKeyedEntity, (IKeyedEntity)secondAnchor, path.Dequeue(), path);
            }
            else if (firstAnchor is IEnumerable)
            {
                // firstList holds the same instances as main's collection, so merging into them
                // updates main in place.
                Merge(firstList!, secondList!, path);
            }
        }

        /// <summary>
        /// Gives false with casted null for a single entity, false with casted set for a list
        /// NullableAny accepts, and true with casted null for anything else.
        /// </summary>
        internal static bool ToListOfKeyedEntity(object? value, out List<IKeyedEntity>? casted)
        {
            casted = default;

            if (value is null)
            {
                return true;
            }

            if (value is IKeyedEntity)
            {
                return false;
            }

            // Elements are cast to IKeyedEntity while the list is built, so an element of another
            // type makes Cast throw.
            casted = value as IEnumerable is IEnumerable enumerable
                ? enumerable.Cast<IKeyedEntity>().ToList()
                : default;

            casted = casted.NullableAny() ? casted : default;

            return casted is null;
        }
    }
}
