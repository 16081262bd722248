/*
 * Implements the Take method, which keeps only the first N items of a collection. At render time
 * it filters a value directly; at parse time it appends a Take call to the generated call string
 * instead.
 */
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using System.Collections;
using Briraria.Platform.PrintService.Exceptions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites.Models;
using System.Collections.Generic;
using System.Globalization;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method
{
	/// <summary>
	/// Обработчик модификаторов полей и переменных с атрибутом take=N
	/// </summary>
	public class TakeMethodFieldProcessorPart : BaseMethodFieldProcessorPart
	{
		public override string MethodName => "Take";

		/// <inheritdoc />
		public TakeMethodFieldProcessorPart(IRequisitesManager requisitesManager) : base(requisitesManager)
		{
		}

		/// <inheritdoc />
		public override Task<object> ProcessAsync(object fieldValue, IFieldPointer field, int order, TemplateDataModel tdm,
			CancellationToken cancellationToken = default)
		{
			if (fieldValue != null && fieldValue is IEnumerable collection)
			{
				// Anything not enumerable yields null. The argument is read with int.Parse, so
				// non-numeric text throws FormatException, and a count of zero or less gives an
				// empty list, as LINQ Take does. The result is materialised as a list.
				return Task.FromResult((object)collection.Cast<object>().Take(int.Parse((string)field.Modifiers[order].Args)).ToList());
			}

			return Task.FromResult<object>(null);
		}

		/// <inheritdoc />
		public override void BuildCall(IDocumentParseContext context, IFieldPointer field, int order, bool awaitSupportive,
			ref string callString, params IParseVariable[] locals)
		{
			// Parsing and then reformatting with the invariant culture means only an integer
			// literal reaches the generated code. With Args "3" and callString "Model.Items" the
			// result is "Model.Items?.Take(3)", and ?. keeps a null collection null.
			var count = int.Parse((string)field.Modifiers[order].Args);
			callString += $"?.Take({count.ToString(CultureInfo.InvariantCulture)})";
		}

		/// <inheritdoc />
		public override ModelProperty TryGetFieldInfo(IFieldPointer field)
		{
			return TryGetCollectionMethodFieldInfo(field);
		}
	}
}
