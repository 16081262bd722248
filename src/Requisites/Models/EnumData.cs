/*
 * An enum definition whose Clone copies the inherited fields one by one and passes Values through
 * MixedClone; RequisitesMerger fills a null Values from a secondary enum as a whole.
 */
using System.Linq;
using Briraria.Platform.PrintService.Extensions;

namespace Briraria.Platform.PrintService.Requisites.Models
{
    public class EnumData : BindingModelBase
    {
        public EnumValue[] Values { get; set; }

        public EnumData()
        {
        }

        public EnumData(string id) : base(id)
        {
        }

        public override object Clone() =>
            new EnumData
            {
                Id = Id,
                Title = Title,
                Description = Description,
                Visible = Visible,
                Order = Order,
                Values = Values.MixedClone()?.ToArray()
            };
    }
}
