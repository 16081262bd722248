/*
 * Handles the "data-expressions" meta tag. It deserializes an array of expression containers from
 * the tag value and registers each one in the context by its Id. Validation runs separately
 * through Validate, which checks every expression held in the context at that time against the
 * field call and requisites managers.
 */
using System.Text.Json.Nodes;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites;
using Microsoft.CodeAnalysis;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta;

public class DataExpressionsMetaTagParserPart : IMetaTagParserPart, IMetaValidationLogicPart
{
    public const string MetaIdValue = "data-expressions";
    public string MetaId => MetaIdValue;

    private readonly IFieldCallManager _callManager;
    private readonly IRequisitesManager _requisitesManager;

    public DataExpressionsMetaTagParserPart(
        IFieldCallManager callManager,
        IRequisitesManager requisitesManager)
    {
        _callManager = callManager ?? throw new ArgumentNullException(nameof(callManager));
        _requisitesManager = requisitesManager ?? throw new ArgumentNullException(nameof(requisitesManager));
    }

    public Task ParseAsync(HtmlTag tag, IDocumentParseContext context, CancellationToken cancellationToken = default)
    {
        var expressions = BrirariaMetaTagParser.ParseValue<ExpressionContainer[]>(tag);
        // A null or empty array leaves the context's expression collection untouched, and does not
        // even create it.
        if (expressions.NullableAny() == false)
        {
            return Task.CompletedTask;
        }

        // Created lazily, so several data-expressions tags add to one shared collection.
        context.Expressions ??= new();
        foreach (var expForBinding in expressions)
        {
            context.Expressions.Add(expForBinding.Id, expForBinding);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Works on the context alone, so it covers expressions from every tag parsed before it is
    /// called, not just one tag.
    /// </summary>
    public void Validate(IDocumentParseContext context)
    {
        if (context.Expressions.NullableAny() == false)
        {
            return;
        }

        foreach (var expForBinding in context.Expressions.Values)
        {
            expForBinding.Value.Validate(
                callManager: _callManager,
                requisitesManager: _requisitesManager,
                parseContext: context);
        }
    }
}
