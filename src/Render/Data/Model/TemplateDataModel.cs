/*
 * Binds requisite paths found in a parsed template to data tree components, then builds the data
 * instances the template is rendered from. InitAsync does this once per object: it stores the
 * parse context and middleware config, initializes the requisites manager for the root model, and
 * binds requisite variables, expressions and the calculatable styles of fixed absolute elements.
 * It then runs any parse context modifiers and asks the keyed model builder for DataInstances. The
 * static lookups read DataInstances under the root model name, and the instance overloads pass in
 * ParseContext and DataInstances, so they need a finished InitAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Background;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles.SwitchCase;
using Briraria.Platform.PrintService.Render.Data.Model.Builder;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Template.Page;
using Briraria.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
namespace Briraria.Platform.PrintService.Render.Data.Model
{
	public class TemplateDataModel
	{
		public const string ModelPropertyName = "Model";

		public IFieldCallManager CallManager { get; init; }

		public int InstanceIndex { get; set; } = -1;

		protected readonly IDataModelBuilder _dataModelBuilder;
		protected readonly IRequisitesManager _requisitesManager;
		protected readonly List<ITemplateParseContextModifier> _parseContextModifiers;

		/// <summary>
		/// Set before any work so a repeated InitAsync returns at once, and cleared again on
		/// failure so a later call can retry.
		/// </summary>
		protected bool _initialized;

		private readonly PrintBody _printBody;

		public IDocumentParseContext ParseContext { get; protected set; }
		public MiddlewareCtxConfigBase MiddlewareContextConfig { get; protected set; }
		public Dictionary<string, object> DataInstances { get; protected set; }

		public TemplateDataModel(
			PrintBody printBody,
			IFieldCallManager callManager,
			IRequisitesManager requisitesManager,
			IServiceProvider serviceProvider,
			IEnumerable<ITemplateParseContextModifier> parseContextModifiers = null
		)
		{
			CallManager = callManager ?? throw new ArgumentNullException(nameof(callManager));
			_printBody = printBody ?? throw new ArgumentNullException(nameof(printBody));
			// The builder is picked by the key printBody.TargetServices.ModelBuilderId. printBody
			// is checked on the line above, so a null body throws ArgumentNullException before it
			// is dereferenced here.
			_dataModelBuilder = serviceProvider
				.GetRequiredKeyedService<IDataModelBuilder>(printBody.TargetServices.ModelBuilderId);
			_requisitesManager = requisitesManager ?? throw new ArgumentNullException(nameof(requisitesManager));
			// A null sequence stays null, which the NullableAny check in InitAsync allows.
			_parseContextModifiers = parseContextModifiers?.ToList();
		}

		/// <summary>
		/// Returns null when dataInstances has no entry for rootModelName. An entry stored as
		/// anything other than List&lt;IKeyedEntity&gt; throws InvalidCastException.
		/// </summary>
		public static List<TKeyedEntity> GetRootEntities<TKeyedEntity>(Dictionary<string, object> dataInstances, string rootModelName)
			where TKeyedEntity : IKeyedEntity
		{
			if (!dataInstances.ContainsKey(rootModelName))
			{
				return null;
			}
			return ((List<IKeyedEntity>)dataInstances[rootModelName]).Cast<TKeyedEntity>().ToList();
		}
		public static List<TKeyedEntity> GetAllInstancesOf<TKeyedEntity>(string modelId, IDocumentParseContext context, Dictionary<string, object> dataInstances)
			where TKeyedEntity : IKeyedEntity
		{
			return GetAllInstancesOf<TKeyedEntity>(m => m.PropertyInfo?.ObjectId == modelId, context, dataInstances);
		}

		public static List<TKeyedEntity> GetAllInstancesOf<TKeyedEntity>(Func<DataTreeComponent, bool> selector, IDocumentParseContext context, Dictionary<string, object> dataInstances)
			where TKeyedEntity : IKeyedEntity
		{
			// The state starts at the root component of the data tree. Each root entity's visit
			// returns the state passed to the next entity, so matches from all roots collect in
			// one Result.
			var accumulator = new EntityInstancesCollectingState(context.RootModel.DataTree.GetRootComponent(), selector);
			foreach (var entity in GetRootEntities<IKeyedEntity>(dataInstances, context.RootModel.Name))
			{
				accumulator = entity.Accept(new EntityInstancesCollectingVisitor(), accumulator);
			}

			// Returns null, not an empty list, when no instance matches.
			if (accumulator.Result.Any())
			{
				return accumulator.Result
					.Cast<TKeyedEntity>()
					.ToList();
			}

			return null;
		}

		public virtual async Task InitAsync(IDocumentParseContext parseContext, MiddlewareCtxConfigBase middlewareContextConfig, IProgress<PrintJobOperationRecord> progress = null, CancellationToken cancellationToken = default)
		{
			if (_initialized)
			{
				return;
			}

			ParseContext = parseContext ?? throw new ArgumentNullException(nameof(parseContext));
			MiddlewareContextConfig = middlewareContextConfig ?? throw new ArgumentNullException(nameof(middlewareContextConfig));

			// The flag is set before the data tree check, so a context without a data tree counts
			// as initialized and DataInstances stays null.
			_initialized = true;

			if (ParseContext.RootModel?.DataTree == null)
			{
				return;
			}

			try
			{
				// The manager is initialized first because each CreateField below resolves its
				// path through it.
				await _requisitesManager.InitializeAsync(parseContext.RootModel.Name, cancellationToken);

				if (parseContext.Variables?.Any() ?? false)
				{
					var variables = parseContext.Variables
						.Values
						.Where(v => v.IsRequisite)
						.ToArray();
					for (var i = 0; i < variables.Length; i++)
					{
						var variable = variables[i];
						// The variable's Value holds the path, and the error text names the
						// variable when that path is empty.
						CreateField(parseContext, variable.Value, string.Format(Errors.RequisiteVariableBindWithoutPathString, variable.Name), dtc => variable.Requisite = dtc);
					}
				}

				if (parseContext.Expressions?.Any() ?? false)
				{
					var visitor = new RequisiteExpressionVisitor();
					var expressions = parseContext
						.Expressions.Values
						.Aggregate(new List<Expression>(), (state, next) => next.Value.Accept(visitor, state));

					foreach (var expression in expressions)
					{
						CreateField(parseContext, expression.Value, Errors.RequisiteExpressionBindWithoutPathString, dtc => expression.Requisite = dtc);
					}
				}

				var dc = parseContext.PageParameters.FixedElements;
				// A style is kept if any of its values is a requisite, either directly or as a
				// case inside a switch.
				var calculatableStyles = dc?.AbsoluteElements?
					.Where(ae => ae.CalculatableStyles.NullableAny())
					.SelectMany(ae => ae.CalculatableStyles)
					.Where(cs => cs.Values.Any(csv =>
					{
						if (csv.Type == StyleValueType.Requisite)
						{
							return true;
						}

						if (csv.Type == StyleValueType.Switch
							&& csv.Value is CaseStyleContainer[] caseArray)
						{
							return caseArray.Any(cnt => cnt.Value.Type == CaseStyleValueType.Requisite);
						}

						return false;
					}))
					.ToArray();

				if (calculatableStyles.NullableAny())
				{
					foreach (var calculatableStyle in calculatableStyles)
					{
						// Every value of a kept style must be Requisite or Switch, and any other
						// type throws. A switch contributes only the cases whose type is
						// Requisite.
						foreach (var csv in calculatableStyle.Values)
						{
							// The message is built once per value and shared by all of that
							// switch's cases.
							var path = string.Format(Errors.CalculatableStyleRequisiteNotSet, csv.Name, calculatableStyle.Name);
							if (csv.Type == StyleValueType.Requisite)
							{
								CreateField(parseContext, csv.Value, path, dtc => csv.Requisite = dtc);
							}
							else if (csv.Type == StyleValueType.Switch)
							{
								foreach (var caseValue in ((CaseStyleContainer[])csv.Value)
											 .Select(cnt => cnt.Value)
											 .Where(cv => cv.Type == CaseStyleValueType.Requisite))
								{
									CreateField(parseContext, caseValue.Value, path, dtc => caseValue.Requisite = dtc);
								}
							}
							else
							{
								throw new InvalidOperationException(string.Format(Errors.NotSupportedEnumValue, csv.Type, nameof(StyleValueType)));
							}
						}
					}
				}

				// Modifiers run in order after all bindings are made and before the model is
				// built.
				if (_parseContextModifiers.NullableAny())
				{
					foreach (var modifier in _parseContextModifiers)
					{
						await modifier.ModifyAsync(parseContext, cancellationToken);
					}
				}

				// The builder receives the parse context with the requisite components assigned
				// above.
				var dataInstances = await _dataModelBuilder.BuildAsync(_printBody, ParseContext, middlewareContextConfig, progress, cancellationToken);
				DataInstances = dataInstances;
			}
			catch (Exception)
			{
				// ParseContext and MiddlewareContextConfig keep the values from the failed attempt
				// until the next call replaces them.
				_initialized = false;
				throw;
			}
		}

		/// <summary>
		/// These wrappers need a completed InitAsync. Before that, ParseContext or DataInstances is
		/// null.
		/// </summary>
		public List<TKeyedEntity> GetRootEntities<TKeyedEntity>()
			where TKeyedEntity : IKeyedEntity
			=> GetRootEntities<TKeyedEntity>(
				DataInstances,
				ParseContext.RootModel.Name
			);

		public List<TKeyedEntity> GetAllInstancesOf<TKeyedEntity>(string modelId)
			where TKeyedEntity : IKeyedEntity
		=> GetAllInstancesOf<TKeyedEntity>(
			modelId,
			ParseContext,
			DataInstances
		);

		public List<TKeyedEntity> GetAllInstancesOf<TKeyedEntity>(Func<DataTreeComponent, bool> selector)
			where TKeyedEntity : IKeyedEntity
			=> GetAllInstancesOf<TKeyedEntity>(
				selector,
				ParseContext,
				DataInstances
			);

		/// <summary>
		/// pathRaw must be a string, otherwise the cast throws. A null or empty path throws
		/// TemplateStructureException with the caller's text. The component found for the path is
		/// passed to set. Only paths under the template's root model are also added to its data
		/// tree, so the model builder loads them. Paths rooted elsewhere are only bound.
		/// </summary>
		private void CreateField(IDocumentParseContext ctx, object pathRaw, string exceptionText, Action<DataTreeComponent> set)
		{
			var path = (string)pathRaw;
			if (string.IsNullOrEmpty(path))
			{
				throw new TemplateStructureException(exceptionText);
			}

			var field = DataTreeComponent.CreateAndFind(_requisitesManager, path);
			set(field);

			if (field.GetRootComponent().Name == ctx.RootModel.Name)
			{
				ctx.RootModel.DataTree.GetOrAddComponentIgnoreMethods(_requisitesManager, path);
			}
		}
	}
}
