/*
 * Reloads the entities of one polymorphic data-tree field. It walks from the root entities down
 * the component's parent path to reach the owners of the field, then gathers the distinct single
 * long keys of the entities they reference. It loads all of them in one call through
 * IKeyedEntityLoader with an id-collection filter. Each owner then receives the loaded objects in
 * its own original order: a typed list for array fields, or the first match for scalar fields.
 */
using System.Collections;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.Storage;
using Microsoft.Extensions.Logging;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

/// <summary>
/// Догружает объекты полиморфного поля загрузчиком <see cref="IKeyedEntityLoader"/>: объекты, на которые
/// ссылаются владельцы поля, загружаются по их идентификаторам (<see cref="IdCollectionFilter"/>) вместе со своими
/// навигациями из шаблона и задаются владельцам вместо прежних значений.
/// </summary>
public class DefaultPolymorphComponentHandler : IPolymorphComponentHandler
{
    private readonly IKeyedEntityLoader _entityLoader;
    private readonly ILogger<DefaultPolymorphComponentHandler> _logger;

    public DefaultPolymorphComponentHandler(IKeyedEntityLoader entityLoader, ILogger<DefaultPolymorphComponentHandler> logger)
    {
        _entityLoader = entityLoader ?? throw new ArgumentNullException(nameof(entityLoader));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task LoadAndSetAsync(ITargetDbAdapter dbAdapter,
        IDocumentParseContext parseContext,
        List<IKeyedEntity> rootEntities,
        DataTreeComponent polymorphToLoad,
        MiddlewareCtxConfigBase? middlewareContextConfig = null,
        CancellationToken cancellationToken = default)
    {
        // rootEntities is not checked here; a null list is treated as empty below.
        ArgumentNullException.ThrowIfNull(dbAdapter, nameof(dbAdapter));
        ArgumentNullException.ThrowIfNull(parseContext, nameof(parseContext));
        ArgumentNullException.ThrowIfNull(polymorphToLoad, nameof(polymorphToLoad));

        // Владельцы поля: спуск от корневых объектов по пути до родителя полиморфного блока.
        var owners = rootEntities ?? [];
        // For example, if GetParents returns [B, A, Root], reversing gives Root, A, B, and
        // skipping the first leaves A and then B. Owners become the entities found under A, then
        // those found under B.
        foreach (var step in (polymorphToLoad.GetParents() ?? []).AsEnumerable().Reverse().Skip(1))
        {
            // Null values and non-entity values drop out through AsEntities.
            owners = owners.SelectMany(o => AsEntities(o[step.Name])).ToList();
        }

        var current = owners.Select(o => (Owner: o, Items: AsEntities(o[polymorphToLoad.Name]))).ToList();
        // Each key must consist of exactly one long, otherwise Single throws. For example,
        // references to 5, 7 and 5 give ids [5, 7], so a shared object is loaded once.
        var ids = current.SelectMany(c => c.Items).Select(e => e.KeyValues.OfType<long>().Single()).Distinct().ToList();
        // With no references there is no load, and the owners keep their values.
        if (ids.Count == 0)
        {
            return;
        }

        _logger.LogDebug("Загрузка полиморфного поля {path}: {count} объектов.", polymorphToLoad.GetStringTree(), ids.Count);

        // The load runs for the parse context's user principal and receives the component, so the
        // component's template navigations come back too.
        var loaded = await _entityLoader.LoadAsync(
            dbAdapter,
            new IdCollectionFilter { ObjectIds = ids },
            parseContext.User.Principal,
            polymorphToLoad,
            middlewareContextConfig,
            cancellationToken);

        // Matching compares full key sequences with a linear search through loaded for each item.
        foreach (var (owner, items) in current)
        {
            // Объекты, недоступные после загрузки, у владельца не остаются; порядок владельца сохраняется.
            var values = items
                .Select(i => loaded.FirstOrDefault(l => l.KeyValues.SequenceEqual(i.KeyValues)))
                .Where(l => l is not null)
                .Cast<IKeyedEntity>()
                .ToList();
            // An item that was not loaded leaves a scalar field set to null.
            owner[polymorphToLoad.Name] = polymorphToLoad.IsArray
                ? ToCollection(owner, polymorphToLoad.Name, values)
                : values.FirstOrDefault();
        }
    }

    /// <summary>
    /// A single entity becomes a one-item list, and any non-string enumerable keeps only its
    /// entities. Null or any other value gives an empty list.
    /// </summary>
    private static List<IKeyedEntity> AsEntities(object? value) => value switch
    {
        IKeyedEntity entity => [entity],
        IEnumerable enumerable and not string => enumerable.OfType<IKeyedEntity>().ToList(),
        _ => []
    };

    /// <summary>
    /// Коллекция для свойства навигации владельца: список с типом элементов этого свойства.
    /// </summary>
    private static IList ToCollection(IKeyedEntity owner, string propertyName, List<IKeyedEntity> values)
    {
        // A property typed List<X> yields a List<X>. A missing or non-generic property falls back
        // to List<IKeyedEntity>.
        var propertyType = owner.GetType().GetProperty(propertyName)?.PropertyType;
        var elementType = propertyType is { IsGenericType: true }
            ? propertyType.GetGenericArguments()[0]
            : typeof(IKeyedEntity);
        // Values added to a typed list must be of its element type, or IList.Add throws.
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType))!;
        foreach (var value in values)
        {
            list.Add(value);
        }

        return list;
    }
}
