/*
 * A method part of field processing, named by MethodName, that is also a modifier processor.
 * Besides CanProcess and ProcessAsync, it edits the call string for a field at a given order and
 * supplies model property info. When invokable, it runs on a single value or a collection.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.Storage;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method
{
   public interface IMethodFieldProcessorPart : IFieldModifierProcessor
   {
      string MethodName { get; }

      bool Invokable { get; }



      /// <summary>
      /// Unlike the field processor's BuildCall, this one also takes the order. callString is
      /// passed by ref, so edits land in the caller's string.
      /// </summary>
      void BuildCall (IDocumentParseContext context, IFieldPointer field, int order, bool awaitSupportive, ref string callString, params IParseVariable[] locals);

      ModelProperty TryGetFieldInfo (IFieldPointer field);

      Task<object> InvokeAsync (TemplateDataModel model, object fieldValue, int tagOrder, params object[] args);

      Task<List<IKeyedEntity>> InvokeCollectionAsync (TemplateDataModel model, object fieldValue, int tagOrder, params object[] args);
   }
}
