/*
 * Resolves template field pointers, either data tree paths or template variables, into C#
 * expression text while parsing and into values while rendering. BuildCall produces text that
 * names a visible parse variable, walks a null-conditional member chain, or calls back into
 * Model.CallManager with InvokationKey and an InvokationType number. InvokeAsync and
 * InvokeCollectionAsync read that number back and dispatch on it. GetFieldValueAsync climbs from a
 * component to an ancestor held by a variable with a getter, then walks down the rest of the path,
 * applying virtual properties and modifier processors. Virtual property results are shifted to the
 * user's time zone and passed through string replacements, except for custom model paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Render.Data.Model.Builder;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.Storage;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Initializer
{
	public class DefaultFieldInitializer : IFieldInitializer
	{
		/// <summary>
		/// Method modifier key that makes an array field read the current item rather than the
		/// array, as checked in BuildCall.
		/// </summary>
		public const string ElementMethodName = "Element";
		
		private readonly IRequisitesManager _requisitesManager;
		/// <summary>
		/// Null when the constructor receives a null sequence; used both for method parts while
		/// building calls and for modifier processing at render time.
		/// </summary>
		private readonly IFieldModifierProcessor[] _modifierProcessors;
		
		/// <summary>
		/// Written as the first argument of every generated CallManager call.
		/// </summary>
		public string InvokationKey => "BRIRARIAPrintService_DefaultFieldInitializer";
		
		/// <summary>
		/// Only these two pointer kinds get a result from the public BuildCall and
		/// GetFieldValueAsync; any other kind yields null.
		/// </summary>
		public Type[] TargetFieldPointerTypes =>
			new[]
			{
				typeof(DataTreeComponent),
				typeof(Variable)
			};

		public DefaultFieldInitializer(IRequisitesManager requisitesManager, IEnumerable<IFieldModifierProcessor> modifierProcessors)
		{
			_requisitesManager = requisitesManager ?? throw new ArgumentNullException(nameof(requisitesManager));
			_modifierProcessors = modifierProcessors?.ToArray();
		}

		/// <summary>
		/// Data tree components are built with virtual properties deployed and not as a path
		/// fragment, and only the expression text is returned.
		/// </summary>
		public string BuildCall(IDocumentParseContext context, IFieldPointer field, bool awaitSupportive,
			params IParseVariable[] locals)
		{
			if (field is DataTreeComponent component)
			{
				return BuildCall(context, component, true, awaitSupportive, false, locals).Call;
			}
			
			if (field is Variable variable)
			{
				return BuildCall(context, variable, awaitSupportive, locals);
			}

			return null;
		}
		
		/// <summary>
		/// A plain variable returns its stored Value by name, and the result is null when the
		/// context has no variable map.
		/// </summary>
		public async Task<object> GetFieldValueAsync(IFieldPointer field, TemplateDataModel model, params IParseVariable[] locals)
		{
			IDocumentParseContext context = model.ParseContext;

			if (field is DataTreeComponent curField)
			{
				return await GetFieldValueAsync(curField, model, locals);
			}

			// A tag's copy of a variable has no requisite field; the template's variable has it.
			if (field is Variable variable && variable.IsRequisite)
			{
				return await GetFieldValueAsync(context.Variables[variable.Name].Requisite, model, locals);
			}

			if (field is Variable)
			{
				return context.Variables?[field.Name].Value;
			}

			return null;
		}

		/// <summary>
		/// Members are emitted as ints into generated code and read back from args[0], so their
		/// numeric values must stay stable.
		/// </summary>
		private enum InvokationType
		{
			Virtual,
			Variable
		}

		/// <summary>
		/// args[0] holds the InvokationType number, and for Virtual args[1] holds the path segment
		/// string; an unknown number yields null.
		/// </summary>
		public async Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder, params object[] args)
		{
			return (InvokationType)(int)args[0] switch
			{
				InvokationType.Virtual => await InvokeVirtualAsync(fieldValue, model, tagOrder,args),
				InvokationType.Variable => await InvokeVariableAsync(fieldValue, model, tagOrder),
				_ => null
			};
		}
		
		/// <summary>
		/// Only variable invocations can yield a collection, and a result that is not a sequence of
		/// keyed entities gives null.
		/// </summary>
		public async Task<List<IKeyedEntity>> InvokeCollectionAsync(TemplateDataModel model, object fieldValue, int tagOrder, params object[] args)
		{
			if ((InvokationType)(int)args[0] != InvokationType.Variable)
			{
				return null;
			}
			
			var list = await InvokeVariableAsync(fieldValue, model, tagOrder) is IEnumerable<IKeyedEntity> entities ? entities.ToList() : null;
			return list;
		}

		private (IParseVariable Parent, string Call) BuildCall(IDocumentParseContext context, DataTreeComponent field,
			bool deployVirtuals, bool awaitSupportive, bool isPathFragment = false, params IParseVariable[] locals)
		{
			// Works on a copy; each local replaces a visible variable of the same name and goes to
			// the end, so the Last lookups below prefer locals.
			var visibleVars = context.Structure.Current.VisibleVariables?.ToList() ?? new List<IParseVariable>();

			if (locals?.Any() == true)
			{
				foreach (var local in locals)
				{
					var index = visibleVars.FindIndex(v => v.Name == local.Name);
					if (index >= 0)
					{
						visibleVars.RemoveAt(index);
					}
					visibleVars.Add(local);
				}
			}

			IParseVariable[] vars;
			if (visibleVars.Any())
			{
				// Keeps only variables bound to this field or one of its ancestors.
				var parents = field.GetParents()?? new List<DataTreeComponent>();
				parents.Add(field);
				
				visibleVars = visibleVars
					.Where(pv => parents.Any(p => pv.Field.BondEqual(p)))
					.ToList();

				// Outside a path fragment a variable must be bound strictly to this field; inside
				// one, bond equality is enough.
				vars = visibleVars
					.Where(p => p.Field is DataTreeComponent bondComp &&
					            (!isPathFragment && bondComp.StrictEqual(field) || isPathFragment &&
						            bondComp.BondEqual(field)) && HasSameMethods(p, field))
					.ToArray();
			}
			else
			{
				visibleVars = new List<IParseVariable>();
				
				vars = visibleVars
					.Where(p => p.Field is DataTreeComponent bondComp &&
					            (!isPathFragment && bondComp.StrictEqual(field) || isPathFragment &&
						            bondComp.BondEqual(field)))
					.ToArray();
			}

			// True when the field carries an Element method modifier.
			var isElementMethod = field.Modifiers?.Any() == true && field.Modifiers.Any(m =>
				m is MethodFieldModifier && m.Key == ElementMethodName);
			
			IParseVariable varPair = null;
			if (vars.Any())
			{
				// For an array without Element, the field is still read as an element when the tag
				// sits inside the iterator that declared the array variable. With the iterator at
				// order 3 paired with order 9, a tag at order 5 reads the item and a tag at order
				// 10 reads the array.
				if (field is { IsArray: true } && !isElementMethod)
				{
					varPair = vars
						.OfType<IParseVariableArray>()
						.LastOrDefault();
					
					isElementMethod = isElementMethod || varPair is not null && 
						context.Structure.Current.Order > varPair.Source.Order &&
						(varPair.Source.Pair is null && varPair.Source.IsOpened || 
							varPair.Source.Pair is not null && context.Structure.Current.Order < varPair.Source.Pair.Order);

					varPair = isElementMethod ? vars
						.OfType<IParseVariableArrayItem>()
						.Last() : varPair;
				}
				else
				{
					// Non-array fields and Element calls take the innermost value variable.
					varPair = vars
						.OfType<IParseVariableValue>()
						.Last();
				}
			}
			else if (field.Modifiers.Any(x => x.Key.Contains("CounterValue")) && field.IsArray || field.IsRoot)
			{
				varPair = visibleVars
					.OfType<IParseVariableArray>()
					.LastOrDefault();
			}

			// A found variable stands for the whole path, so its name is the entire call.
			if (varPair is not null)
			{
				return (varPair, varPair.Name);
			}

			// Otherwise the expression starts at a value variable bound to the root component, or
			// at the root's own name.
			var parsedPath = field.GetParsedTree();
			var pathComp = field.GetRootComponent();

			var startField = visibleVars.FirstOrDefault(p =>
				p.Field.BondEqual(pathComp) && p is IParseVariableValue);
			var call = startField?.Name ?? pathComp.Name;

			// Each later segment either restarts the call from a variable holding it or extends
			// the call by one step.
			for (int i = 1; i < parsedPath.Length; i++)
			{
				pathComp = pathComp.ChildComponents.Single(c => c.Name == parsedPath[i]);
				// The innermost variable wins (visible ones come outermost first, locals last), so an
				// iterator's item is taken over an outer value of the same field, e.g. its $Length.
				varPair = visibleVars.LastOrDefault(p =>
				{
					if(p is IParseVariableValue)
					{
						// Intermediate segments, or any segment of a fragment, match by bond; the
						// final segment of a full path must match strictly.
						if ((i < parsedPath.Length - 1 || isPathFragment) && p.Field.BondEqual(pathComp))
						{
							return HasSameMethods(p, pathComp);
						}

						return p.Field is DataTreeComponent bondComp && bondComp.StrictEqual(pathComp) && HasSameMethods(p, pathComp);
					}

					return false;
				});
				if (varPair is null)
				{
					// For a parsed path of Order, Lines and Total, i = 2 gives
					// "Order.Lines.Total".
					string pathSegment = string.Join(".", parsedPath[..(i + 1)]);
					// A virtual property becomes a render-time callback on the current expression
					// and is cast to the property's type, awaited or blocked on depending on
					// awaitSupportive.
					if (deployVirtuals && pathComp.PropertyInfo is ModelVirtualProperty cast)
					{
						call = $"Model.{nameof(TemplateDataModel.CallManager)}.{nameof(TemplateDataModel.CallManager.InvokeAsync)}(" +
						       $"\"{InvokationKey}\", Model, {call}, {context.Structure.Current.Order}, {(int) InvokationType.Virtual}, " +
						       $"\"{pathSegment}\")";
						call = awaitSupportive
							? $"(({cast.CSharpType.GetCastName()})await {call})"
							: $"(({cast.CSharpType.GetCastName()}){call}.GetAwaiter().GetResult())";
					}
					else
					{
						// Dots inside a component name become null-conditional too, so "A.B"
						// appends "?.A?.B".
						if (pathComp.Name.Contains("."))
						{
							call += $"?.{pathComp.Name.Replace(".", "?.")}";
						}
						else
						{
							call += $"?.{pathComp.Name}";
						}
					}

					// Methods on an array in the middle of the path are applied as GetFieldValueAsync
					// does; one that picks an item ($First, $Last) leaves a one-item sequence, and
					// the path goes on from that item.
					if (i < parsedPath.Length - 1 && pathComp.IsArray && pathComp.Modifiers.Any())
					{
						var methodParts = _modifierProcessors.OfType<IMethodFieldProcessorPart>().ToArray();
						for (int m = 0; m < pathComp.Modifiers.Count; m++)
						{
							methodParts.FirstOrDefault(p => p.CanProcess(pathComp, m))?.BuildCall(context, pathComp, m, awaitSupportive, ref call, locals);
						}
						if (methodParts.Select(p => p.TryGetFieldInfo(pathComp)).FirstOrDefault(f => f != null) is { IsArray: false })
						{
							call += "?.FirstOrDefault()";
						}
					}
				}
				else //It's okay VariableArray even, because if it should be used element - it's processing earlier!
				{
					// A variable holding this segment becomes the new start, and earlier segments
					// are dropped from the call.
					startField = varPair;
					call = varPair.Name;
				}
			}

			// The parent is null when no variable started the path.
			return (startField, call);
		}

		/// <summary>
		/// A variable computed over a path stands for another path only when each segment of both
		/// carries the same methods: "Lines.$Length" is no start for "Lines.$First.Product", nor
		/// "Lines.$First.Product" for "Lines.$Last.Product". An iterator's item stands for its
		/// collection whatever the methods the iteration applied.
		/// </summary>
		private static bool HasSameMethods(IParseVariable variable, DataTreeComponent component)
		{
			// Lists, from the component up through its parents, the method modifiers of each
			// level; Zip stops at the shorter chain, so only the common depth is compared.
			static IEnumerable<MethodFieldModifier[]> Methods(DataTreeComponent c) =>
				(c.GetParents() ?? new List<DataTreeComponent>()).Prepend(c)
				.Select(p => p.Modifiers.OfType<MethodFieldModifier>().ToArray());

			return variable is IParseVariableArrayItem || variable.Field is not DataTreeComponent varComp ||
			       Methods(varComp).Zip(Methods(component)).All(pair => pair.First.SequenceEqual(pair.Second));
		}

		private string BuildCall(IDocumentParseContext context, Variable field, bool awaitSupportive,
			params IParseVariable[] locals)
		{
			// Inside an iterator over the variable the tag reads the iteration's item.
			if (!field.IsArray && context.Structure.Current.VisibleVariables?.OfType<IParseVariableArrayItem>()
				    .LastOrDefault(v => v.Field.BondEqual(field)) is { } item)
			{
				return item.Name;
			}

			// Requisite variables are resolved at render time through InvokationType.Variable;
			// array variables go through InvokeCollectionAsync.
			if (field.IsRequisite)
			{
				var methodName = field.IsArray ? nameof(TemplateDataModel.CallManager.InvokeCollectionAsync) : nameof(TemplateDataModel.CallManager.InvokeAsync);
				var call = $"Model.{nameof(TemplateDataModel.CallManager)}.{methodName}(" +
				           $"\"{InvokationKey}\", Model, " +
				           $"\"{field.Name}\", {context.Structure.Current.Order}, {(int) InvokationType.Variable})";
				return awaitSupportive ? $"(await {call})" : $"({call}.GetAwaiter().GetResult())";
			}
			
			// Plain variables are read straight from the parse context by name at render time; an
			// array is iterated as a sequence of its items.
			var value = $"Model.{nameof(TemplateDataModel.ParseContext)}.{nameof(IDocumentParseContext.Variables)}[\"{field.Name}\"].{nameof(Variable.Value)}";
			return field.IsArray ? $"({value} as System.Collections.IEnumerable)?.Cast<object>()" : value;
		}

		private async Task<object> GetFieldValueAsync(DataTreeComponent field, TemplateDataModel model, IParseVariable[] locals)
		{
			var context = model.ParseContext;
			var curField = field;
			var call = field.GetStringTree(".");
			IParseVariable hidingVar = null;
			// The first pass builds the full path, and later passes build ancestors as path
			// fragments.
			bool first = false;

			List<object> processedFields = new List<object> { curField };
			// Climbs parents until a variable with a getter holds the current component.
			while (curField != null && hidingVar?.Getter == null)
			{
				var local = BuildCall(context, curField, deployVirtuals: false, awaitSupportive: true, first, locals);
				hidingVar = local.Parent;

				curField = curField.Parent;
				first = true;
				// Compared by reference; seeing a parent twice stops the climb with an error.
				if (processedFields.Contains(curField, ReferenceEqualityComparer.Instance))
				{
					throw new InvalidOperationException(Errors.SupposedCycle);
				}
				processedFields.Add(curField);
			}

			if (hidingVar == null || hidingVar.Getter == null)
			{
				throw new RenderTimeException(string.Format(Errors.CantFindRootInstanceOfPath, call));
			}

			// The variable's component is mapped to the matching ancestor of field by name and
			// depth, or to field itself when none matches.
			curField = hidingVar.Field is DataTreeComponent comp ? comp : ((Variable)hidingVar.Field).Requisite;
			curField = field.GetParents()?.SingleOrDefault(p => p.Name == curField.Name && p.Depth == curField.Depth) ??
			           field; //Because start point fot recalculate can be will be several times _inside_ parent

			var rootStr = curField.GetStringTree(".");
			// For call "Order.Lines.Total" and rootStr "Order" this gives Lines and Total; an
			// equal string gives no elements.
			var pathElements = call == rootStr
				? new List<string> { }
				: call[(rootStr.Length + 1)..].Split(".").ToList();

			var result = hidingVar.Getter();
			if (result is not null && !pathElements.Any())
			{
				// A collection reached with no path left still gets modifiers applied when field
				// has any.
				if (result is IEnumerable && field.Modifiers.Count > 0)
				{
					await processField(curField);
				}

				return result;
			}

			// When the getter yields a collection but the path continues, the iterator's current
			// item is used instead.
			if(result is IEnumerable enumerable && result is not string && pathElements.Count > 0)
			{
				result = DataBindIteratorAttributeParserBase.GetArrayItemVar(hidingVar.Source).Getter();
			}
			// Each step needs a keyed entity; a virtual property is evaluated, anything else is
			// read through the indexer, and the component's modifiers then run on the value.
			while (result is not null && pathElements.Any())
			{
				if (result is not IKeyedEntity entityValue)
				{
					throw new RenderTimeException(Errors.CantHandleNonSchemeEntity);
				}

				curField = curField.ChildComponents.SingleOrDefault(c => c.Name == pathElements[0]);
				result =
					curField?.PropertyInfo is ModelVirtualProperty virtProp ? 
						await GetVirtualFieldValueAsync(result, model, curField, locals) : 
						entityValue[pathElements[0]];

				if (curField is not null && curField.Modifiers?.Any() == true)
				{
					await processField(curField);
				}
				
				pathElements.RemoveAt(0);
			}
			
			// Sequences of keyed entities are materialized into a list.
			return result is IEnumerable<IKeyedEntity> list ? list.ToList() : result;

			// CounterValue modifiers replace the result with the array variable's counter; each
			// other modifier goes to the first processor that accepts its index, and unmatched
			// ones are skipped.
			async Task processField(DataTreeComponent processingField)
			{
				for (int i = 0; i < processingField.Modifiers.Count; i++)
				{
					if (processingField.Modifiers[i].Key.Contains("CounterValue") && hidingVar is IParseVariableArray array)
					{
						result = array.CounterGetter();
						continue;
					}
					
					var modifierProcessor =
						_modifierProcessors.FirstOrDefault(m => m.CanProcess(processingField, i));
					if (modifierProcessor is not null)
					{
						result = await modifierProcessor.ProcessAsync(result, processingField, i, model);
					}
				}
			}
		}

		/// <summary>
		/// A missing value, missing args or a non-string path yields null; Position is set to the
		/// calling tag's order before evaluation.
		/// </summary>
		private async Task<object> InvokeVirtualAsync(object fieldValue, TemplateDataModel model, int tagOrder, params object[] args)
		{
			if (fieldValue is null || !args.NullableAny() || args[1] is not string propPath)
			{
				return null;
			}

			model.ParseContext.Structure.Position = tagOrder;
			return await GetVirtualFieldValueAsync(fieldValue, model, propPath);
		}

		/// <summary>
		/// Any exception while resolving the path is swallowed and gives null.
		/// </summary>
		private async Task<object> GetVirtualFieldValueAsync(object fieldValue, TemplateDataModel model, string propertyPath, params IParseVariable[] locals)
		{
			DataTreeComponent virtualComponentProp = null;
			try
			{
				virtualComponentProp = DataTreeComponent.CreateAndFind(_requisitesManager, propertyPath);
			}
			catch
			{
				// ignored
			}

			return virtualComponentProp is null ? null : await GetVirtualFieldValueAsync(fieldValue, model, virtualComponentProp, locals);
		}

		private async Task<object> GetVirtualFieldValueAsync(object fieldValue, TemplateDataModel model, DataTreeComponent virtualComponentProp, params IParseVariable[] locals)
		{
			var customModels = await _requisitesManager.GetCustomModelsAsync();
			var result = ((ModelVirtualProperty)virtualComponentProp.PropertyInfo).Evaluate(fieldValue, model);

			var propPath = virtualComponentProp.GetStringTree(".");
			// Results under a custom model whose Id prefixes the path are returned unadjusted.
			if (customModels.NullableAny(cm => propPath.StartsWith(cm.Id)))
			{
				return result;
			}
			
			var tz = model.ParseContext.User.TimeZone;

			var ck = model.ParseContext.RootModel.DataTree.Find(propPath);
			// Uses the zone's base offset only. A UTC DateTime of 12:00 with +03:00 becomes 15:00
			// marked Local.
			if (result is DateTimeOffset timeOffsetResult && timeOffsetResult.Offset != tz.BaseUtcOffset)
			{
				result = timeOffsetResult.ToOffset(tz.BaseUtcOffset);
			}
			else if (result is DateTime dateResult && dateResult.Kind == DateTimeKind.Utc && tz.BaseUtcOffset != TimeSpan.Zero)
			{
				result = DateTime.SpecifyKind(dateResult.Add(tz.BaseUtcOffset), DateTimeKind.Local);
			}
			else if (result is string strForFix)
			{
				result = StringReplaceVisitor.ApplyReplacements(strForFix);
			}
			else if (result is IKeyedEntity entity)
			{
				SetTimezoneForEntity(entity, ck, tz);
			}
			else if(result is IEnumerable collection)
			{
				foreach(var item in collection.OfType<IKeyedEntity>())
				{
					SetTimezoneForEntity(item, ck, tz);
				}
			}
			return result;
		}

		/// <summary>
		/// fieldValue holds the variable name; a blank or unknown name or an empty variable map
		/// yields null.
		/// </summary>
		private async Task<object> InvokeVariableAsync(object fieldValue, TemplateDataModel model, int tagOrder)
		{
			if (fieldValue is not string varName || string.IsNullOrWhiteSpace(varName) ||
			    !model.ParseContext.Variables.NullableAny() || !model.ParseContext.Variables.TryGetValue(varName, out var variable))
			{
				return null;
			}

			model.ParseContext.Structure.Position = tagOrder;
			return await GetFieldValueAsync(variable.Requisite, model);
		}

		/// <summary>
		/// Applies the time zone visitor first, then the string replacement visitor, each with
		/// state built from the same component.
		/// </summary>
		internal static void SetTimezoneForEntity(IKeyedEntity entity, DataTreeComponent compOfTree, TimeZoneInfo timeZoneInfo)
		{
			SetDateTimezonesVisitorState state = new SetDateTimezonesVisitorState(compOfTree, timeZoneInfo);
			entity.Accept(new SetDateTimezonesVisitor(), state);

			StringReplaceVisitorState stateSRV = new(compOfTree);
			entity.Accept(new StringReplaceVisitor(), stateSRV);
		}
	}
}
