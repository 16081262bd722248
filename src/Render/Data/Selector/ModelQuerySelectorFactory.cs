/*
 * Picks the query selector registered for a filter's exact runtime type from the injected set. The
 * constructor rejects two selectors that claim the same filter type. That guarantees the
 * SingleOrDefault lookup finds at most one.
 */
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data.Filter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.PrintService.Render.Data.Selector;

public class ModelQuerySelectorFactory
  : IModelQuerySelectorFactory
{
  private readonly IEnumerable<IModelQuerySelector> _querySelectors;

  public ModelQuerySelectorFactory(IEnumerable<IModelQuerySelector> querySelectors)
  {
    _querySelectors = querySelectors;
    // Duplicate filter types would make the later SingleOrDefault throw, so they are refused at
    // construction.
    if (_querySelectors
      .GroupBy(p => p.SupportedModelsFilterType)
      .Any(p => p.Count() > 1))
    {
      throw new InvalidOperationException(Errors.OneQuerySelectorPerModelsFilter);
    }
  }

  public bool TryGetProvider(ModelsFilter filter, out IModelQuerySelector querySelector)
  {
    if (filter == null)
    {
      throw new ArgumentNullException(nameof(filter));
    }

    // An exact type match, so a filter subclass finds no selector unless one is registered for
    // that subclass.
    querySelector = _querySelectors
      .SingleOrDefault(p => p.SupportedModelsFilterType == filter.GetType());

    return querySelector != null;
  }

  public IModelQuerySelector GetProvider(ModelsFilter filter)
  {
    // A null filter throws ArgumentNullException from TryGetProvider before the missing-selector
    // message is reached.
    _ = TryGetProvider(filter, out var querySelector);
    return querySelector ?? throw new InvalidOperationException(
      string.Format(Errors.HasNoMatchQuerySelector, filter.GetType())
    );
  }
}
