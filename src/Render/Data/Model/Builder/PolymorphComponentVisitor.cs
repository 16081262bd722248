/*
 * Collects each non-root data-tree component whose property is polymorphic into the state's result
 * list.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Utils;

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

public class PolymorphComponentVisitor : IVisitor<DataTreeComponent, DTCVisitorStateList<DataTreeComponent>>
{
    public DTCVisitorStateList<DataTreeComponent> Visit(DataTreeComponent dtc, DTCVisitorStateList<DataTreeComponent> state)
    {
        // Root is checked first, so its PropertyInfo is never read.
        if (dtc.IsRoot || !dtc.PropertyInfo.IsPolymorph)
        {
            return state;
        }

        state.ResultList.Add(dtc);

        return state;
    }
}
