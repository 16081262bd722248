/*
 * Holds the replacement map for StringReplaceVisitor; leaving it null makes ApplyReplacements fall
 * back to its default whitespace map.
 */
using System.Collections.Generic;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Utils;

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

public class StringReplaceVisitorState : KeyedEntityVisitorStateBase
{
    public Dictionary<string, string> Replacements { get; init; }

    public StringReplaceVisitorState(DataTreeComponent field, Dictionary<string, string> replacementStr = null) : base(field)
    {
        Replacements = replacementStr;
    }
}
