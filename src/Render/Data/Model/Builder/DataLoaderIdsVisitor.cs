/*
 * Collects the distinct data loader ids that virtual components of a data tree require, for
 * DefaultDataLoaderFactory to choose which optional loaders to run.
 */
using System;
using System.Linq;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Utils;

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

public class DataLoaderIdsVisitor : IVisitor<DataTreeComponent, DTCVisitorStateList<Guid>>
{
    public DTCVisitorStateList<Guid> Visit(DataTreeComponent dtc, DTCVisitorStateList<Guid> state)
    {
        // A component adds nothing if it is not virtual or names no loader, and the Contains check
        // keeps each id only once.
        if (dtc.IsVirtual &&
            dtc.PropertyInfo is ModelVirtualProperty virtualProperty &&
            virtualProperty.RequiredDataLoaderId != null &&
            !state.ResultList.Contains(virtualProperty.RequiredDataLoaderId.Value))
        {
            state.ResultList.Add(virtualProperty.RequiredDataLoaderId.Value);
        }

        return state;
    }
}
