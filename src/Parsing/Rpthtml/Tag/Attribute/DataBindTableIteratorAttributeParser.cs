/*
 * Handles the table-iterator attribute on a table tag. At parse time it validates the tag and
 * declares a tabled array variable, an iterator scope and an item variable. It stores the group
 * count and divider size on the tag, and returns a before-tag action that writes a C# fragment
 * declaring the row variables and calling back into this class. At render time the generated code
 * calls GetCurrentIterationItemsAsync for each row. That call reads and advances state held in the
 * parse structure's variable getters: the root counter, the bound root item, the cached child list
 * and the last visited index. Successive rows therefore depend on the calls being made in order.
 * An item counts toward a row only if CheckMaterialityTableIterationAsync finds some non-empty
 * field output for it inside the table.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Document;
    using Document.Structure;
    using Document.Structure.Scope;
    using Document.Structure.Var;
    using Briraria.Platform.PrintService.Exceptions;
    using Briraria.Platform.PrintService.Exceptions.PrintForm;
    using Briraria.Platform.PrintService.Extensions;
    using Briraria.Platform.PrintService.Localization;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
    using Briraria.Platform.PrintService.Render.Data.Model;
    using Briraria.Platform.PrintService.Requisites;
    using Briraria.Platform.Storage;
    using HtmlTag = Briraria.Platform.PrintService.Parsing.Rpthtml.Utils.HtmlTag;

    /// <summary>
    /// Parser for Table iterator.
    /// </summary>
    public class DataBindTableIteratorAttributeParser : DataBindIteratorAttributeParserBase
    {
        /// <summary>
        /// Table iterator tag attribute name.
        /// </summary>
        public const string DataBindTableIteratorAttributeName = "briraria-data-bind-table-iterator";

        /// <summary>
        /// Group count tag attribute name.
        /// </summary>
        public const string DataBindTableIteratorGroupAttributeName = "briraria-data-bind-table-iterator-group-count";

        /// <summary>
        /// Divider size tag attribute name.
        /// </summary>
        public const string DataBindTableIteratorDividerSizeAttributeName = "briraria-data-bind-table-iterator-divider-size";

        /// <summary>
        /// Table iterator flag key.
        /// </summary>
        public const string IsTableIterationFlag = "IsTableIterationFlag";

        /// <summary>
        /// Rows divider size key.
        /// </summary>
        public const string TableIteratorDividerSizeKey = "TableIteratorDividerSizeKey";

        /// <summary>
        /// Items in row count key.
        /// </summary>
        public const string TableIteratorCountOfItemsInRowKey = "TableIteratorCountOfItemsInRowKey";

        /// <summary>
        /// Key for store collection tfoot rows.
        /// </summary>
        public const string TableIeratorTFootRowsKey = "TableIeratorTFootRowsKey";

        /// <summary>
        /// Initializes a new instance of the <see cref="DataBindTableIteratorAttributeParser"/> class.
        /// </summary>
        /// <param name="callManager">Call manager.</param>
        /// <param name="requisitesManager">Requisites manager.</param>
        public DataBindTableIteratorAttributeParser(
            IFieldCallManager callManager,
            IRequisitesManager requisitesManager)
        : base(callManager, requisitesManager)
        {
        }

        /// <inheritdoc/>
        public override bool CanParse(HtmlTag tag)
        {
            // Only the main attribute decides the match; the group-count and divider-size
            // attributes are read later by ParseTableIterationAttributes, which throws if the
            // group count is missing.
            return tag.Attributes.ContainsKey(DataBindTableIteratorAttributeName);
        }

        /// <summary>
        /// Builds divideder column source code.
        /// </summary>
        /// <param name="dividerSize">Divider size.</param>
        /// <param name="tagName">Table row tag name.</param>
        /// <returns>Built divider column source code.</returns>
        public static string BuildDividerColumn(double dividerSize, string tagName)
        {
            // The width uses two decimals and the invariant culture, so the separator is always a
            // dot: a size of 0.5 with tag name td gives <td style='width:0.50cm;'></td>.
            return $"<{tagName} style='width:{dividerSize.ToString("F2", CultureInfo.InvariantCulture)}cm;'></{tagName}>";
        }

        /// <summary>
        /// Method to receive the current iteration collection of parsed items.
        /// This method must be called from the reconstructed render cs-code.
        /// </summary>
        /// <typeparam name="TRootItem">Type of root object item.</typeparam>
        /// <typeparam name="TTableItem">Type of child object item.</typeparam>
        /// <param name="model">Model.</param>
        /// <param name="iterationTagOrder">Order of iteration tag.</param>
        /// <returns>Task with collection of items with their original indices.</returns>
        public static async Task<(int LastItemIndex, List<(int, TTableItem)> CurrentIterationItems)> GetCurrentIterationItemsAsync<TRootItem, TTableItem>(TemplateDataModel model, int iterationTagOrder)
            where TRootItem : IKeyedEntity
            where TTableItem : IKeyedEntity
        {
            var result = new List<(int, TTableItem)>();
            var context = model.ParseContext;
            // The iterator tag is looked up by its order, and the first declared variable of each
            // kind gives the root array, the root item and the tabled array.
            var iterator = context.Structure[iterationTagOrder];
            var rootIteratorVar = iterator.DeclaredVariables
                                    .OfType<IParseVariableArray>()
                                    .First();
            var rootIteratorVarItem = iterator.DeclaredVariables
                    .OfType<IParseVariableArrayItem>()
                    .First();
            var tableIterator = iterator.DeclaredVariables
                    .OfType<IParseVariableTabledArray>()
                    .First();

            // Both values come from getters on the tabled array variable, so the scan continues
            // from the index where the previous row's call stopped.
            var countOfItemsInRow = tableIterator.CountOfItemsInRowGetter();
            var lastItemIndex = tableIterator.LastItemIndexGetter();

            var rootIteratorItems = rootIteratorVar.Getter() as List<TRootItem>;
            // With no root items the row is empty and the last index is handed back unchanged; the
            // structure position has not been moved yet, so nothing needs restoring.
            if (rootIteratorItems.Count == 0)
            {
                return (lastItemIndex, result);
            }

            var rootCounterIncrement = rootIteratorVar.CounterIncrementGetter();
            // Subtracting one increment turns the counter into the index of the current root item:
            // a counter of 1 with increment 1 gives index 0.
            var rootCounter = rootIteratorVar.CounterGetter() - rootCounterIncrement;
            // On the first row, before any root item is bound, the first root item is bound and
            // the cached child list is cleared, so the loop fetches that item's children.
            if (rootCounter == 0 && rootIteratorVarItem.Getter == null)
            {
                var rootItem = rootIteratorItems.First();
                rootIteratorVarItem.Getter = () => rootItem;
                tableIterator.Getter = null;
            }

            var previousPosition = context.Structure.Position;
            // The position is moved to the iterator tag so field lookups and expressions resolve
            // in its scope; it is restored just before the final return.
            context.Structure.Position = iterator.Order;
            // One row may span several root items. For example, with 3 items per row, root A has
            // material children a0 and a1, and root B has b0, b1 and b2. The first call takes a0
            // and a1, moves on to B and takes b0. It returns last index 0 and indices 0, 1, 0;
            // each index is a position within its own root item's child list, so values can
            // repeat.
            while (result.Count < countOfItemsInRow && rootCounter < rootIteratorItems.Count)
            {
                List<TTableItem> tableIteratorItems = null;
                // A null getter means the current root item's children have not been fetched yet;
                // they are fetched once, filtered and ordered, then cached in the getter for later
                // rows.
                if (tableIterator.Getter == null)
                {
                    var arrayValue = await model.CallManager.GetFieldValueAsync(
                                                                    tableIterator.Field,
                                                                    model);
                    // A null field value gives an empty list, as the generated code does for the
                    // first root item.
                    tableIteratorItems = ((IEnumerable)arrayValue)?.Cast<TTableItem>().ToList() ?? new();
                    // The field value is the raw collection, so the iterator's filter and order
                    // (BuildFieldCallString) are applied here, as the generated code does for the
                    // first root item.
                    if (tableIterator.Field.Modifiers.FirstOrDefault(m => m.Key == "Expression")?.Args is string expressionId)
                    {
                        tableIteratorItems = await context.Expressions[expressionId].Value.EvaluateWhereAsync(tableIteratorItems, model, iterator.Order);
                    }

                    if (tableIterator.Field.Modifiers.Any(m => m.Key == "OrderBy"))
                    {
                        tableIteratorItems = await OrderByOptionsAsync(tableIteratorItems, iterator.Order, model);
                    }

                    tableIterator.Getter = () => tableIteratorItems;
                }
                else
                {
                    tableIteratorItems = tableIterator.Getter() as List<TTableItem>;
                }

                // Only the slots still free in this row are requested, and the scan starts after
                // lastItemIndex.
                var countOfItemsRequested = countOfItemsInRow - result.Count;
                var iterationItems = await GetCurrentIterationItemsAsync(
                                                    model,
                                                    tableIteratorItems,
                                                    iterationTagOrder,
                                                    lastItemIndex,
                                                    countOfItemsRequested);
                lastItemIndex = iterationItems.LastItemIndex;
                result.AddRange(iterationItems.CurrentIterationItems);

                // A short row means the inner call reached the end of the current child list,
                // because the inner call only stops early once the requested count is filled.
                if (result.Count != countOfItemsInRow)
                {
                    var tempRootCounter = rootCounter;
                    // Moving past the last root item ends the loop; the root binding, the cached
                    // list and the last index are then left unchanged.
                    rootCounter = tempRootCounter + 1;
                    if (rootCounter < rootIteratorItems.Count)
                    {
                        var rootItem = rootIteratorItems[rootCounter];
                        // The lambda captures the local rootCounter variable, so it reports the
                        // last value this call gave it plus the increment, which the next call
                        // turns back into the same index.
                        rootIteratorVar.CounterGetter = () => rootCounter + rootCounterIncrement;
                        rootIteratorVarItem.Getter = () => rootItem;

                        // The new root item's children are scanned from their start, and clearing
                        // the getter makes the next loop pass fetch them.
                        lastItemIndex = -1;
                        tableIterator.Getter = null;
                    }
                }
            }

            context.Structure.Position = previousPosition;
            return (lastItemIndex, result);
        }

        /// <summary>
        /// Method to receive the current iteration collection of parsed items.
        /// This method must be called from the reconstructed render cs-code.
        /// </summary>
        /// <typeparam name="TTableItem">Type of child object item.</typeparam>
        /// <param name="model">Model.</param>
        /// <param name="collection">Collection of items.</param>
        /// <param name="iterationTagOrder">Order of iteration tag.</param>
        /// <param name="lastItemIndex">Index of the item that was visited last time from the previous call.</param>
        /// <param name="countOfItemsInRow">Count of items requested.</param>
        /// <returns>Task with collection of items with their original indices.</returns>
        public static async Task<(int LastItemIndex, List<(int, TTableItem)> CurrentIterationItems)> GetCurrentIterationItemsAsync<TTableItem>(TemplateDataModel model, List<TTableItem> collection, int iterationTagOrder, int lastItemIndex, int countOfItemsInRow)
            where TTableItem : IKeyedEntity
        {
            // Walks forward from the item after lastItemIndex and adds each item that passes the
            // materiality check, until countOfItemsInRow items are taken or the list ends.
            var context = model.ParseContext;
            var iterator = context.Structure[iterationTagOrder];

            var result = new List<(int, TTableItem)>();
            var arrayItemVar = iterator.DeclaredVariables
                .OfType<IParseVariableArrayItem>()
                .Last();

            // The returned index is the last item visited, not the last one added. With five
            // items, lastItemIndex 1, a request for 2 and item 2 immaterial, the scan takes items
            // 3 and 4 and returns 4. A start of -1 begins at item 0, and an exhausted list returns
            // at once with the index unchanged.
            while (result.Count < countOfItemsInRow && lastItemIndex < collection.Count - 1)
            {
                lastItemIndex++;
                var item = collection[lastItemIndex];

                // Each item is checked on its own by wrapping it in a one-item list.
                if (await CheckMaterialityTableIterationAsync(new List<IKeyedEntity> { item }, iterator, model))
                {
                    result.Add((lastItemIndex, item));
                }
            }

            return (lastItemIndex, result);
        }

        /// <summary>
        /// Parse table iteration attributes.
        /// </summary>
        /// <param name="tag">Html tag.</param>
        /// <param name="context">Document parse context.</param>
        public static void ParseTableIterationAttributes(HtmlTag tag, IDocumentParseContext context)
        {
            // Writes onto the structure's current tag, which is the same tag ApplyInnerLogicAsync
            // later reads as parentTagInfo.
            var currentIterator = context.Structure.Current;
            int countOfItemsInRow = 0;
            double? dividerSize = null;

            if (tag.Attributes.TryGetValue(DataBindTableIteratorGroupAttributeName, out string groupCountAttribute))
            {
                // A missing group count raises a TemplateStructureException, while non-numeric
                // text makes int.Parse throw a FormatException.
                countOfItemsInRow = int.Parse(groupCountAttribute);
            }
            else
            {
                throw new TemplateStructureException(
                  string.Format(Errors.TableIteratorMissingParameter, DataBindTableIteratorGroupAttributeName));
            }

            if (tag.Attributes.TryGetValue(DataBindTableIteratorDividerSizeAttributeName, out string dividerSizeAttribute))
            {
                // Commas become dots and the invariant culture is used, so 0,5 and 0.5 both give
                // 0.5; without the attribute the stored size stays null.
                dividerSize = double.Parse(dividerSizeAttribute.Replace(',', '.'), CultureInfo.InvariantCulture);
            }

            // The dictionary is created on first use, and Add expects these keys to be absent on
            // this tag.
            currentIterator.OutputAttributes ??= new Dictionary<string, object>();
            currentIterator.OutputAttributes
                .Add(TableIteratorCountOfItemsInRowKey, countOfItemsInRow);
            currentIterator.OutputAttributes
                .Add(TableIteratorDividerSizeKey, dividerSize);

            // The group count is known to exist here, while the divider size is optional, so only
            // it uses the tolerant removal.
            tag.RemoveAttribute(DataBindTableIteratorGroupAttributeName);
            tag.TryRemoveAttribute(DataBindTableIteratorDividerSizeAttributeName);
        }

        /// <summary>
        /// Deploy table iterator variables called by row limit code.
        /// </summary>
        /// <param name="context">Current template parser context.</param>
        /// <param name="arrayVariable">Tabled array iterator variable.</param>
        /// <param name="builder">Razor syntax builder.</param>
        /// <param name="countOfItemsInRow">Count of items in row attribute value.</param>
        public static void DeployTableIteratorVariables(
            IDocumentParseContext context,
            IParseVariableTabledArray arrayVariable,
            RazorSyntaxBuilder builder,
            int countOfItemsInRow)
        {
            var iteratorTag = context.Structure.Current;
            var field = (arrayVariable.Field as DataTreeComponent);

            // Inside an iterator scope the item type name is built from the field's object id;
            // otherwise it is built from the root model name.
            string iteratorTypeName = iteratorTag.Scope.Type == ScopeType.Iterator
                ? $"I{field.PropertyInfo.ObjectId}"
                : $"I{context.RootModel.Name}";

            // declaring variables. e.g.:
            // int iteratorCounter3_CountOfItemsInRow = 5;
            // int iteratorCounter3_LastItemIndex = -1;
            // List<(int Index, IsoItem4 Item)> iteratorCounter3_CurrentIterationItems = new();
            builder.DeclareVar(arrayVariable.CountOfItemsInRow_Name, countOfItemsInRow.ToString());
            arrayVariable.DeployCountOfItemsInRowGetterSet(builder, iteratorTag.Order);
            builder.LineBreak();
            // Starting at -1 makes the first scan begin at item 0.
            builder.DeclareVar(arrayVariable.LastItemIndex_Name, "-1");
            arrayVariable.DeployLastItemIndexGetterSet(builder, iteratorTag.Order);
            builder.LineBreak();
            builder.DeclareVar(arrayVariable.CurrentIterationItems_Name, $"new List<(int Index, {iteratorTypeName} Item)>()");
            arrayVariable.DeployCurrentIterationItemsGetterSet(builder, iteratorTag.Order);
            builder.LineBreak();

            var counterVariableInitializationCode = BuildCallGetCurrentIterationItems(
                                                        context,
                                                        iteratorTag);

            // Emits the statement that fills the row, with the call text chosen by
            // BuildCallGetCurrentIterationItems, for example (iteratorCounter3_LastItemIndex,
            // iteratorCounter3_CurrentIterationItems) = await <call>.
            builder.AppendCode($"({arrayVariable.LastItemIndex_Name}," +
                $" {arrayVariable.CurrentIterationItems_Name})" +
                $" = await {counterVariableInitializationCode}");
            builder.LineBreak();
        }

        /// <summary>
        /// Builds call code for receiving current tabled iterator items.
        /// </summary>
        /// <param name="context">Document parse context.</param>
        /// <param name="iteratorTag">Iterator tag inforamtion.</param>
        /// <returns>Built call csharp code string.</returns>
        public static string BuildCallGetCurrentIterationItems(
            IDocumentParseContext context, ITagParseInfo iteratorTag)
        {
            var arrayVariable = iteratorTag.DeclaredVariables.OfType<IParseVariableTabledArray>().First();
            string totalMethodCallString = null;
            // The two-type overload, which walks the root items itself and needs only Model and
            // the tag order, is chosen only when the tag is the root model's tag and opens an
            // iterator scope. Otherwise the call passes the collection variable, the last-index
            // variable and the count variable.
            if (iteratorTag.TagId != null && iteratorTag.TagId == context.RootModel.TagId && iteratorTag.Scope.Type == ScopeType.Iterator)
            {
                var component = arrayVariable.Field as DataTreeComponent;

                var chieldItemTypeName = $"I{component.PropertyInfo.ObjectId}";
                totalMethodCallString = $"{nameof(DataBindTableIteratorAttributeParser)}." +
                    $"{nameof(DataBindTableIteratorAttributeParser.GetCurrentIterationItemsAsync)}" +
                    $"<I{context.RootModel.Name}, {chieldItemTypeName}>" +
                    $"(Model, {iteratorTag.Order})";
            }
            else
            {
                totalMethodCallString = $"{nameof(DataBindTableIteratorAttributeParser)}." +
                    $"{nameof(DataBindTableIteratorAttributeParser.GetCurrentIterationItemsAsync)}" +
                    $"(Model, {arrayVariable.Name}, {iteratorTag.Order}," +
                    $" {arrayVariable.LastItemIndex_Name}, {arrayVariable.CountOfItemsInRow_Name})";
            }

            return totalMethodCallString;
        }

        /// <inheritdoc/>
        protected override Task<IEnumerable<IParsedAttribute>> ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, IFieldPointer field, DocumentParserCallback callback = null, CancellationToken cancellationToken = default)
        {
            // The attribute is accepted only on a table tag, outside any other table iterator, and
            // only for a data-tree field; each violation raises a TemplateStructureException.
            if (tag.Name != "table")
            {
                throw new TemplateStructureException(
                    Errors.TableIteratorRequiresTableTag);
            }

            var parentTableIterator = context.Structure.FindParentScopeMatching(
                    x => x.Source.IsTableIterator(), true);

            if (parentTableIterator != null)
            {
                throw new TemplateStructureException(
                    Errors.TableIteratorNestingProhibited);
            }

            var arrayField = field as DataTreeComponent;
            if (arrayField is null)
            {
                throw new TemplateStructureException(
                    string.Format(
                        Errors.TableIteratorNotSupportedFieldPointer, field.GetType().Name));
            }

            // The field call string is built before the tabled array, the iterator scope and the
            // item variable are declared, and the item variable is declared after the scope is
            // opened.
            var fieldCallString = BuildFieldCallString(tag, context, field, cancellationToken);

            var arrayVariable = context.Structure.DeclareTabledArray(field);

            context.Structure.DeclareScope(ScopeType.Iterator);
            var itemVariable = context.Structure.DeclareArrayItem(field);

            var parentTagInfo = context.Structure.Current;

            // This call must come before the flag is added, because it creates OutputAttributes
            // when that is absent; the flag is stored with a null value, so only the key itself
            // carries meaning.
            ParseTableIterationAttributes(tag, context);
            parentTagInfo.OutputAttributes.Add(IsTableIterationFlag, null);

            var initializer = new ParsedAttribute(
                                        InjectionOrder.BeforeTag,
                                        async (tag, context, destination, ct) =>
                                        {
                                            var builder = new RazorSyntaxBuilder(
                                                                parentTagInfo.Scope.Depth);
                                            var typeAndFieldName = $"I{arrayField.PropertyInfo.ObjectId}";
                                            // The suffix turns a null collection into an empty
                                            // list and any sequence into a List.
                                            fieldCallString += "?.ToList() ?? new()";

                                            DeployIteratorVariables(
                                                    builder,
                                                    fieldCallString,
                                                    parentTagInfo,
                                                    arrayVariable,
                                                    itemVariable);

                                            // Reads the group count stored by
                                            // ParseTableIterationAttributes; the cast relies on it
                                            // having been stored as an int.
                                            var countOfItemsInRow =
                                                (int)parentTagInfo
                                                    .OutputAttributes[TableIteratorCountOfItemsInRowKey];

                                            DeployTableIteratorVariables(
                                                context,
                                                arrayVariable,
                                                builder,
                                                countOfItemsInRow);

                                            builder.CloseCSharpFragment();
                                            await destination.WriteAsync(
                                                                    builder.ToString().ToReadOnlyMemoryBytes());
                                        },
                                        OutputPosition.OnlyFirst);

            tag.RemoveAttribute(DataBindTableIteratorAttributeName);
            // An empty list of functions is registered in ViewData under the array variable's
            // start-value key.
            context.ViewData[WithStartValuePostfixed(arrayVariable)] = new List<Func<TemplateDataModel, int>>();

            return Task.FromResult<IEnumerable<IParsedAttribute>>(new[] { initializer });
        }

        private static async Task<bool> CheckMaterialityTableIterationAsync(
            List<IKeyedEntity> arrayValue,
            ITagParseInfo iteratorTag,
            TemplateDataModel model,
            params IParseVariable[] locals)
        {
            // Returns true when at least one item yields non-empty field output among the tags
            // between the iterator tag and its closing pair; an empty list returns false.
            var context = model.ParseContext;

            var iteratorArrayVar = iteratorTag.DeclaredVariables.OfType<IParseVariableArray>().Last();
            var iteratorArrayItemVar = iteratorTag.DeclaredVariables.OfType<IParseVariableArrayItem>().Last();

            var previousPosition = context.Structure.Position;
            context.Structure.Position = iteratorTag.Order;

            // Cloned local variables bind the array and the item under test, so field evaluation
            // sees these values.
            var localArrayVar = context.Structure.CloneAsLocal(iteratorArrayVar);
            localArrayVar.Getter = () => arrayValue;

            async Task<bool> CheckRowMaterialityAsync(IKeyedEntity value)
            {
                var localArrayItemVar = context.Structure.CloneAsLocal(iteratorArrayItemVar);
                localArrayItemVar.Getter = () => value;
                // Locals from enclosing levels are appended, so nested checks still see the outer
                // rows' values.
                var rowLocals = new IParseVariable[] { localArrayVar, localArrayItemVar }.Concat(locals).ToArray();
                var position = iteratorTag.Order + 1;
                // Only tags strictly inside the iterator are visited, from Order + 1 up to but not
                // including the closing pair's order.
                while (position < iteratorTag.Pair.Order)
                {
                    context.Structure.Position = position;
                    var current = context.Structure.Current;

                    if (current.DeclaredFields?.NullableAny() == true)
                    {
                        foreach (var field in current.DeclaredFields)
                        {
                            // Precoded field pointers never count as output.
                            if (field is PrecodedFieldPointer)
                            {
                                continue;
                            }

                            // A nested array counts only when it has items and at least one of
                            // them is material, which is checked recursively against the nested
                            // tag; otherwise the next field is tried.
                            if (field.IsArray == true)
                            {
                                var arrayVar = GetArrayVar(current);
                                var subArrayValue = ((IEnumerable)await model.CallManager
                                                                .GetFieldValueAsync(arrayVar.Field, model, rowLocals))?
                                                                .Cast<IKeyedEntity>().ToList();

                                var hasValue = subArrayValue?.NullableAny() == true;
                                if (hasValue == false || await CheckMaterialityTableIterationAsync(subArrayValue, current, model, rowLocals) == false)
                                {
                                    continue;
                                }

                                return true;
                            }

                            var fieldValue = await model.CallManager
                                                    .GetFieldValueAsync(field, model, rowLocals);

                            // A string counts only if it has non-whitespace text, and any other
                            // non-null value counts, so 0 or false would make the row material.
                            if ((fieldValue is string stringValue && string.IsNullOrWhiteSpace(stringValue) == false)
                            || (fieldValue is not string && fieldValue is not null))
                            {
                                return true;
                            }
                        }
                    }

                    position++;
                }

                return false;
            }

            var booleanResult = false;
            foreach (var value in arrayValue)
            {
                booleanResult = await CheckRowMaterialityAsync(value);
                if (booleanResult)
                {
                    break;
                }
            }

            // The position is restored once here, because the row check can return from inside its
            // walk while the position is still moved.
            context.Structure.Position = previousPosition;
            return booleanResult;
        }
    }
}
