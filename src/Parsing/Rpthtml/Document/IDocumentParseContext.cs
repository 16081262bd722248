/*
 * Mutable state shared by one document parse. It holds the user, template, target format and
 * converter, root model, page parameters, tag structure, named expressions, variables and view
 * data.
 */
using Briraria.Platform.PrintService.Converting;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Template.Page;
using Briraria.Platform.PrintService.Template.Provider;
using Briraria.Platform.PrintService.User;
using System;
using System.Collections.Generic;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document
{
   /// <summary>
   /// ICloneable's Clone returns object, so callers must cast the copy back to this interface.
   /// </summary>
   public interface IDocumentParseContext: ICloneable
   {
      PrintServiceUser User { get; set; }

      IPrintTemplate Template { get; set; }

      string TargetFormat { get; set; }

      IConverter TargetConverter { get; set; }

      BindModelData RootModel { get; set; }

      PageParameters PageParameters { get; set; }

      IDocumentStructure Structure { get; set; }

      Dictionary<string, ExpressionContainer> Expressions { get; set; }

      /// <summary>
      /// Variables has no setter, so callers cannot replace the dictionary through this interface,
      /// but they can still change its entries.
      /// </summary>
      Dictionary<string, Variable> Variables { get; }

      Dictionary<string, object> ViewData { get; set; }

      void Reset ();
   }
}
