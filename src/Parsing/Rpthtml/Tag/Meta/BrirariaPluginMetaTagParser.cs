/*
 * Handles the plugin metadata container tag and the plugin info tags, selecting them by tag name
 * alone. Validate scans the recorded document structure for plugin ids used by more than one
 * opening info tag. For opened tags, parsing records a closing entry for the current structure
 * tag. It then runs the callback on the inner content, but sends the output to a local buffer that
 * is never copied to the destination. As a result, the metadata markup itself produces no output.
 */
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta
{
    public class BrirariaPluginMetaTagParser : TagParserBase, IMetaValidationLogicPart
    {
        public const string MetasContainerTag = "briraria-plugin-metas";
        public const string MetaTag = "briraria-plugin-info";

        public BrirariaPluginMetaTagParser(ITagParserExtendersFactory tagParserExtendersFactory, IEnumerable<IAttributeParser> attributeParsers = null) : base(tagParserExtendersFactory, attributeParsers)
        {
        }

        /// <summary>
        /// Attributes play no part in the choice, so any tag with one of these two names is
        /// accepted.
        /// </summary>
        public override bool CanParse(HtmlTag tag)
        {
            return tag.Name switch
            {
                MetasContainerTag => true,
                MetaTag => true,
                _ => false
            };
        }

        public void Validate(IDocumentParseContext context)
        {
            // Only opening plugin info tags with an id are counted, so a matching closing tag does
            // not make an id look duplicated, and a tag without an id collides with nothing.
            var pluginDuplicatedIds = context.Structure.Where(t => t.IsClosing == false && t.TagName == MetaTag && t.TagId != null)
                .GroupBy(t => t.TagId)
                .ToDictionary(g => g.Key, g => g.ToArray())
                .Where(g => g.Value.Length > 1)
                .Select(g => g.Key).ToArray();
            // The error lists every duplicated id joined by commas; for example, two opening info
            // tags with id "a" and three with id "b" give "a, b".
            if (pluginDuplicatedIds.Any())
            {
                throw new TemplateStructureException(Errors.PluginIdDuplicated, string.Join(", ", pluginDuplicatedIds));
            }
        }

        protected override async Task ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination,
            DocumentParserCallback callback = null, CancellationToken cancellationToken = default)
        {
            // Closing and self-closing tags and calls without a callback write nothing.
            if (callback != null && tag.IsOpened)
            {
                // The closing entry is registered before the callback reads the inner content, and
                // it uses the name of whatever tag the structure currently points to.
                context.Structure.AddClosing(context.Structure.Current.TagName, null);
                using var destinationContent = new MemoryStream();
                // The callback writes into a memory stream that is disposed at the end of this
                // block, which keeps the inner content of the plugin metadata out of the
                // destination stream.
                await callback(context, tagReader, destinationContent, tag.Name, cancellationToken);
            }
        }
    }
}
