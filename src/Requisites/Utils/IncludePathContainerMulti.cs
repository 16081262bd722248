/*
 * Turns include path trees into dotted navigation paths for several model types, each with its own
 * prefix. GetNavigationPaths looks up the target type's prefix and puts it before every leaf path
 * of every include node. Clone rebuilds the container through the private constructor, because the
 * properties are init-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;

namespace Briraria.Platform.PrintService.Requisites.Utils
{
    public class IncludePathContainerMulti : IncludePathContainerBase
    {
        public Dictionary<string, string> PathPrefixesByModelType { get; init; }

        public IncludePathContainerMulti(Dictionary<string, string> pathPrefixesByModelType, params string[] navigationPaths) : base(navigationPaths)
        {
            PathPrefixesByModelType = pathPrefixesByModelType ?? throw new ArgumentNullException(nameof(pathPrefixesByModelType));
        }

        public IncludePathContainerMulti(Dictionary<string, string> pathPrefixesByModelType, params IncludePathNode[] includePaths) : base(includePaths)
        {
            PathPrefixesByModelType = pathPrefixesByModelType ?? throw new ArgumentNullException(nameof(pathPrefixesByModelType));
        }

        /// <summary>
        /// Used only by Clone, which sets the init-only properties through an object initializer.
        /// </summary>
        private IncludePathContainerMulti()
        {
        }

        /// <inheritdoc/>
        public override string[] GetNavigationPaths(string targetModelType, DataTreeComponent source)
        {
            ArgumentNullException.ThrowIfNull(targetModelType);
            // A type with no entry in the map returns null, not an empty array.
            if (!PathPrefixesByModelType.TryGetValue(targetModelType, out string prefix))
                return null;
        
            // Example: prefix "Doc" for the target type and a node built from "Lines.Product" give
            // "Doc.Lines.Product".
            return IncludePaths.SelectMany(ip => ip.GetNavigationPaths().Select(np => prefix + "." + np)).ToArray();
        }

        /// <inheritdoc/>
        public override object Clone() =>
            new IncludePathContainerMulti
            {
                PathPrefixesByModelType = PathPrefixesByModelType.ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                IncludePaths = IncludePaths.MixedClone()?.ToArray()
            };
    }
}
