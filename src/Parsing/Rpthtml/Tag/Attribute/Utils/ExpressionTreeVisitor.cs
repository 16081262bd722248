using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.Utils
{
    public class ExpressionTreeVisitor : IVisitor<Expression, ExpressionTreeVisitorState>
    {
        /// <summary>
        /// Collects requisite expressions, skipping duplicate values, and follows expression
        /// references into their containers.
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

                    // The recursion runs before the id is marked viewed, so a container that
                    // refers back to itself, directly or through others, recurses without end.
                    refExprContainer.Value.Accept(this, state);

                    // Marking the container viewed stops a second reference to it from walking the
                    // same subtree again.
                    state.ViewedContainers.Add(refExprContainer.Id);
                }
            }

            return state;
        }
    }

    /// <summary>
    /// Accumulator shared across one traversal; Containers comes from the parse context and is
    /// looked up by expression id.
    /// </summary>
    public class ExpressionTreeVisitorState
    {
        public List<Expression> Expressions { get; init; } = new();

        public IReadOnlyDictionary<string, ExpressionContainer> Containers { get; init; }

        public List<string> ViewedContainers { get; init; } = new();

        #region Constructor

        public ExpressionTreeVisitorState(IDocumentParseContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // The parse context must carry an expression table, or the state cannot resolve
            // references.
            Containers = context.Expressions ??
                throw new ArgumentNullException(nameof(context.Expressions));
        }

        #endregion
    }
}
