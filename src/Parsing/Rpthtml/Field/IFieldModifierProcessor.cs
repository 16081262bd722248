/*
 * Handles field modifiers: CanProcess checks a field at a given order, and ProcessAsync turns a
 * field value into a new value using the template data model.
 */
using Briraria.Platform.PrintService.Render.Data.Model;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field
{
   public interface IFieldModifierProcessor
   {
      bool CanProcess (IFieldPointer field, int order);

      Task<object> ProcessAsync (object fieldValue, IFieldPointer field, int order, TemplateDataModel tdm, CancellationToken cancellationToken = default);
   }
}
