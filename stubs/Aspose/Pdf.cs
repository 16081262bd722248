// Заглушка библиотеки Aspose.Pdf (коммерческая, требует лицензии; здесь ее нет): документ из страниц,
// загружаемый из HTML (страницы — разделы по разрывам страниц, stubs/Aspose/HtmlLayout.cs) или из «PDF»,
// который пишет сама заглушка: строка "%PDF-1.7 Evaluation Only..." и JSON со страницами (параметры страницы,
// текст колонтитулов и тела). Колонтитулы и блоки страницы (HTML-фрагменты) выводятся в текст при сохранении. Только
// члены, которые вызывают AsposeConverter и AsposeToPdfConverter.

using System.Collections;
using System.Text;
using System.Text.Json;

namespace Aspose.Pdf;

public class MarginInfo(double left, double bottom, double right, double top)
{
    public double Left { get; set; } = left;
    public double Bottom { get; set; } = bottom;
    public double Right { get; set; } = right;
    public double Top { get; set; } = top;
}

public class PageInfo
{
    public double Width { get; set; } = 595;
    public double Height { get; set; } = 842;
    public bool IsLandscape { get; set; }
    public MarginInfo Margin { get; set; } = new(90, 72, 90, 72);

    internal PageInfo Copy() => new()
    {
        Width = Width, Height = Height, IsLandscape = IsLandscape,
        Margin = new MarginInfo(Margin.Left, Margin.Bottom, Margin.Right, Margin.Top)
    };
}

public class LoadOptions;

public class HtmlLoadOptions : LoadOptions
{
    public PageInfo PageInfo { get; set; } = new();
}

public abstract class BaseParagraph
{
    /// <summary>Текст абзаца, как он выводится на страницу.</summary>
    internal abstract string Text { get; }
}

/// <summary>HTML-фрагмент: выводится текстом своих блоков (разрывы страниц не учитываются).</summary>
public sealed class HtmlFragment(string text) : BaseParagraph
{
    internal override string Text => Document.PlainText(HtmlLayout.Parse(text ?? string.Empty, false).SelectMany(s => s));
}

public sealed class Paragraphs : IEnumerable<BaseParagraph>
{
    private readonly List<BaseParagraph> _items = [];
    public void Add(BaseParagraph paragraph) => _items.Add(paragraph ?? throw new ArgumentNullException(nameof(paragraph)));
    public IEnumerator<BaseParagraph> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Блок с заданными положением и размером (в пунктах от краев страницы): выводится строкой
/// "[FloatingBox левый;верхний ширинаxвысота pt]" с текстом своих абзацев.</summary>
public sealed class FloatingBox(float width, float height) : BaseParagraph
{
    public double Left { get; set; }
    public double Top { get; set; }
    public Paragraphs Paragraphs { get; set; } = new();

    internal override string Text => string.Format(System.Globalization.CultureInfo.InvariantCulture, "[FloatingBox {0:0.#};{1:0.#} {2:0.#}x{3:0.#} pt] {4}",
        Left, Top, width, height, string.Join(' ', Paragraphs.Select(p => p.Text)));
}

/// <summary>Верхний или нижний колонтитул страницы.</summary>
public sealed class HeaderFooter
{
    public MarginInfo Margin { get; set; } = new(0, 0, 0, 0);
    public Paragraphs Paragraphs { get; set; } = new();
    public bool IsClipExtraContent { get; set; }

    internal string Text => string.Join('\n', Paragraphs.Select(p => p.Text).Where(t => t.Length > 0));
}

public sealed class Page
{
    // Текст колонтитулов страницы, прочитанной из «PDF» заглушки: он уже часть содержимого страницы.
    private readonly string _headerText;
    private readonly string _footerText;

    internal Page(PageInfo pageInfo, string text, string headerText = null, string footerText = null)
        => (PageInfo, Text, _headerText, _footerText) = (pageInfo, text, headerText, footerText);

    public PageInfo PageInfo { get; set; }
    public HeaderFooter Header { get; set; }
    public HeaderFooter Footer { get; set; }
    public Paragraphs Paragraphs { get; set; } = new();

    /// <summary>Текст тела страницы.</summary>
    internal string Text { get; }

    /// <summary>Текст, выведенный на страницу: колонтитулы из <see cref="Header"/>/<see cref="Footer"/> — только после сохранения.</summary>
    internal string ContentText => string.Join('\n', new[] { _headerText, Text, _footerText }.Where(t => !string.IsNullOrEmpty(t)));

    /// <summary>Колонтитулы и тело страницы с добавленными абзацами, как они выводятся при сохранении.</summary>
    internal Document.PageContent Render() => new(PageInfo, Header?.Text ?? _headerText,
        string.Join('\n', Paragraphs.Select(p => p.Text).Prepend(Text)), Footer?.Text ?? _footerText);

    public void Accept(Text.TextAbsorber visitor) => visitor.Visit(this);
}

/// <summary>Страницы документа; номера страниц начинаются с 1.</summary>
public sealed class PageCollection : IEnumerable<Page>
{
    private readonly List<Page> _pages;

    internal PageCollection(IEnumerable<Page> pages) => _pages = pages.ToList();

    public int Count => _pages.Count;
    public Page this[int index] => _pages[index - 1];

    /// <summary>Удаление страниц с указанными номерами (номера — до удаления).</summary>
    public void Delete(int[] pages)
    {
        foreach (var index in pages.Distinct().OrderDescending()) _pages.RemoveAt(index - 1);
    }

    public IEnumerator<Page> GetEnumerator() => _pages.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class Document : IDisposable
{
    private const string Signature = "%PDF-1.7 Evaluation Only. Created with Aspose.Pdf stand-in (unlicensed).";

    internal sealed record PageContent(PageInfo PageInfo, string Header, string Text, string Footer);

    private sealed record Content(bool DisableFontLicenseVerifications, List<PageContent> Pages);

    /// <summary>Загрузка «PDF», записанного <see cref="Save"/>.</summary>
    public Document(Stream stream)
    {
        using var reader = new StreamReader(stream, Encoding.UTF8, false, 4096, leaveOpen: true);
        if (reader.ReadLine() != Signature) throw new InvalidDataException("Not a PDF written by the Aspose.Pdf stand-in.");
        var data = JsonSerializer.Deserialize<Content>(reader.ReadToEnd());
        DisableFontLicenseVerifications = data.DisableFontLicenseVerifications;
        Pages = new PageCollection(data.Pages.Select(p => new Page(p.PageInfo, p.Text, p.Header, p.Footer)));
    }

    /// <summary>Загрузка HTML (<see cref="HtmlLoadOptions"/>): каждая страница получает копию параметров страницы.</summary>
    public Document(Stream stream, LoadOptions options)
    {
        var pageInfo = (options as HtmlLoadOptions ?? throw new NotSupportedException(options?.GetType().Name)).PageInfo;
        Pages = new PageCollection(HtmlLayout.Read(stream, Encoding.UTF8).Select(blocks => new Page(pageInfo.Copy(), PlainText(blocks))));
    }

    public PageCollection Pages { get; }

    public bool DisableFontLicenseVerifications { get; set; }

    public void Save(Stream stream)
    {
        using var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true);
        writer.WriteLine(Signature);
        writer.Write(JsonSerializer.Serialize(new Content(DisableFontLicenseVerifications, Pages.Select(p => p.Render()).ToList())));
    }

    public void Dispose() { }

    /// <summary>Абзацы — строками, таблицы — строками ячеек через " | ".</summary>
    internal static string PlainText(IEnumerable<HtmlBlock> blocks)
        => string.Join('\n', blocks.Select(b => b.Text ?? string.Join('\n', b.Rows.Select(r => string.Join(" | ", r.Select(c => c.Text))))));
}
