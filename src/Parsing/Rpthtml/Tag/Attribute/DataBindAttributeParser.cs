/*
 * Turns a tag marked with briraria-data-bind into Razor fragments that read a model field or
 * variable and render the tag only when that value is not empty. ApplyInnerLogicAsync first checks
 * that a field lying under an array sits inside a matching iterator. It then builds the field call
 * once and picks a target: inner text, or an existing attribute the tag names. It returns parsed
 * attributes injected before the tag, after the tag and, for inner text, after its content. The
 * before-tag code declares the value and opens the emptiness check, the after-tag code closes it,
 * and the after-content code finds the value again through the scope structure.
 */
using AngleSharp.Html.Parser;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
    /// <summary>
    /// Парсер атрибута "briraria-data-bind" тэгов.
    /// Выводит значение поля модели данных (атрибуты <see cref="DataBindAttributeParserBase.ModelAttributeName"/> и <see cref="DataBindAttributeParserBase.PropertyAttributeName"/>)
    /// либо переменной (атрибут <see cref="DataBindAttributeParserBase.VariableAttributeName"/>).<br />
    /// Тэг выводится только в случае, когда значение не пустое.
    /// </summary>
    /// <example>
    /// &lt;span briraria-data-bind briraria-data-bind-model="Person" briraria-data-bind-property="Name" briraria-data-bind-property-type="String"/&gt;
    /// </example>
    public class DataBindAttributeParser : DataBindAttributeParserBase
    {
        /// <summary>
        /// Имя атрибута, помечающего тэг для вывода значения поля.
        /// </summary>
        public const string BrirariaDataBindAttributeName = "briraria-data-bind";

        /// <summary>
        /// Имя атрибута. Позволяет указать целевой атрибут. По умолчанию innerText
        /// </summary>
        public const string TargetAttributeName = "briraria-data-bind-target";

        /// <summary>
        /// Default target; any other target applies only when the tag already carries an attribute
        /// of that name.
        /// </summary>
        private const string _targetAttributeValues_InnerText = "innerText";

        /// <inheritdoc/>
        protected override string DeployedElementType => RequisitesText.DataBindTitle;

        /// <inheritdoc/>
        protected override IReadOnlyList<string> SupportedAttributes => new string[] { BrirariaDataBindAttributeName };

        /// <inheritdoc/>
        protected override bool DeploysAsArray => false;

        /// <inheritdoc/>
        protected override bool PropertyTypeNecessary => true;

        /// <inheritdoc/>
        protected override IReadOnlyList<DocumentBlockType> CanBeDeployedIn =>
        [
            DocumentBlockType.Body,
            DocumentBlockType.Header,
            DocumentBlockType.Footer,
            DocumentBlockType.AbsoluteElement
        ];

        /// <inheritdoc/>
        public DataBindAttributeParser(IFieldCallManager callManager, IRequisitesManager requisitesManager) : base(callManager, requisitesManager)
        { }

        /// <inheritdoc/>
        protected override Task<IEnumerable<IParsedAttribute>> ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, IFieldPointer field, DocumentParserCallback? callback = null, CancellationToken cancellationToken = default)
        {
            // Runs at parse time, so a misplaced requisite fails before any fragment is written.
            EnsureRequisiteIsPlacedWithinIterator(context, field, CallManager);

            // Built once here and captured by the before-tag fragment; the fragments themselves
            // run later, when output is written.
            var fieldCallString = CallManager.BuildCall(tag, context, field, FieldCallContext.Render, true);

            var hasTargetAttribute = tag.Attributes.TryGetValue(TargetAttributeName, out string? targetAttributeValue);
            string target = _targetAttributeValues_InnerText;
            // Example: briraria-data-bind-target="title" on a tag that has a title attribute gives
            // target "title". Without a title attribute on the tag, target stays innerText and the
            // value becomes the content.
            if (hasTargetAttribute && tag.Attributes.Any(p => p.Key == targetAttributeValue))
                target = targetAttributeValue!;

            var attrs = new List<ParsedAttribute>()
            {
                new (InjectionOrder.BeforeTag, async(_, f, destination, ct) =>
                {
                    // Declared before the local scope below, so the value lands in that scope's
                    // parent. The after-content fragment looks for it there, matching the opening
                    // tag as its source.
                    var v = f.Structure.DeclareValue(field);

                    f.Structure.DeclareScope(ScopeType.Local);

                    f.Structure.Current.OutputAttributes ??= new Dictionary<string, object?>();
                    // Dictionary.Add throws if this key is already recorded for the current
                    // element.
                    f.Structure.Current.OutputAttributes.Add(BrirariaDataBindAttributeName, null);

                    // Indentation depth comes from the local scope just declared.
                    var builder = new RazorSyntaxBuilder(f.Structure.Current.Scope.Depth);
                    builder
                        .OpenCSharpFragment()
                        .LineBreak()
                        .DeclareVar(v.Name, fieldCallString);
                    v.DeployGetterSet(builder, f.Structure.Current.Order);
                    // A null value, or one whose ToString() is empty or only whitespace such as "
                    // ", skips the whole tag.
                    builder
                        .CloseCSharpFragment()
                        .OpenIf($"{v.Name} is not null && !string.IsNullOrWhiteSpace({v.Name}.ToString())", true);


                    if (target != _targetAttributeValues_InnerText)
                    {
                        // Writes "@(" plus the value name into the named attribute, so the value
                        // is rendered there instead of as content.
                        tag.ReplaceAttributeValue(target, $"@({v.Name})");
                    }

                    // Opened inside the non-empty block and closed by ClosingConditionLogic in the
                    // after-tag fragment.
                    DataBindConditionAttributeParser.OpeningConditionLogic(builder, tag, f);

                    // Emitted inside the check, so the flags are set only when the value is not
                    // empty.
                    PrintIteratorActivation(builder, f);

                    // Switches back to text so the tag markup itself follows inside the if block.
                    builder
                      .LineBreak()
                      .AppendCode("ReleaseBuffer()")
                      .LineBreak()
                      .OpenTextFragment();

                    await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(), ct);
                }, OutputPosition.OnlyFirst, false),

                new (InjectionOrder.AfterTag, async(_, f, destination, ct) =>
                {
                    // For a closing tag, depth is taken from its paired opening tag; the +1
                    // accounts for the if block opened before the tag.
                    var builder = new RazorSyntaxBuilder((f.Structure.Current.IsClosing ? f.Structure.Current.Pair : f.Structure.Current)!.Scope.Depth + 1);

                    builder
                      .CloseTextFragment()
                      .LineBreak();

                    // Closes the condition before the statement, the reverse of the order in which
                    // they were opened.
                    DataBindConditionAttributeParser.ClosingConditionLogic(builder, f, true);

                    builder.CloseStatement();

                    await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(), ct);
                }, OutputPosition.OnlyLast, false),
            };

            if (target == _targetAttributeValues_InnerText)
            {
                attrs.Add(new(InjectionOrder.AfterContent, async (_, f, destination, ct) =>
                {
                    var openingTag = (f.Structure.Current.IsClosing ? f.Structure.Current.Pair : f.Structure.Current)!;

                    // Single requires exactly one local scope on the opening tag and exactly one
                    // value in its parent sourced from that tag; any other count throws.
                    var v = openingTag.DeclaredScopes.Single(s => s.Type == ScopeType.Local)
                        .Parent!.Declared
                        .Single(pv => pv is IParseVariableValue && pv.Source.Equals(openingTag));

                    // Prints the value as an explicit Razor expression inside the tag's content.
                    var builder = new RazorSyntaxBuilder(openingTag.Scope.Depth + 1)
                        .ExplicitExpression(v.Name);

                    await destination.WriteAsync(builder.ToString().ToReadOnlyMemoryBytes(), ct);
                }, OutputPosition.Indiffirent, false));
            }

            // Strips the binding attributes so they do not reach the output. The marker uses
            // RemoveAttribute because it is always present on tags this parser handles, while the
            // others are optional. The tag is still changed later at render time when a target
            // attribute is set.
            tag.TryRemoveAttribute(ModelAttributeName);
            tag.TryRemoveAttribute(PropertyAttributeName);
            tag.TryRemoveAttribute(VariableAttributeName);
            tag.RemoveAttribute(BrirariaDataBindAttributeName);
            tag.TryRemoveAttribute(TargetAttributeName);
            tag.TryRemoveAttribute(PropertyTypeAttributeName);

            // No awaiting happens here; all asynchronous work is in the fragment lambdas.
            return Task.FromResult((IEnumerable<IParsedAttribute>)attrs);
        }

        /// <summary>
        /// Walks up from the field's parent and checks only the nearest array ancestor; the root is
        /// never tested. An ancestor whose methods pick a single item ($First, $Last) is not an
        /// array here, as the call manager reports it.
        /// </summary>
        private static void EnsureRequisiteIsPlacedWithinIterator(IDocumentParseContext context, IFieldPointer field, IFieldCallManager callManager)
        {
            // Only data tree components have a parent chain to check; variables and other pointers
            // pass.
            if (field is not DataTreeComponent component)
                return;

            var currentParentComponent = component.Parent;
            while (currentParentComponent is not null && !currentParentComponent.IsRoot)
            {
                // The call manager's view wins; the component's own IsArray is used only when it
                // returns no info.
                if (callManager.GetFieldInfo(currentParentComponent)?.IsArray ?? currentParentComponent.IsArray)
                {
                    // Takes the nearest enclosing root-entity or iterator scope.
                    var correspondingIterator = context.Structure.FindParentScopeBy([ScopeType.RootEntity, ScopeType.Iterator]);

                    // Example: for Orders.Items.Price with Items an array, the nearest iterator
                    // must declare a field bond-equal to Items, or this throws.
                    if (correspondingIterator is null || correspondingIterator.Source.DeclaredFields?.Any(x => x.BondEqual(currentParentComponent)) != true)
                    {
                        throw new TemplateStructureException(string.Format(Errors.RequisiteNeedToBeInsideIterator, component.GetStringTree()));
                    }

                    // Stops at the first array ancestor; arrays further up are not checked.
                    return;
                }

                currentParentComponent = currentParentComponent.Parent;
            }
        }

        private static void PrintIteratorActivation(RazorSyntaxBuilder builder, IDocumentParseContext context)
        {
            foreach (var declaredSet in context.Structure.Current.GetParentIteratorItems(context.Structure))
            {
                // Sets the not-empty flag of every item set of the parent iterators with "|=
                // true", so once it is true, later values cannot reset it.
                builder.AssignVar(declaredSet.IsNotEmptyFlagName, "true", "|=");
            }
        }
    }
}
