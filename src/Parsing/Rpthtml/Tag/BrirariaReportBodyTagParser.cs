/*
 * Turns briraria-report-body into Razor output. When the tag opens, the code checks that it is
 * nested in briraria-report and declares a root scope. It then declares variables for static
 * custom models and may open the model iteration. When the tag closes, the code closes that
 * iteration, writes </body> and emits a ReleaseBuffer() call. Extenders run around both halves.
 * The iteration is used only when the root model's TagId is blank, and both ends test this the
 * same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
    /// <summary>
    /// Парсер тегов briraria-report-body.
    /// </summary>
    public class BrirariaReportBodyTagParser : ModelIterationTagParserBase
    {
        public const string TagName = "briraria-report-body";

        /// <summary>
        /// Combined with the model id to form the variable name. For example, id "Tax" gives
        /// CustomModel_Tax.
        /// </summary>
        public const string CustomModelPrefix = "CustomModel_";

        private readonly IRequisitesManager _requisitesManager;

        /// <summary>
        /// Тип блока документа.
        /// </summary>
        public override DocumentBlockType? BlockType => DocumentBlockType.Body;

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="requisitesManager">Менеджер реквизитов.</param>
        /// <param name="tagParserExtendersFactory">Фабрика расширений.</param>
        public BrirariaReportBodyTagParser(IRequisitesManager requisitesManager, ITagParserExtendersFactory tagParserExtendersFactory)
            : base(tagParserExtendersFactory, null)
        {
            // Rejects a null manager here. The opening branch awaits this manager directly.
            _requisitesManager = requisitesManager ?? throw new ArgumentNullException(nameof(requisitesManager));
        }

        public override bool CanParse(HtmlTag tag) =>
            tag.Name == TagName;

        protected override async Task ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader,
            Stream destination, DocumentParserCallback callback = null,
            CancellationToken cancellationToken = default)
        {
            var parseInfo = context.Structure.Current;
            if (tag.IsClosing)
            {
                var opening = parseInfo.Pair;
                await ApplyExtendersAsync(context, destination, InjectionOrder.AfterContent, cancellationToken);

                // Uses the opening pair's scope depth, so the closing code is indented to match
                // the opening.
                var builder = new RazorSyntaxBuilder(opening.Scope.Depth);
                // Must stay the same test as isIteration in the opening branch. Otherwise a loop
                // is opened but never closed, or closed without being opened.
                if (string.IsNullOrWhiteSpace(context.RootModel.TagId))
                {
                    ApplyModelIterationClosing(builder, context, true);
                }

                // The </body> text is followed by a separate C# fragment with a ReleaseBuffer()
                // call.
                builder.AppendText("</body>");
                builder.OpenCSharpFragment();
                builder.AppendCode("ReleaseBuffer()");
                builder.CloseCSharpFragment(false);

                await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(),
                    cancellationToken);
                await ApplyExtendersAsync(context, destination, InjectionOrder.AfterTag, cancellationToken);
            }
            else
            {
                // A body with no parent also fails this check, since null never equals the report
                // tag name.
                if (parseInfo.Parent?.TagName != BrirariaReportTagParser.TagName)
                {
                    throw new TemplateStructureException(
                        string.Format(Errors.TagMustBeNestedInTag, tag.Name, BrirariaReportTagParser.TagName));
                }

                context.Structure.DeclareScope(ScopeType.Root);

                var builder = new RazorSyntaxBuilder(parseInfo.Scope.Depth);

                // A blank or whitespace TagId means the whole root model is iterated.
                bool isIteration = string.IsNullOrWhiteSpace(context.RootModel.TagId);

                // Ленивая инициализация RequisitesManager.
                await _requisitesManager.InitializeAsync(context.RootModel.Name, cancellationToken);

                // Пользовательские модели, для вычисляемых реквизитов.
                var customModels = await _requisitesManager.GetCustomModelsAsync(cancellationToken);
                // A null or empty list skips this block, so no C# fragment is opened.
                if (customModels?.Any() == true)
                {
                    builder.OpenCSharpFragment();

                    // Cсылка на корневую модель данных (например, Order).
                    var root = RootArrayDataPath;

                    foreach (var model in customModels)
                    {
                        // Non-static custom models get no variable here.
                        if (model.IsStatic)
                        {
                            // Registers the value in the structure under the prefixed name and
                            // links it to the requisites manager and model id. The same name is
                            // then used for the generated variable below.
                            var relatedVariable = context.Structure.DeclareValue(
                                new DataTreeComponent(_requisitesManager, model.Id),
                                $"{CustomModelPrefix}{model.Id}", false);

                            // Order.ContainsKey("<ID>") ? Order["<ID>"] as I<ID> : null
                            builder.DeclareVar(
                                relatedVariable.Name,
                                builder.GetIndentedTernary(
                                    $"{root}.ContainsKey(\"{model.Id}\")",
                                    $"{root}[\"{model.Id}\"] as I{model.Id}",
                                    "null"));

                            // Writes the value's getters into the same fragment, using this tag's
                            // Order.
                            relatedVariable.DeployGetterSet(builder, parseInfo.Order);
                        }
                    }

                    builder.CloseCSharpFragment(isIteration);
                }

                if (isIteration)
                {
                    ApplyModelIterationOpening(builder, context, true);
                }

                // Extenders for BeforeTag are written first, then the built fragment and iteration
                // opening, then extenders for BeforeContent.
                await ApplyExtendersAsync(context, destination, InjectionOrder.BeforeTag, cancellationToken);
                await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(),
                    cancellationToken);
                await ApplyExtendersAsync(context, destination, InjectionOrder.BeforeContent, cancellationToken);
            }
        }
    }
}
