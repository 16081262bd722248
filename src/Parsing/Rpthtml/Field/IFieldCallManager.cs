/*
 * Central access point for field calls. It builds the call string for a field inside a tag for a
 * chosen call context, and returns a field's model property info. It invokes handlers by key for
 * single values or keyed-entity collections, and reads a field's value from a template data model
 * using local variables.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.Storage;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field
{
   public interface IFieldCallManager
   {
      string BuildCall (HtmlTag tag, IDocumentParseContext context, IFieldPointer field, FieldCallContext type, bool awaitSupportive, params IParseVariable[] locals);

      ModelProperty GetFieldInfo (IFieldPointer field);

      Task<object> InvokeAsync (string key, TemplateDataModel model, object fieldValue, int tagOrder, params object[] args);

      Task<List<IKeyedEntity>> InvokeCollectionAsync (string key, TemplateDataModel model, object collection, int tagOrder, params object[] args);

      Task<object> GetFieldValueAsync (IFieldPointer field, TemplateDataModel model, params IParseVariable[] locals);
   }
}
