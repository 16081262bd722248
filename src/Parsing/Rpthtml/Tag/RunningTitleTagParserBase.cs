using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Template;
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
    /// <summary>
    /// Base parser for running header and footer areas. Subclasses choose which page parameters
    /// apply; this class checks nesting and decides whether the area's content is captured or
    /// discarded.
    /// </summary>
    public abstract class RunningTitleTagParserBase : FixedElementTagParser
{
    public RunningTitleTagParserBase(ITagParserExtendersFactory tagParserExtendersFactory, IRequisitesManager requisitesManager, FontManager fontManager) : base(tagParserExtendersFactory, requisitesManager, fontManager)
    {
    }

    protected override async Task ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, Stream destination, DocumentParserCallback callback = null, CancellationToken cancellationToken = default)
    {
        // Only a direct child of briraria-report is accepted; a deeper nesting, or no parent at
        // all, throws.
        if (context.Structure.Current.Parent?.TagName != "briraria-report")
        {
            throw new TemplateStructureException(string.Format(
                Errors.TagMustBeNestedInTag,
                tag.Name,
                "briraria-report"));
        }

        var pageRunningTitleParameters = GetParameters(context);

        // отображаем область бегущих заголовков и если передан контент/файл - выводим html в область итоговый страницы
        if (pageRunningTitleParameters?.Visible is true)
        {
            pageRunningTitleParameters.Content = await ReadContentAsync(tag,
                context,
                tagReader,
                callback,
                cancellationToken);
        }
        // область бегущих заголовков расположена в коде шаблона, но визуально не отображается на итоговой страницы печатной формы
        else
        {
            // The inner markup is still parsed so the reader moves past it, but its output goes
            // into a throwaway stream and never reaches the page.
            using var dump = new MemoryStream();
            await callback(context, tagReader, dump, tag.Name, cancellationToken);
            // The closing tag is recorded by hand here, because nothing in this branch does it.
            context.Structure.AddClosing(tag.Name, blockType: BlockType);
        }
    }

    protected abstract RunningTitleParameters GetParameters(IDocumentParseContext context);
}
}
