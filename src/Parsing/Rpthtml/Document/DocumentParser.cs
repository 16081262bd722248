/*
 * Streams an HTML-like template into an output stream. Text between tags is written out after
 * spaces and tabs are normalised, and each tag is handed to the exact tag parsers that accept it
 * for the current converter. Parsers receive a callback that re-enters the same loop on the shared
 * reader, so nested content is processed recursively until a named closing tag. Exact parsers are
 * ordered once, at construction: linked parsers are chained before or after their partners, and
 * inconsistent or unmet links throw InvalidOperationException. The universal parser handles only
 * tags that no exact parser accepts.
 */
using System.Reflection;
using System.Text;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.IO;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document;

public class DocumentParser : IDocumentParser
{
    private const string TableTag = "table";
    /// <summary>
    /// Near-invisible paragraph, 1pt high with no spacing, inserted between two adjacent tables for
    /// DOCX output.
    /// </summary>
    private const string BetweenTablesStub = "<p style=\"font-size: 1pt; padding: 0; margin: 0; line-height: 0;\"> <br /></p>";
    
    /// <summary>
    /// Already ordered by OrderTagParsers, so link chains stay adjacent when filtering keeps them
    /// in place.
    /// </summary>
    private readonly List<IExactTagParser> _exactParsers;
    /// <summary>
    /// Fallback used only when no exact parser accepts a tag.
    /// </summary>
    private readonly ITagParser _universalParser;

    public DocumentParser(IEnumerable<IExactTagParser> exactParsers, ITagParser universalParser)
    {
        // Ordering runs once per instance, so link errors surface when the parser is constructed
        // rather than while parsing.
        _exactParsers = OrderTagParsers(exactParsers.ToArray());
        _universalParser = universalParser;
    }

    /// <summary>
    /// pre-wrap keeps the spaces from collapsing when rendered; a count of 4 yields a span holding
    /// four spaces, and a negative count makes the string constructor throw.
    /// </summary>
    public static string GetSpacesTag(int spaceCount = 1) =>
        $"<span style='white-space: pre-wrap;'>{new string(' ', spaceCount)}</span>";
    
    public async Task ParseAsync(IDocumentParseContext context, ITemplateReader source, Stream destination, CancellationToken cancellationToken = default) =>
        await ParseAsync(context, new HtmlTagReader(source), destination, prohibitInnerParsing: false, cancellationToken: cancellationToken);

    private async Task ParseAsync(IDocumentParseContext context, HtmlTagReader tagReader, Stream destination, string? parseUntilClosingOfTagName = null,
        bool prohibitInnerParsing = false, CancellationToken cancellationToken = default)
    {
        // Counts the tag whose closing ends this pass as already open, so only the closing tag
        // that balances it stops the loop; it is unused when parseUntilClosingOfTagName is empty.
        var openedSameTags = 1;
        var parsers = new Queue<ITagParser>();
        while (tagReader.Read() is var (textBefore, tag))
        {
            // This copy is used only for the letter test; the copy actually written is rebuilt
            // below after the replacements.
            var textBeforeString = textBefore?.ToString() ?? string.Empty;
            textBeforeString = textBeforeString.Replace("&nbsp;", string.Empty);
            
            // Letters are checked before &nbsp; is expanded into span tags. Text made only of
            // spaces or &nbsp; therefore counts as empty.
            var containsChars = textBeforeString.Any(char.IsLetter);

            if (textBefore is not null)
            {
                var spacesTag = GetSpacesTag();
                textBefore = textBefore.Replace("\uFEFF", spacesTag); //Nbsp symbol. Happens when words has to be in the same line even with long spaces between them
                textBefore = textBefore.Replace("&nbsp;", spacesTag); //Nbsp symbol. Happens when words has to be in the same line even with long spaces between them
                textBefore = textBefore.Replace("\t", GetSpacesTag(4)); //\t symbols cause rendering artifacts and are corrected in subsequent processing
            }

            textBeforeString = textBefore?.ToString() ?? string.Empty;
            // Last entry the parsers recorded in the shared structure, which is the tag the
            // current text follows.
            var lastTag = context.Structure.LastOrDefault();
            //if the symbols 'breaks' the tag
            if (lastTag?.IsClosing == false && containsChars)
                lastTag.HasPlainText = true;

            // for DOCX we have to add paragraph after table using tags <br/> doesnt create new paragraph after tables
            if (string.Equals(context.TargetFormat, ".docx", StringComparison.InvariantCultureIgnoreCase) && !containsChars 
                && tag != null && tag.Name == TableTag && lastTag != null && lastTag.IsClosing && lastTag.TagName == TableTag)
            {
                // Appended to the gap text, so the stub lands directly before the second table's
                // tag.
                textBeforeString += BetweenTablesStub;
            }



            // Text is written even when no tag follows, so trailing text at the end of input is
            // kept.
            await destination.WriteAsync(textBeforeString.ToReadOnlyMemoryBytes(), cancellationToken);

            if (tag == null)
                break;

            // Example with "div": an inner <div> raises the counter to 2, its </div> lowers it to
            // 1, and the next </div> reaches 0 and ends this pass. That final closing tag is
            // neither written nor dispatched here.
            if (!string.IsNullOrWhiteSpace(parseUntilClosingOfTagName) && tag.Name == parseUntilClosingOfTagName)
            {
                if (tag.IsClosing)
                {
                    if (--openedSameTags == 0)
                    {
                        break;
                    }
                }
                else
                {
                    ++openedSameTags;
                }
            }

            // Verbatim mode copies each tag's source unchanged, bypassing every parser.
            if (prohibitInnerParsing)
            {
                await destination.WriteAsync(tag.SourceString.ToReadOnlyMemoryBytes(), cancellationToken);
                continue;
            }

            try
            {
                // With no converter, only parsers without SupportedConvertersAttribute qualify;
                // with a converter, unattributed parsers and those listing its id qualify.
                // CanParse must accept the tag in both cases.
                var converterId = context.TargetConverter?.ConverterId;
                var fitParsers = _exactParsers
                    .Where(p =>
                    {
                        var attribute = p.GetType().GetCustomAttribute<SupportedConvertersAttribute>();
                        return converterId is null 
                            ? attribute is null && p.CanParse(tag, context) 
                            : (attribute is null || attribute.ConvertersIds.Contains(converterId)) && p.CanParse(tag, context);
                    })
                    .ToList();
                 
                (int Start, int Increment, Func<int, bool> Condition) iterationData = !tag.IsClosing
                    ? (0, 1, i => i < fitParsers.Count)
                    : (fitParsers.Count - 1, -1, i => i >= 0);

                // The queue is reused across tags, so it is cleared first.
                parsers.Clear();

                if (fitParsers.Count > 0)
                {
                    var iterator = iterationData.Start;
                    while (iterationData.Condition(iterator))
                    {
                        parsers.Enqueue(fitParsers[iterator]);
                        cancellationToken.ThrowIfCancellationRequested();

                        iterator += iterationData.Increment;
                    }
                }
                else
                {
                    parsers.Enqueue(_universalParser);
                }
                
                foreach (var parser in parsers)
                {
                    // All parsers share the reader and destination; the CompleteParseAsync
                    // callback lets a parser consume inner content through this same loop before
                    // it returns.
                    await parser.ParseAsync(tag, context, tagReader, destination, callback: CompleteParseAsync, cancellationToken: cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (TemplateStructureException x)
            {
                // Other exception types pass through unwrapped. Because nested passes run inside
                // this try, an error from deep content is wrapped again at each enclosing level,
                // each time with that level's tag and reader position.
                throw new TemplateStructureException(
                    string.Format(Errors.ExceptionDuringTagParsing, tag?.SourceString, tagReader.Line, tagReader.Position), x);
            }
            
            cancellationToken.ThrowIfCancellationRequested();
        }
    }

    public static List<IExactTagParser> OrderTagParsers(IExactTagParser[] parsers)
    {
        // Each unlinked parser starts its own one-element group, in input order; linked parsers
        // are then attached to these groups.
        var parsersOrder = parsers
            .Where(p => !IsLinkValid(p))
            .Select(p => new List<IExactTagParser> { p })
            .ToList();

        foreach (var currentParser in parsers.Where(IsLinkValid))
        {
            // One entry per group the current parser has a link with: the group's index and
            // whether the parser must join that group's front (Before) or end (After).
            var leftLinks = new List<(int Order, ActivationType Type)>();
            for (var i = 0; i < parsersOrder.Count; i++)
            {
                var currentParsersList = parsersOrder[i];
                var currentParsersListIsElemental = currentParsersList.Count == 1;
                var firstParserInList = currentParsersList[0];
                var lastParserInList = currentParsersListIsElemental ? firstParserInList : currentParsersList.Last();

                var firstLinkType = GetLinkTypesBetween(currentParser, firstParserInList);

                if (currentParsersListIsElemental)
                {
                    // Joins the front if the current parser runs Before the other or the other
                    // runs After it; any other link joins the end.
                    if (firstLinkType is { Type: ActivationType.Before } or { ReverseType: ActivationType.After })
                    {
                        leftLinks.Add((i, ActivationType.Before));
                        continue;
                    }
                    
                    if (firstLinkType is not null)
                    {
                        leftLinks.Add((i, ActivationType.After));
                        continue;
                    }
                }
                else
                {
                    var lastLinkType = GetLinkTypesBetween(currentParser, lastParserInList);

                    // A link to both ends of a chain would close it into a loop.
                    if (firstLinkType is not null && lastLinkType is not null)
                    {
                        throw new InvalidOperationException(
                            string.Format(Errors.TagParserCycled, $"{currentParser.GetType().Name}, {firstParserInList.GetType().Name}, {lastParserInList.GetType().Name}"));
                    }

                    if (firstLinkType is { Type: ActivationType.Before } or { ReverseType: ActivationType.After })
                    {
                        leftLinks.Add((i, ActivationType.Before));
                        continue;
                    }
                    
                    // A link to the first element that does not put the current parser in front
                    // would need the slot already taken by the second element.
                    if (firstLinkType is not null)
                    {
                        throw new InvalidOperationException(string.Format(Errors.TagParserWithTooMuchLinksOfType, firstParserInList.GetType().Name, ActivationType.Before,
                            $"{currentParser.GetType().Name}, {currentParsersList[1].GetType().Name}"));
                    }

                    if (lastLinkType is { Type: ActivationType.After } or { ReverseType: ActivationType.Before })
                    {
                        leftLinks.Add((i, ActivationType.After));
                        continue;
                    }

                    if (lastLinkType is not null)
                    {
                        throw new InvalidOperationException(string.Format(Errors.TagParserWithTooMuchLinksOfType, lastParserInList.GetType().Name, ActivationType.After,
                            $"{currentParser.GetType().Name}, {currentParsersList[^2].GetType().Name}"));
                    }


                    // Inner elements already have both neighbours, so any link to them cannot be
                    // satisfied.
                    if (IsLinkValid(currentParser) && currentParsersList.Count > 2)
                    {
                        for (var j = 1; j < currentParsersList.Count - 1; j++)
                        {
                            var parser = currentParsersList[j];
                            if (GetLinkTypesBetween(currentParser, parser) != null)
                            {
                                throw new InvalidOperationException(string.Format(Errors.TagParserWithTooMuchLinks, firstParserInList.GetType().Name,
                                    $"{currentParser.GetType().Name}, {currentParsersList[j - 1].GetType().Name}, {currentParsersList[j + 1].GetType().Name}"));
                            }
                        }
                    }
                }
            }

            var needBefore = leftLinks.Count(p => p.Type == ActivationType.Before);
            var needAfter = leftLinks.Count(p => p.Type == ActivationType.After);
            // A parser can sit directly before one chain and directly after one other, but not in
            // front of or behind two chains.
            if (needBefore > 1 || needAfter > 1)
            {
                throw new InvalidOperationException(string.Format(Errors.TagParserWithTooMuchLinksOfType, currentParser.GetType().Name,
                    needBefore > 1 && needAfter > 1
                        ? $"{ActivationType.Before}, {ActivationType.After}"
                        : needBefore > 1
                            ? ActivationType.Before.ToString()
                            : ActivationType.After.ToString(), string.Empty));
            }

            switch (leftLinks.Count)
            {
                case 0:
                    parsersOrder.Add(new List<IExactTagParser> { currentParser });
                    break;
                case 1:
                {
                    var leftParserLink = leftLinks[0];
                    if (leftParserLink.Type == ActivationType.Before)
                    {
                        // Before means the parser goes in front of the group; After means it goes
                        // at the end.
                        parsersOrder[leftParserLink.Order].Insert(0, currentParser);
                    }
                    else
                    {
                        parsersOrder[leftParserLink.Order].Add(currentParser);
                    }

                    break;
                }
                default:
                {
                    var first = leftLinks[0];
                    var second = leftLinks[1];
                    if (first.Type == second.Type)
                    {
                        var (firstParser, secondParser) = first.Type == ActivationType.Before
                            ? (parsersOrder[first.Order][0], parsersOrder[second.Order][0])
                            : (parsersOrder[first.Order].Last(), parsersOrder[second.Order].Last());
                        throw new InvalidOperationException(string.Format(Errors.TagParserWithTooMuchLinksOfType, currentParser.GetType().Name, first.Type, $"{firstParser.GetType().Name}, {secondParser.GetType().Name}"));
                    }

                    // Merges two groups. With groups [A] at index 0 and [B] at index 1, a parser C
                    // that must go before A and after B turns the first group into [B, C, A].
                    // leftLinks are in increasing index order, so removing second.Order never
                    // shifts first.Order.
                    if (first.Type == ActivationType.Before)
                    {
                        parsersOrder[first.Order].Insert(0, currentParser);
                        parsersOrder[first.Order].InsertRange(0, parsersOrder[second.Order]);
                        parsersOrder.RemoveAt(second.Order);
                    }
                    else
                    {
                        parsersOrder[first.Order].Add(currentParser);
                        parsersOrder[first.Order].AddRange(parsersOrder[second.Order]);
                        parsersOrder.RemoveAt(second.Order);
                    }

                    break;
                }
            }
        }

        // Every parser was placed exactly once, so the flattened list has the same length as the
        // input.
        var flatList = parsersOrder.SelectMany(p => p).ToList();

        for (var i = 0; i < parsers.Length; i++)
        {
            var parser = flatList[i];
            if (!parser.MandatoryLink)
                continue;

            if (!IsLinkValid(parser))
            {
                throw new InvalidOperationException(string.Format(Errors.TagParserLinkIsRequiredButNotSet, parser.GetType().Name));
            }

            // A mandatory Before link needs a next element of the linked type; a mandatory After
            // link needs a previous one. A mandatory parser whose partner is not registered stays
            // alone and fails here.
            if ((parser.LinkActivation != ActivationType.Before || i != flatList.Count - 1 && parser.LinkedParser == flatList[i + 1].GetType()) &&
                (parser.LinkActivation != ActivationType.After || i != 0 && parser.LinkedParser == flatList[i - 1].GetType()))
            {
                continue;
            }

            throw new InvalidOperationException(string.Format(Errors.TagParserMissingRequiredLink, parser.GetType().Name));
        }

        return flatList;
    }

    /// <summary>
    /// Both the target type and the activation must be set for a link to count.
    /// </summary>
    public static bool IsLinkValid(IExactTagParser parser) =>
        parser.LinkedParser != null && parser.LinkActivation != null;

    /// <summary>
    /// Returns null when neither parser links to the other; otherwise the first item is p1's
    /// activation if p1 links to p2, and the second is p2's activation if p2 links to p1.
    /// </summary>
    public static (ActivationType? Type, ActivationType? ReverseType)? GetLinkTypesBetween(IExactTagParser p1, IExactTagParser p2)
    {
        var p1Link = IsLinkValid(p1) ? p1.LinkedParser : null;
        var p2Link = IsLinkValid(p2) ? p2.LinkedParser : null;

        if (p1Link == null && p2Link == null)
            return null;

        var p1Type = p1.GetType();
        var p2Type = p2.GetType();

        if (p1Link == p1Type || p2Link == p2Type)
        {
            var self = p1Link == p1Type ? p1Type.Name : p2Type.Name;
            throw new InvalidOperationException(string.Format(Errors.TagParserLinksOnHimself, self));
        }
        
        var p1DependsP2 = p1Link == p2Type;
        var p2DependsP1 = p2Link == p1Type;
        if (!p1DependsP2 && !p2DependsP1) 
            return null;

        if (p1DependsP2 && p2DependsP1)
        {
            // Mutual links with equal activations would require each to precede (or follow) the
            // other.
            if (p1.LinkActivation != null && p1.LinkActivation == p2.LinkActivation)
            {
                throw new InvalidOperationException(string.Format(Errors.TagParserCycled, p1Type.Name + ", " + p2Type.Name));
            }

            return (p1.LinkActivation, p2.LinkActivation);
        }

        // When only one links to the other and that other is itself linked elsewhere, both
        // activations must match, or the pair is reported as a cycle.
        if ((p1DependsP2 ? p2Link : p1Link) != null)
        {
            if (p1.LinkActivation != p2.LinkActivation)
                throw new InvalidOperationException(string.Format(Errors.TagParserCycled, p1Type.Name + ", " + p2Type.Name));
        }

        return p1DependsP2 ? (p1.LinkActivation, null) : (null, p2.LinkActivation);
    }
    
    private static void WriteToDestination(ITemplateReader source, Stream destination, char c)
    {
        // Encodes the single character with the template's own encoding and writes it
        // synchronously.
        var bytes = source.TemplateEncoding.GetBytes(new[] { c });
        destination.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Callback handed to parsers: resumes full parsing on the same reader until the named tag
    /// closes.
    /// </summary>
    private async Task CompleteParseAsync(IDocumentParseContext context, HtmlTagReader reader, Stream destination, string? parseUntilClosingOfTagName = null, CancellationToken cancellationToken = default) =>
        await ParseAsync(context, reader, destination, parseUntilClosingOfTagName, cancellationToken: cancellationToken);

    /// <summary>
    /// Same as CompleteParseAsync, but copies tags verbatim instead of dispatching them to parsers.
    /// </summary>
    private async Task ReadingParseAsync(IDocumentParseContext context, HtmlTagReader reader, Stream destination, string? parseUntilClosingOfTagName = null, CancellationToken cancellationToken = default) =>
        await ParseAsync(context, reader, destination, parseUntilClosingOfTagName, prohibitInnerParsing: true, cancellationToken: cancellationToken);
}
