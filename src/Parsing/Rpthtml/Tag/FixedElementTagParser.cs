/*
 * Base for parsers that turn a fixed page part into a separate Razor content string.
 * ReadContentAsync declares Root and RootEntity scopes and generates a C# fragment. That fragment
 * pulls the root model list and the current instance out of Model.DataInstances, along with
 * counter variables, a not-empty flag and any static custom models. The fragment, the extenders'
 * output and the callback's output are then buffered in memory, the closing is recorded, and the
 * text is wrapped by WrapSeparateCshtml. Static helpers build and read the item-break marker, a
 * div that forces a page break and carries the entity's first key value after the marker class
 * name.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
    using Briraria.Platform.PrintService.Extensions;
    using Briraria.Platform.PrintService.Localization;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
    using Briraria.Platform.PrintService.Render.Data.Model;
    using Briraria.Platform.PrintService.Requisites;
    using Briraria.Platform.PrintService.Requisites.Models;
    using Briraria.Platform.PrintService.Template;
    using Briraria.Platform.Storage;

    public abstract class FixedElementTagParser : TagParserBase
    {
        public static readonly string[] PagedFormats = { ".docx", ".pdf", ".odt", ".tiff" };

        public const string ItemBreakTagName = "div";
        public const string ItemBreakClassName = "item-break-indicator";

        protected readonly FontManager _fontManager;
        private readonly IRequisitesManager _requisitesManager;

        public FixedElementTagParser(
            ITagParserExtendersFactory tagParserExtendersFactory,
            IRequisitesManager requisitesManager,
            FontManager fontManager)
            : base(tagParserExtendersFactory)
        {
            _requisitesManager = requisitesManager ?? throw new ArgumentNullException(nameof(requisitesManager));
            _fontManager = fontManager ?? throw new ArgumentNullException(nameof(fontManager));
        }

        /// <summary>
        /// Получение стилей для разрывов между элементами.
        /// </summary>
        public static string GetItemBreakStyle()
        {
            // This rule targets the div and class produced by GetItemBreakString and forces a page
            // break after every marker.
            return "div.item-break-indicator\r\n{\r\n  page-break-after: always;\r\n}\r\n";
        }

        /// <summary>
        /// Получение строки, определяющей разрыв между элементами.
        /// </summary>
        /// <param name="rootItemVar"></param>
        /// <returns></returns>
        public static string GetItemBreakString(IParseVariableArrayItem rootItemVar)
        {
            // The 1px font keeps the marker text small. The text is the class name followed by a
            // Razor expression for the item's first key, so an item whose first key is 42 renders
            // as item-break-indicator42.
            return $"<{ItemBreakTagName} class=\"{ItemBreakClassName}\" style=\"font-size: 1px;\">" +
                   $"{ItemBreakClassName}@({rootItemVar.Name}.{nameof(IKeyedEntity.KeyValues)}[0])" +
                   $"</{ItemBreakTagName}>";
        }

        /// <summary>
        /// Получение значения главного ключа сущности.
        /// </summary>
        /// <param name="ke"></param>
        /// <returns></returns>
        public static string GetKeyValueString(IKeyedEntity ke)
        {
            // Only the first key is used, which matches the [0] read in GetItemBreakString. The
            // null-forgiving operator assumes that key's ToString gives a value.
            return ke.KeyValues[0].ToString()!;
        }

        /// <summary>
        /// Получение значения главного ключа сущности из строки, определяющей разрыв между элементами.
        /// </summary>
        /// <param name="breakString"></param>
        /// <returns></returns>
        public static string? GetKeyValueFromItemBreakString(string? breakString)
        {
            // Null, blank, or text that does not start with the class name gives null.
            if (string.IsNullOrWhiteSpace(breakString) ||
                !breakString.StartsWith(ItemBreakClassName))
            {
                return null;
            }

            // Replace removes every occurrence of the class name, not only the prefix, so
            // item-break-indicator42 yields 42.
            return breakString.Replace(ItemBreakClassName, string.Empty);
        }

        protected async Task<string> ReadContentAsync(
            HtmlTag tag,
            IDocumentParseContext context,
            HtmlTagReader tagReader,
            DocumentParserCallback callback,
            CancellationToken cancellationToken = default)
        {
            var current = context.Structure.Current;
            // The current node is captured before the two scopes below are declared. Its depth and
            // order are what the generated code is built with.
            ArgumentNullException.ThrowIfNull(callback, nameof(callback));

            // The Root scope holds the array of all root elements, named RootElements_ plus the
            // root model name. RootEntity holds the single item, named after the root model.
            context.Structure.DeclareScope(ScopeType.Root);
            var rootArrayVar = context.Structure.DeclareArray(context.RootModel.DataTree, $"RootElements_{context.RootModel.Name}");

            context.Structure.DeclareScope(ScopeType.RootEntity);
            var rootItemVar = context.Structure.DeclareArrayItem(context.RootModel.DataTree, context.RootModel.Name);

            var rootDictionaryCall = $"Model.{nameof(TemplateDataModel.DataInstances)}";

            var razorWriter = new RazorSyntaxBuilder(current.Scope.Depth);

            razorWriter.OpenCSharpFragment();
            razorWriter.LineBreak();
            // The generated code reads the root list only when DataInstances has a key for the
            // root model name, and assigns null otherwise. The stored List of IKeyedEntity is cast
            // to the model's I-prefixed type.
            razorWriter.DeclareVar(
                rootArrayVar.Name, razorWriter.GetIndentedTernary(
                    rootDictionaryCall + $".ContainsKey(\"{context.RootModel.Name}\")",
                    $"({rootDictionaryCall}[\"{context.RootModel.Name}\"] as " +
                    $"List<{nameof(IKeyedEntity)}>)" +
                    $".Cast<I{context.RootModel.Name}>().ToList()", "null"));

            rootArrayVar.DeployGetterSet(razorWriter, current.Order);
            razorWriter.LineBreak();

            string CounterInitValueName() => rootArrayVar.Name + "_CounterInitValue";
            // At render time the counter start value comes from
            // InitializeIteratorCounterStartValue, keyed by the array name plus _CounterInitValue.
            // The counter itself is then seeded from that value.
            razorWriter.DeclareVar(
                rootArrayVar.CounterStartValueIncrementName,
                $"{nameof(DataBindIteratorAttributeParserBase)}.{nameof(DataBindIteratorAttributeParserBase.InitializeIteratorCounterStartValue)}(Model, \"{CounterInitValueName()}\")");

            rootArrayVar.DeployCounterIncrementGetterSet(razorWriter, current.Order);
            razorWriter.LineBreak();

            razorWriter.DeclareVar(rootArrayVar.CounterName, rootArrayVar.CounterStartValueIncrementName);
            rootArrayVar.DeployCounterGetterSet(razorWriter, current.Order);
            razorWriter.LineBreak();

            razorWriter.DeclareVar(rootItemVar.IsNotEmptyFlagName, "false");
            rootItemVar.DeployIsNotEmptyGetterSet(razorWriter, current.Order);
            razorWriter.LineBreak();

            // Model.InstanceIndex picks the item, so the fragment is bound to one root element out
            // of the list.
            razorWriter.DeclareVar(rootItemVar.Name, $"{rootArrayVar.Name}[Model.InstanceIndex]");
            rootItemVar.DeployGetterSet(razorWriter, current.Order);

            var customModels = await _requisitesManager.GetCustomModelsAsync(cancellationToken);
            if (customModels.NullableAny())
            {
                razorWriter.LineBreak();
                foreach (var model in customModels!)
                {
                    if (model.IsStatic)
                    {
                        var modelCallVar = context.Structure.DeclareValue(
                            field: new DataTreeComponent(_requisitesManager, model.Id),
                            $"CustomModel_{model.Id}",
                            asLocal: false);

                        razorWriter.DeclareVar(modelCallVar.Name,
                            razorWriter.GetIndentedTernary(
                                rootDictionaryCall + $".ContainsKey(\"{model.Id}\")",
                                $"{rootDictionaryCall}[\"{model.Id}\"] as I{model.Id}",
                                "null"));
                        modelCallVar.DeployGetterSet(razorWriter, current.Order);
                    }
                }
            }

            razorWriter.LineBreak();

            razorWriter.CloseCSharpFragment();

            // Output goes to a memory buffer instead of a destination stream, because the method
            // returns the content as a string.
            using var destinationContent = new MemoryStream();

            await ApplyExtendersAsync(context, destinationContent, InjectionOrder.BeforeTag, cancellationToken);
            await destinationContent.WriteAsync((razorWriter.ToString()).ToReadOnlyMemoryBytes(), cancellationToken);
            await ApplyExtendersAsync(context, destinationContent, InjectionOrder.BeforeContent, cancellationToken);

            // The callback receives the buffer and the tag name. AfterContent and AfterTag
            // extender output is appended after whatever the callback writes.
            await callback(context, tagReader, destinationContent, tag.Name, cancellationToken);

            await ApplyExtendersAsync(context, destinationContent, InjectionOrder.AfterContent, cancellationToken);
            await ApplyExtendersAsync(context, destinationContent, InjectionOrder.AfterTag, cancellationToken);

            using var reader = new StreamReader(destinationContent);

            // The reader is created before the rewind but reads nothing until ReadToEndAsync.
            // Without resetting Position to 0 it would start at the end of the buffer and return
            // nothing.
            destinationContent.Position = 0;

            // The closing is registered with this parser's BlockType after the buffer is complete
            // and before the text is wrapped.
            context.Structure.AddClosing(tag.Name, null, BlockType);

            return BrirariaReportMetaStyleAfterContentTagExtender.WrapSeparateCshtml(await reader.ReadToEndAsync(cancellationToken), context, _fontManager);
        }
    }
}
