/*
 * Narrows entities of a named model to a set of numeric ids taken from an IdCollectionFilter.
 * BuildQuery and AnyAsync look rows up through the storage context's FindCollection.
 * ApplyFilterToRootQuery instead narrows an existing query by matching it against the ids sent as
 * a table-valued collection. It compares them with the model's single key property.
 */
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations.Extensions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Render.Data.Selector;

public class IdsCollectionQuerySelector
  : IModelQuerySelector
{
  private readonly IDbContext _dataContext;

  public Type SupportedModelsFilterType => typeof(IdCollectionFilter);

  public IdsCollectionQuerySelector(ITargetDbAdapter dbAdapter)
  {
    // The context is taken from the adapter once and reused for every query built by this
    // instance.
    _dataContext = dbAdapter.Db ?? throw new ArgumentNullException(nameof(dbAdapter));
  }

  public IQueryable<IKeyedEntity> BuildQuery(string modelName, ModelsFilter filter)
  {
    // Compares exact runtime types, so a subclass of IdCollectionFilter is rejected here.
    if (filter.GetType() != SupportedModelsFilterType)
    {
      throw new InvalidOperationException(
        string.Format(
          Errors.MismatchModelFilterType,
          filter.GetType(),
          typeof(IdCollectionFilter)
        )
      );
    }

    return _dataContext.FindCollection(
      modelName,
      GetIdsFromFilter(filter)
    );
  }

  public Task<bool> AnyAsync(string modelName, ModelsFilter filter)
  {
    // There is no type check here. A filter of another type fails in the cast inside
    // GetIdsFromFilter.
    var queryable = _dataContext.FindCollection(
      modelName,
      GetIdsFromFilter(filter)
    );

    return queryable.AnyAsync();
  }

  private static long[] GetIdsFromFilter(ModelsFilter filter)
  {
    var idFilter = (IdCollectionFilter)filter;
    // Materialises the ids into an array. An empty filter gives an empty array.
    return idFilter.ObjectIds.ToArray();
  }

  #region Реализация IModelSelectQueryFilter<ModelsFilter>

  public IQueryable<TKeyedEntity> ApplyFilterToRootQuery<TKeyedEntity>(IDbContext db, ModelsFilter filter, IQueryable<TKeyedEntity> toModify, Requisites.Models.Model rootModelInfo)
    where TKeyedEntity : class, IKeyedEntity
  {
    ArgumentNullException.ThrowIfNull(filter, nameof(filter));
    ArgumentNullException.ThrowIfNull(toModify, nameof(toModify));
    ArgumentNullException.ThrowIfNull(rootModelInfo, nameof(rootModelInfo));

    if (filter is not IdCollectionFilter idCollectionFilter)
    {
      throw new InvalidOperationException(string.Format(Errors.MismatchModelFilterType, filter.GetType().Name, nameof(IdCollectionFilter)));
    }

    // Only single-key models are supported. A model with no key property passes this check, but
    // then Single below throws.
    if (rootModelInfo.Properties.Where(p => p.IsId == true).Count() > 1)
    {
      throw new InvalidOperationException(string.Format(Errors.IdCollectionFilterCanBuildQueryOnlyOnOneKeyEntity, rootModelInfo.Id));
    }

    // Each id becomes a KeyRecord<long> row whose Item1 holds the id, queryable alongside the
    // entity table.
    var tempIdsCollection = db.AsQueryable(idCollectionFilter.ObjectIds.Select(i => new KeyRecord<long>(i)));
    // EF.Property reads the key by this name, so the filter works for any entity type without a
    // typed key accessor.
    var primaryKeyName = rootModelInfo.Properties.Single(p => p.IsId == true).Id;

    // Строим запрос
    var modifiedQuery = toModify
      .Where(e => tempIdsCollection.Any(q => q.Item1 == EF.Property<long>(e, primaryKeyName)));

    // The Any turns into a semi-join. With ids [5, 7, 7], rows whose key is 5 or 7 are kept once
    // each, and duplicate ids add no rows.
    return modifiedQuery;
  }

  #endregion   Реализация IModelSelectQueryFilter<ModelsFilter>
}
