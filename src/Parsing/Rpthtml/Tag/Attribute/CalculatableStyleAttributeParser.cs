/*
 * Turns a tag's style-calculatable attribute, a serialized array of style entries, into CSS
 * declarations appended to the tag's style attribute, plus a generated `@{ ... }` code block
 * written out before the tag. ApplyInnerLogicAsync reads and deserializes the attribute.
 * GetCalculatableStyleValue then validates each entry and rewrites its `$(Name)` placeholders into
 * `@(variable)` references. DeclareValueIfNotExist and GetSwitchDeclaration add variable
 * declarations and if/else chains to strings passed by ref. Each variable is registered in
 * `context.Structure`, so a requisite already visible in the current scope is reused rather than
 * declared again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles.SwitchCase;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Microsoft.CodeAnalysis.CSharp;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
    public class CalculatableStyleAttributeParser : AttributeParserBase, IAttributeParser
    {
        public const string StyleAttributeName = "style";
        public const string CalculatableStyleAttributeName = $"{StyleAttributeName}-calculatable";

        protected override string DeployedElementType => RequisitesText.CalculatableStyleTitle;

        /// <summary>
        /// Only the document body accepts this attribute.
        /// </summary>
        protected override IReadOnlyList<DocumentBlockType> CanBeDeployedIn => new[] { DocumentBlockType.Body };

        /// <summary>
        /// Compared case-insensitively throughout, so "Default" or "DEFAULT" also marks the
        /// fallback case.
        /// </summary>
        public const string DefaultExpressionKey = "default";

        private readonly IFieldCallManager _callManager;
        private readonly IRequisitesManager _requisitesManager;

        /// <summary>
        /// Matches `$(` followed by one or more ASCII letters and `)`. It is used only for
        /// validation: a template whose sole placeholders contain digits or underscores fails the
        /// template check, and such leftovers are not reported after substitution.
        /// </summary>
        private const string ValueContainerRegExp = @"\$\([A-Za-z]+\)";

        public CalculatableStyleAttributeParser(IFieldCallManager callManager, IRequisitesManager requisitesManager)
        {
            _callManager = callManager;
            _requisitesManager = requisitesManager;
        }
        
        /// <summary>
        /// Only the attribute's presence is checked here; an empty value passes and is rejected in
        /// ApplyInnerLogicAsync.
        /// </summary>
        public override bool CanParse(HtmlTag tag)
        {
            return tag.Attributes.ContainsKey(CalculatableStyleAttributeName);
        }

        protected override async Task<IEnumerable<IParsedAttribute>> ApplyInnerLogicAsync(HtmlTag tag,
            IDocumentParseContext context, HtmlTagReader tagReader, DocumentParserCallback? callback = null,
            CancellationToken cancellationToken = default)
        {
            var calculatableStyleValue = tag.Attributes[CalculatableStyleAttributeName];
            if (string.IsNullOrWhiteSpace(calculatableStyleValue))
                throw new InvalidOperationException(string.Format(Errors.AttributeRequiresValue,
                    CalculatableStyleAttributeName, tag.Name));

            // When the tag has no style attribute, an empty one is added and styleAttributeValue
            // stays null; the null case is handled when the separator is chosen below.
            if (!tag.Attributes.TryGetValue(StyleAttributeName, out var styleAttributeValue))
            {
                tag.AddAttribute(StyleAttributeName, string.Empty);
            }

            // Any exception thrown from here on leaves the tag with the style attribute added
            // above.
            var deserialized = HtmlSerializer.DeserializeFromAttribute<CalculatableStyle[]>(calculatableStyleValue);
            var declarations = string.Empty;
            var calculatedValue = GetCalculatableStyleValue(deserialized, tag, context, out declarations);

            // Adds a ";" only when existing text does not already end with one. For example,
            // "color: red" becomes "color: red;" before the calculated text is appended; null or
            // "a;" gets nothing.
            styleAttributeValue += (styleAttributeValue == null || styleAttributeValue.EndsWith(";") ? string.Empty : ";");
            styleAttributeValue += calculatedValue;
            tag.ReplaceAttributeValue(StyleAttributeName, styleAttributeValue);
            // The source attribute is removed so the output contains only the merged style.
            tag.RemoveAttribute(CalculatableStyleAttributeName);

            // The lambda captures the declaration block and writes it before the tag, so the
            // variables are declared before the `@(...)` references in the style are reached.
            var newAttr = new ParsedAttribute(
                InjectionOrder.BeforeTag,
                async (_, _, destination, ct) =>
                {
                    await destination.WriteAsync(declarations.ToReadOnlyMemoryBytes(), ct);
                }, OutputPosition.Indiffirent);

            return await Task.FromResult(new[] { newAttr });
        }

        private string GetCalculatableStyleValue(CalculatableStyle[] calculatableStyles, HtmlTag tag,
            IDocumentParseContext context, out string declarationString)
        {
            // A null or empty array is rejected with the same error as a blank attribute.
            if (calculatableStyles.NullableAny() == false)
                throw new InvalidOperationException(string.Format(Errors.AttributeRequiresValue,
                    CalculatableStyleAttributeName, tag.Name));

            // Entry names are grouped with default string equality, so "color" and "Color" are not
            // duplicates. Two entries named "color" fail with "color" listed.
            var duplicatedValues = calculatableStyles.GroupBy(x => x.Name).Where(x => x.Count() > 1).ToArray();
            if (duplicatedValues.Any())
                throw new InvalidOperationException(string.Format(Errors.DuplicatedCalculatableStyle,
                    string.Join(", ", duplicatedValues.Select(el => el.Key))));

            var variableDeclarationString = string.Empty;
            var switchesDeclarationString = string.Empty;
            var calculatedStyle = string.Empty;
            foreach (var calculatableStyle in calculatableStyles)
            {
                ThrowIfNotValidCalculatableStyle(calculatableStyle);
                var template = calculatableStyle.Template;
                // A value whose `$(Name)` does not occur in the template is skipped, and no
                // variable is declared for it.
                foreach (var value in calculatableStyle.Values)
                {
                    if (template.Contains("$(" + value.Name + ")"))
                    {
                        IParseVariable? dataTreeVar = null;
                        switch (value.Type)
                        {
                            case StyleValueType.Requisite:
                                // A requisite value must be a non-blank string path into the data
                                // tree.
                                if (value.Value is not string requisiteValue || string.IsNullOrWhiteSpace(requisiteValue))
                                    throw new NotSupportedException(string.Format(Errors.CalculatableStyleValueWrongType, value.Type));
                                dataTreeVar = DeclareValueIfNotExist(tag, context, ref variableDeclarationString, requisiteValue);
                                break;
                            case StyleValueType.Switch:
                                // GetSwitchDeclaration assigns dataTreeVar through ref, so the
                                // null-forgiving access below relies on both branches setting it.
                                switchesDeclarationString += GetSwitchDeclaration(tag, context, ref dataTreeVar, value, ref variableDeclarationString);
                                break;
                            default: throw new InvalidOperationException(string.Format(Errors.NotSupportedEnumValue, value.Type, nameof(StyleValueType)));
                        }

                        // Replaces every occurrence. For example, "1px solid $(c)" with c bound to
                        // variable X becomes "1px solid @(X)".
                        template =template.Replace("$(" + value.Name + ")", "@(" + (dataTreeVar!.Name) + ")");
                    }
                }

                // Any placeholder still left names a value missing from Values, so it is reported
                // with the entry's name.
                var containers = Regex.Matches(template, ValueContainerRegExp);

                if (containers.NullableAny())
                    throw new InvalidOperationException(string.Format(Errors.CalculatableStyleValueNotFound,
                        calculatableStyle.Name, string.Join(", ", containers.Select(el => el.Value))));

                // For example, name "border" and template "1px solid @(X)" give "border: 1px solid
                // @(X);". A template already ending in ";" gets a trailing space instead.
                calculatedStyle += $"{calculatableStyle.Name}: " + template + (template.Trim().EndsWith(";") ? " " : ";");
            }

            // Plain variable declarations come before the switch chains, because the chains read
            // requisite variables declared in the first part.
            declarationString = $"@{{{Environment.NewLine}{variableDeclarationString}{Environment.NewLine}{switchesDeclarationString}}}";
            return calculatedStyle;
        }

        private string GetSwitchDeclaration(HtmlTag tag, IDocumentParseContext context,
            ref IParseVariable? upperValueVar, CalculatableStyleValue calculatableStyleValue, ref string variableDeclarationString)
        {
            // A switch value must deserialize to a non-empty array of case containers.
            if (calculatableStyleValue.Value is not CaseStyleContainer[] conditions ||
                conditions.Any() == false)
                throw new InvalidOperationException(string.Format(Errors.CalculatableStyleValueWrongType,
                    calculatableStyleValue.Type));

            if (conditions.Length == 1 && conditions[0].ExpressionId.Equals(DefaultExpressionKey, StringComparison.InvariantCultureIgnoreCase))
                throw new InvalidOperationException(Errors.CalculatableStyleSwitchCantHasOnlyDefaultCase);

            // The generated code uses the Name of the returned variable, not the value's own name.
            upperValueVar = context.Structure.DeclareValue(new Variable
            {
                Name = calculatableStyleValue.Name
            });
            variableDeclarationString ??= string.Empty;
            var switchDeclarationString = string.Empty;
            // Starts as an empty string, so the variable still has a value when no case matches
            // and there is no default.
            variableDeclarationString += $"var {upperValueVar!.Name} = string.Empty;{Environment.NewLine}";

            // The key is false for ordinary cases and true for the default. OrderBy is stable and
            // puts false first, so ordinary cases keep their array order and the default comes
            // last.
            foreach (var condition in conditions.OrderBy(c => c.ExpressionId.Equals(DefaultExpressionKey, StringComparison.InvariantCultureIgnoreCase)))
            {
                // A case without a value stops parsing and names the whole switch value.
                var caseStyleValue = condition.Value ??
                    throw new InvalidOperationException(string.Format(Errors.CalculatableStyleHasNoValues, calculatableStyleValue.Name));

                var path = string.Empty;
                IParseVariable? pathVar = null;
                switch (caseStyleValue.Type)
                {
                    case CaseStyleValueType.Requisite:
                        {
                            pathVar = DeclareValueIfNotExist(tag, context, ref variableDeclarationString, caseStyleValue.Value);
                            // The `?.` makes a null requisite yield null instead of throwing in
                            // the generated code.
                            path += pathVar.Name + "?.ToString();";
                            break;
                        }
                    case CaseStyleValueType.Constant:
                        // A constant is emitted as an escaped C# string literal, so its text
                        // stays a value and never becomes generated code.
                        path = SymbolDisplay.FormatLiteral(caseStyleValue.Value, true) + ";";
                        break;
                    default:
                        throw new InvalidOperationException(string.Format(Errors.NotSupportedEnumValue,
                            caseStyleValue.Type, nameof(CaseStyleValueType)));
                }

                // The default case becomes a trailing else. The loop walks it after the other cases,
                // which keep their array order, so it never precedes an else if.
                if (condition.ExpressionId.Equals(DefaultExpressionKey, StringComparison.InvariantCultureIgnoreCase))
                    switchDeclarationString += $"else {{{Environment.NewLine}{upperValueVar.Name} = {path}";
                else
                {
                    // The expression id is checked at parse time. The generated code looks it up
                    // again by the same id in the model's parse context when it runs.
                    if (context.Expressions?.TryGetValue(condition.ExpressionId, out _) != true)
                        throw new InvalidOperationException(string.Format(Errors.ExpressionWithIdNotFound,
                            condition.ExpressionId));
                    // Because the default sorts last, the string is empty only for the first
                    // ordinary case, which opens the chain with "if".
                    switchDeclarationString += (string.IsNullOrEmpty(switchDeclarationString) ? "if " : "else if ");
                    // The current structure position is written into the generated code as a
                    // literal, and the expression is awaited with the model and that position.
                    switchDeclarationString +=
                        $"(await {TemplateDataModel.ModelPropertyName}.{nameof(TemplateDataModel.ParseContext)}.{nameof(context.Expressions)}[\"{condition.ExpressionId}\"].Value" +
                        $".{nameof(Expression.EvaluateAsync)}({TemplateDataModel.ModelPropertyName}, {context.Structure.Position})){Environment.NewLine}" +
                        $"{{{Environment.NewLine}{upperValueVar.Name} = {path}";
                }

                // Closes the brace opened by each case, whether it is the default or not.
                switchDeclarationString += Environment.NewLine + "}" + Environment.NewLine;
            }

            return switchDeclarationString;
        }

        /// <summary>
        /// Resolves the path through the requisites manager, builds the call for the execution
        /// context, and reuses a visible variable bound to a strictly equal field. A new variable
        /// is declared and a `var name = call;` line appended only when no such variable exists.
        /// SingleOrDefault throws if more than one visible variable matches.
        /// </summary>
        private IParseVariable DeclareValueIfNotExist(HtmlTag tag, IDocumentParseContext context, ref string variableDeclarationString, string path)
        {
            var dataTreeField = DataTreeComponent.CreateAndFind(_requisitesManager, path);
            var dataTreeCall = _callManager.BuildCall(tag, context, dataTreeField,
                FieldCallContext.Execution, true);

            var dataTreeVar = context.Structure.Current.VisibleVariables.SingleOrDefault(uv => 
                uv.Field.StrictEqual(dataTreeField));
            if (dataTreeVar == null)
            {
                dataTreeVar ??= context.Structure.DeclareValue(dataTreeField);
                variableDeclarationString += $"var {dataTreeVar.Name} = {dataTreeCall};{Environment.NewLine}";
            }

            return dataTreeVar;
        }

        private static void ThrowIfNotValidCalculatableStyle(CalculatableStyle val)
        {
            // The template must contain at least one placeholder matching ValueContainerRegExp.
            if (string.IsNullOrWhiteSpace(val.Template) || Regex.Matches(val.Template, ValueContainerRegExp).Count == 0)
                throw new TagStructureExteption(string.Format(Errors.CalculatableStyleTemplateHasNoValidValue,
                    val.Name));

            // Values must be non-empty and every value must have a non-blank name.
            if (val.Values.NullableAny() == false || val.Values.NullableAny(c => string.IsNullOrWhiteSpace(c.Name)))
                throw new TagStructureExteption(string.Format(Errors.CalculatableStyleHasNoValues, val.Name));

            // Value names within one entry must be unique, using the same case-sensitive grouping
            // as entry names.
            var duplicatedValues = val.Values.GroupBy(x => x.Name).Where(x => x.Count() > 1).ToArray();
            if (duplicatedValues.Any())
                throw new InvalidOperationException(string.Format(Errors.DuplicatedCalculatableStyleValue, val.Name,
                    string.Join(", ", duplicatedValues.Select(el => el.Key))));
        }
    }
}
