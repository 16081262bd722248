/*
 * Implements the Where method, whose argument is the id of an expression stored in the parse
 * context. At parse time BuildCall wraps the current call string in a call to that expression's
 * EvaluateWhereAsync. At render time ProcessAsync runs the same expression directly on the value.
 * GetExpressionId resolves and checks the id for both paths.
 */
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites.Models;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.Storage;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method
{
	/// <summary>
	/// Обработчик модификаторов полей и переменных с атрибутом where=param1:value1,param2:value2
	/// </summary>
	public class WhereMethodFieldProcessorPart : BaseMethodFieldProcessorPart
	{
		public override string MethodName => "Where";

		/// <inheritdoc />
		public WhereMethodFieldProcessorPart(IRequisitesManager requisitesManager) : base(requisitesManager)
		{
		}

		/// <inheritdoc />
		public override async Task<object> ProcessAsync(object fieldValue, IFieldPointer field, int order, TemplateDataModel tdm,
			CancellationToken cancellationToken = default)
		{
			var context = tdm.ParseContext;
			// The id is checked before the value, so an unknown expression throws even when the
			// value is null.
			var expressionId = GetExpressionId(context, field.Modifiers[order]);

			// Strings are enumerable as characters, so they are excluded explicitly along with
			// null and non-sequences.
			if (fieldValue == null || fieldValue is string || fieldValue is not IEnumerable collection)
			{
				return null;
			}

			// Inside an iterator or root-entity scope the expression filters with that scope's
			// variables; elsewhere the field is passed too. Every item is cast to IKeyedEntity, so
			// any other element type throws InvalidCastException.
			if (context.Structure.Current.DeclaredScopes?.Any(s => s.Type is ScopeType.Iterator or ScopeType.RootEntity) ==
			    true)
			{
				return await context.Expressions[expressionId].Value.EvaluateWhereAsync(
					collection.Cast<IKeyedEntity>().ToList(), tdm, context.Structure.Current.Order, cancellationToken);
			}

			return await context.Expressions[expressionId].Value.EvaluateWhereAsync(
				collection.Cast<IKeyedEntity>().ToList(), field, tdm, context.Structure.Current.Order, cancellationToken);
		}

		/// <inheritdoc />
		public override void BuildCall(IDocumentParseContext context, IFieldPointer field, int order, bool awaitSupportive,
			ref string callString, params IParseVariable[] locals)
		{
			var expressionId = GetExpressionId(context, field.Modifiers[order]);

			// An iterator filters with its own variables (its field's methods leave a collection);
			// a value (e.g. Lines.$Where:e1.$Length) is filtered by the field itself, found in the
			// data tree at render time, as ProcessAsync does outside iterators.
			var arrayField = field is DataTreeComponent dtc && field.Modifiers[^1].Key is not ("Take" or "Skip" or "Where")
				? $"Model.ParseContext.RootModel.DataTree.Find(\"{dtc.GetStringTree()}\"), "
				: string.Empty;
			// nameof keeps the generated text in step with renamed members. With id e1, callString
			// Model.Lines, order 3 and an empty arrayField, this builds
			// Model.ParseContext.Expressions["e1"].Value.EvaluateWhereAsync(Model.Lines, Model,
			// 3).
			var invokeCall =
				$"Model.ParseContext.{nameof(DocumentParseContext.Expressions)}[\"{expressionId}\"].Value" +
				$".{nameof(Expression.EvaluateWhereAsync)}({callString}, {arrayField}Model, {context.Structure.Current.Order})";

			// The outer parentheses let later chained methods apply to the filtered result.
			// Without await support, the generated code blocks on the task synchronously.
			callString = awaitSupportive
				? $"(await {invokeCall})"
				: $"({invokeCall}.GetAwaiter().GetResult())";
		}

		/// <inheritdoc />
		public override ModelProperty TryGetFieldInfo(IFieldPointer field)
		{
			return TryGetCollectionMethodFieldInfo(field);
		}

		private static string GetExpressionId(IDocumentParseContext context, IFieldModifier modifier)
		{
			var expressionId = modifier.Args.ToString();

			// A null Expressions dictionary counts as not found.
			if (context.Expressions?.TryGetValue(expressionId, out _) != true)
			{
				throw new TemplateStructureException(string.Format(Errors.ExpressionWithIdNotFound, expressionId));
			}

			return expressionId;
		}
	}
}
