/*
 * Record of one tag in the document structure. It holds name, id, order, depth, opened or closing
 * state, links to parent and paired tags, block type, and the scopes, variables and fields tied to
 * it.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using System;
using System.Collections.Generic;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure
{
   public interface ITagParseInfo: IEquatable<ITagParseInfo>
   {
      string TagName { get; }

      string TagId { get; }
      
      /// <summary>
      /// HasPlainText and OutputAttributes are the only settable members; all others are read-only
      /// here.
      /// </summary>
      bool HasPlainText { get; set; }

      int Order { get; }

      int Depth { get; }

      bool IsOpened { get; }

      bool IsClosing { get; }

      ITagParseInfo Parent { get; }

      ITagParseInfo Pair { get; }

      DocumentBlockType? BlockType { get; }

      IScopeInfo Scope { get; }
      
      IReadOnlyList<IScopeInfo> DeclaredScopes { get; }

      IReadOnlyList<IParseVariable> DeclaredVariables { get; }
      
      IReadOnlyList<IFieldPointer> DeclaredFields { get; }

      IReadOnlyList<IParseVariable> VisibleVariables { get; }

      bool IsVariableVisible(string key);

      Dictionary<string, object> OutputAttributes { get; set; }
   }
}
