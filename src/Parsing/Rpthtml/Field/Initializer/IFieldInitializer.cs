/*
 * Builds the call string for a field and invokes it asynchronously under its invocation key, for
 * single values or keyed-entity collections. It also reads a field value from the template data
 * model.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.Storage;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Initializer
{
   public interface IFieldInitializer
   {
      string InvokationKey { get; }

      /// <summary>
      /// The field pointer types this initializer applies to, given as runtime Type objects.
      /// </summary>
      System.Type[] TargetFieldPointerTypes { get; }


      string BuildCall (IDocumentParseContext context, IFieldPointer field, bool awaitSupportive, params IParseVariable[] locals);

      Task<object> InvokeAsync (TemplateDataModel model, object fieldValue, int tagOrder, params object[] args);

      Task<List<IKeyedEntity>> InvokeCollectionAsync (TemplateDataModel model, object fieldValue, int tagOrder, params object[] args);

      Task<object> GetFieldValueAsync (IFieldPointer field, TemplateDataModel model, params IParseVariable[] locals);
   }
}
