// Заглушка библиотек Aspose.Words, Aspose.Cells и Aspose.Pdf (коммерческие, требуют лицензии; здесь их нет):
// общий разбор HTML в простую модель «разделы → блоки (абзацы и таблицы)», на которой работают заглушки.
// Разрыв страницы (page-break-before/after: always, break-before/after: page — в атрибуте style или в
// правиле <style>) начинает новый раздел; пустых разделов не бывает. Рисунок остается отметкой «[изображение]».

using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;

namespace Aspose;

/// <summary>Абзац (Text) или таблица (Rows: ячейки с текстом и шириной в пунктах, если задана).</summary>
internal sealed record HtmlBlock(string Text, List<List<(string Text, double? WidthPt)>> Rows = null);

internal static class HtmlLayout
{
    private static readonly Regex BreakRe = new(@"(?:page-)?break-(before|after)\s*:\s*(?:always|page)", RegexOptions.IgnoreCase);
    private static readonly Regex RuleRe = new(@"([^{}]+)\{([^{}]*)\}");
    private static readonly Regex WidthRe = new(@"(?:^|;)\s*width\s*:\s*([\d.]+)\s*(pt|px|cm|mm)", RegexOptions.IgnoreCase);
    private static readonly HashSet<string> Skipped = new(StringComparer.OrdinalIgnoreCase) { "head", "script", "style", "title", "template" };
    private static readonly HashSet<string> BlockTags = new(StringComparer.OrdinalIgnoreCase)
    {
        "address", "article", "aside", "blockquote", "dd", "div", "dl", "dt", "figure", "footer", "form", "h1", "h2",
        "h3", "h4", "h5", "h6", "header", "hr", "li", "main", "nav", "ol", "p", "pre", "section", "ul"
    };

    public static List<List<HtmlBlock>> Read(Stream stream, Encoding encoding)
    {
        using var reader = new StreamReader(stream, encoding ?? Encoding.UTF8, true, 4096, leaveOpen: true);
        return Parse(reader.ReadToEnd(), true);
    }

    /// <param name="breakPages">false — разрывы страниц не учитываются (фрагмент вставляется на место).</param>
    public static List<List<HtmlBlock>> Parse(string html, bool breakPages)
    {
        var doc = new HtmlParser().ParseDocument(html);
        var before = new HashSet<IElement>();
        var after = new HashSet<IElement>();
        void Mark(string declarations, IEnumerable<IElement> elements)
        {
            foreach (Match br in BreakRe.Matches(declarations))
                (br.Groups[1].Value.Equals("before", StringComparison.OrdinalIgnoreCase) ? before : after).UnionWith(elements);
        }

        foreach (var style in doc.QuerySelectorAll("style"))
        foreach (Match rule in RuleRe.Matches(style.TextContent))
        foreach (var selector in rule.Groups[1].Value.Split(','))
        {
            try { Mark(rule.Groups[2].Value, doc.QuerySelectorAll(selector.Trim())); }
            catch (DomException) { /* селектор, который AngleSharp не понимает, пропускается */ }
        }

        foreach (var element in doc.QuerySelectorAll("[style]"))
            Mark(element.GetAttribute("style")!, [element]);

        var sections = new List<List<HtmlBlock>> { new() };
        var text = new StringBuilder();
        void Flush()
        {
            var t = Collapse(text.ToString());
            text.Clear();
            if (t.Length > 0) sections[^1].Add(new HtmlBlock(t));
        }
        void Break()
        {
            Flush();
            if (breakPages && sections[^1].Count > 0) sections.Add([]);
        }
        void Walk(INode node)
        {
            if (node is IText t) { text.Append(t.Data); return; }
            if (node is not IElement e || Skipped.Contains(e.LocalName)) return;
            if (before.Contains(e)) Break();
            if (e.LocalName == "br") Flush();
            // Рисунок в модели заглушки — текстовая отметка на его месте.
            else if (e.LocalName == "img") text.Append(" [изображение] ");
            else if (e.LocalName == "table") { Flush(); sections[^1].Add(Table(e)); }
            else
            {
                var block = BlockTags.Contains(e.LocalName);
                if (block) Flush();
                foreach (var child in e.ChildNodes) Walk(child);
                if (block) Flush();
            }
            if (after.Contains(e)) Break();
        }

        Walk(doc.Body!);
        Flush();
        if (sections.Count > 1 && sections[^1].Count == 0) sections.RemoveAt(sections.Count - 1);
        return sections;
    }

    private static HtmlBlock Table(IElement table) => new(null, table.QuerySelectorAll("tr")
        .Where(tr => tr.Closest("table") == table)
        .Select(tr => tr.Children.Where(c => c.LocalName is "td" or "th").Select(c => (Collapse(c.TextContent), WidthPt(c))).ToList())
        .ToList());

    private static double? WidthPt(IElement cell)
    {
        var m = WidthRe.Match(cell.GetAttribute("style") ?? "");
        if (m.Success)
        {
            var value = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            return m.Groups[2].Value.ToLowerInvariant() switch { "pt" => value, "px" => value * 0.75, "cm" => value * 72 / 2.54, _ => value * 72 / 25.4 };
        }
        return double.TryParse(cell.GetAttribute("width"), NumberStyles.Float, CultureInfo.InvariantCulture, out var px) ? px * 0.75 : null;
    }

    private static string Collapse(string s) => Regex.Replace(s, @"\s+", " ").Trim();
}
