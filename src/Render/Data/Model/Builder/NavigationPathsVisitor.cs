/*
 * Gathers dotted navigation paths for data-tree nodes that end a chain of navigation components.
 * Each visit checks the node and its visitation chain, then, when the node has no navigation
 * children, appends a path built from the chain's names to the shared ResultList.
 */
using System.Linq;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Utils;

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

public class NavigationPathsVisitor :
    IVisitor<DataTreeComponent, NavigationPathsVisitorState>
{
    internal static bool IsNavDTC(DataTreeComponent dtc) =>
        (dtc.IsRoot || (dtc.PropertyInfo?.IsNavigation ?? false)) && !dtc.IsVirtual;

    public NavigationPathsVisitorState Visit(DataTreeComponent dtc, NavigationPathsVisitorState state)
    {
        if (!state.CurrentVisitationTree.Any() || !IsNavDTC(dtc))
        {
            return state;
        }

        // With SourceMustBeNavigation false, the first chain element, the source, is exempt from
        // the navigation check.
        var children = state.SourceMustBeNavigation
            ? state.CurrentVisitationTree
            : state.CurrentVisitationTree.Skip(1);

        if (children.Any(c => !IsNavDTC(c)))
        {
            return state;
        }

        if (dtc.ChildComponents.All(c => !IsNavDTC(c)))
        {
            var sourceId = state.CurrentVisitationTree[0].IsRoot
                ? state.CurrentVisitationTree[0].Name
                : state.CurrentVisitationTree[0].PropertyInfo.ObjectId;
            // Example: chain [root Order, Customer] visiting Address gives Customer.Address, or
            // Order.Customer.Address when SourceIncludedInPath is set.
            var path = string.Join(".", state.CurrentVisitationTree
                .Skip(1) // If SourceId is of type objectId, skipping the first time since it is the object name
                .Concat(new[] { dtc })
                .Select(i => i.Name));
            if (state.SourceIncludedInPath)
            {
                path = sourceId + "." + path;
            }

            state.ResultList.Add(path);
        }

        return state;
    }
}
