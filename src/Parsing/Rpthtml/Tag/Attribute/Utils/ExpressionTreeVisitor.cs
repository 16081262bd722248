/*
 * Walks an expression tree and collects distinct Requisite expressions into a shared state object.
 * Expression-type nodes are followed by id into containers taken from the parse context. Each
 * container is walked at most once, tracked through ViewedContainers. The same state instance
 * flows through the recursion and is returned.
 */
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.Utils
{
    public class ExpressionTreeVisitor : IVisitor<Expression, ExpressionTreeVisitorState>
    {
        /// <summary>
        /// Handles only the node it is given; descent into a referenced container happens through
        /// Accept. A Requisite whose Value equals one already collected is skipped. An Expression
        /// whose string id was already viewed is ignored, and an unknown id throws
        /// InvalidOperationException.
        /// </summary>
        public ExpressionTreeVisitorState Visit(Expression expr, ExpressionTreeVisitorState state)
        {
            if (expr.Type == ExpressionType.Requisite &&
                !state.Expressions.Any(x => x.Value.Equals(expr.Value)))
            {
                state.Expressions.Add(expr);
            }
            else if (expr.Type == ExpressionType.Expression)
            {
                if (expr.Value is string refId &&
                    !state.ViewedContainers.Contains(refId))
                {
                    if (!state.Containers.TryGetValue(refId, out var refExprContainer))
                    {
                        throw new InvalidOperationException(
                            string.Format(Errors.ExpressionWithIdNotFound, refId)
                        );
                    }

                    // Marking the container viewed before the recursion stops a second reference
                    // to it, including one back from its own subtree, from walking it again.
                    state.ViewedContainers.Add(refExprContainer.Id);

                    refExprContainer.Value.Accept(this, state);
                }
            }

            return state;
        }
    }

    public class ExpressionTreeVisitorState
    {
        public List<Expression> Expressions { get; init; } = new();

        public IReadOnlyDictionary<string, ExpressionContainer> Containers { get; init; }

        /// <summary>
        /// A list, so each Contains check scans every id viewed so far.
        /// </summary>
        public List<string> ViewedContainers { get; init; } = new();

        #region Constructor

        /// <summary>
        /// Requires both the context and its Expressions map, and throws ArgumentNullException when
        /// either is null.
        /// </summary>
        public ExpressionTreeVisitorState(IDocumentParseContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            Containers = context.Expressions ??
                throw new ArgumentNullException(nameof(context.Expressions));
        }

        #endregion
    }
}
