/*
 * Holds the rendered running titles and fixed elements, keyed by a string. The first constructor
 * wraps one header/footer pair and one element list under SingleItemKey and sets IsList to true.
 * The second takes ready-made dictionaries and sets IsList to false. If header and footer are both
 * blank, RunningTitles stays null, and if there are no elements, AbsoluteElements stays null.
 */
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Extensions;

namespace Briraria.Platform.PrintService.Template.Engine;

public class FixedDocElementsRendered
{
    /// <summary>
    /// Ключ для отдельного элемента (в случае, если задано не множество элементов).
    /// </summary>
    public const string SingleItemKey = "single";

    public bool IsList { get; }

    /// <summary>
    /// init lets an object initializer replace the titles chosen by either constructor.
    /// </summary>
    public IReadOnlyDictionary<string, (string Header, string Footer)> RunningTitles { get; init; }

    public IReadOnlyDictionary<string, AbsolutePositionedElementRendered[]> AbsoluteElements { get; }

    public FixedDocElementsRendered(
        string header = null,
        string footer = null,
        IEnumerable<AbsolutePositionedElementRendered> absoluteElements = null)
    {
        IsList = true;

        if (!string.IsNullOrWhiteSpace(header) || !string.IsNullOrWhiteSpace(footer))
        {
            RunningTitles = new Dictionary<string, (string Header, string Footer)>
            {
                { SingleItemKey, (header, footer) }
            };
        }

        if (absoluteElements.NullableAny())
        {
            AbsoluteElements = new Dictionary<string, AbsolutePositionedElementRendered[]>
            {
                { SingleItemKey, absoluteElements.ToArray() }
            };
        }
    }
    public FixedDocElementsRendered(
        Dictionary<string, (string Header, string Footer)> runningTitles = null,
        Dictionary<string, AbsolutePositionedElementRendered[]> absoluteElements = null)
    {
        IsList = false;

        RunningTitles = runningTitles;
        AbsoluteElements = absoluteElements;
    }
}
