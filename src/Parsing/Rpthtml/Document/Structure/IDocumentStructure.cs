/*
 * Models a parsed document as an indexed, enumerable list of tag records with a movable cursor
 * made of Position and Current. Tags are appended as opened, closed or closing entries, and their
 * pairs can be looked up by name. Scopes are declared by type and searched among parent scopes.
 * Parse variables of several kinds are declared from field pointers and resolved by name,
 * optionally from a given position.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites.Models;
using System;
using System.Collections.Generic;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure
{
   public interface IDocumentStructure : ICloneable, IEnumerable<ITagParseInfo>
   {
      ITagParseInfo this[int index] { get; }

      int Count { get; }

      /// <summary>
      /// Position is settable, so callers can move the cursor backward or forward.
      /// </summary>
      int Position { get; set; }

      ITagParseInfo Current { get; }

      IReadOnlyList<Variable> Variables { get; }

      /// <summary>
      /// Only opened and closing entries accept a block type; a closed entry takes just a name and
      /// id.
      /// </summary>
      ITagParseInfo AddOpened (string name, string id = null, DocumentBlockType? blockType = null);

      ITagParseInfo AddClosed (string name, string id = null);

      ITagParseInfo AddClosing (string name, string id = null, DocumentBlockType? blockType = null);

      ITagParseInfo FindPair (string name);

      /// <summary>
      /// Try form of FindPair: returns whether a pair was found and passes it out through the out
      /// parameter.
      /// </summary>
      bool TryFindPair (string name, out ITagParseInfo pair);

      DocumentBlockType? GetCurrentBlockType();

      void DeclareScope (ScopeType type);

      /// <summary>
      /// By default, scopes declared by the current tag are skipped; pass false to include them.
      /// </summary>
      IScopeInfo FindParentScopeBy (ScopeType type, bool excludeScopesOfCurrent = true);

      IScopeInfo FindParentScopeBy (ScopeType[] types, bool excludeScopesOfCurrent = true);

      IScopeInfo FindParentScopeMatching (Func<IScopeInfo, bool> predicate, bool excludeScopesOfCurrent = true);

      IParseVariableValue DeclareValue (IFieldPointer field, string name = null, bool asLocal = false);

      IParseVariableArray DeclareArray (IFieldPointer field, string name = null, bool asLocal = false);

      IParseVariableTabledArray DeclareTabledArray (IFieldPointer field, string name = null, bool asLocal = false);

      IParseVariableArrayItem DeclareArrayItem (IFieldPointer field, string name = null, bool asLocal = false);

      /// <summary>
      /// The constraint limits cloning to reference types implementing IParseVariable, and the
      /// result keeps the source's static type.
      /// </summary>
      TParseVariable CloneAsLocal<TParseVariable> (TParseVariable source) where TParseVariable : class, IParseVariable;

      IParseVariable FindParseVariable (string name, int? fromPosition = null);

      TParseVariable FindParseVariable<TParseVariable> (string name, int? fromPosition = null) where TParseVariable : class, IParseVariable;

      IScopeInfo FindParseVariableScope (string name, int? fromPosition = null);

      void DeclareTemplateVariables (params Variable[] variables);

      void Reset ();
   }
}
