using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Localization;
using System;
namespace Briraria.Platform.PrintService.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    /// Проверяет, является ли объект числом (<see langword="byte"/>, <see langword="sbyte"/>, <see langword="decimal"/>, <see langword="double"/>, <see langword="float"/>, <see langword="int"/>, <see langword="uint"/>,  <see langword="nint"/>,  <see langword="nuint"/>,  <see langword="long"/>,  <see langword="ulong"/>, <see langword="short"/> или <see langword="ushort"/>).
    /// </summary>
    /// <param name="obj"> Объект. </param>
    /// <param name="exceptDecimal"> Исключить <see langword="decimal"/>. </param>
    /// <returns> <see langword="true"/> если объект является числом, иначе - <see langword="false"/>. </returns>
    public static bool IsNumeric(this object obj, bool exceptDecimal = false) => obj is not null && obj is byte or sbyte or decimal or double or float or int or uint or nint or nuint or long or ulong or short or ushort && (!exceptDecimal || obj is not decimal);

    /// <summary>
    /// Проверяет, является ли объект числом или перечислением.
    /// </summary>
    /// <param name="obj"> Объект. </param>
    /// <param name="exceptDecimal"> Исключить <see langword="decimal"/>. </param>
    /// <returns> <see langword="true"/> если объект является числом или перечислением, иначе - <see langword="false"/>. </returns>
    public static bool IsNumericOrEnum(this object obj, bool exceptDecimal = false) => obj.IsNumeric(exceptDecimal) || obj is Enum;

    /// <summary>
    /// Проверяет, является ли объект целым числом (<see langword="byte"/>, <see langword="sbyte"/>, <see langword="int"/>, <see langword="uint"/>, <see langword="nint"/>, <see langword="nuint"/>,  <see langword="long"/>, <see langword="ulong"/>, <see langword="short"/> или <see langword="ushort"/>).
    /// </summary>
    /// <param name="obj"> Объект. </param>
    /// <returns> <see langword="true"/> если объект является целым числом, иначе - <see langword="false"/>. </returns>
    public static bool IsInteger(this object obj) => obj is not null && obj is byte or sbyte or int or uint or nint or nuint or long or ulong or short or ushort;

    /// <summary>
    /// Проверяет, является ли объект целочисленным или типом-перечислением (enum).
    /// </summary>
    /// <param name="obj"> Объект. </param>
    /// <returns> <see langword="true"/> если объект является целочисленным или типом-перечислением, иначе - <see langword="false"/>. </returns>
    public static bool IsIntegerOrEnum(this object obj) => obj.IsInteger() || obj is Enum;

    /// <summary>
    /// Проверяет, является ли объект числом с плавающей точкой (<see langword="double"/>, <see langword="float"/> или <see langword="decimal"/>).
    /// </summary>
    /// <param name="obj"> Объект. </param>
    /// <param name="exceptDecimal"> Исключить <see langword="decimal"/>. </param>
    /// <returns> <see langword="true"/> если объект является числом с плавающей точкой, иначе - <see langword="false"/>. </returns>
    public static bool IsFloatingPoint(this object obj, bool exceptDecimal = false) => obj is not null && obj is double or float or decimal && (!exceptDecimal || obj is not decimal);

    /// <summary>
    /// Осуществляет значимое сравнение между объектами с учетом операции <see cref="EqualityOperator"/>.
    /// </summary>
    /// <param name="leftObj"> Левый(предыдущий) объект. </param>
    /// <param name="rightObj"> Правый(следующий) объект. </param>
    /// <param name="op"> Операция оценки выражения. </param>
    /// <returns> <see langword="true"/> если сравнение верно, иначе - <see langword="false"/>. </returns>
    /// <exception cref="NotSupportedException"> Сравнение типов <paramref name="leftObj"/> и <paramref name="rightObj"/> неподдерживается. </exception>
    /// <exception cref="InvalidOperationException"> Типы <paramref name="leftObj"/> или <paramref name="rightObj"/> не поддерживают операцию сравнения <paramref name="op"/>. </exception>
    public static bool Compare(this object leftObj, object rightObj, EqualityOperator op)
    {
        // With a null side, Equal, LessOrEqual and GreaterOrEqual hold only when both are null;
        // NotEqual holds when exactly one is null; every other case is false.
        if (leftObj is null || rightObj is null)
        {
            return op switch
            {
                EqualityOperator.Equal or EqualityOperator.LessOrEqual or EqualityOperator.GreaterOrEqual when leftObj is null && rightObj is null => true,
                EqualityOperator.NotEqual when leftObj is not null || rightObj is not null => true,
                _ => false
            };
        }

        // Dates (a Date operand is comparable only with a Date, see IsEquatable) compare by their
        // ticks as numbers.
        if (leftObj is DateTime leftDate && rightObj is DateTime rightDate)
        {
            (leftObj, rightObj) = (leftDate.Ticks, rightDate.Ticks);
        }
        // Enums pass as numbers, so an enum compares by its underlying value against any number.
        if (leftObj.IsNumericOrEnum() && rightObj.IsNumericOrEnum())
        {
            // nint and nuint are rejected even though the numeric checks above accept them.
            if (leftObj is nint or nuint || rightObj is nint or nuint)
            {
                throw new InvalidOperationException(Errors.IntPtrNotSupported);
            }
            // The double path is used only when a double or float is outside the decimal range or
            // NaN, as Convert.ToDecimal would overflow; e.g. 1e30, -1e30 and NaN go through
            // double, 1.5 through decimal.
            if (leftObj.IsFloatingPoint(true) || rightObj.IsFloatingPoint(true))
            {
                // Both bounds are checked through the absolute value; NaN fails every comparison,
                // so it takes the double path too.
                if (leftObj.IsFloatingPoint(true) && !(Math.Abs(Convert.ToDouble(leftObj)) <= double.Parse(decimal.MaxValue.ToString())) || rightObj.IsFloatingPoint(true) && !(Math.Abs(Convert.ToDouble(rightObj)) <= double.Parse(decimal.MaxValue.ToString())))
                {
                    var doubleLeftValue = Convert.ToDouble(leftObj);
                    var doubleRightValue = Convert.ToDouble(rightObj);
                    return op switch
                    {
                        EqualityOperator.Equal => doubleLeftValue == doubleRightValue,
                        EqualityOperator.NotEqual => doubleLeftValue != doubleRightValue,
                        EqualityOperator.Less => doubleLeftValue < doubleRightValue,
                        EqualityOperator.LessOrEqual => doubleLeftValue <= doubleRightValue,
                        EqualityOperator.Greater => doubleLeftValue > doubleRightValue,
                        EqualityOperator.GreaterOrEqual => doubleLeftValue >= doubleRightValue,
                        _ => throw new IndexOutOfRangeException(string.Format(Errors.NotSupportedEnumValue, op, nameof(EqualityOperator))),
                    };
                }
            }
            // Decimal keeps integers up to ulong.MaxValue exact, so 2^53+1 and 2^53 still compare
            // as different.
            var leftDecimalValue = Convert.ToDecimal(leftObj);
            var rightDecimalValue = Convert.ToDecimal(rightObj);
            return op switch
            {
                EqualityOperator.Equal => leftDecimalValue == rightDecimalValue,
                EqualityOperator.NotEqual => leftDecimalValue != rightDecimalValue,
                EqualityOperator.Less => leftDecimalValue < rightDecimalValue,
                EqualityOperator.LessOrEqual => leftDecimalValue <= rightDecimalValue,
                EqualityOperator.Greater => leftDecimalValue > rightDecimalValue,
                EqualityOperator.GreaterOrEqual => leftDecimalValue >= rightDecimalValue,
                _ => throw new IndexOutOfRangeException(string.Format(Errors.NotSupportedEnumValue, op, nameof(EqualityOperator))),
            };
        }
        // Bools support only Equal and NotEqual; ordering throws NotSupportedException.
        if (leftObj is bool leftBool && rightObj is bool rightBool)
        {
            return op switch
            {
                EqualityOperator.Equal => leftBool == rightBool,
                EqualityOperator.NotEqual => leftBool != rightBool,
                _ => throw new NotSupportedException(string.Format(Errors.TypeNotSupportOperator, typeof(bool), op)),
            };
        }
        // A char compares with a string as a one-character string: 'a' equals "a".
        if (leftObj is string or char && rightObj is string or char)
        {
            if (leftObj is char leftChar && rightObj is char rightChar)
            {
                return op switch
                {
                    EqualityOperator.Equal => leftChar == rightChar,
                    EqualityOperator.NotEqual => leftChar != rightChar,
                    _ => throw new NotSupportedException(string.Format(Errors.TypeNotSupportOperator, typeof(char), op)),
                };
            }
            else
            {
                // Exactly one side may be a char here; it is widened to a one-character string.
                var leftString = leftObj as string ?? new string((char)leftObj, 1);
                var rightString = rightObj as string ?? new string((char)rightObj, 1);
                return op switch
                {
                    EqualityOperator.Equal => leftString == rightString,
                    EqualityOperator.NotEqual => leftString != rightString,
                    _ => throw new NotSupportedException(string.Format(Errors.TypeNotSupportOperator, typeof(string), op)),
                };
            }
        }
        // Any other pairing, such as bool with a number, is not supported.
        throw new NotSupportedException(string.Format(Errors.ComparisonOfTypesNotSupported, leftObj.GetType().Name, rightObj.GetType().Name));
    }
}
