/*
 * Base for objects that hold include-path nodes and map a data-tree source to navigation paths.
 * The public constructors require at least one path or node. Derived types decide how paths are
 * produced and cloned.
 */
using System;
using System.Linq;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;

namespace Briraria.Platform.PrintService.Requisites.Utils;

public abstract class IncludePathContainerBase : ICloneable
{
    public IncludePathNode[] IncludePaths { get; init; }

    public IncludePathContainerBase(params string[] navigationPaths)
    {
        // An empty array is rejected with the same exception as null.
        if (!navigationPaths.NullableAny())
            throw new ArgumentNullException(nameof(navigationPaths));
        
        // Each string becomes an IncludePathNode with an empty second argument.
        IncludePaths = navigationPaths.Select(np => new IncludePathNode(np, [])).ToArray();
    }

    public IncludePathContainerBase(params IncludePathNode[] includePaths)
    {
        if (!includePaths.NullableAny())
            throw new ArgumentNullException(nameof(includePaths));

        // The given array is stored as is, with no copy.
        IncludePaths = includePaths;
    }

    /// <summary>
    /// Lets derived types build an instance without the non-empty check, as cloning does.
    /// </summary>
    protected IncludePathContainerBase() {}

    public abstract string[] GetNavigationPaths(string targetModelType, DataTreeComponent source);
    public abstract object Clone();
}
