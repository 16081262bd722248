/*
 * Turns a template tag's iterator binding into Razor code and, at render time, into an ordered
 * item list. BuildFieldCallString runs while parsing: it builds the field call, optionally wraps
 * it in an expression filter and then an ordering call, and stores the checked sort options on the
 * current tag's OutputAttributes. DeployIteratorVariables then emits declarations for the array,
 * its counter start value, its counter and its per-row non-empty flags, keyed by the tag's order.
 * At render time the generated code calls OrderByOptionsAsync, which moves the shared structure
 * position to the tag's order, reads the stored options back, sorts, and restores the position.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.OrderBy;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Ordering;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;

/// <summary>
/// Every iterator parser deploys its bound value as an array, and the iterator title is used as the
/// deployed element type.
/// </summary>
public abstract class DataBindIteratorAttributeParserBase : DataBindAttributeParserBase
{
    public const string BrirariaDataBindIteratorAttributeName = "briraria-data-bind-iterator";

    public const string BrirariaDataBindExpressionAttributeName = "briraria-data-bind-expression";

    public const string IteratorCounterStartValueInitValuePostfix = "_CounterInitValue";

    public const string BrirariaDataBindOrderByAttributeName = "briraria-data-bind-iterator-orderby";

    protected override bool DeploysAsArray
    {
        get
        {
            return true;
        }
    }

    protected override string DeployedElementType
    {
        get
        {
            return RequisitesText.IteratorTitle;
        }
    }

    public DataBindIteratorAttributeParserBase(IFieldCallManager callManager, IRequisitesManager requisitesManager)
        : base(callManager, requisitesManager)
    {
    }

    /// <summary>
    /// Returns null unless the tag opens an iterator or root-entity scope. The array variable is
    /// declared in the parent scope and matched by its Source being this tag, and Single throws if
    /// there is no match or more than one.
    /// </summary>
    public static IParseVariableArray GetArrayVar(ITagParseInfo tag)
    {
        return (tag.Scope.Type != ScopeType.Iterator && tag.Scope.Type != ScopeType.RootEntity) ? null : tag.Scope.Parent.Declared.OfType<IParseVariableArray>().Single((IParseVariableArray v) => v.Source.Equals(tag));
    }

    /// <summary>
    /// Unlike the array variable, the item variable is declared in the tag's own scope.
    /// </summary>
    public static IParseVariableArrayItem GetArrayItemVar(ITagParseInfo tag)
    {
        return (tag.Scope.Type != ScopeType.Iterator && tag.Scope.Type != ScopeType.RootEntity) ? null : tag.Scope.Declared.OfType<IParseVariableArrayItem>().Single((IParseVariableArrayItem v) => v.Source.Equals(tag));
    }

    /// <summary>
    /// A missing key or an empty initializer list gives a start value of 0. When the list has
    /// entries, only the first one runs, and the cast throws if the stored value is some other
    /// type.
    /// </summary>
    public static int InitializeIteratorCounterStartValue(TemplateDataModel model, string key)
    {
        List<Func<TemplateDataModel, int>> initializers = model.ParseContext.ViewData.TryGetValue(key, out var stored) ? (List<Func<TemplateDataModel, int>>)stored : null;
        if (!initializers.NullableAny())
        {
            return 0;
        }
        return initializers.First().Invoke(model);
    }

    /// <summary>
    /// Emits one `flag |= true` assignment per enclosing iterator item, so every parent row is
    /// marked as not empty.
    /// </summary>
    public static void PrintIteratorActivation(RazorSyntaxBuilder builder, IDocumentParseContext context)
    {
        foreach (IParseVariableArrayItem parentIteratorItem in context.Structure.Current.GetParentIteratorItems(context.Structure))
        {
            builder.AssignVar(parentIteratorItem.IsNotEmptyFlagName, "true", "|=");
        }
    }

    /// <summary>
    /// For example, an array named "rows" gives "rows_CounterInitValue", which the generated code
    /// passes to InitializeIteratorCounterStartValue as its ViewData key.
    /// </summary>
    public static string WithStartValuePostfixed(IParseVariableArray arrayVariable)
    {
        return arrayVariable.Name + "_CounterInitValue";
    }

    /// <summary>
    /// The declaration order matters: the counter is initialized from the start-value variable, so
    /// that variable must be declared first. Each getter set is deployed with the tag's order so
    /// that render-time code can find these variables again.
    /// </summary>
    protected static void DeployIteratorVariables(RazorSyntaxBuilder builder, string fieldCallString, ITagParseInfo currentTag, IParseVariableArray arrayVariable, IParseVariableArrayItem itemVariable)
    {
        builder.OpenCSharpFragment();
        builder.LineBreak();
        builder.DeclareVar(arrayVariable.Name, fieldCallString);
        arrayVariable.DeployGetterSet(builder, currentTag.Order);
        builder.LineBreak();
        // Emits a call that is evaluated when the page renders, so the start value comes from that
        // run's ViewData rather than from the parse context.
        builder.DeclareVar(arrayVariable.CounterStartValueIncrementName, $"{"DataBindIteratorAttributeParserBase"}.{"InitializeIteratorCounterStartValue"}({"Model"}, \"{WithStartValuePostfixed(arrayVariable)}\")");
        arrayVariable.DeployCounterIncrementGetterSet(builder, currentTag.Order);
        builder.LineBreak();
        builder.DeclareVar(arrayVariable.CounterName, arrayVariable.CounterStartValueIncrementName);
        arrayVariable.DeployCounterGetterSet(builder, currentTag.Order);
        builder.LineBreak();
        // The flag list starts empty for each iteration of the enclosing code.
        builder.DeclareVar(arrayVariable.RowIsNotEmptyFlagsName, "new List<bool>()");
        arrayVariable.DeployRowIsNotEmptyGetterSet(builder, currentTag.Order);
        builder.LineBreak();
    }

    /// <summary>
    /// The expression filter wraps the base call first and the ordering call wraps that result, so
    /// rows are filtered before they are sorted. The binding attributes are removed afterwards, so
    /// the returned string is the only trace of them on the tag.
    /// </summary>
    protected string BuildFieldCallString(HtmlTag tag, IDocumentParseContext context, IFieldPointer field, CancellationToken cancellationToken = default(CancellationToken))
    {
        bool hasExpression = tag.Attributes.TryGetValue("briraria-data-bind-expression", out string expressionId);
        bool hasOrderBy = tag.Attributes.TryGetValue("briraria-data-bind-iterator-orderby", out string orderByValue);
        string text = CallManager.BuildCall(tag, context, field, FieldCallContext.Render, true);
        ITagParseInfo current = context.Structure.Current;
        if (hasExpression)
        {
            // A null Expressions dictionary is treated the same as an unknown id.
            if (context.Expressions?.TryGetValue(expressionId, out _) != true)
            {
                throw new TemplateStructureException(string.Format(Errors.ExpressionWithIdNotFound, expressionId));
            }
            field.AddModifier(new MethodFieldModifier("Expression", expressionId));
            // The tag's order is passed so the filter is evaluated at this tag's position in the
            // structure.
            text = $"(await {"Model"}.{"ParseContext"}.{"Expressions"}[\"{expressionId}\"].Value" + $".{"EvaluateWhereAsync"}({text}, {"Model"}, {current.Order}))";
        }
        if (hasOrderBy)
        {
            // Ordering is accepted only when the bound field is a data tree component, because
            // sort paths are validated against its tree.
            if (!(field is DataTreeComponent array))
            {
                throw new TemplateStructureException(string.Format(Errors.CantApplyOrderBy, field.Name));
            }
            SortOptionsArg[] sortOptions = HtmlSerializer.DeserializeFromAttribute<SortOptionsArg[]>(orderByValue);
            CheckSortOptions(context, array, sortOptions, RequisitesManager);
            ITagParseInfo tagParseInfo = current;
            (tagParseInfo.OutputAttributes ?? (tagParseInfo.OutputAttributes = new Dictionary<string, object>())).Add("briraria-data-bind-iterator-orderby", sortOptions);
            field.AddModifier(new MethodFieldModifier("OrderBy", orderByValue));
            text = $"(await {"DataBindIteratorAttributeParserBase"}.{"OrderByOptionsAsync"}({text}, {current.Order}, {"Model"}))";
        }
        tag.TryRemoveAttribute(ModelAttributeName);
        tag.TryRemoveAttribute(PropertyAttributeName);
        tag.TryRemoveAttribute(VariableAttributeName);
        tag.TryRemoveAttribute("briraria-data-bind-expression");
        tag.TryRemoveAttribute("briraria-data-bind-iterator-orderby");
        return text;
    }

    /// <summary>
    /// Evaluates every sort key for every item first, then sorts the buffered pairs, so each key is
    /// computed once per item. The shared structure position is switched to the tag's order while
    /// this runs and restored before each normal return.
    /// </summary>
    public static async Task<List<TValue>> OrderByOptionsAsync<TValue>(IEnumerable<TValue> source, int position, TemplateDataModel tdm) where TValue : IKeyedEntity
    {
        int prevPosition = tdm.ParseContext.Structure.Position;
        tdm.ParseContext.Structure.Position = position;
        ITagParseInfo current = tdm.ParseContext.Structure.Current;
        SortOptionsArg[] sortOptions = current.OutputAttributes["briraria-data-bind-iterator-orderby"] as SortOptionsArg[];
        // When the source or the options are null or empty, the source is returned as a new list,
        // or null if the source was null.
        if (!source.NullableAny() || !sortOptions.NullableAny())
        {
            tdm.ParseContext.Structure.Position = prevPosition;
            return source?.ToList();
        }
        IParseVariableArray arrayVar = GetArrayVar(current);
        if (!(arrayVar.Field is DataTreeComponent dataTreeComponent))
        {
            throw new InvalidOperationException(string.Format(Errors.CantApplyOrderBy, arrayVar.Field.Name));
        }
        // A path option is looked up in the root data tree. A variable option uses that variable's
        // requisite, which is checked again to lie within the array.
        DataTreeComponent[] sortOptionDtcs = sortOptions.Select((SortOptionsArg so) =>
        {
            if (string.IsNullOrEmpty(so.VariableId))
            {
                return tdm.ParseContext.RootModel.DataTree.Find(so.PropertyPath);
            }
            DataTreeComponent requisite = tdm.ParseContext.Variables[so.VariableId].Requisite;
            CheckSortOptionProp(dataTreeComponent, requisite);
            return requisite;
        }).ToArray();
        IParseVariableArrayItem arrayItemVar = GetArrayItemVar(current);
        // Key evaluation goes through local clones whose getters point at the buffered list and
        // the current item. The counter increment is 0, so the counter equals the plain index i.
        IParseVariableArray localArrayVar = tdm.ParseContext.Structure.CloneAsLocal(arrayVar);
        IParseVariableArrayItem localArrayItemVar = tdm.ParseContext.Structure.CloneAsLocal(arrayItemVar);
        List<TValue> list = source.ToList();
        localArrayVar.Getter = () => list;
        localArrayVar.CounterIncrementGetter = () => 0;
        int count = list.Count;
        (TValue, object[])[] buffer = new(TValue, object[])[count];
        int i = 0;
        while (i < count)
        {
            TValue item = list[i];
            object[] keys = new object[sortOptions.Length];
            // The lambda captures i itself, which is incremented only after all keys for that item
            // are computed, so the getter returns the current item's index.
            localArrayVar.CounterGetter = () => i;
            localArrayItemVar.Getter = () => item;
            for (int j = 0; j < sortOptions.Length; j++)
            {
                keys[j] = await tdm.CallManager.GetFieldValueAsync(sortOptionDtcs[j], tdm, localArrayVar, localArrayItemVar);
            }
            buffer[i++] = (item, keys);
        }
        // car cannot stay null at this point, because the early return already handled the case of
        // no sort options.
        IOrderedEnumerable<(TValue, object[])> car = null;
        for (int keyIndex = 0; keyIndex < sortOptions.Length; keyIndex++)
        {
            SortDirection direction = sortOptions[keyIndex].Direction;
            // The first key starts the ordering and later keys refine ties in option order. The
            // ordering is lazy and a for-loop variable is shared by all passes, so each pass
            // captures its own copy k. Keys are compared as objects, so all keys at one index
            // must be mutually comparable.
            int k = keyIndex;
            car = ((keyIndex == 0) ? ((direction == SortDirection.Asc) ? buffer.OrderBy<(TValue, object[]), object>(((TValue, object[]) x) => x.Item2[k]) : buffer.OrderByDescending<(TValue, object[]), object>(((TValue, object[]) x) => x.Item2[k])) : ((direction == SortDirection.Asc) ? car.ThenBy<(TValue, object[]), object>(((TValue, object[]) x) => x.Item2[k]) : car.ThenByDescending<(TValue, object[]), object>(((TValue, object[]) x) => x.Item2[k])));
        }
        tdm.ParseContext.Structure.Position = prevPosition;
        // LINQ ordering is stable, so items whose keys are all equal keep their source order.
        return car.Select<(TValue Entity, object[] SortKeys), TValue>(((TValue, object[]) x) => x.Item1).ToList();
    }

    /// <summary>
    /// Options are grouped by path, or by variable id when the path is null, so two options on the
    /// same path throw before any other check runs.
    /// </summary>
    private static void CheckSortOptions(IDocumentParseContext context, DataTreeComponent currentArr, SortOptionsArg[] sortOptions, IRequisitesManager requisitesManager)
    {
        if (sortOptions.GroupBy<SortOptionsArg, string>((SortOptionsArg so) => so.PropertyPath ?? so.VariableId).Any((IGrouping<string, SortOptionsArg> g) => g.Count() > 1))
        {
            throw new InvalidOperationException(string.Format(Errors.DuplicateOrderProp));
        }
        currentArr.GetStringTree();
        foreach (SortOptionsArg option in sortOptions)
        {
            // Every option needs either a path or a variable id. When both are present, the
            // variable id is used.
            if (string.IsNullOrEmpty(option.PropertyPath) && string.IsNullOrEmpty(option.VariableId))
            {
                throw new InvalidOperationException(Errors.NotFilledOrderByOption);
            }
            if (!string.IsNullOrEmpty(option.VariableId))
            {
                if (!context.Variables.TryGetValue(option.VariableId, out var variable))
                {
                    throw new InvalidOperationException(string.Format(Errors.VariableWithNameNotFound, option.VariableId));
                }
                if (!variable.IsRequisite)
                {
                    throw new InvalidOperationException(string.Format(Errors.CantApplyOrderByAtNoRequisiteVariable, option.VariableId));
                }
            }
            else
            {
                // The path is resolved in the root data tree and may be added to it there. It must
                // then lie under the array being ordered.
                CheckSortOptionProp(currentArr, context.RootModel.DataTree.GetOrAddComponentIgnoreMethods(requisitesManager, option.PropertyPath));
            }
        }
    }

    /// <summary>
    /// A property qualifies only if it descends from the array and no component from the property
    /// up to, but not including, the array is itself an array, so each item yields a single key.
    /// For example, with array A and property A/B/C where B is an array, the loop throws at B.
    /// </summary>
    private static void CheckSortOptionProp(DataTreeComponent array, DataTreeComponent property)
    {
        string arrayTree = array.GetStringTree();
        string propertyTree = property.GetStringTree();
        // This is a prefix test on the string form of the tree, taken on whole path parts, so a
        // sibling whose name merely begins with the array's name is rejected here too. The parent
        // walk below relies on the property actually descending from the array.
        if (!(propertyTree + DataTreeComponent.PathDivider).StartsWith(arrayTree + DataTreeComponent.PathDivider))
        {
            throw new InvalidOperationException(string.Format(Errors.CantApplyOrderByAtProp, propertyTree, arrayTree));
        }
        // The walk starts at the property itself, so an array-valued property is rejected as well.
        while (property != array)
        {
            if (property.IsArray)
            {
                throw new InvalidOperationException(string.Format(Errors.CantApplyOrderByAtArrayProp, arrayTree, propertyTree));
            }
            property = property.Parent;
        }
    }
}
