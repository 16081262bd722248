using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Template.Engine;

namespace Briraria.Platform.PrintService.Template.Page;

/// <summary>
/// Представляет совокупность бегущих заголовков и фиксированных элементов для страницы.
/// </summary>
public class FixedDocElementsRaw : ICloneable
{
    /// <summary>
    /// Marker between the parts of the joined markup. SplitConcatenation cuts on this exact text,
    /// so both methods must use the same constant.
    /// </summary>
    private const string Divider = "<briraria-tag style='$dependent-element-concatenation-divider$' />";
    /// <summary>
    /// Stands in for a missing header or footer, so after splitting the header is always at index 0
    /// and the footer at index 1.
    /// </summary>
    private const string BlankHolder = "blank";

    private List<AbsolutePositionedElement> _absoluteElements;

    /// <summary>
    /// Показывает, что объект является списком.
    /// </summary>
    public bool IsList { get; set; }

    /// <summary>
    /// Заголовок страницы.
    /// </summary>
    public RunningTitleParameters Header { get; private set; }

    /// <summary>
    /// Нижний колонтитул страницы.
    /// </summary>
    public RunningTitleParameters Footer { get; private set; }

    /// <summary>
    /// Фиксированные элементы.
    /// </summary>
    public IReadOnlyList<AbsolutePositionedElement> AbsoluteElements => _absoluteElements;

    /// <summary>
    /// Создает экземпляр объекта.
    /// </summary>
    public FixedDocElementsRaw() { }

    /// <summary>
    /// Deep copy: titles and elements are cloned. A null element list stays null.
    /// </summary>
    private FixedDocElementsRaw(FixedDocElementsRaw source)
    {
        ArgumentNullException.ThrowIfNull(source);

        IsList = source.IsList;
        Header = (RunningTitleParameters)source.Header?.Clone();
        Footer = (RunningTitleParameters)source.Footer?.Clone();

        _absoluteElements = source._absoluteElements.MixedClone()?.ToList();
    }

    /// <summary>
    /// Показывает, имеются ли у страницы бегущие заголовки.
    /// </summary>
    /// <returns>
    /// <see langword="true"/> – страница имеет бегущие заголовки; иначе – <see langword="false"/>.
    /// </returns>
    public bool HasAnyRunningTitle()
    {
        return HasRunningTitle(Header) || HasRunningTitle(Footer);
    }

    /// <summary>
    /// Вводит бегущий заголовок в совокупность с заданными параметрами.
    /// </summary>
    /// <param name="parameters">Параметры заголовка.</param>
    /// <param name="type">Тип бегущего заголовка.</param>
    /// <exception cref="InvalidOperationException">
    /// Заголовок указанного типа уже задан.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// Тип бегущего заголовка имеет неподдерживаемое значение.
    /// </exception>
    public void AddRunningTitle(RunningTitleParameters parameters, RunningTitleType type)
    {
        ArgumentNullException.ThrowIfNull(parameters);

        switch (type)
        {
            case RunningTitleType.Header:
                if (Header != null)
                {
                    throw new InvalidOperationException(Errors.HeaderAlreadySet);
                }

                Header = parameters;
                break;
            case RunningTitleType.Footer:
                if (Footer != null)
                {
                    throw new InvalidOperationException(Errors.FooterAlreadySet);
                }

                Footer = parameters;
                break;
            default:
                throw new InvalidOperationException(string.Format(Errors.NotSupportedEnumValue, type, nameof(RunningTitleType)));
        }
    }

    /// <summary>
    /// Вводит фиксированный элемент в совокупность.
    /// </summary>
    /// <param name="element">Фиксированный элемент.</param>
    /// <exception cref="InvalidOperationException">
    /// Фиксированный элемент с указанным идентификатором уже может быть задан в совокупности.
    /// </exception>
    public void AddAbsoluteElement(AbsolutePositionedElement element)
    {
        ArgumentNullException.ThrowIfNull(element);

        // The list is created on first add. Null means no elements, and GetCSHtmlConcat relies on
        // that.
        _absoluteElements ??= new List<AbsolutePositionedElement>();

        // Ids must be unique because they name the generated methods and key the split result.
        if (_absoluteElements.Any(e => e.Id == element.Id))
        {
            throw new InvalidOperationException(string.Format(Errors.AbsolutePositionedElementAlreadySet, element.Id));
        }

        _absoluteElements.Add(element);
    }

    /// <summary>
    /// Joins all parts into one Razor text for a single render. The order is header or blank,
    /// divider, footer or blank, then a divider before each element. Example: a header and two
    /// elements give "H, divider, blank, divider, E1, divider, E2". Returns null with a null kind
    /// when there is nothing to join.
    /// </summary>
    public string GetCSHtmlConcat(out ElementsConcatKind? kind)
    {
        kind = default;

        if (!HasAnyRunningTitle() && _absoluteElements == null)
        {
            return null;
        }

        StringBuilder concatenation = new();

        // Each part becomes its own async local function that is called immediately, so locals
        // declared in one part stay scoped to it.
        void AppendWrapped(string methodName, string cshtml)
        {
            concatenation.AppendLine($"@{{await {methodName}();}}");
            concatenation.AppendLine($"@{{async Task {methodName}() {{");
            concatenation.Append(cshtml);
            concatenation.AppendLine($"}}}}");
        }

        // The kind records which slots exist. SplitConcatenation must be given the same kind.
        kind = HasAnyRunningTitle() && _absoluteElements != null
            ? ElementsConcatKind.All
            : null;

        if (HasAnyRunningTitle())
        {
            kind ??= ElementsConcatKind.OnlyRunningTitles;

            if (HasRunningTitle(Header))
            {
                AppendWrapped("PrintHeader", Header.Content);
            }
            else
            {
                // The placeholder keeps the footer in the second slot.
                concatenation.Append(BlankHolder);
            }

            concatenation.Append(Divider);

            if (HasRunningTitle(Footer))
            {
                AppendWrapped("PrintFooter", Footer.Content);
            }
            else
            {
                concatenation.Append(BlankHolder);
            }
        }

        if (_absoluteElements != null)
        {
            kind ??= ElementsConcatKind.OnlyAbsoluteElements;

            foreach (AbsolutePositionedElement ae in _absoluteElements)
            {
                // Elements are emitted in list order. The split maps pieces back to elements by
                // that same index.
                concatenation.Append(Divider);
                AppendWrapped("PrintAbsElement" + ae.Id, ae.Content);
            }
        }

        return concatenation.ToString();
    }

    /// <summary>
    /// Reverses GetCSHtmlConcat. Pieces are trimmed, and empty pieces and placeholders
    /// become null. There must be one piece per element, in AbsoluteElements order.
    /// </summary>
    public (string Header, string Footer, Dictionary<int, string> CSHtmlList) SplitConcatenation(string concatenation, ElementsConcatKind kind)
    {
        static string[] SplitByDivider(string x)
        {
            // Empty pieces are kept, so an element that renders to whitespace only keeps its
            // index and comes back as null.
            string[] components = x.Split(Divider, StringSplitOptions.TrimEntries);

            for (int i = 0; i < components.Length; i++)
            {
                if (components[i] == BlankHolder || components[i].Length == 0)
                {
                    components[i] = null;
                }
            }

            return components;
        }

        ArgumentNullException.ThrowIfNull(concatenation);

        string header = null;
        string footer = null;
        Dictionary<int, string> dict = new();

        string[] sliced = SplitByDivider(concatenation);

        if (kind is ElementsConcatKind.All or ElementsConcatKind.OnlyRunningTitles)
        {
            header = sliced[0];
            footer = sliced[1];

            // What remains are the element pieces only.
            sliced = sliced.Skip(2).ToArray();
        }

        if (kind is ElementsConcatKind.All or ElementsConcatKind.OnlyAbsoluteElements)
        {
            // The element pieces are the last ones; without running titles the text starts with a
            // divider, so an empty first piece comes before them.
            for (int i = 0, offset = sliced.Length - AbsoluteElements.Count; i < AbsoluteElements.Count; i++)
            {
                dict.Add(AbsoluteElements[i].Id, sliced[offset + i]);
            }
        }

        // Returns null rather than an empty dictionary when there are no elements.
        return (header, footer, dict.Count > 0 ? dict : null);
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        var absElements = _absoluteElements == null ? null : 
            $"[ {string.Join(", ", _absoluteElements.Select(e => e.ToString()))} ]";

        return $"{{ " +
            $"{nameof(Header)}: {Header}; " +
            $"{nameof(Footer)}: {Footer};" +
            $"{nameof(AbsoluteElements)}: {absElements}; " +
            $" }}";
    }

    // IClonable

    /// <inheritdoc/>
    public object Clone()
    {
        return new FixedDocElementsRaw(this);
    }

    // internals

    private static bool HasRunningTitle(RunningTitleParameters rtp)
    {
        // A title counts only when it is visible and its content is not blank.
        return rtp is { Visible: true } && !string.IsNullOrWhiteSpace(rtp.Content);
    }
}
