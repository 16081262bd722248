/*
 * Routes field method modifiers to method parts, one part per method name. At parse time BuildCall
 * walks the field's modifiers in order and lets each matching part append to the same call string,
 * so the methods chain left to right. At render time InvokeAsync and InvokeCollectionAsync read
 * the part name from the first argument and hand the remaining arguments to that part.
 */
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.Storage;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using Briraria.Platform.PrintService.Localization;
using System.Linq;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method
{
	public class MethodFieldProcessor : IFieldProcessor
	{
		public const string Key = "BRIRARIAMethodFieldProcessor";

		/// <summary>
		/// Keeps injection order, which decides which part answers TryGetFieldInfo first. It is
		/// null when the constructor gets no parts.
		/// </summary>
		private readonly IMethodFieldProcessorPart[] _parts;

		/// <summary>
		/// Maps a method name to its index in _parts, for Invokable parts only; the render-time
		/// calls look parts up here.
		/// </summary>
		private readonly Dictionary<string, int> _invokablePartIndexes;

		public bool Invokable => true;

		public string InvokationKey => Key;

		public MethodFieldProcessor(IEnumerable<IMethodFieldProcessorPart> parts)
		{
			if (!parts.NullableAny())
			{
				return;
			}

			_parts = parts.ToArray();

			// Names must be unique because BuildCall picks a part by name with SingleOrDefault;
			// the error lists every duplicated name.
			var multikeyParts = parts.GroupBy(p => p.MethodName).Where(g => g.Count() > 1).ToArray();

			if (multikeyParts.Any())
			{
				var multikeyNames = multikeyParts.Select(g => g.Key).ToArray();
				throw new InvalidOperationException(
					string.Format(Errors.DuplicatedMethodProcessorPartKeys, string.Join(", ", multikeyNames))
				);
			}

			_invokablePartIndexes = new Dictionary<string, int>();
			for (var i = 0; i < _parts.Length; i++)
			{
				if (_parts[i].Invokable)
				{
					_invokablePartIndexes.Add(_parts[i].MethodName, i);
				}
			}
		}

		public void ModifyField(HtmlTag tag, IDocumentParseContext context, IFieldPointer field)
		{
		}

		/// <summary>
		/// Пытмаемся получить информацию о типе поля и видимости относительно возможных модификаторов поля
		/// методами каждого обработчика
		/// </summary>
		/// <param name="field">поле</param>
		/// <returns>Информация о модели с примененными модификаторами или null, если ни один метод не смог сформировать информацию</returns>
		public ModelProperty TryGetFieldInfo(IFieldPointer field)
		{
			foreach (var part in _parts)
			{
				var modifiedInfo = part.TryGetFieldInfo(field);
				if (modifiedInfo != null)
					return modifiedInfo;
			}

			return null;
		}

		public bool ProcessesCall(IDocumentParseContext context, IFieldPointer field, FieldCallContext type, params IParseVariable[] locals)
		{
			if (field is DataTreeComponent dataTree)
			{
				if (dataTree.Modifiers.NullableAny(m => m is MethodFieldModifier))
				{
					// With no parts configured, the field is not claimed even if it has method
					// modifiers.
					return _parts.NullableAny();
				}
			}
			return false;
		}

		public void BuildCall(IDocumentParseContext context, IFieldPointer field, bool awaitSupportive, ref string callString, params IParseVariable[] locals)
		{
			for (var i = 0; i < field.Modifiers.Count; i++)
			{
				var methodInfo = field.Modifiers[i];
				if (methodInfo is MethodFieldModifier)
				{
					var part =
						_parts.SingleOrDefault(p => p.MethodName == methodInfo.Key)
						?? throw new InvalidOperationException(string.Format(Errors.UnknownFieldMethod, methodInfo.Key));
					// The modifier's index lets the part read its own arguments from
					// field.Modifiers[i]. For example, a Skip modifier with 2 followed by a Take
					// modifier with 3 turns callString into "...?.Skip(2)?.Take(3)".
					part.BuildCall(context, field, i, awaitSupportive, ref callString, locals);
				}
			}
		}

		public async Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder, params object[] args)
		{
			// No arguments means no method to run, so the value passes through unchanged.
			if (!args.NullableAny())
			{
				return fieldValue;
			}

			var callArgs = args.ToList();
			// The rest of args are the part's own arguments. A name with no invokable part makes
			// the dictionary indexer throw KeyNotFoundException.
			var partKey = args[0] as string;
			callArgs.RemoveAt(0);

			return await _parts[_invokablePartIndexes[partKey]]
				.InvokeAsync(model, fieldValue, tagOrder, callArgs.ToArray());
		}

		public async Task<List<IKeyedEntity>> InvokeCollectionAsync(TemplateDataModel model, object collection, int tagOrder, params object[] args)
		{
			if (!args.NullableAny())
			{
				// With no method named, the collection is only copied to a list, or is null if it
				// is not a sequence of keyed entities.
				return (collection as IEnumerable<IKeyedEntity>)?.ToList();
			}

			var callArgs = args.ToList();
			var partKey = args[0] as string;
			callArgs.RemoveAt(0);

			return await _parts[_invokablePartIndexes[partKey]]
				.InvokeCollectionAsync(model, collection, tagOrder, callArgs.ToArray());
		}
	}
}
