/*
 * Collects keyed entities into the state's result list when the state's selector accepts the
 * data-tree field the state was built for. The visitor adds each visited entity only after that
 * check passes and hands the same state back, so one state can be threaded through many visits.
 */
using System;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Utils;
using Briraria.Platform.Storage;

namespace Briraria.Platform.PrintService.Render.Data.Model
{
    public class EntityInstancesCollectingState : KeyedEntityVisitorListState<IKeyedEntity>
    {
        public Func<DataTreeComponent, bool> Selector { get; init; }

        public EntityInstancesCollectingState(DataTreeComponent field, Func<DataTreeComponent, bool> selector)
            : base(field)
        {
            // A null selector throws here, so Visit can call the selector without checking it.
            Selector = selector ?? throw new ArgumentNullException(nameof(selector));
        }
    }

    public class EntityInstancesCollectingVisitor : IVisitor<IKeyedEntity, EntityInstancesCollectingState>
    {
        public EntityInstancesCollectingState Visit(IKeyedEntity obj, EntityInstancesCollectingState state)
        {
            // The selector is applied to the state's field, not to obj, so its answer does not
            // depend on which entity is visited; a null state is returned unchanged.
            if (state == null || !state.Selector(state.Field))
            {
                return state;
            }

            state.Result.Add(obj);
            return state;
        }
    }

}
