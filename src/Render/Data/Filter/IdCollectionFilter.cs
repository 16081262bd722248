/*
 * Orders keyed entities by the index of their one long key in ObjectIds, via a private comparer;
 * the key lookup requires exactly one long key value per entity.
 */
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.Storage;

namespace Briraria.Platform.PrintService.Render.Data.Filter;

public class IdCollectionFilter : ModelsFilter
{
    public List<long> ObjectIds { get; set; }

    public override IEnumerable<IKeyedEntity> OrderByFilter(IEnumerable<IKeyedEntity> entities)
    {
        if (entities == null)
        {
            return null;
        }

        // Unlisted keys get index -1 and sort first: ids [7,3] with entity keys 3,7,9 give the
        // order 9,7,3.
        return entities.OrderBy(m => m, new IdsComparer(ObjectIds));
    }

    public override string ToString()
    {
        return string.Join(",", ObjectIds);
    }

    private class IdsComparer : IComparer<IKeyedEntity>
    {
        private readonly List<long> _ids;

        public IdsComparer(List<long> ids)
        {
            _ids = ids;
        }

        public int Compare(IKeyedEntity x, IKeyedEntity y)
        {
            var i = Id(x);
            var j = Id(y);

            return i.CompareTo(j);
        }

        private int Id(IKeyedEntity entity)
        {
            return _ids.FindIndex(id => entity.KeyValues.OfType<long>().Single() == id);
        }
    }
}
