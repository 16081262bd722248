/*
 * A scope in the parse tree. It has a depth, order, type, parent scope and source tag, and lists
 * the variables it declares and those visible in it. Variables can be looked up by name through
 * the indexer or checked with IsDeclared and IsVisible.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using System;
using System.Collections.Generic;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope
{
   public interface IScopeInfo : IEquatable<IScopeInfo>
   {
      IParseVariable this[string index] { get; }

      int Depth { get; }

      int Order { get; }

      ScopeType Type { get; }

      IScopeInfo Parent { get; }
      
      ITagParseInfo Source { get; }

      IReadOnlyList<IParseVariable> Declared { get; }

      IReadOnlyList<IParseVariable> Visible { get; }

      bool IsDeclared(string key);

      bool IsVisible(string key);
   }
}
