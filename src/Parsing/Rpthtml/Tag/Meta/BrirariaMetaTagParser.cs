/*
 * Routes each opening "briraria-meta" tag to one registered part, chosen by its "meta-id". Before
 * that it checks that the tag sits directly under a "style" tag and carries exactly the id and
 * value attributes. Parts read the value through ParseValue, which deserializes the "meta-value"
 * attribute into the type they ask for. Closing tags skip all checks and only run the shared
 * closing handling, so parts act on the opening tag alone.
 */
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Exceptions.PrintForm;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta;

/// <summary>
/// Parses "briraria-meta" tags, checks their attributes and passes them to the part whose MetaId
/// matches the "meta-id" attribute.
/// </summary>
public class BrirariaMetaTagParser : TagParserBase
{
    public const string TagName = "briraria-meta";
    public const string IdAttributeName = "meta-id";
    public const string ValueAttributeName = "meta-value";

    private readonly IEnumerable<IMetaTagParserPart> _metaTagParsers;
    /// <summary>
    /// These are the only allowed attributes, and all of them are required; the two checks below
    /// test this list in both directions.
    /// </summary>
    private readonly string[] _requiredAttributes = new[] { IdAttributeName, ValueAttributeName };
    
    public BrirariaMetaTagParser(
        ITagParserExtendersFactory tagParserExtendersFactory,
        IEnumerable<IMetaTagParserPart> metaTagParsers)
        : base(tagParserExtendersFactory, null)
    {
        // No attribute parsers are handed to the base; this tag's attributes are only checked
        // here.
        _metaTagParsers = metaTagParsers ?? throw new ArgumentNullException(nameof(metaTagParsers));
    }
    
    public override bool CanParse(HtmlTag tag) => tag.Name == TagName;

    protected override async Task ApplyInnerLogicAsync(
        HtmlTag tag,
        IDocumentParseContext context,
        HtmlTagReader tagReader,
        Stream destination,
        DocumentParserCallback? callback = null,
        CancellationToken cancellationToken = default)
    {
        if (tag.IsClosing)
        {
            await ParseCommonClosingTagAsync(context, null, null, null, cancellationToken);
        }
        else
        {
            // The check requires a "style" parent, while the error message names
            // "briraria-report-meta".
            if (context.Structure.Current.Parent?.TagName != "style")
            {
                throw new TemplateStructureException(Errors.TagMustBeNestedInTag, tag.Name, "briraria-report-meta");
            }

            // Throws when any required name is absent; a tag with no attributes at all counts as
            // missing both.
            if (_requiredAttributes.Any(ra => tag.Attributes?.All(a => a.Key != ra) ?? true))
            {
                throw new TemplateStructureException(
                    Errors.MissingRequiredTagAttributes, 
                    tag.Name, 
                    string.Join(", ", _requiredAttributes), 
                    string.Join(", ", tag.Attributes?.Select(a => a.Key) ?? Array.Empty<string>()));
            }

            // Rejects any extra attribute; e.g. a tag with meta-id, meta-value and class fails on
            // class.
            if (tag.Attributes?.Any(a => !_requiredAttributes.Contains(a.Key)) ?? true)
            {
                throw new TemplateStructureException(
                    Errors.UnexpectedTagAttributes, 
                    tag.Name, 
                    string.Join(", ", _requiredAttributes), 
                    string.Join(", ", tag.Attributes?.Select(a => a.Key) ?? Array.Empty<string>()));
            }

            // The checks above ensure the id attribute exists, so this index is reached only with
            // attributes present.
            var metaId = tag.Attributes![IdAttributeName];
            // SingleOrDefault also throws if two parts share the same MetaId; an unknown id
            // becomes a structure error naming the offending value.
            var matchingParsers = _metaTagParsers.SingleOrDefault(mtp => mtp.MetaId == metaId) 
                                  ?? throw new TemplateStructureException(Errors.UnexpectedAttributeValue, tag.Name, IdAttributeName, metaId);
            await matchingParsers.ParseAsync(tag, context, cancellationToken);
        }
    }
    
    /// <summary>
    /// The target type must be a class; scalar values are read through BrirariaMetaSimpleValue.
    /// </summary>
    public static TValue ParseValue<TValue>(HtmlTag tag) where TValue : class
        => HtmlSerializer.DeserializeFromAttribute<TValue>(tag.Attributes![ValueAttributeName]);
}
