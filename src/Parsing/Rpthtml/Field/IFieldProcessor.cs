/*
 * A pluggable field processor. It can modify a field found in a tag, supply model property info,
 * and decide whether it handles a call in a given context. It can also add to the call string and,
 * when invokable, be invoked under its key for a single value or a collection.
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
   public interface IFieldProcessor
   {
      bool Invokable { get; }

      string InvokationKey { get; }



      void ModifyField (HtmlTag tag, IDocumentParseContext context, IFieldPointer field);

      /// <summary>
      /// Returns the ModelProperty directly; unlike the usual Try pattern, there is no bool result.
      /// </summary>
      ModelProperty TryGetFieldInfo (IFieldPointer field);

      bool ProcessesCall (IDocumentParseContext context, IFieldPointer field, FieldCallContext type, params IParseVariable[] locals);

      /// <summary>
      /// callString is passed by ref, so the processor edits the caller's string in place and the
      /// caller sees each change.
      /// </summary>
      void BuildCall (IDocumentParseContext context, IFieldPointer field, bool awaitSupportive, ref string callString, params IParseVariable[] locals);

      Task<object> InvokeAsync (TemplateDataModel model, object fieldValue, int tagOrder, params object[] args);

      Task<List<IKeyedEntity>> InvokeCollectionAsync (TemplateDataModel model, object collection, int tagOrder, params object[] args);
   }
}
