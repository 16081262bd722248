/*
 * Parsing for tag attributes that run only when the tag carries at least one attribute key from
 * the supported list. ParseAsync first checks this, then reads the current document block from the
 * parse context and checks that the element may be placed there. Only then does it hand the tag,
 * context, reader and callback to the subclass's ApplyInnerLogicAsync. Subclasses supply the
 * element type name used in errors, the supported keys and, optionally, the allowed blocks, which
 * default to Body only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
    public abstract class AttributeParserBase : IAttributeParser
    {
        protected abstract string DeployedElementType { get; }
        /// <summary>
        /// With the empty default, CanParse is false for every tag until a subclass lists its
        /// attribute keys.
        /// </summary>
        protected virtual IReadOnlyList<string> SupportedAttributes { get; } = Array.Empty<string>();

        protected virtual IReadOnlyList<DocumentBlockType> CanBeDeployedIn { get; } = new[] { DocumentBlockType.Body };

        public virtual bool CanParse(HtmlTag tag)
        {
            // A tag with a null attribute collection is rejected rather than failing inside Any.
            return tag.Attributes != null && tag.Attributes.Any(p => SupportedAttributes.Contains(p.Key));
        }

        public async Task<IEnumerable<IParsedAttribute>> ParseAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader,
            DocumentParserCallback callback = null, CancellationToken canellationToken = default)
        {
            // Callers are expected to check CanParse first, because an unsupported tag throws here
            // instead of yielding an empty result.
            if (!CanParse(tag))
            {
                throw new InvalidOperationException(string.Format(Errors.AttributeParserCantParseAttributesOfTag, GetType().Name, tag.Name));
            }

            var block = context.Structure.GetCurrentBlockType();

            // The placement check runs before the inner logic, so a misplaced element fails before
            // any attribute is parsed.
            await ThrowIfCannotDeployInBlockAsync(block, tag, context);

            return await ApplyInnerLogicAsync(tag, context, tagReader, callback, canellationToken);
        }

        protected abstract Task<IEnumerable<IParsedAttribute>> ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader,
            DocumentParserCallback callback = null, CancellationToken cancellationToken = default);
        
        protected virtual Task ThrowIfCannotDeployInBlockAsync(DocumentBlockType? block, HtmlTag tag, IDocumentParseContext context)
        {
            // A null block, meaning no current block could be found, is rejected the same way as a
            // block outside the allowed list.
            if (block == null || !CanBeDeployedIn.Contains(block.Value))
            {
                throw new TemplateStructureException(Errors.ElementCantBePlacedInBlock, DeployedElementType, block);
            }

            return Task.CompletedTask;
        }
    }
}
