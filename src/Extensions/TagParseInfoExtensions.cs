/*
 * Classifies parsed template tags as conditions, plain iterators or table iterators, using their
 * declared scopes and output flag attributes. It also walks the document structure, either to
 * check a tag's body for plain text or to collect the iterator items of the enclosing scopes. Both
 * walks depend on the structure's current Position and the Order and Pair of tags.
 */
using System.Linq;

using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using System.Collections.Generic;
using System;

namespace Briraria.Platform.PrintService.Extensions;

public static class TagParseInfoExtensions
{
    public static bool IsCondition(this ITagParseInfo tpf) => tpf.DeclaredScopes?.Any(s => s.Type == ScopeType.Condition) == true;
    /// <summary>
    /// A tag declaring an iterator or root-entity scope is a plain iterator only without either
    /// table-iteration flag; IsTableIterator requires a flag, so at most one of the two holds.
    /// </summary>
    public static bool IsIterator(this ITagParseInfo tpf)
    {
        return (tpf.DeclaredScopes?.Any(s => s.Type is ScopeType.Iterator or ScopeType.RootEntity) == true) && 
               (tpf.OutputAttributes?.ContainsKey("IsTableIterationFlag") != true) && 
               (tpf.OutputAttributes?.ContainsKey("IsRootTableIterationFlag") != true);
    }
    public static bool IsTableIterator(this ITagParseInfo tpf)
    {
        return (tpf.DeclaredScopes?.Any(s => s.Type is ScopeType.Iterator or ScopeType.RootEntity) == true) && 
               ((tpf.OutputAttributes?.ContainsKey("IsTableIterationFlag") == true) ||
                (tpf.OutputAttributes?.ContainsKey("IsRootTableIterationFlag") == true));
    }
    public static bool ScopeHasPlainText(this ITagParseInfo tpf, IDocumentStructure structure)
    {
        var result = false;
        
        // Walks the tags strictly between this tag and its pair; a nested condition or iterator
        // passes its closing order to set so its body is not examined, and trm stops the walk at
        // the first plain text found.
        structure.Iterate((_, cur, set, trm) =>
        {
            if (cur.IsCondition() || cur.IsIterator() || cur.IsTableIterator())
            {
                set(cur.Pair.Order);
                return;
            }
            if (!cur.HasPlainText)
                return;
            
            result = true;
            trm();
        }, tpf.Order + 1, tpf.Pair.Order - 1);
        
        return result;
    }
    public static List<IParseVariableArrayItem> GetParentIteratorItems(this ITagParseInfo tpf, IDocumentStructure structure)
    {
        var result = new List<IParseVariableArrayItem>();
        // Each search starts from structure.Position; moving Position to the found iterator tag
        // makes the next search find the next outer iterator, until none is left.
        while (structure.FindParentScopeBy(new[] { ScopeType.RootEntity, ScopeType.Iterator }, true)?.Source is { } iteratorTag)
        {
            if (iteratorTag.DeclaredScopes.Any())
            {
                foreach (var scope in iteratorTag.DeclaredScopes.Where(s => s.Type is ScopeType.Iterator or ScopeType.RootEntity).Reverse())
                {
                    // Inserting at index 0 over reversed scopes keeps outer iterators first;
                    // Single requires exactly one array item per scope whose Source is this tag.
                    result.Insert(0, scope.Declared.OfType<IParseVariableArrayItem>().Single(v => v.Source.Equals(iteratorTag)));
                    structure.Position = iteratorTag.Order;
                }
            }
        }

        // The search moved Position, so it is reset to this tag.
        structure.Position = tpf.Order;

        return result;
    }
}
