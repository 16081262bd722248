/*
 * Gathers requisite-type expressions into a caller-supplied list, returning that same list so it
 * can be passed along from one visit to the next.
 */
using System;
using System.Collections.Generic;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Utils;


namespace Briraria.Platform.PrintService.Render.Data.Model
{
    /// <summary>
    /// Посетитель который добавить в результат <see cref="ExpressionType.Requisite"/>
    /// </summary>
    public class RequisiteExpressionVisitor : IVisitor<Expression, List<Expression>>
    {
        public List<Expression> Visit(Expression expr, List<Expression> state)
        {
            // Every other expression type leaves the list unchanged; expr must not be null, since
            // its Type is read directly.
            if (expr.Type == ExpressionType.Requisite)
            {
                state.Add(expr);
            }
            return state;
        }
    }
}
