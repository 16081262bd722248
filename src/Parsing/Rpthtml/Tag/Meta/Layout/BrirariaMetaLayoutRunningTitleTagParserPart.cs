using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.Layout
{
    /// <summary>
    /// Shared running title parsing: "layout-header" or "layout-footer" meta values set whether the
    /// block is shown, its height and its margins.
    /// </summary>
    public abstract class BrirariaMetaLayoutRunningTitleTagParserPart : IMetaTagParserPart
    {
        protected abstract RunningTitleType RunningTitleType { get; }

        public string MetaId => "layout-" + RunningTitleType.ToString().ToLowerInvariant();

        public Task ParseAsync(HtmlTag tag, IDocumentParseContext context, CancellationToken cancellationToken = default)
        {
            var value = BrirariaMetaTagParser.ParseValue<BrirariaMetaLayoutRunningtitleValue>(tag);

            context.PageParameters ??= new();
            // A second tag of the same type throws, because the fixed elements accept one header and
            // one footer.
            (context.PageParameters.FixedElements ??= new()).AddRunningTitle(
                new RunningTitleParameters
                {
                    Visible = value.Show,
                    Height = value.Height,
                    Margins = value.Margins
                },
                RunningTitleType);

            return Task.CompletedTask;
        }
    }
}
