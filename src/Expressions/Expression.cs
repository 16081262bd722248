/*
 * Represents a boolean condition tree used by print templates. It checks the tree against the
 * parse context and evaluates it against the template data model. Validate walks the tree and
 * checks that each node's Value has the shape and operand types its Type requires, throwing
 * InvalidOperationException otherwise. EvaluateAsync walks the same shapes and casts Value without
 * testing it again. Leaf operands (variables, requisites, constants) are read through a local
 * GetOperand. For variables and requisites, GetOperand first sets the shared Structure.Position to
 * the caller's position and then calls the call manager. EvaluateWhereAsync filters a sequence by
 * binding each element to local array and item variables and evaluating the tree once per element.
 * Accept and Clone walk or copy the tree through Value.
 */
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.PrintService.Utils;
using System;
using System.Collections;
using System.Linq;
using System.Text.Json.Serialization;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Threading;

namespace Briraria.Platform.PrintService.Expressions
{
    /// <summary>
    /// Serialization of the whole node goes through ExpressionConverter, so the JSON form of Type
    /// and Value is decided there.
    /// </summary>
    [JsonConverter(typeof(ExpressionConverter))]
    public class Expression : ICloneable
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ExpressionType Type { get; set; }

        /// <summary>
        /// The shape depends on Type, as Validate requires it. Variable, Requisite and Expression
        /// hold a name string, and Constant holds an ExpressionConstant. StartsWith, EndsWith,
        /// Contains, In, NotIn and the six comparisons hold an Expression[] of exactly two
        /// operands, and And and Or hold an Expression[] of two or more children. Not, HasValue,
        /// Any, IsEven and IsOdd hold a single Expression.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Предопределенный объект поля (например Имя, Адрес и т.д.).
        /// </summary>
        /// <remarks>
        /// Поле используется для кеширования, чтобы не искать его в каждой итерации цикла.
        /// </remarks>
        [IgnoreDataMember]
        public DataTreeComponent Requisite { get; set; }

        /// <summary>
        /// Валидация выражения <see cref="Expression"/>.
        /// </summary>
        /// <param name="callManager">'Менеджер' полей, с помощью которого вычисляются свойства выражения.</param>
        /// <param name="requisitesManager">Менеджер реквизитов, который передается в <paramref name="callManager"/>.</param>
        /// <param name="parseContext">Контекст парсинга, из которого берутся переменные.</param>
        /// <exception cref="InvalidOperationException">Выражение некорректно.</exception>
        public void Validate(IFieldCallManager callManager, IRequisitesManager requisitesManager, IDocumentParseContext parseContext)
        {
            // Recursion happens only for And, Or and Not, whose children are themselves
            // conditions. Operands of every other kind must be leaves: a variable, a requisite or
            // a constant.
            switch (Type)
            {
                case ExpressionType.Variable:
                    // A leaf used directly as a condition must be a non-array Bool. The same rule
                    // is applied to requisites and constants in the next two cases.
                    ValidateVariableExpression(parseContext, PropertyType.Bool, false);
                    break;
                case ExpressionType.Requisite:
                    ValidateRequisiteExpression(callManager, requisitesManager, PropertyType.Bool, false);
                    break;
                case ExpressionType.Constant:
                    ValidateConstantExpression(PropertyType.Bool, false);
                    break;
                case ExpressionType.Expression:
                    if (Value is not string name)
                    {
                        throw new InvalidOperationException(string.Format(Errors.ExpressionOperandTypeInconsistent, Type, Value?.GetType().Name));
                    }
                    // The named expression is only looked up here and is not validated again, so
                    // the container stored under that name must be valid on its own. A null
                    // Expressions map fails the same way as an unknown name.
                    if (parseContext.Expressions?.TryGetValue(name, out ExpressionContainer expression) != true)
                    {
                        throw new InvalidOperationException(string.Format(Errors.ExpressionWithIdNotFound, name));
                    }
                    break;
                // Both operands must be non-array String leaves, because EvaluateAsync casts them
                // straight to string.
                case ExpressionType.StartsWith:
                case ExpressionType.EndsWith:
                    // Валидация типа значения.
                    ValueIsDoubleExpressionOrThrow(out Expression[] stringOperands);
                    // Валидация того, что операнды - это реквизиты или константы.
                    ValueIsOperandsOrThrow(
                        callManager, requisitesManager, parseContext, 
                        string.Format(Errors.ExpressionMustComposeFromTwoOperands, Type),
                        new (PropertyType?, bool?)[] { (PropertyType.String, false), (PropertyType.String, false) },
                        out _, stringOperands);
                    break;
                // Contains expects the array on the left and a scalar on the right; In and NotIn
                // expect the reverse. Element types are not matched against the scalar's type.
                case ExpressionType.Contains:
                case ExpressionType.In:
                case ExpressionType.NotIn:
                    // Валидация типа значения.
                    ValueIsDoubleExpressionOrThrow(out Expression[] containsOperands);
                    // Валидация того, что операнды - это реквизиты или константы.
                    ValueIsOperandsOrThrow(
                        callManager, requisitesManager, parseContext,
                        string.Format(Errors.ExpressionMustComposeFromTwoOperands, Type),
                        Type == ExpressionType.Contains 
                            ? new (PropertyType?, bool?)[] { (null, true), (null, false) }
                            : new (PropertyType?, bool?)[] { (null, false), (null, true) },
                        out _, containsOperands);
                    break;
                // Both operands must be non-array leaves of any type. Their types are then
                // compared with IsEquatable.
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                case ExpressionType.Less:
                case ExpressionType.LessOrEqual:
                case ExpressionType.Greater:
                case ExpressionType.GreaterOrEqual:
                    // Валидация типа значения.
                    ValueIsDoubleExpressionOrThrow(out Expression[] arithmeticOperands);
                    // Валидация того, что операнды - это реквизиты или константы.
                    ValueIsOperandsOrThrow(
                        callManager, requisitesManager, parseContext,
                        string.Format(Errors.ExpressionMustComposeFromTwoOperands, Type),
                        new (PropertyType?, bool?)[] { (null, false), (null, false) },
                        out (PropertyType? Type, bool IsArray)[] operandTypes, arithmeticOperands);
                    // Операнды должны быть сравнимых типов.
                    if (!operandTypes[0].Type.HasValue || !operandTypes[1].Type.HasValue || !operandTypes[0].Type.Value.IsEquatable(operandTypes[1].Type.Value))
                    {
                        // The double-operand check guarantees exactly two entries, so indexes 0
                        // and 1 exist. A leaf whose type is unknown (null) on either side also
                        // ends here.
                        throw new InvalidOperationException(string.Format(Errors.ComparisonOfTypesNotSupported, PropertyTypeToString(operandTypes[0].Type, operandTypes[0].IsArray), PropertyTypeToString(operandTypes[1].Type, operandTypes[1].IsArray)));
                    }
                    break;
                // Each child is validated recursively, so nesting of any depth is checked. A leaf
                // child must be a non-array Bool, as in the first three cases.
                case ExpressionType.And:
                case ExpressionType.Or:
                    // Валидация типа значения.
                    ValueIsDoubleOrMoreExpressionOrThrow(out Expression[] andOperands);
                    // Валидация выражений внутри.
                    foreach (Expression expr in andOperands)
                    {
                        expr.Validate(callManager, requisitesManager, parseContext);
                    }
                    break;
                // Not takes one child of any kind, which is validated as a condition in its own
                // right.
                case ExpressionType.Not:
                    // Валидация типа значения.
                    ValueIsSingleExpressionOrThrow(out Expression notOperand);
                    // Валидация выражения внутри.
                    notOperand.Validate(callManager, requisitesManager, parseContext);
                    break;
                // No expected types are passed, so a leaf of any type, array or not, is accepted.
                // Only nested expressions are rejected.
                case ExpressionType.HasValue:
                    ValueIsSingleExpressionOrThrow(out Expression hasValueExpression);
                    // Валидация того, что операнд - это переменная, реквизит или константа.
                    ValueIsOperandsOrThrow(
                        callManager, requisitesManager, parseContext,
                        string.Format(Errors.ExpressionMustComposeFromOneOperand, Type),
                        null,
                        out _, hasValueExpression);
                    break;
                // Any needs a leaf that is an array, or one of type Tdm, with any element type.
                case ExpressionType.Any:
                    ValueIsSingleExpressionOrThrow(out Expression anyExpression);
                    ValueIsOperandsOrThrow(callManager, requisitesManager, parseContext,
                        string.Format(Errors.ExpressionMustComposeFromOneOperand, Type),
                        new (PropertyType?, bool?)[] { (null, true) },
                        out _, anyExpression);
                    break;
                // IsEven and IsOdd need a non-array Int leaf. At evaluation any integer runtime
                // type is accepted.
                case ExpressionType.IsEven:
                case ExpressionType.IsOdd:
                    ValueIsSingleExpressionOrThrow(out Expression evenExpression);
                    ValueIsOperandsOrThrow(callManager, requisitesManager, parseContext,
                        string.Format(Errors.ExpressionMustComposeFromOneOperand, Type),
                        new (PropertyType?, bool?)[] { (PropertyType.Int, false) },
                        out _, evenExpression);
                    break;
                default:
                    // Reached for enum values that have no case above, so adding an ExpressionType
                    // requires a case here and in EvaluateAsync.
                    throw new InvalidOperationException(string.Format(Errors.NotSupportedEnumValue, Type, nameof(ExpressionType)));
            }
        }

        /// <summary>
        /// Вычисление выражения.
        /// </summary>
        /// <param name="tdm">Модель данных шаблона, позволяющая, в том числе, выполнять обращения к полям</param>
        /// <param name="position">Позиция парсинга в структуре (скоуп, используемый для передачи переменных в поле).</param>
        /// <param name="locals">Локальные переменные.</param>
        /// <param name="cancellationToken">Токен отмены асинхронной операции.</param>
        /// <returns>Результат вычисления выражения.</returns>
        public async Task<bool> EvaluateAsync(TemplateDataModel tdm, int position, IParseVariable[] locals = null, CancellationToken cancellationToken = default)
        {
            if (Value == null)
            {
                // This test runs first for every Type, so a node with a null Value fails before
                // any leaf or child is read.
                throw new InvalidOperationException(string.Format(Errors.ExpressionValueCannotBeNull, Type));
            }
            switch (Type)
            {
                case ExpressionType.Variable:
                {
                    object value = await GetOperand(this);
                    // Unboxing to bool requires the field call to return a boxed bool; null or
                    // another type throws.
                    return (bool)value;
                }
                case ExpressionType.Requisite:
                case ExpressionType.Constant:
                {
                    object value = await GetOperand(this);
                    return (bool)value;
                }
                case ExpressionType.Expression:
                {
                    ExpressionContainer expression = tdm.ParseContext.Expressions[(string)Value];
                    // The referenced tree is evaluated with the same position and locals, so it
                    // sees the caller's loop variables.
                    return await expression.Value.EvaluateAsync(tdm, position, locals, cancellationToken);
                }
                case ExpressionType.StartsWith:
                case ExpressionType.EndsWith:
                {
                    string leftStr = (string)await GetOperand((Expression)((Expression[])Value)[0]);
                    string rightStr = (string)await GetOperand((Expression)((Expression[])Value)[1]);
                    // Both operands are read before the null test, and a null on either side gives
                    // false rather than an exception. The one-argument string.StartsWith and
                    // EndsWith compare using the current culture.
                    if (leftStr == null || rightStr == null)
                    {
                        return false;
                    }
                    return Type == ExpressionType.StartsWith ? leftStr.StartsWith(rightStr) : leftStr.EndsWith(rightStr);
                }
                case ExpressionType.Contains:
                case ExpressionType.In:
                case ExpressionType.NotIn:
                {
                    object leftObj = await GetOperand((Expression)((Expression[])Value)[0]);
                    object rightObj = await GetOperand((Expression)((Expression[])Value)[1]);
                    // A null on either side gives false for all three kinds, so NotIn with a
                    // missing value is false, not true. Two strings are tested as substrings with
                    // ordinal string.Contains: for In with left "ab" and right "xaby" the result
                    // is true.
                    if (leftObj == null || rightObj == null)
                    {
                        return false;
                    }
                    if (leftObj is string leftStr && rightObj is string rightStr)
                    {
                        return Type switch
                        {
                            ExpressionType.Contains => leftStr.Contains(rightStr),
                            ExpressionType.In => rightStr.Contains(leftStr),
                            _ => !rightStr.Contains(leftStr),
                        };
                    }
                    // For other values, the side expected to be an array is cast to IEnumerable,
                    // and each element is matched through Compare with EqualityOperator.Equal. A
                    // non-enumerable value makes the cast throw InvalidCastException.
                    if (Type == ExpressionType.Contains)
                    {
                        return ((IEnumerable)leftObj).Cast<object>().Any((i) => i.Compare(rightObj, EqualityOperator.Equal));
                    }
                    else if (Type == ExpressionType.In)
                    {
                        return ((IEnumerable)rightObj).Cast<object>().Any((i) => i.Compare(leftObj, EqualityOperator.Equal));
                    }
                    else
                    {
                        return !((IEnumerable)rightObj).Cast<object>().Any((i) => i.Compare(leftObj, EqualityOperator.Equal));
                    }
                }
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                case ExpressionType.Less:
                case ExpressionType.LessOrEqual:
                case ExpressionType.Greater:
                case ExpressionType.GreaterOrEqual:
                {
                    object leftObj = await GetOperand((Expression)((Expression[])Value)[0]);
                    object rightObj = await GetOperand((Expression)((Expression[])Value)[1]);
                    // The six comparison kinds map one to one onto EqualityOperator, and the
                    // Compare extension on the left operand decides the result. Null operands are
                    // passed to it unchanged.
                    EqualityOperator op;
                    switch (Type)
                    {
                        case ExpressionType.Equal:
                            op = EqualityOperator.Equal;
                            break;
                        case ExpressionType.NotEqual:
                            op = EqualityOperator.NotEqual;
                            break;
                        case ExpressionType.Less:
                            op = EqualityOperator.Less;
                            break;
                        case ExpressionType.LessOrEqual:
                            op = EqualityOperator.LessOrEqual;
                            break;
                        case ExpressionType.Greater:
                            op = EqualityOperator.Greater;
                            break;
                        case ExpressionType.GreaterOrEqual:
                            op = EqualityOperator.GreaterOrEqual;
                            break;
                        default:
                            // The outer case list cannot reach this branch, but under C# rules it
                            // keeps op definitely assigned.
                            throw new InvalidOperationException(string.Format(Errors.NotSupportedEnumValue, Type, nameof(ExpressionType)));
                    }
                    return leftObj.Compare(rightObj, op);
                }
                case ExpressionType.And:
                case ExpressionType.Or:
                {
                    Expression[] expressions = (Expression[])Value;
                    // Evaluation short-circuits. The first child is always evaluated, and the
                    // running result is checked before each later child. Example, And over [true,
                    // false, true]: result is true, the second child gives false, and at i = 2 the
                    // method returns false without evaluating the third. If no check stops the
                    // loop, the last child's value is returned.
                    bool result = await expressions[0].EvaluateAsync(tdm, position, locals, cancellationToken);
                    for (int i = 1; i < expressions.Length; i++)
                    {
                        if (Type == ExpressionType.And && !result)
                        {
                            return false;
                        }
                        if (Type == ExpressionType.Or && result)
                        {
                            return true;
                        }
                        result = await expressions[i].EvaluateAsync(tdm, position, locals, cancellationToken);
                    }
                    return result;
                }
                case ExpressionType.Not:
                    // The single child is evaluated in the same context and negated.
                    return !(await ((Expression)Value).EvaluateAsync(tdm, position, locals, cancellationToken));
                case ExpressionType.HasValue:
                {
                    object obj = await GetOperand((Expression)Value);
                    // An empty string counts as no value, the same as null. Any other non-null
                    // object counts as a value, including false or an empty collection.
                    if (obj is string str)
                    {
                        return !string.IsNullOrEmpty(str);
                    }
                    else
                    {
                        return obj != null;
                    }
                }
                case ExpressionType.Any:
                {
                    IEnumerable enumerable = (IEnumerable)await GetOperand((Expression)Value);
                    // A null operand gives false. Otherwise only the first element is needed to
                    // answer.
                    if (enumerable == null)
                    {
                        return false;
                    }
                    return enumerable.Cast<object>().Any();
                }
                case ExpressionType.IsEven:
                    // Testing odd with != 0 rather than == 1 also covers negative numbers: -3 % 2
                    // is -1, so IsOdd is true and IsEven is false for -3.
                    return await CheckNumberAsync(n => n % 2 == 0);
                case ExpressionType.IsOdd:
                    return await CheckNumberAsync(n => n % 2 != 0);
                default:
                    throw new InvalidOperationException(string.Format(Errors.NotSupportedEnumValue, Type, nameof(ExpressionType)));
            }
            // local
            async Task<object> GetOperand(Expression expr)
            {
                // Only the three leaf kinds produce a value. Any other Type falls through to null,
                // a case validation rules out for operand positions.
                switch (expr.Type)
                {
                    case ExpressionType.Variable:
                        return await GetVariable(expr);
                    case ExpressionType.Requisite:
                        // The Requisite cache must be filled before evaluation. A node produced by
                        // Clone has it null and fails here with the requisite's name in the
                        // message.
                        DataTreeComponent component = expr.Requisite ??
                            throw new InvalidOperationException(string.Format(Errors.MissingRequisiteExpressionInitialization, expr.Value));
                        // Position is shared state of the parse structure, and the call manager
                        // receives no position argument. It is therefore set right before each
                        // field call, because other evaluations, such as EvaluateWhereAsync, also
                        // move it.
                        tdm.ParseContext.Structure.Position = position;
                        return await tdm.CallManager.GetFieldValueAsync(component, tdm, locals);
                    case ExpressionType.Constant:
                        return GetConstant(expr);
                }
                static object GetConstant(Expression expr)
                {
                    // The constant's stored value is returned as is, so a null constant is
                    // reported to callers as a missing value.
                    return ((ExpressionConstant)expr.Value).Value;
                }
                return null;
                async Task<object> GetVariable(Expression expr)
                {
                    // The variable is looked up in the parse context by name and read through the
                    // call manager, as a requisite is: a requisite variable holds only the path to
                    // its data. The position is reset for the same reason as there.
                    tdm.ParseContext.Structure.Position = position;
                    return await tdm.CallManager.GetFieldValueAsync(tdm.ParseContext.Variables[(string)expr.Value], tdm, locals);
                }
            }
            // local
            async Task<bool> CheckNumberAsync(Func<long, bool> predicate)
            {
                // The operand is this node's single child. Null gives false, and a non-integer
                // value throws with its runtime type name. An integer of any width is widened with
                // Convert.ToInt64 before the predicate runs.
                object obj = await GetOperand((Expression)Value);
                if (obj == null)
                {
                    return false;
                }
                if (!obj.IsInteger())
                {
                    throw new InvalidOperationException(string.Format(Errors.ExpressionOperandTypeInconsistent, Type, obj.GetType().Name));
                }
                return predicate(Convert.ToInt64(obj));
            }
        }

        /// <summary>
        /// Вычисление выражения для массива.
        /// </summary>
        /// <param name="array">Входной массив.</param>
        /// <param name="tdm">Модель данных шаблона, позволяющая, в том числе, выполнять обращения к полям.</param>
        /// <param name="position">Позиция парсинга в структуре (скоуп, используемый для передачи переменных в поле).</param>
        /// <param name="cancellationToken">Токен отмены асинхронной операции.</param>
        /// <returns>Элементы массива, для которых выражение истинно.</returns>
        public async Task<List<TValue>> EvaluateWhereAsync<TValue>(IEnumerable<TValue> array, TemplateDataModel tdm, int position, CancellationToken cancellationToken = default)
        {
            // Если входная информация не передана.
            if (!array.NullableAny())
            {
                // When NullableAny is false for the input, a new empty list is returned and the
                // parse structure is not touched.
                return new List<TValue>();
            }
            // Position must be set first, because Structure.Current reads the tag at that
            // position. That tag is treated as the data-bind iterator whose array and item
            // variables are cloned.
            tdm.ParseContext.Structure.Position = position;
            ITagParseInfo dbia = tdm.ParseContext.Structure.Current;
            IParseVariableArray originalArrayVar = DataBindIteratorAttributeParserBase.GetArrayVar(dbia);
            // Getters are set only on the clones, which are passed to EvaluateAsync as locals. The
            // array getter yields the input sequence, and the counter increment getter always
            // yields 0.
            IParseVariableArray localArrayVar = tdm.ParseContext.Structure.CloneAsLocal(originalArrayVar);
            localArrayVar.Getter = () => array;
            localArrayVar.CounterIncrementGetter = () => 0;
            IParseVariableArrayItem originalItemVar = DataBindIteratorAttributeParserBase.GetArrayItemVar(dbia);
            IParseVariableArrayItem localItemVar = tdm.ParseContext.Structure.CloneAsLocal(originalItemVar);
            return await FilterArray<TValue>(array, tdm, position, localArrayVar, localItemVar, cancellationToken);
        }

        /// <summary>
        /// Вычисление выражения для массива в некотором поле.
        /// </summary>
        /// <param name="array">Массив.</param>
        /// <param name="arrayFieldPointer">Указатель на поле массива.</param>
        /// <param name="tdm">Модель данных шаблона, позволяющая, в том числе, выполнять обращения к полям.</param>
        /// <param name="position">Позиция парсинга в структуре (скоуп, используемый для передачи переменных в поле).</param>
        /// <param name="cancellationToken">Токен отмены асинхронной операции.</param>
        /// <returns>Элементы массива, для которых выражение истинно.</returns>
        public async Task<List<TValue>> EvaluateWhereAsync<TValue>(IEnumerable<TValue> array, IFieldPointer arrayFieldPointer, TemplateDataModel tdm, int position, CancellationToken cancellationToken = default)
        {
            // Если входная информация не передана.
            if (!array.NullableAny())
            {
                return new List<TValue>();
            }
            // The pointer is checked only after the empty-input test, so a null pointer with empty
            // input returns an empty list instead of throwing.
            ArgumentNullException.ThrowIfNull(arrayFieldPointer);
            // Поиск типа-группы с указанным полем.
            for (IScopeInfo scope = tdm.ParseContext.Structure[position].Scope.Parent;
                scope != null && scope.Type is not ScopeType.Root; scope = scope.Parent)
            {
                // The walk starts at the parent of the scope at position and stops at a null
                // parent or the root, so neither the current scope nor the root is searched. Among
                // iterator and root-entity scopes, the nearest one whose source tag declares a
                // field with BondEqual to the pointer is used.
                if (scope.Type is ScopeType.Iterator or ScopeType.RootEntity)
                {
                    if (scope.Source.DeclaredFields.Any(f => f.BondEqual(arrayFieldPointer)))
                    {
                        // Если нашли - то его и будем запрашивать (у него в Scope.Vars должны быть все значения).
                        tdm.ParseContext.Structure.Position = position;
                        // Unlike the first overload, no array getter or counter increment getter
                        // is set on these clones here. FilterArray sets only the counter and item
                        // getters.
                        ITagParseInfo foundTagInfo = scope.Source;
                        IParseVariableArray originalArrayVar = DataBindIteratorAttributeParserBase.GetArrayVar(foundTagInfo);
                        IParseVariableArray localArrayVar = tdm.ParseContext.Structure.CloneAsLocal(originalArrayVar);
                        IParseVariableArrayItem originalItemVar = DataBindIteratorAttributeParserBase.GetArrayItemVar(foundTagInfo);
                        IParseVariableArrayItem localItemVar = tdm.ParseContext.Structure.CloneAsLocal(originalItemVar);
                        return await FilterArray<TValue>(array, tdm, position, localArrayVar, localItemVar, cancellationToken);
                    }
                }
            }
            // Если не нашли в существующих группах.
            {
                // No enclosing scope declares the field, so new array and item variables are
                // declared for the pointer after Position is set, as in the other branches.
                tdm.ParseContext.Structure.Position = position;
                // Создаем переменные массива с указанным полем.
                IParseVariableArray localArrayVar = tdm.ParseContext.Structure.DeclareArray(arrayFieldPointer, null, true);
                IParseVariableArrayItem localItemVar = tdm.ParseContext.Structure.DeclareArrayItem(arrayFieldPointer, null, true);
                return await FilterArray<TValue>(array, tdm, position, localArrayVar, localItemVar, cancellationToken);
            }
        }

        /// <summary>
        /// Обработка массива.
        /// </summary>
        /// <param name="localArrayVar">Локальная переменная масива.</param>
        /// <param name="localItemVar">Локальная переменная элемента массива.</param>
        /// <inheritdoc cref="EvaluateWhereAsync{TValue}(IEnumerable{TValue}, IFieldPointer, TemplateDataModel, int, CancellationToken)"/>
        private async Task<List<TValue>> FilterArray<TValue>(IEnumerable<TValue> array, TemplateDataModel tdm, int position, IParseVariableArray localArrayVar, IParseVariableArrayItem localItemVar, CancellationToken cancellationToken)
        {
            // Счетчик нужен, чтобы не проверять равество перебираемых объектов.
            int counter = 0;
            List<TValue> result = new();
            foreach (TValue item in array)
            {
                // The counter counts the items accepted so far, so an expression reading the loop
                // counter sees the position within the result, not within the input. Example with
                // items a, b, c where a and c pass: a is evaluated with 0, b and c with 1, and the
                // result is [a, c]. The lambda reads counter when called, and both getters are
                // replaced before each evaluation.
                localArrayVar.CounterGetter = () => counter;
                localItemVar.Getter = () => item;
                // Elements are evaluated one after another, each with only the two clones as
                // locals.
                if (await EvaluateAsync(tdm, position, new IParseVariable[] { localArrayVar, localItemVar }, cancellationToken))
                {
                    result.Add(item);
                    counter++;
                }
            }
            // Accepted items keep their input order.
            return result;
        }

        #region Visitor

        /// <summary>
        /// Обрабатывает указанный объект данного типа.
        /// </summary>
        public TState Accept<TState>(IVisitor<Expression, TState> visitor, [DisallowNull] TState state)
        {
            // Both arguments must be non-null. Children are also visited through Accept, so a
            // visitor that returns a null state throws at the next child.
            ArgumentNullException.ThrowIfNull(visitor);
            ArgumentNullException.ThrowIfNull(state);
            // Обработка текущего выражения.
            return AcceptInner(visitor, state);
        }

        /// <inheritdoc cref="Accept{TState}(IVisitor{Expression, TState}, TState)"/>
        private TState AcceptInner<TState>(IVisitor<Expression, TState> visitor, TState state)
        {
            // Обработка текущего выражения.
            state = visitor.Visit(this, state);
            // Выражения внутри.
            if (Value is Expression expr)
            {
                // Обработка выражений внутри.
                state = expr.Accept(visitor, state);
            }
            else if (Value is IEnumerable<Expression> exprs)
            {
                // An Expression[] also matches IEnumerable<Expression>, so children are visited
                // after their parent in array order, a pre-order walk. Names and constants are not
                // followed, so the tree an Expression node refers to by name is not visited.
                foreach (Expression e in exprs)
                {
                    // Обработка выражений внутри.
                    state = e.Accept(visitor, state);
                }
            }
            // Возвращаем состояние.
            return state;
        }

        #endregion

        #region Clone

        /// <summary>
        /// Клонирование выражения без поля <see cref="Requisite"/>.
        /// </summary>
        /// <returns>Клон выражения.</returns>
        public object Clone()
        {
            // Type is copied, and Value is cloned when it is ICloneable. A single child Expression
            // goes through this method and loses its Requisite too. An Expression[] goes through
            // Array.Clone, which copies only the array, so the children are the same instances as
            // in the source. Strings return themselves.
            Expression clone = new() { Type = Type };
            clone.Value = Value is ICloneable cloneable ? cloneable.Clone() : Value;
            // Requisite leaves of the clone throw in GetOperand until their Requisite is assigned
            // again.
            clone.Requisite = null;
            return clone;
        }

        #endregion

        #region Validate methods

        /// <summary>
        /// Валидация выражения, как переменная.
        /// </summary>
        private (PropertyType? Type, bool IsArray) ValidateVariableExpression(IDocumentParseContext parseContext, PropertyType? expectedType = null, bool? expectedIsArray = null)
        {
            if (Value is not string name)
            {
                throw new InvalidOperationException(string.Format(Errors.ExpressionOperandTypeInconsistent, Type, Value?.GetType().Name));
            }
            // A null Variables map counts as a name that was not found.
            if (parseContext.Variables?.TryGetValue(name, out Variable variable) != true)
            {
                throw new InvalidOperationException(string.Format(Errors.VariableWithNameNotFound, name));
            }
            if (expectedType.HasValue && variable.Type != expectedType)
            {
                throw new InvalidOperationException(string.Format(Errors.ExpressionOperandTypeInconsistent, Type, PropertyTypeToString(variable.Type, variable.IsArray)));
            }
            // When an array is expected, a Tdm-typed variable passes even if it is not marked as
            // an array. When a non-array is expected, IsArray alone decides, so a Tdm array is
            // rejected. A null expectation skips both rules.
            if (expectedIsArray.HasValue &&
                (expectedIsArray.Value && variable.Type is not PropertyType.Tdm && !variable.IsArray
                || !expectedIsArray.Value && variable.IsArray))
            {
                throw new InvalidOperationException(string.Format(expectedIsArray.Value ? Errors.ExpressionOperandMustBeArray : Errors.ExpressionOperandMustNotBeArray, Type, PropertyTypeToString(variable.Type, variable.IsArray)));
            }
            return (variable.Type, variable.IsArray);
        }

        /// <summary>
        /// Валидация выражения, как реквизит.
        /// </summary>
        private (PropertyType? Type, bool IsArray) ValidateRequisiteExpression(IFieldCallManager callManager, IRequisitesManager requisitesManager, PropertyType? expectedType = null, bool? expectedIsArray = null)
        {
            if (Value is not string name)
            {
                throw new InvalidOperationException(string.Format(Errors.ExpressionOperandTypeInconsistent, Type, Value?.GetType().Name));
            }
            DataTreeComponent component = DataTreeComponent.CreateAndFind(requisitesManager, name);
            ModelProperty modelProperty;
            // The requisite is resolved by name through the requisites manager. A component with
            // modifiers supplies its own Type and IsArray; otherwise the call manager reports the
            // field's type.
            if (!component.Modifiers.NullableAny())
            {
                modelProperty = new() { Type = component.Type, IsArray = component.IsArray };
            }
            else
            {
                modelProperty = callManager.GetFieldInfo(component);
            }
            if (expectedType.HasValue && modelProperty.Type != expectedType)
            {
                throw new InvalidOperationException(string.Format(Errors.ExpressionOperandTypeInconsistent, Type, PropertyTypeToString(modelProperty.Type, modelProperty.IsArray)));
            }
            // Same array rule as for variables, with Tdm accepted where an array is expected.
            if (expectedIsArray.HasValue &&
                (expectedIsArray.Value && modelProperty.Type is not PropertyType.Tdm && !modelProperty.IsArray
                || !expectedIsArray.Value && modelProperty.IsArray))
            {
                throw new InvalidOperationException(string.Format(expectedIsArray.Value ? Errors.ExpressionOperandMustBeArray : Errors.ExpressionOperandMustNotBeArray, Type, PropertyTypeToString(modelProperty.Type, modelProperty.IsArray)));
            }
            return (modelProperty.Type, modelProperty.IsArray);
        }

        /// <summary>
        /// Валидация выражения, как констанда.
        /// </summary>
        private (PropertyType? Type, bool IsArray) ValidateConstantExpression(PropertyType? expectedType = null, bool? expectedIsArray = null)
        {
            // A constant carries its type inside the ExpressionConstant, so no manager or parse
            // context is consulted.
            if (Value is not ExpressionConstant constant)
            {
                throw new InvalidOperationException(string.Format(Errors.ExpressionOperandTypeInconsistent, Type, Value?.GetType().Name));
            }
            if (expectedType.HasValue && constant.Type != expectedType)
            {
                throw new InvalidOperationException(string.Format(Errors.ExpressionOperandTypeInconsistent, Type, PropertyTypeToString(constant.Type, constant.IsArray)));
            }
            // Same array rule as for variables and requisites.
            if (expectedIsArray.HasValue && (
                expectedIsArray.Value && constant.Type is not PropertyType.Tdm && !constant.IsArray ||
                !expectedIsArray.Value && constant.IsArray))
            {
                throw new InvalidOperationException(
                    string.Format(
                        expectedIsArray.Value
                            ? Errors.ExpressionOperandMustBeArray
                            : Errors.ExpressionOperandMustNotBeArray,
                        Type,
                        PropertyTypeToString(constant.Type, constant.IsArray)));
            }
            return (constant.Type, constant.IsArray);
        }

        /// <summary>
        /// Перевод типа и массива в строку.
        /// </summary>
        /// <param name="type">Тип.</param>
        /// <param name="isArray">Признак массива.</param>
        /// <returns>Псевдоним типа.</returns>
        private static string PropertyTypeToString(PropertyType? type, bool isArray)
        {
            // (Int, true) gives "Int[]" and (Int, false) gives "Int". A null type gives an empty
            // string whether or not the operand is an array.
            return $"{(isArray && type.HasValue ? $"{type}[]" : $"{type}")}";
        }

        /// <summary>
        /// Проверка на значение выражения, как массива из двух операндов.
        /// </summary>
        private void ValueIsDoubleExpressionOrThrow(out Expression[] expressions)
        {
            ValueIsExpressionArrayOrThrow(out expressions);
            // Exactly two operands are allowed, so a three-element array fails here even for
            // comparisons.
            if (expressions.Length != 2)
            {
                throw new InvalidOperationException(string.Format(Errors.ExpressionMustComposeFromTwoOperands, Type));
            }
        }

        /// <summary>
        /// Проверка на значение выражения, как массива выражений.
        /// </summary>
        private void ValueIsExpressionArrayOrThrow(out Expression[] expressions)
        {
            // Value must be an Expression[] instance. Another collection of expressions, such as a
            // List, fails this check.
            if (Value is not Expression[] exprs)
            {
                throw new InvalidOperationException(string.Format(Errors.ExpressionOperandTypeInconsistent, Type, Value?.GetType().Name));
            }
            expressions = exprs;
        }

        /// <summary>
        /// Проверка того, что выражения являются операндами ожидаемых типов.
        /// </summary>
        private static void ValueIsOperandsOrThrow(IFieldCallManager callManager, IRequisitesManager requisitesManager, IDocumentParseContext parseContext, string errorMessage, (PropertyType? Type, bool? IsArray)[] expectedOperandsTypes, out (PropertyType? Type, bool IsArray)[] actualOperandTypes, params Expression[] expressions)
        {
            // Expected types pair with operands by index. A null expectation list, or one shorter
            // than the operands, leaves the extra operands unconstrained, which is how HasValue
            // accepts any leaf. Any operand that is not a variable, requisite or constant throws
            // errorMessage. The collected types are returned in operand order.
            var operandTypes = new List<(PropertyType? Type, bool IsArray)>();
            for (int i = 0; i < expressions.Length; i++)
            {
                Expression expr = expressions[i];
                (PropertyType?, bool?)? expected = expectedOperandsTypes == null || expectedOperandsTypes.Length <= i ? null : expectedOperandsTypes[i];
                // Валидация в зависимости от типа выражения.
                if (expr.Type == ExpressionType.Variable)
                {
                    operandTypes.Add(expr.ValidateVariableExpression(parseContext, expected?.Item1, expected?.Item2));
                }
                else if (expr.Type == ExpressionType.Requisite)
                {
                    operandTypes.Add(expr.ValidateRequisiteExpression(callManager, requisitesManager, expected?.Item1, expected?.Item2));
                }
                else if (expr.Type == ExpressionType.Constant)
                {
                    operandTypes.Add(expr.ValidateConstantExpression(expected?.Item1, expected?.Item2));
                }
                else
                {
                    throw new InvalidOperationException(errorMessage);
                }
            }
            actualOperandTypes = operandTypes.ToArray();
        }

        /// <summary>
        /// Проверка на значение выражения, как массива из двух и более операндов.
        /// </summary>
        private void ValueIsDoubleOrMoreExpressionOrThrow(out Expression[] expressions)
        {
            ValueIsExpressionArrayOrThrow(out expressions);
            // An And or Or with a single child is rejected rather than treated as that child.
            if (expressions.Length < 2)
            {
                throw new InvalidOperationException(string.Format(Errors.ExpressionMustComposeFromTwoOrMoreOperands, Type));
            }
        }

        /// <summary>
        /// Проверка на значение выражения, как одиночного выражения.
        /// </summary>
        private void ValueIsSingleExpressionOrThrow(out Expression expression)
        {
            // Value must be one Expression. An array fails with the one-operand message, even if
            // it has length one.
            if (Value is not Expression value)
            {
                throw new InvalidOperationException(string.Format(Errors.ExpressionMustComposeFromOneOperand, Type));
            }
            expression = value;
        }

        #endregion
    }
}
