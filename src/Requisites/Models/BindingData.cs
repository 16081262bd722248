/*
 * Groups the arrays of models, folders, enums, custom formatters and templates that
 * RequisitesMerger combines, and copies them with Clone. Clone copies Models, Enums and
 * CustomFormatters element by element, shares the Folders and Templates arrays with the original,
 * and gives null for any of the three collections NullableAny rejects.
 */
using Briraria.Platform.PrintService.Extensions;
using System;
using System.Linq;

namespace Briraria.Platform.PrintService.Requisites.Models
{
    public class BindingData : ICloneable
    {
        public Model[] Models { get; set; }

        public RequisiteFolder[] Folders { get; set; }

        public EnumData[] Enums { get; set; }

        public CustomFormatter[] CustomFormatters { get; set; }
        
        public object[] Templates { get; set; }

        /// <summary>
        /// Passes this instance to the getter and turns a null array into an empty one, so callers
        /// can enumerate the result without a null check.
        /// </summary>
        public TType[] GetPropValue<TType>(Func<BindingData, TType[]> getter) =>
            getter(this) ?? Array.Empty<TType>();

        /// <inheritdoc/>
        public object Clone() =>
            new BindingData
            {
                Models = Models.NullableAny() ? Models.Select(m => (Model)m.Clone()).ToArray() : null,
                Folders = Folders,
                Enums = Enums.NullableAny() ? Enums.Select(e => (EnumData)e.Clone()).ToArray() : null,
                CustomFormatters = CustomFormatters.NullableAny()
                    ? CustomFormatters.Select(cf => (CustomFormatter)cf.Clone()).ToArray()
                    : null,
                Templates = Templates
            };
    }
}
