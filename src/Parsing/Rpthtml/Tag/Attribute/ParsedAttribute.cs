namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Document;
    using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
    using HtmlTag = Briraria.Platform.PrintService.Parsing.Rpthtml.Utils.HtmlTag;

    /// <inheritdoc/>
    public class ParsedAttribute : IParsedAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParsedAttribute"/> class.
        /// </summary>
        /// <param name="injectionOrder">Injection order.</param>
        /// <param name="execute">Execute method.</param>
        /// <param name="position">Output position.</param>
        /// <param name="executeExclusive">Is should be executed exclusive or not.</param>
        public ParsedAttribute(
            InjectionOrder injectionOrder,
            Func<HtmlTag, IDocumentParseContext, Stream, CancellationToken, Task> execute,
            OutputPosition position = OutputPosition.Indiffirent,
            bool executeExclusive = false)
        {
            InjectionOrder = injectionOrder;
            // Runs at render time with the tag, context, output stream and cancellation token; the
            // other members are fixed at construction.
            Execute = execute;
            Position = position;
            // The constructor flag feeds a property whose name also says "terminate"; both refer
            // to the same value.
            ExecuteExclusiveAndTerminate = executeExclusive;
        }

        /// <inheritdoc/>
        public InjectionOrder InjectionOrder { get; }

        /// <inheritdoc/>
        public OutputPosition Position { get; }

        /// <inheritdoc/>
        public bool ExecuteExclusiveAndTerminate { get; }

        /// <inheritdoc/>
        public Func<HtmlTag, IDocumentParseContext, Stream, CancellationToken, Task> Execute { get; }
    }
}
