/*
 * An include-path container that applies only under a given parent object type. Navigation paths
 * are produced only when the source node has a real, non-virtual parent whose property ObjectId
 * equals TargetParentObjectId. In that case each include node's paths are re-rooted under the
 * parent's dotted tree path, and any other source gets null. Cloning goes through a private
 * parameterless constructor that skips the base class's non-empty check.
 */
using System;
using System.Linq;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;

namespace Briraria.Platform.PrintService.Requisites.Utils;

public class IncludePathContainerAdopted : IncludePathContainerBase
{
    public string TargetParentObjectId { get; init; }
    
    public IncludePathContainerAdopted(string targetParentObjectId, params string[] navigationPaths) : base(navigationPaths)
    {
        TargetParentObjectId = targetParentObjectId ?? throw new ArgumentNullException(nameof(targetParentObjectId));
    }

    public IncludePathContainerAdopted(string targetParentObjectId, params IncludePathNode[] includePaths) : base(includePaths)
    {
        TargetParentObjectId = targetParentObjectId ?? throw new ArgumentNullException(nameof(targetParentObjectId));
    }
    
    /// <summary>
    /// Used only by Clone, which fills the init properties directly.
    /// </summary>
    private IncludePathContainerAdopted() {}
    
    public override string[] GetNavigationPaths(string targetModelType, DataTreeComponent source)
    {
        ArgumentNullException.ThrowIfNull(targetModelType);
        ArgumentNullException.ThrowIfNull(source);

        // The ObjectId comparison is exact and case-sensitive, and a parent without PropertyInfo
        // never matches.
        if (source.Parent == null || source.Parent.IsVirtual || source.Parent.PropertyInfo?.ObjectId != TargetParentObjectId)
            return null;

        var prefix = source.Parent.GetStringTree(".");

        // Example: a parent tree string "Order.Customer" and a node path "Address" give
        // "Order.Customer.Address".
        return IncludePaths.SelectMany(ip => ip.GetNavigationPaths().Select(np => prefix + "." + np)).ToArray();
    }

    public override object Clone() =>
        new IncludePathContainerAdopted {
            TargetParentObjectId = TargetParentObjectId,
            IncludePaths = IncludePaths.MixedClone()?.ToArray()
        };
}
