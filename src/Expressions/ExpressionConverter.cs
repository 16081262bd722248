/*
 * Tells the shared JSON converter base which CLR type to read an expression's payload as, chosen
 * by the expression's Type member. TypeMemberNames lists only Type, so its value arrives as the
 * sole entry of typeMemberValues.
 */
using System;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Serialization;

namespace Briraria.Platform.PrintService.Expressions
{
    /// <inheritdoc/>
    public class ExpressionConverter : DefaultJsonConverter<Expression>
    {
        /// <inheritdoc />
        public override string[] TypeMemberNames => new[] { nameof(Expression.Type) };

        /// <inheritdoc />
        protected override Type DefineTypeFromMember(string propName, params object?[] typeMemberValues)
        {
            // The unboxing cast assumes the value is an ExpressionType; a null or differently
            // typed value throws.
            var expressionType = (ExpressionType)typeMemberValues[0]!;

            // Variable, Requisite and Expression read a string, Constant reads an
            // ExpressionConstant, comparison and set kinds such as Less or In read an array of
            // nested expressions, and Not, HasValue, IsEven, IsOdd and Any read one nested
            // expression. For example, Type = Less yields Expression[]. Any other enum value
            // throws InvalidOperationException.
            return expressionType switch
            {
                ExpressionType.Variable or
                ExpressionType.Requisite or
                ExpressionType.Expression => typeof(string),
                ExpressionType.Constant => typeof(ExpressionConstant),
                ExpressionType.And or
                ExpressionType.Or or
                ExpressionType.Equal or
                ExpressionType.NotEqual or
                ExpressionType.Less or
                ExpressionType.LessOrEqual or
                ExpressionType.Greater or
                ExpressionType.GreaterOrEqual or
                ExpressionType.Contains or
                ExpressionType.StartsWith or
                ExpressionType.EndsWith or
                ExpressionType.In or
                ExpressionType.NotIn => typeof(Expression[]),
                ExpressionType.Not or
                ExpressionType.HasValue or
                ExpressionType.IsEven or
                ExpressionType.IsOdd => typeof(Expression),
                ExpressionType.Any => typeof(Expression),
                _ => throw new InvalidOperationException(string.Format(Errors.NotSupportedEnumValue, expressionType, nameof(ExpressionType))),
            };
        }
    }
}
