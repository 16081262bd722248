/*
 * A formatter part that lists the property types it is the default for and exposes its custom
 * formatter descriptor. It asynchronously formats a field value, given the data model, the tag's
 * order and the raw argument text.
 */
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter
{
   public interface IFieldFormatterPart
   {
      IReadOnlyList<PropertyType> DefaultForTypes { get; }

      CustomFormatter Descriptor { get; }

      Task<object> InvokeAsync (TemplateDataModel model, object fieldValue, int tagOrder, string argsRaw);
   }
}
