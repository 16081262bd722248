/*
 * Stores a tree of navigation names and flattens it into dotted paths. The constructor splits a
 * dotted path into a chain of single-name nodes. GetNavigationPaths walks the tree depth first and
 * gives one full path per leaf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Extensions;

namespace Briraria.Platform.PrintService.Requisites.Utils
{
    public class IncludePathNode : ICloneable
    {
        public string NavigationName { get; init; }

        public IncludePathNode[] Nested { get; init; }

        public IncludePathNode(string navigationPath, params IncludePathNode[] nested)
        {
            if (string.IsNullOrWhiteSpace(navigationPath))
                throw new ArgumentNullException(nameof(navigationPath));
            
            // Example: "A.B.C" with nested n becomes A, then B, then C with n below it; the last
            // part takes the given children, and the loop wraps the middle parts from right to
            // left. An empty part, as in "A..B" or "A.", goes through the constructor again and
            // throws.
            if (navigationPath.Contains('.'))
            {
                var parts = navigationPath.Split('.');
                NavigationName = parts[0];
                var end = new IncludePathNode(parts[^1], nested);
                for (int i = parts.Length - 2; i > 0; i--)
                {
                    end = new IncludePathNode(parts[i], end);
                }
                Nested = new[] { end };
            }
            else
            {
                NavigationName = navigationPath;
                Nested = nested;
            }
        }
        
        private IncludePathNode()
        {
        }
        
        public string[] GetNavigationPaths()
        {
            var collection = new List<string>();
            CollectNavigationPaths(collection, null);
            return collection.ToArray();
        }
        
        private void CollectNavigationPaths(List<string> collection, string prePath)
        {
            string fullPath = prePath == null ? NavigationName : prePath + "." + NavigationName;

            // A node with children adds paths only through them, while a leaf adds its own full
            // path. Example: A with children B and C gives "A.B" and "A.C".
            if (Nested.NullableAny())
            {
                foreach (var nestedPath in Nested!)
                {
                    nestedPath.CollectNavigationPaths(collection, fullPath);
                }
            }
            else
            {
                collection.Add(fullPath);
            }
        }

        /// <inheritdoc/>
        public object Clone() =>
            new IncludePathNode
            {
                NavigationName = NavigationName,
                Nested = Nested.MixedClone()?.ToArray()
            };
    }
}
