#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Converting;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Template.Page;
using Briraria.Platform.PrintService.Template.Provider;
using Briraria.Platform.PrintService.User;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document
{
    public class DocumentParseContext : IDocumentParseContext, ICloneable
    {
        #region Controller/Print Service params (init once)
        /// <summary>
        /// File format the resulting document indended to be (e.g. pdf, xlsx)
        /// </summary>
        public string TargetFormat { get; set; }

        /// <summary>
        /// Converter instance to convert rpthtml to desired format
        /// </summary>
        public IConverter TargetConverter { get; set; }
        #endregion
        
        #region User Params
        /// <summary>
        /// Current user params for MVC compatible part of the print service
        /// </summary>
        public PrintServiceUser User { get; set; }
        #endregion

        #region Request params (Init once)
        /// <summary>
        /// Model to parse (Initial model for nested)
        /// </summary>
        public BindModelData RootModel { get; set; }

        /// <summary>
        /// Print page parameters
        /// </summary>
        public PageParameters PageParameters { get; set; }

        /// <summary>
        /// Print template to process
        /// </summary>
        public IPrintTemplate Template { get; set; }
        #endregion

        #region Document process structure (Init for all levels of nested)

        /// <summary>
        /// Document render structure
        /// </summary>
        public IDocumentStructure Structure { get; set; } = new DocumentStructure();
        #endregion

        #region Expressions (Static for all levels of nested)

        public Dictionary<string, ExpressionContainer> Expressions { get; set; } = new();
        #endregion

        #region Controller params
        public Dictionary<string, object> ViewData { get; set; } = new();
        #endregion

        /// <summary>
        /// A new dictionary is built on each read and is null when the structure holds no
        /// variables. ToDictionary throws if two variables share a name.
        /// </summary>
        public Dictionary<string, Variable>? Variables =>
            Structure.Variables?.NullableAny() == true
                ? Structure.Variables.ToDictionary(v => v.Name, v => v)
                : null;

        /// <summary>
        /// Only the document structure is reset; the expressions, view data and request parameters
        /// stay in place.
        /// </summary>
        public void Reset()
        {
            Structure.Reset();
        }

        /// <summary>
        /// TargetFormat, TargetConverter and User are not set on the copy, so they come out null
        /// and must be assigned again before use.
        /// </summary>
        public object Clone()
        {
            // Every cloned reference is null-checked except Expressions and ViewData, which must
            // not be null when Clone is called.
            return new DocumentParseContext
            {
                RootModel = (BindModelData)RootModel?.Clone(),
                PageParameters = (PageParameters)PageParameters?.Clone(),
                Template = (IPrintTemplate)Template?.Clone(),
                Structure = (IDocumentStructure)Structure?.Clone(),
                Expressions = Expressions.MixedClone(),
                ViewData = ViewData.MixedClone()
            };
        }
    }
}
