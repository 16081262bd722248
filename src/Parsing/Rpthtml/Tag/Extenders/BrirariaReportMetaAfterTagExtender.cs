/*
 * Writes a literal opening body tag to the output stream after a tag handled by
 * BrirariaReportMetaTagParser. The extender reports OnlyLast as its position and AfterTag as its
 * injection order.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders
{
    public class BrirariaReportMetaAfterTagExtender : ITagParserExtender
    {
        public OutputPosition Position => OutputPosition.OnlyLast;
        public InjectionOrder InjectionOrder => InjectionOrder.AfterTag;
        public Type ExpandsTagParser => typeof(BrirariaReportMetaTagParser);

        public async Task InjectAsync(IDocumentParseContext context, Stream destination, CancellationToken cancellationToken = default)
        {
            // The markup is turned into bytes and written straight to the destination, and the
            // cancellation token is passed through to the write.
            await destination.WriteAsync("<body>".ToReadOnlyMemoryBytes(), cancellationToken);
        }
    }
}
