/*
 * Base class for tag parsers that copy a template tag to an output stream and inject generated
 * output around it. ParseAsync rejects tags the subclass cannot handle, records the tag in the
 * document structure, and only then hands over to the subclass's ApplyInnerLogicAsync.
 * ApplyBindTagLogicAsync writes the tag source between four injection stages: BeforeTag,
 * BeforeContent, AfterContent and AfterTag. It draws the injected output from two places:
 * extenders supplied per parser type, and results of the attribute parsers. For an opened tag,
 * AfterContent and AfterTag attribute results are stored on the structure node and run when the
 * paired closing tag is processed.
 */
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag;

public abstract class TagParserBase : IExactTagParser
{
    /// <summary>
    /// These two keys name the entries in a node's OutputAttributes that hold deferred attribute
    /// results, from the opening tag until its closing tag.
    /// </summary>
    protected const string AfterContentParsedAttributesKey = "AfterContentParsedAttributesKey";
    protected const string AfterTagParsedAttributesKey = "AfterTagParsedAttributesKey";
    /// <summary>
    /// Null when the factory supplies no extenders for this parser type; ApplyExtendersAsync treats
    /// that as nothing to inject.
    /// </summary>
    protected IReadOnlyList<ITagParserExtender> Extenders;
    /// <summary>
    /// Null when no attribute parsers were given; RunAttributeParsersAsync then returns null.
    /// </summary>
    protected IReadOnlyList<IAttributeParser> AttributeParsers;

    public TagParserBase(ITagParserExtendersFactory tagParserExtendersFactory, IEnumerable<IAttributeParser>? attributeParsers = null)
    {
        // Extenders are looked up by the runtime subclass type, so each concrete parser gets its
        // own set.
        var extenders = tagParserExtendersFactory.TryGetExtenders(GetType());
        // Sorting by Position here fixes the order within each injection stage, because the later
        // Where filter keeps this order.
        Extenders = extenders.NullableAny() ? extenders.OrderBy(p => p.Position).ToList() : null;
        AttributeParsers = attributeParsers?.ToList();
    }

    public virtual Type LinkedParser => null;

    public virtual ActivationType? LinkActivation => null;

    public virtual bool MandatoryLink => false;

    /// <summary>
    /// When set, this name is recorded in the structure instead of the tag's own name.
    /// </summary>
    public virtual string TagNameReplacer => null;

    public virtual DocumentBlockType? BlockType => null;

    /// <summary>
    /// By default the context is ignored and only the tag itself decides.
    /// </summary>
    public virtual bool CanParse(HtmlTag tag, IDocumentParseContext context)
    {
        return CanParse(tag);
    }

    public virtual void AddTagToContext(IDocumentParseContext context, HtmlTag tag)
    {
        // The id attribute becomes the binding key of the recorded entry; without an id the key
        // stays at its default.
        tag.Attributes.TryGetValue("id",out string bindingKey);
        // An opened tag and a closing tag are recorded with the block type. Any other tag is
        // recorded as closed with no block type.
        if (tag.IsOpened)
        {
            context.Structure.AddOpened(this.TagNameReplacer ?? tag.Name, bindingKey, this.BlockType);
        }
        else if (tag.IsClosing)
        {
            context.Structure.AddClosing(this.TagNameReplacer ?? tag.Name, bindingKey, this.BlockType);
        }
        else
        {
            context.Structure.AddClosed(this.TagNameReplacer ?? tag.Name, bindingKey);
        }
        // The id is removed once recorded.
        tag.TryRemoveAttribute("id");
    }

    public virtual async Task ParseAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination,
        DocumentParserCallback callback = null, CancellationToken cancellationToken = default)
    {
        if (!CanParse(tag))
        {
            throw new InvalidOperationException(string.Format(Errors.TagParserCantParseTag, this.GetType().Name, tag.Name));
        }

        // The tag is recorded before the inner logic runs, so the inner logic sees it in
        // context.Structure.
        AddTagToContext(context, tag);
        await ApplyInnerLogicAsync(tag, context, tagReader, destination, callback, cancellationToken);
    }

    public abstract bool CanParse(HtmlTag tag);

    /// <summary>
    /// Writes a tag with its injections in stage order. Opened tags defer their AfterContent and
    /// AfterTag attribute output to the closing tag. Closed tags run all stages at once.
    /// </summary>
    protected async Task ApplyBindTagLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination,
        DocumentParserCallback callback = null, CancellationToken cancellationToken = default)
    {
        async Task WriteSourceAsync()
        {
            // A non-writable tag still gets all its injections; only its own source text is left
            // out.
            if (!tag.IsNonWritable)
            {
                await destination.WriteAsync(tag.SourceString.ToReadOnlyMemoryBytes(), cancellationToken);
            }
        }

        ITagParseInfo current = context.Structure.Current;

        // A closing tag runs no attribute parsers of its own. A null list makes
        // ApplyParsedAttributesAsync fall back to the results stored by the opening tag. Here
        // attribute output comes before extender output at each stage, the reverse of the opening
        // path.
        if (tag.IsClosing)
        {
            await ApplyParsedAttributesAsync(tag, context, destination, null, InjectionOrder.AfterContent, cancellationToken);
            await ApplyExtendersAsync(context, destination, InjectionOrder.AfterContent, cancellationToken);
            await WriteSourceAsync();
            await ApplyParsedAttributesAsync(tag, context, destination, null, InjectionOrder.AfterTag, cancellationToken);
            await ApplyExtendersAsync(context, destination, InjectionOrder.AfterTag, cancellationToken);
            return;
        }

        var parsedAttributes = await this.RunAttributeParsersAsync(tag, context, tagReader, callback, cancellationToken);
        // The first result flagged exclusive replaces everything else. No extenders run and the
        // tag source is not written, and a null Execute writes nothing at all.
        var execAndTerminateParser = parsedAttributes?.FirstOrDefault(pa => pa.ExecuteExclusiveAndTerminate);
        if (execAndTerminateParser != null)
        {
            if (execAndTerminateParser.Execute != null)
            {
                await execAndTerminateParser.Execute(tag, context, destination, cancellationToken);
            }
            return;
        }

        await this.ApplyExtendersAsync(context, destination, InjectionOrder.BeforeTag, cancellationToken);
        await ApplyParsedAttributesAsync(tag, context, destination, parsedAttributes, InjectionOrder.BeforeTag, cancellationToken);
        await WriteSourceAsync();
        await ApplyExtendersAsync(context, destination, InjectionOrder.BeforeContent, cancellationToken);
        await ApplyParsedAttributesAsync(tag, context, destination, parsedAttributes, InjectionOrder.BeforeContent, cancellationToken);
        // For an opened tag, the AfterContent and AfterTag calls only store the results for the
        // closing tag, and those stages' extenders are left to the closing tag as well.
        if (current.IsOpened)
        {
            await ApplyParsedAttributesAsync(tag, context, destination, parsedAttributes, InjectionOrder.AfterContent, cancellationToken);
            await ApplyParsedAttributesAsync(tag, context, destination, parsedAttributes, InjectionOrder.AfterTag, cancellationToken);
        }
        else
        {
            // A tag that is not opened has no closing tag to wait for, so both late stages run
            // immediately.
            await ApplyExtendersAsync(context, destination, InjectionOrder.AfterContent, cancellationToken);
            await ApplyParsedAttributesAsync(tag, context, destination, parsedAttributes, InjectionOrder.AfterContent, cancellationToken);
            await ApplyExtendersAsync(context, destination, InjectionOrder.AfterTag, cancellationToken);
            await ApplyParsedAttributesAsync(tag, context, destination, parsedAttributes, InjectionOrder.AfterTag, cancellationToken);
        }
    }

    /// <summary>
    /// Returns null when no parser claims the tag. Otherwise it returns a list, possibly empty,
    /// with each parser's results appended in registration order.
    /// </summary>
    protected virtual async Task<List<IParsedAttribute>> RunAttributeParsersAsync(HtmlTag tag,
        IDocumentParseContext context, HtmlTagReader tagReader, DocumentParserCallback callback = null,
        CancellationToken cancellationToken = default)
    {
        var parsersCollection = this.AttributeParsers?.Where(p => p.CanParse(tag)).ToArray();
        if (!parsersCollection.NullableAny())
        {
            return null;
        }

        var result = new List<IParsedAttribute>();
        foreach (var attributeParser in parsersCollection)
        {
            var parsedAttributes = await attributeParser.ParseAsync(tag, context, tagReader, callback, cancellationToken);
            if (parsedAttributes.NullableAny())
            {
                result.AddRange(parsedAttributes);
            }
        }
        return result;
    }

    protected virtual async Task ApplyParsedAttributesAsync(HtmlTag tag, IDocumentParseContext context,
        Stream destination, List<IParsedAttribute> parsedAttributes, InjectionOrder order,
        CancellationToken cancellationToken = default)
    {
        // Results are filtered to this stage and ordered by Position; OrderBy keeps registration
        // order among equal positions.
        var attributesCollection = parsedAttributes?
            .Where(p => p.InjectionOrder == order)
            .OrderBy(el => el.Position)
            .ToArray();

        var scopeTagParseInfo = context.Structure.Current;
        // On a closing tag, the passed list is ignored and the results stored on the paired node
        // are used instead. They are removed so they run only once; if none were stored, nothing
        // happens.
        if (tag.IsClosing)
        {
            var tagParseInfo = scopeTagParseInfo.Pair;
            string key = order == InjectionOrder.AfterContent ?
                AfterContentParsedAttributesKey :
                AfterTagParsedAttributesKey;

            if (tagParseInfo.OutputAttributes == null ||
                !tagParseInfo.OutputAttributes.TryGetValue(key, out object value))
            {
                return;
            }
            attributesCollection = (IParsedAttribute[])value;
            tagParseInfo.OutputAttributes.Remove(key);
        }
        else if (!attributesCollection.NullableAny())
        {
            return;
        }

        // At most one result per stage may be OnlyFirst and at most one OnlyLast. For example, two
        // OnlyLast results at AfterTag throw.
        foreach (var pos in new[] { OutputPosition.OnlyFirst, OutputPosition.OnlyLast })
        {
            if (attributesCollection.Count(p => p.Position == pos) > 1)
            {
                throw new InvalidOperationException(
                    string.Format(Errors.MoreThanOneParserWithOutputPositionOnInjection,
                        nameof(IParsedAttribute), pos, order));
            }
        }

        // Closing tags and tags that are not opened execute their results now, in the sorted
        // order.
        if (tag.IsClosing || !tag.IsOpened)
        {
            foreach (var attributeParser in attributesCollection)
            {
                if (attributeParser.Execute != null)
                {
                    await attributeParser.Execute(tag, context, destination, cancellationToken);
                }
            }
            return;
        }

        // An opened tag stores its late-stage results under the stage's key. Dictionary.Add throws
        // if that key was already stored on this node.
        if (order is InjectionOrder.AfterContent or InjectionOrder.AfterTag)
        {
            scopeTagParseInfo.OutputAttributes ??= new Dictionary<string, object>();
            string key = order == InjectionOrder.AfterContent ?
                AfterContentParsedAttributesKey :
                AfterTagParsedAttributesKey;

            scopeTagParseInfo.OutputAttributes.Add(key, attributesCollection);
        }
        else
        {
            // BeforeTag and BeforeContent results are executed straight away, in sorted order.
            foreach (var attributeParser in attributesCollection)
            {
                if (attributeParser.Execute != null)
                {
                    await attributeParser.Execute(tag, context, destination, cancellationToken);
                }
            }
        }
    }

    /// <summary>
    /// Writes a closing tag with extender injections only. Content comes first, then AfterContent
    /// extenders, the closing tag and AfterTag extenders. A null destination writes nothing, and
    /// empty strings are skipped.
    /// </summary>
    protected async Task ParseCommonClosingTagAsync(IDocumentParseContext context, Stream? destination = null,
        string? content = null, string? closingTag = null, CancellationToken cancellationToken = default)
    {
        if (destination == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(content))
        {
            await destination.WriteAsync(content.ToReadOnlyMemoryBytes(), cancellationToken);
        }

        await this.ApplyExtendersAsync(context, destination, InjectionOrder.AfterContent, cancellationToken);
        if (!string.IsNullOrEmpty(closingTag))
        {
            await destination.WriteAsync(closingTag.ToReadOnlyMemoryBytes(), cancellationToken);
        }

        await this.ApplyExtendersAsync(context, destination, InjectionOrder.AfterTag, cancellationToken);
    }

    protected abstract Task ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination,
        DocumentParserCallback callback = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Runs this parser's extenders for one stage, in Position order. It uses the same rule as
    /// attributes: at most one OnlyFirst and at most one OnlyLast per stage, otherwise it throws.
    /// </summary>
    protected async Task ApplyExtendersAsync(IDocumentParseContext context, Stream destination, InjectionOrder order, CancellationToken cancellationToken = default)
    {
        if (this.Extenders == null)
        {
            return;
        }

        var extendersCollection = this.Extenders.Where(p => p.InjectionOrder == order).ToArray();
        foreach (var pos in new[] { OutputPosition.OnlyFirst, OutputPosition.OnlyLast })
        {
            if (extendersCollection.Count(p => p.Position == pos) > 1)
            {
                throw new InvalidOperationException(
                    string.Format(Errors.MoreThanOneParserWithOutputPositionOnInjection,
                        nameof(ITagParserExtender), pos, order));
            }
        }

        foreach (var extender in extendersCollection)
        {
            await extender.InjectAsync(context, destination, cancellationToken);
        }
    }
}
