/*
 * Handles the "data-variables" meta tag by declaring the deserialized variables as template
 * variables in the document structure.
 */
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites.Models;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta;

public class DataVariablesMetaTagParserPart : IMetaTagParserPart
{
    public const string MetaIdValue = "data-variables";
    public string MetaId => MetaIdValue;

    public Task ParseAsync(HtmlTag tag, IDocumentParseContext context, CancellationToken cancellationToken = default)
    {
        var variables = BrirariaMetaTagParser.ParseValue<Variable[]>(tag);
        // A null or empty array declares nothing.
        if (variables.NullableAny())
        {
            context.Structure.DeclareTemplateVariables(variables);
        }

        return Task.CompletedTask;
    }
}
