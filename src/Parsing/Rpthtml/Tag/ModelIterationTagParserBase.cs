using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.Storage;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
    /// <summary>
    /// Базовый парсер тегов, которые могут выводить содержимое по одному разу для каждого экземпляра
    /// корневой модели данных (итерация модели).
    /// </summary>
    public abstract class ModelIterationTagParserBase : TagParserBase
    {
        /// <summary>
        /// Словарь экземпляров данных в сгенерированном коде; по имени модели в нем лежит список корневых сущностей.
        /// </summary>
        public const string RootArrayDataPath = TemplateDataModel.ModelPropertyName + "." + nameof(TemplateDataModel.DataInstances);

        protected ModelIterationTagParserBase(ITagParserExtendersFactory tagParserExtendersFactory, IEnumerable<IAttributeParser>? attributeParsers)
            : base(tagParserExtendersFactory, attributeParsers)
        {
        }

        /// <summary>
        /// Тег открывает итерацию корневой модели, если объявил скоуп корневой сущности.
        /// </summary>
        public static bool IsModelIterationTag(ITagParseInfo tagInfo) =>
            tagInfo?.DeclaredScopes?.Any(s => s.Type == ScopeType.RootEntity) == true;

        /// <summary>
        /// Открывает блок C# и объявляет в нем список корневых сущностей, начальное значение счетчика и счетчик.
        /// Блок остается открытым, закрывает его вызывающий.
        /// </summary>
        public static void DeployRootIterationVariables(IDocumentParseContext context, IParseVariableArray rootArrayVar, RazorSyntaxBuilder builder)
        {
            var current = context.Structure.Current;
            var rootModelName = context.RootModel.Name;

            builder.OpenCSharpFragment();
            builder.LineBreak();
            // Null, when the data has no entry for the root model.
            builder.DeclareVar(
                rootArrayVar.Name, builder.GetIndentedTernary(
                    RootArrayDataPath + $".ContainsKey(\"{rootModelName}\")",
                    $"({RootArrayDataPath}[\"{rootModelName}\"] as " +
                    $"List<{nameof(IKeyedEntity)}>)" +
                    $".Cast<I{rootModelName}>().ToList()", "null"));
            rootArrayVar.DeployGetterSet(builder, current.Order);
            builder.LineBreak();

            // The start value is read at render time from the initializers stored under this key
            // (for example by a counter that continues the numbering).
            var counterInitValueKey = DataBindIteratorAttributeParserBase.WithStartValuePostfixed(rootArrayVar);
            context.ViewData[counterInitValueKey] = new List<Func<TemplateDataModel, int>>();
            builder.DeclareVar(
                rootArrayVar.CounterStartValueIncrementName,
                $"{nameof(DataBindIteratorAttributeParserBase)}.{nameof(DataBindIteratorAttributeParserBase.InitializeIteratorCounterStartValue)}({TemplateDataModel.ModelPropertyName}, \"{counterInitValueKey}\")");
            rootArrayVar.DeployCounterIncrementGetterSet(builder, current.Order);
            builder.LineBreak();

            builder.DeclareVar(rootArrayVar.CounterName, rootArrayVar.CounterStartValueIncrementName);
            rootArrayVar.DeployCounterGetterSet(builder, current.Order);
            builder.LineBreak();
        }

        /// <summary>
        /// Объявляет переменные итерации корневой модели и открывает цикл по ее экземплярам. Текущий экземпляр
        /// задается через Model.InstanceIndex. В теле документа для постраничных форматов каждый экземпляр
        /// начинается с разрыва, по которому конвертер находит его колонтитулы.
        /// </summary>
        protected void ApplyModelIterationOpening(RazorSyntaxBuilder builder, IDocumentParseContext context, bool isBody)
        {
            var current = context.Structure.Current;
            var rootArrayVar = context.Structure.DeclareArray(context.RootModel.DataTree, $"RootElements_{context.RootModel.Name}");

            context.Structure.DeclareScope(ScopeType.RootEntity);
            var rootItemVar = context.Structure.DeclareArrayItem(context.RootModel.DataTree, context.RootModel.Name);

            DeployRootIterationVariables(context, rootArrayVar, builder);
            builder.CloseCSharpFragment(true);

            const string instanceIndex = TemplateDataModel.ModelPropertyName + "." + nameof(TemplateDataModel.InstanceIndex);
            builder.OpenFor($"{instanceIndex} = 0", $"{instanceIndex} < ({rootArrayVar.Name}?.Count ?? 0)", $"{instanceIndex}++");
            builder.DeclareVar(rootItemVar.Name, $"{rootArrayVar.Name}[{instanceIndex}]");
            rootItemVar.DeployGetterSet(builder, current.Order);
            builder.DeclareVar(rootItemVar.IsNotEmptyFlagName, "false");
            rootItemVar.DeployIsNotEmptyGetterSet(builder, current.Order);
            builder.OpenTextFragment();

            if (isBody && FixedElementTagParser.PagedFormats.Contains(context.TargetFormat, StringComparer.InvariantCultureIgnoreCase))
            {
                builder.AppendText(FixedElementTagParser.GetItemBreakString(rootItemVar));
            }
        }

        /// <summary>
        /// Закрывает цикл, открытый <see cref="ApplyModelIterationOpening"/>: увеличивает счетчик и сбрасывает
        /// переменные экземпляра перед следующим.
        /// </summary>
        protected void ApplyModelIterationClosing(RazorSyntaxBuilder builder, IDocumentParseContext context, bool isBody)
        {
            var opening = context.Structure.Current.IsClosing ? context.Structure.Current.Pair : context.Structure.Current;
            var rootEntityScope = opening.DeclaredScopes.Single(s => s.Type == ScopeType.RootEntity);
            var rootArrayVar = rootEntityScope.Parent.Declared!
                .OfType<IParseVariableArray>()
                .Single(v => v.Source.Equals(opening));

            // Постраничный формат: следующий экземпляр начинается с новой страницы, и его разрыв стоит
            // на странице один, как его ищет конвертер.
            if (isBody && FixedElementTagParser.PagedFormats.Contains(context.TargetFormat, StringComparer.InvariantCultureIgnoreCase))
            {
                const string instanceIndex = TemplateDataModel.ModelPropertyName + "." + nameof(TemplateDataModel.InstanceIndex);
                builder.AppendText($"@if ({instanceIndex} < {rootArrayVar.Name}.Count - 1) {{<div style=\"page-break-after: always;\"></div>}}");
            }

            builder.CloseTextFragment();
            builder.LineBreak();
            builder.AppendCode(rootArrayVar.CounterName + "++");
            builder.AppendCode($"{TemplateDataModel.ModelPropertyName}.{nameof(TemplateDataModel.ParseContext)}.{nameof(IDocumentParseContext.Reset)}()");
            builder.CloseStatement(true);
        }
    }
}
