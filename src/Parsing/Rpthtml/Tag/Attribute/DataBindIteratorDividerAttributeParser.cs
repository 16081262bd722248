/*
 * Turns a divider tag in a report template into stored divider content, attached either to an
 * iterator tag or to the current tag. It reads the divider and parent kinds from the tag, strips
 * those attributes and, for an opened tag, renders the inner content through the parser callback.
 * It then returns one action injected before the tag. When that action runs, it marks the current
 * tag, stores the content and records a closing for an opened tag.
 */
using AngleSharp.Text;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.Utils;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.Utils.IteratorParentType;
using System.IO;


namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
    public class DataBindIteratorDividerAttributeParser : AttributeParserBase
    {
        public const string BrirariaDataBindIteratorDividerAttributeName = "briraria-data-bind-iterator-divider";

        public const string BrirariaDataBindIteratorDividerTypeAttributeName = "briraria-data-bind-iterator-divider-type";

        public const string BrirariaDataBindIteratorParentAttributeName = "briraria-data-bind-iterator-parent";
        public const string DividerContentKey = "DividerContent";

        protected override IReadOnlyList<string> SupportedAttributes { get; } = new[]
        {
            BrirariaDataBindIteratorDividerAttributeName,
            BrirariaDataBindIteratorDividerTypeAttributeName
        };

        protected override string DeployedElementType => RequisitesText.IteratorDividerTitle;

        protected override async Task<IEnumerable<IParsedAttribute>> ApplyInnerLogicAsync(HtmlTag tag,
            IDocumentParseContext context,
            HtmlTagReader tagReader,
            DocumentParserCallback callback = null,
            CancellationToken cancellationToken = default)
        {
            // If the type attribute is absent or cannot be read as a DividerType, Between is used.
            var dividerTypeVal = tag.Attributes.
                TryGetEnumAttributeValue<DividerType>(BrirariaDataBindIteratorDividerTypeAttributeName, out var dividerType, true) ? dividerType : DividerType.Between;

            bool hasBindType = tag.Attributes.
                TryGetEnumAttributeValue<IteratorParentType>(BrirariaDataBindIteratorParentAttributeName, out var bindType, true);
            // Without a parent attribute, the divider binds to the nearest enclosing iterator.
            var bindTypeVal = hasBindType ? bindType.Value : IteratorParentType.NearestParent;

            var currentTag = context.Structure.Current;
            currentTag.OutputAttributes ??= [];
            // The binding attributes are stripped from the tag here. AddOutputAttributes later
            // writes their resolved values into the current tag's output attributes instead.
            tag.RemoveAttribute(BrirariaDataBindIteratorDividerAttributeName);
            tag.TryRemoveAttribute(BrirariaDataBindIteratorDividerTypeAttributeName);
            tag.TryRemoveAttribute(BrirariaDataBindIteratorParentAttributeName);

            // Renders the tag's inner content into a memory buffer through the callback and
            // returns it as text, so the callback must be non-null for an opened tag.
            async Task<string> getDividerContentAsync()
            {
                using (var destinationContent = new MemoryStream())
                {
                    await callback(context, tagReader, destinationContent, tag.Name, cancellationToken);

                    using (var reader = new StreamReader(destinationContent))
                    {
                        // Writing leaves the position at the end of the buffer, so it is rewound
                        // first; otherwise the read would return nothing.
                        destinationContent.Position = 0;

                        return await reader.ReadToEndAsync(cancellationToken);
                    }
                }
            };

            // A self-closing (void) tag has no content; reading it would consume the rest of the
            // document.
            var dividerContent = tag.IsOpened ? await getDividerContentAsync() : string.Empty;
            // Unless the tag is non-writable, the tag's own markup is kept around the content. An
            // opened div with inner text x yields its source string, then x, then </div>. A
            // self-closing tag yields only its source string.
            dividerContent = tag.IsNonWritable ? dividerContent : tag.IsOpened ? $"{tag.SourceString}{dividerContent}</{tag.Name}>" : tag.SourceString;

            if (bindTypeVal == IteratorParentType.NearestParent || bindTypeVal == IteratorParentType.PreviousSibling)
            {
                // For PreviousSibling, the iterator is the last tag in the structure that declares
                // an iterator scope and whose scope's parent is the current tag's scope.
                var iteratorTag = bindTypeVal == IteratorParentType.NearestParent ?
                    context.Structure.FindParentScopeBy(ScopeType.Iterator, true)?.Source :
                    context.Structure.Where(t => t.DeclaredScopes?.Any(ds => ds.Type == ScopeType.Iterator) == true
                    && ReferenceEquals(t.Scope.Parent, currentTag.Scope))
                    .LastOrDefault();

                // With no iterator to attach to, the divider is misplaced: its content is already
                // consumed and no closing would be recorded for this tag.
                if (iteratorTag == null)
                    throw new TemplateStructureException(Errors.DividerNeedToBeInsideIterator);

                Task ModifyIteratorTag(HtmlTag a, IDocumentParseContext context, Stream destination, CancellationToken ct)
                {
                    AddOutputAttributes(currentTag);
                    iteratorTag.OutputAttributes ??= [];
                    // Content is keyed by the divider type's name, so dividers of different types
                    // can share one iterator. A second divider of the same type replaces the
                    // first.
                    iteratorTag.OutputAttributes[dividerTypeVal.Value.ToString()] = dividerContent;
                    if (tag.IsOpened)
                        context.Structure.AddClosing(tag.Name);
                    return Task.CompletedTask;
                }
                // The change is deferred to an action injected before the tag, so the iterator's
                // attributes are modified only when the parsed attribute is applied.
                return new[] { new ParsedAttribute(InjectionOrder.BeforeTag, ModifyIteratorTag, OutputPosition.Indiffirent, true) };
            }

            Task AddIteratorDividerToCurrentTag(HtmlTag a, IDocumentParseContext context, Stream destination, CancellationToken ct)
            {
                AddOutputAttributes(currentTag);
                // For any other parent kind, the content stays on the current tag under
                // DividerContentKey.
                currentTag.OutputAttributes.Add(DividerContentKey, dividerContent);
                if (tag.IsOpened)
                    context.Structure.AddClosing(tag.Name);
                return Task.CompletedTask;
            }

            // Marks the given tag with the divider attribute, which has no value, and stores the
            // resolved divider and parent kinds.
            void AddOutputAttributes(ITagParseInfo tag)
            {
                tag.OutputAttributes ??= [];
                tag.OutputAttributes.Add(BrirariaDataBindIteratorDividerAttributeName, null);
                tag.OutputAttributes.Add(BrirariaDataBindIteratorDividerTypeAttributeName, dividerTypeVal);
                tag.OutputAttributes.Add(BrirariaDataBindIteratorParentAttributeName, bindTypeVal);
            }
            return new[] { new ParsedAttribute(InjectionOrder.BeforeTag, AddIteratorDividerToCurrentTag, OutputPosition.Indiffirent, true) };
        }
    }
}
