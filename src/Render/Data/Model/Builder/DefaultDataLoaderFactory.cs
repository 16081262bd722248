/*
 * Splits the injected data loaders into mandatory ones, returned for every tree, and optional ones
 * keyed by id. For a given data tree, GetLoaders returns the mandatory loaders plus the optional
 * ones that its virtual components require, sorted by Order. The constructor rejects optional
 * loaders with a null, empty or shared id, so the id lookup in GetLoaders is unambiguous.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

public class DefaultDataLoaderFactory : IDataLoaderFactory
{
    private readonly IReadOnlyList<IDataLoader> _mandatory;
        
    private readonly IReadOnlyDictionary<Guid, IDataLoader> _optional;

    public DefaultDataLoaderFactory(IEnumerable<IDataLoader> dataLoaders = null)
    {
        // With no loaders, both fields stay null and GetLoaders returns null.
        if (!dataLoaders.NullableAny())
            return;
            
        // Mandatory loaders run in ascending Order, those without an id ahead of those with one
        // at the same Order; GetLoaders reorders them with the optional ones by Order.
        _mandatory = dataLoaders.Where(l => l.IsMandatory).OrderBy(l => l.Order).ThenBy(l => l.Id.HasValue).ToList();
            
        var conditional = dataLoaders
            .Where(l => !l.IsMandatory)
            .ToArray();
            
        var wrongOptional = conditional
            .Where(l => l.Id == null || l.Id == Guid.Empty)
            .ToArray();

        if (wrongOptional.Length > 0)
        {
            var wrongOptionalTypes = string.Join("; ", wrongOptional.Select(l => l.GetType().FullName));
            throw new InvalidOperationException(
                string.Format(Errors.NonMandatoryDataLoaderWithoutId, wrongOptionalTypes));
        }

        // Every loader in a group that shares an id is listed by type name in the error.
        var duplicatedOptional = conditional
            .GroupBy(l => l.Id)
            .Where(g => g.Count() > 1)
            .ToArray();
        if (duplicatedOptional.Any())
        {
            var duplicatedOptionalTypes = string.Join(
                "; ",
                duplicatedOptional.SelectMany(g => g.ToArray()).Select(l => l.GetType().FullName));
                
            throw new InvalidOperationException(
                string.Format(
                    Errors.DuplicatedNonMandatoryDataLoaderIds,
                    duplicatedOptionalTypes));
        }

        // The checks above leave only distinct, non-empty ids, so ToDictionary meets no duplicate
        // key.
        _optional = conditional.ToDictionary(l => l.Id!.Value, l => l);
    }

    public IDataLoader[] GetLoaders(DataTreeComponent dataTree)
    {
        ArgumentNullException.ThrowIfNull(dataTree, nameof(dataTree));

        // Null means no loaders are registered, and callers check for it with NullableAny before
        // iterating.
        if (!_mandatory.NullableAny() && !_optional.NullableAny())
            return null;

        if (!_optional.NullableAny())
            return _mandatory!.ToArray();
        
        var rootDtc = dataTree.GetRootComponent();
        if (rootDtc.ChildComponents.Count == 0)
            return _mandatory!.ToArray();

        var requiredIds = rootDtc
            .Accept(new DataLoaderIdsVisitor(), new DTCVisitorStateList<Guid>())
            .ResultList;
        
        if (!requiredIds.Any())
            return _mandatory!.ToArray();

        // A required id counts as found if an optional loader or a mandatory loader has it; any
        // other id fails the whole call.
        var missedIds = requiredIds
            .Where(i => !_optional.ContainsKey(i) && !_mandatory.Any(m => m.Id == i))
            .ToArray();

        if (missedIds.Any())
            throw new InvalidOperationException(
                string.Format(Errors.DataLoaderWithIdsNotFound, string.Join(", ", missedIds)));

        var required = _optional.Values
            .Where(v => requiredIds.Contains(v.Id!.Value))
            .ToArray();

        // OrderBy is stable, so at equal Order the mandatory loaders stay ahead and keep their
        // constructor order; for example, mandatory A (Order 1) and B (Order 5) with optional C
        // (Order 3) give A, C, B.
        var result = !required.Any()
            ? _mandatory
            : _mandatory!.Concat(required);

        return result.OrderBy(l => l.Order).ToArray();
    }
}
