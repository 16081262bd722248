/*
 * Builds Razor template source in a StringBuilder through chained calls. It tracks two pieces of
 * state: whether output is in markup (text) mode or C# code mode, and the current indentation
 * depth. Each statement Open method writes a header and an opening brace, then raises the depth.
 * CloseStatement lowers the depth and writes the closing brace, so every Open must be paired with
 * exactly one CloseStatement. The mode flag decides whether a statement header gets an "@" prefix,
 * and whether AppendText and ExplicitExpression wrap their content in <text> tags. ToString
 * returns everything written so far.
 */
using System.Text;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax
{
    public class RazorSyntaxBuilder
    {
        #region Constants

        /// <summary>
        /// Number of spaces per depth level; WithIndent multiplies it by the depth, so depth 2
        /// gives 8 spaces.
        /// </summary>
        public const int TabSize = 4;

        #endregion
        
        #region Public Properties

        public int Depth => _depth;
        #endregion

        #region Private Properties

        private readonly StringBuilder _text = new();

        /// <summary>
        /// Starts in markup mode, so the first statement opened without a surrounding code block
        /// gets the "@" prefix.
        /// </summary>
        private bool _isWritingText = true;

        private int _depth;

        #endregion

        #region Constructor

        /// <summary>
        /// startDepth lets the output line up inside existing indentation. The depth must stay
        /// non-negative, because WithIndent builds a string of TabSize times depth spaces, and a
        /// negative count makes that constructor throw.
        /// </summary>
        public RazorSyntaxBuilder(int startDepth)
        {
            _depth = startDepth;
        }

        #endregion

        #region Public Methods

        public RazorSyntaxBuilder OpenTextFragment()
        {
            _text.Append("<text>");

            _isWritingText = true;
            return this;
        }
        public RazorSyntaxBuilder CloseTextFragment()
        {
            _text.Append("</text>");

            _isWritingText = false;
            return this;
        }

        /// <summary>
        /// Content is wrapped in &lt;text&gt; tags only in code mode and only when asked. In markup
        /// mode the text is already literal, so the flag is ignored. After wrapping,
        /// CloseTextFragment leaves the builder in code mode.
        /// </summary>
        public RazorSyntaxBuilder AppendText(string text, bool wrapWithTextTags = false)
        {
            ArgumentNullException.ThrowIfNull(text);

            if (!_isWritingText && wrapWithTextTags)
            {
                OpenTextFragment();

                _text.Append(text);

                CloseTextFragment();
            }
            else
            {
                _text.Append(text);
            }
            return this;
        }

        #region C#-block

        /// <summary>
        /// Switches to code mode without changing the depth, so code inside the block is indented
        /// from the current depth.
        /// </summary>
        public RazorSyntaxBuilder OpenCSharpFragment()
        {
            _text.AppendLine("@{");

            _isWritingText = false;
            return this;
        }
        /// <summary>
        /// Returns to markup mode, so the next statement header is prefixed with "@" again.
        /// </summary>
        public RazorSyntaxBuilder CloseCSharpFragment(bool withLineBreak = false)
        {
            if (withLineBreak)
            {
                _text.AppendLine("}");
            }
            else
            {
                _text.Append('}');
            }

            _isWritingText = true;
            return this;
        }

        #endregion

        #region Operators

        #region If Statements

        public RazorSyntaxBuilder OpenIf(string condition, bool allowIndent = false)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(condition);

            _text.AppendLine(GetCodePrefix(allowIndent) + $"if ({condition})");
            AppendLineWithIndent("{");

            _isWritingText = false;
            _depth++;
            return this;
        }

        /// <summary>
        /// Always indented and never prefixed with "@", so it has to follow a CloseStatement called
        /// with startText false to continue the preceding if.
        /// </summary>
        public RazorSyntaxBuilder OpenElse()
        {
            AppendLineWithIndent("else");
            AppendLineWithIndent("{");

            _isWritingText = false;
            _depth++;
            return this;
        }

        public RazorSyntaxBuilder OpenElseIf(string condition)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(condition);

            AppendLineWithIndent($"else if ({condition})");
            AppendLineWithIndent("{");

            _isWritingText = false;
            _depth++;
            return this;
        }

        #endregion

        #region Cycle Statements

        public RazorSyntaxBuilder OpenForeach(string itemName, string arrayName, bool allowIndent = false)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(itemName);
            ArgumentException.ThrowIfNullOrWhiteSpace(arrayName);

            _text.AppendLine(
                GetCodePrefix(allowIndent) + $"foreach (var {itemName} in {arrayName})"
            );
            AppendLineWithIndent("{");

            _isWritingText = false;
            _depth++;
            return this;
        }

        public RazorSyntaxBuilder OpenFor(
            string initializer,
            string breakCondition,
            string shiftIndex,
            bool allowIndent = false)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(initializer);
            ArgumentException.ThrowIfNullOrWhiteSpace(breakCondition);
            ArgumentException.ThrowIfNullOrWhiteSpace(shiftIndex);

            _text.AppendLine(
                GetCodePrefix(allowIndent) + $"for ({initializer}; {breakCondition}; {shiftIndex})"
            );
            AppendLineWithIndent("{");

            _isWritingText = false;
            _depth++;
            return this;
        }

        public RazorSyntaxBuilder OpenWhile(string breakCondition, bool allowIndent = false)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(breakCondition);

            _text.AppendLine(GetCodePrefix(allowIndent) + $"while ({breakCondition})");
            AppendLineWithIndent("{");

            _isWritingText = false;
            _depth++;
            return this;
        }

        #endregion

        /// <summary>
        /// The depth is lowered before writing, so the brace lines up with its opening brace.
        /// Example: OpenIf at depth 1 puts "{" at 4 spaces and sets depth 2, and this call returns
        /// to depth 1 and writes "}" at 4 spaces. A false withLineBreak concatenates null, which
        /// adds nothing. Pass startText false when an else or more code follows, and use
        /// prohibitIndent to append the brace with no leading spaces.
        /// </summary>
        public RazorSyntaxBuilder CloseStatement(
            bool withLineBreak = false,
            bool startText = true,
            bool prohibitIndent = false)
        {
            _depth--;
            var ending = "}" + (withLineBreak ? Environment.NewLine : null);

            if (prohibitIndent)
            {
                _text.Append(ending);
            }
            else
            {
                AppendWithIndent(ending);
            }

            _isWritingText = startText;
            return this;
        }

        #endregion

        #region Code reference

        /// <summary>
        /// The terminating semicolon is added here, so the code argument must not already end with
        /// one.
        /// </summary>
        public RazorSyntaxBuilder AppendCode(string code)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(code);

            AppendLineWithIndent(code + ';');
            return this;
        }
        public RazorSyntaxBuilder AppendComment(string comment)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(comment);

            AppendLineWithIndent("// " + comment);
            return this;
        }

        #endregion

        #region Variables

        /// <summary>
        /// op allows compound assignment, for example "+=" producing "total += x;".
        /// </summary>
        public RazorSyntaxBuilder AssignVar(string name, string value, string op = "=")
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(name);
            ArgumentException.ThrowIfNullOrWhiteSpace(value);
            ArgumentException.ThrowIfNullOrWhiteSpace(op);

            AppendLineWithIndent($"{name} {op} {value};");
            return this;
        }

        public RazorSyntaxBuilder DeclareVar(string name, string value)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(name);
            ArgumentException.ThrowIfNullOrWhiteSpace(value);

            AppendLineWithIndent($"var {name} = {value};");
            return this;
        }

        #endregion

        #region Expressions

        /// <summary>
        /// Writes "@(" and a line break, then the expression on its own line at the current depth,
        /// then ")" without a line break. The wrapping rule matches AppendText: &lt;text&gt; tags
        /// only in code mode and only when requested.
        /// </summary>
        public RazorSyntaxBuilder ExplicitExpression(string expression, bool wrapWithTextTags = false)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(expression);

            if (!_isWritingText && wrapWithTextTags)
            {
                OpenTextFragment();
                Execute();
                CloseTextFragment();
            }
            else
            {
                Execute();
            }

            return this;

            void Execute()
            {
                _text.AppendLine("@(");
                AppendLineWithIndent(expression!);
                _text.Append(')');
            }
        }

        #endregion

        #region Formatting

        /// <summary>
        /// A count of zero or less writes nothing.
        /// </summary>
        public RazorSyntaxBuilder LineBreak(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                _text.AppendLine();
            }
            return this;
        }

        #endregion

        #region Indent utils

        /// <summary>
        /// Returns the text rather than appending it, and indents both branches one level deeper
        /// than the current depth. Example: at depth 1, condition c with branches a and b gives
        /// "c", then "        ? a", then "        : b" (8 spaces each).
        /// </summary>
        public string GetIndentedTernary(string condition, string @if, string @else)
        {
            return
                $"{condition}{Environment.NewLine}" +
                WithIndent($"? {@if}", 1) + Environment.NewLine +
                WithIndent($": {@else}", 1);
        }

        #endregion

        #endregion

        public override string ToString()
        {
            return _text.ToString();
        }

        /// <summary>
        /// In markup mode, the indent is added only with allowIndent, followed by "@". In code
        /// mode, the indent is always added and "@" is not. Example at depth 1: markup mode without
        /// allowIndent gives "@", and code mode gives four spaces.
        /// </summary>
        private string GetCodePrefix(bool allowIndent)
        {
            return
                (allowIndent || !_isWritingText ? WithIndent(string.Empty, 0) : string.Empty)
                + (_isWritingText ? "@" : string.Empty);
        }

        /// <summary>
        /// Same indent as AppendLineWithIndent but without a trailing line break, so later text
        /// continues on the same line.
        /// </summary>
        private void AppendWithIndent(string text)
        {
            _text.Append(WithIndent(text, 0));
        }

        private void AppendLineWithIndent(string text)
        {
            _text.AppendLine(WithIndent(text));
        }

        private string WithIndent(string text, int depthAddition = 0)
        {
            return new string(' ', TabSize * (Depth + depthAddition)) + text;
        }
    }
}
