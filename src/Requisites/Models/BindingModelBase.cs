/*
 * Base for models with an id; Visible and Order are nullable so RequisitesMerger can tell unset
 * from set and fill gaps, and each subclass supplies Clone.
 */
using System;

namespace Briraria.Platform.PrintService.Requisites.Models
{
    public abstract class BindingModelBase : ICloneable
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public bool? Visible { get; set; }

        public long? Order { get; set; }

        public abstract object Clone();

        public BindingModelBase()
        {
        }
        
        public BindingModelBase(string id)
        {
            Id = id;
        }
    }
}
