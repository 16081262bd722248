/*
 * Replaces substrings in entity string values: ApplyReplacements matches all keys of a map in one
 * regex pass, and Visit applies it to each non-virtual String child of the state's field, writing
 * results back into the entity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.PrintService.Utils;
using Briraria.Platform.Storage;

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

public class StringReplaceVisitor : IVisitor<IKeyedEntity, StringReplaceVisitorState>
{
    /// <summary>
    /// Tabs map to a four-space tag; both forms of non-breaking space map to a one-space tag.
    /// </summary>
    private static Dictionary<string, string> defaultReplacements = new Dictionary<string, string>
    {
        { "\t", DocumentParser.GetSpacesTag(4) },
        { "&nbsp;", DocumentParser.GetSpacesTag(1) },
        { "\u00A0", DocumentParser.GetSpacesTag(1) },
    };

    public static string ApplyReplacements(string input, Dictionary<string, string> replacements = null)
    {
        replacements ??= defaultReplacements;

        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        // Escaped keys match literally, and a single scan means inserted text is never rescanned:
        // "a\tb" becomes a, the four-space tag, then b.
        var pattern = string.Join("|", replacements.Keys.Select(Regex.Escape));
        var regex = new Regex(pattern);

        return regex.Replace(input, match => replacements[match.Value]);
    }

    public StringReplaceVisitorState Visit(IKeyedEntity obj, StringReplaceVisitorState state)
    {
        if (state is null || obj is null)
        {
            return state;
        }

        foreach (var cc in state.Field.ChildComponents
                     .Where(cc => cc.Type == PropertyType.String && !cc.IsVirtual))
        {
            obj[cc.Name] = ApplyReplacements((string)obj[cc.Name], state.Replacements);
        }

        return state;
    }
}
