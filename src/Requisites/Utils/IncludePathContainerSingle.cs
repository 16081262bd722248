/*
 * Turns include path trees into dotted navigation paths for one model type, using the type name
 * itself as the prefix. GetNavigationPaths answers only for that exact type and returns null for
 * any other; Clone copies ModelType and passes the include nodes through MixedClone.
 */
using System;
using System.Linq;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;

namespace Briraria.Platform.PrintService.Requisites.Utils
{
    public class IncludePathContainerSingle : IncludePathContainerBase
    {
        public string ModelType { get; init; }

        public IncludePathContainerSingle(string modelType, params string[] navigationPaths) : base(navigationPaths)
        {
            ModelType = modelType ?? throw new ArgumentNullException(nameof(modelType));
        }

        public IncludePathContainerSingle(string modelType, params IncludePathNode[] includePaths) : base(includePaths)
        {
            ModelType = modelType ?? throw new ArgumentNullException(nameof(modelType));
        }

        private IncludePathContainerSingle()
        {
        }

        /// <inheritdoc/>
        public override string[] GetNavigationPaths(string targetModelType, DataTreeComponent source)
        {
            ArgumentNullException.ThrowIfNull(targetModelType);
            // The match uses ordinal, case-sensitive string equality, so "order" does not match
            // "Order".
            if (targetModelType != ModelType)
                return null;
        
            // Example: ModelType "Order" and nodes "Lines" and "Customer.Name" give "Order.Lines"
            // and "Order.Customer.Name".
            return IncludePaths.SelectMany(ip => ip.GetNavigationPaths().Select(np => ModelType + "." + np)).ToArray();
        }

        /// <inheritdoc/>
        public override object Clone() =>
            new IncludePathContainerSingle
            {
                ModelType = ModelType,
                IncludePaths = IncludePaths.MixedClone()?.ToArray()
            };
    }
}
