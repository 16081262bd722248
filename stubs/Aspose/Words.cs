// Заглушка библиотеки Aspose.Words (коммерческая, требует лицензии; здесь ее нет): простая модель документа
// из разделов, абзацев, таблиц и надписей, только с членами, которые вызывает AsposeConverter. HTML читается
// в разделы по разрывам страниц (stubs/Aspose/HtmlLayout.cs); одна страница — один раздел. Save пишет простой
// текст с разделителями страниц, помеченный как вывод без лицензии (Evaluation Only), как настоящая
// библиотека без лицензии.

using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Text;
using Aspose.Words.Drawing;
using Aspose.Words.Loading;
using Aspose.Words.Tables;

namespace Aspose.Words;

public enum NodeType { Any, Document, Section, Body, HeaderFooter, Paragraph, Run, Table, Row, Cell, Shape }
public enum LoadFormat { Html }
public enum SaveFormat { Docx, Doc, Odt }
public enum ImportFormatMode { KeepSourceFormatting }
public enum HeaderFooterType { HeaderPrimary, FooterPrimary }
public enum PaperSize { Custom }
public enum Orientation { Portrait, Landscape }
public enum HeightRule { Exactly }

public static class ConvertUtil
{
    public static double MillimeterToPoint(double millimeters) => millimeters * 72 / 25.4;
    public static double PointToInch(double points) => points / 72;
}

public abstract class Node
{
    public abstract NodeType NodeType { get; }
    internal CompositeNode ParentNode { get; set; }
    public virtual string GetText() => string.Empty;
    public void Remove() => ParentNode?.RemoveChild(this);

    /// <summary>Глубокая копия узла без родителя.</summary>
    internal virtual Node Clone()
    {
        var copy = (Node)MemberwiseClone();
        copy.ParentNode = null;
        return copy;
    }
}

/// <summary>Живой список узлов: отражает текущее состояние дерева.</summary>
public class NodeCollection(Func<IEnumerable<Node>> source) : IEnumerable<Node>
{
    public int Count => source().Count();
    /// <summary>null за пределами списка.</summary>
    public Node this[int index] => source().ElementAtOrDefault(index);
    public void Remove(Node node) { if (source().Contains(node)) node.Remove(); }
    public IEnumerator<Node> GetEnumerator() => source().ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Прямые дочерние узлы типа <typeparamref name="T"/> (разделы, абзацы, прогоны, строки, ячейки).</summary>
public class NodeCollection<T>(CompositeNode parent) : NodeCollection(() => parent.Children.OfType<T>()) where T : Node
{
    public new T this[int index] => (T)base[index];
}

public class NodeList(Func<IEnumerable<Node>> source) : NodeCollection(source);

public abstract class CompositeNode : Node
{
    internal List<Node> Children = [];

    public Node FirstChild => Children.FirstOrDefault();
    public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep) => new(() => Select(nodeType, isDeep));

    /// <summary>Поддерживается только выражение вида "//ТипУзла", например "//Table".</summary>
    public NodeList SelectNodes(string xpath) =>
        xpath.StartsWith("//") && Enum.TryParse(xpath[2..], out NodeType type)
            ? new NodeList(() => Select(type, true))
            : throw new NotSupportedException(xpath);

    public void RemoveAllChildren()
    {
        foreach (var child in Children) child.ParentNode = null;
        Children.Clear();
    }

    public override string GetText() => string.Concat(Children.Select(c => c.GetText()));

    internal override Node Clone()
    {
        var copy = (CompositeNode)base.Clone();
        copy.Children = [];
        foreach (var child in Children) copy.Append(child.Clone());
        return copy;
    }

    internal IEnumerable<Node> Select(NodeType type, bool deep)
    {
        foreach (var child in Children.ToList())
        {
            if (type == NodeType.Any || child.NodeType == type) yield return child;
            if (deep && child is CompositeNode composite)
                foreach (var node in composite.Select(type, true)) yield return node;
        }
    }

    internal T Append<T>(T node) where T : Node => Insert(Children.Count, node);

    internal T Insert<T>(int index, T node) where T : Node
    {
        node.ParentNode = this;
        Children.Insert(index, node);
        return node;
    }

    internal void RemoveChild(Node node)
    {
        if (Children.Remove(node)) node.ParentNode = null;
    }

    internal Paragraph LastParagraphChild => Children.OfType<Paragraph>().LastOrDefault();

    internal TNode AppendBlocks<TNode>(IEnumerable<HtmlBlock> blocks) where TNode : CompositeNode
    {
        foreach (var block in blocks) Append(FromBlock(block));
        if (LastParagraphChild is null) Append(new Paragraph());
        return (TNode)this;
    }

    internal static Node FromBlock(HtmlBlock block)
    {
        if (block.Rows is null) return new Paragraph().AppendRun(block.Text);

        var table = new Table();
        foreach (var cells in block.Rows)
        {
            var row = table.Append(new Row());
            foreach (var (text, width) in cells)
            {
                var cell = row.Append(new Cell());
                cell.Append(new Paragraph().AppendRun(text));
                if (width is { } points) cell.CellFormat.PreferredWidth = PreferredWidth.FromPoints(points);
            }
        }
        return table;
    }
}

public class Document : CompositeNode
{
    /// <summary>Пустой документ: один раздел с одним пустым абзацем.</summary>
    public Document() => Append(new Section()).Append(new Body()).AppendBlocks<Body>([]);

    public Document(Stream stream, LoadOptions loadOptions)
    {
        foreach (var blocks in HtmlLayout.Read(stream, loadOptions?.Encoding))
            Append(new Section()).Append(new Body()).AppendBlocks<Body>(blocks);
    }

    public override NodeType NodeType => NodeType.Document;
    public NodeCollection<Section> Sections => new(this);
    public Section FirstSection => Sections[0];
    /// <summary>В заглушке каждая страница — отдельный раздел.</summary>
    public int PageCount => Sections.Count;
    public BuiltInDocumentProperties BuiltInDocumentProperties { get; } = new();
    public Color PageColor { get; set; }

    public Document ExtractPages(int index, int count)
    {
        var result = new Document { PageColor = PageColor };
        result.RemoveAllChildren();
        foreach (var section in Sections.Skip(index).Take(count)) result.Append(section.Clone());
        return result;
    }

    public void AppendDocument(Document srcDoc, ImportFormatMode importFormatMode)
    {
        foreach (var section in srcDoc.Sections) Append(section.Clone());
    }

    public void Save(Stream stream, SaveFormat saveFormat)
    {
        static string Plain(Node node) => node.GetText().Replace("\a\a", "\n").Replace("\a", " | ")
            .Replace('\r', '\n').Replace('\f', '\n').TrimEnd('\n');
        var ic = CultureInfo.InvariantCulture;
        var p = BuiltInDocumentProperties;
        using var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true);
        writer.WriteLine($"Evaluation Only. Created with Aspose.Words stand-in (unlicensed). Format: {saveFormat}.");
        writer.WriteLine($"Title: {p.Title}; Subject: {p.Subject}; Author: {p.Author}; Company: {p.Company}");
        var sections = Sections.Cast<Section>().ToList();
        for (var i = 0; i < sections.Count; i++)
        {
            var s = sections[i].PageSetup;
            writer.WriteLine(string.Format(ic, "=== Page {0} of {1}: {2} {3:0.#}x{4:0.#} pt, {5}, margins {6:0.#} {7:0.#} {8:0.#} {9:0.#} pt ===",
                i + 1, sections.Count, s.PaperSize, s.PageWidth, s.PageHeight, s.Orientation, s.TopMargin, s.RightMargin, s.BottomMargin, s.LeftMargin));
            foreach (var hf in sections[i].Children.OfType<HeaderFooter>())
                writer.WriteLine($"[{hf.HeaderFooterType}] {Plain(hf)}");
            writer.WriteLine(Plain(sections[i].Body));
            foreach (var shape in sections[i].Body.Select(NodeType.Shape, true).Cast<Shape>())
                writer.WriteLine(string.Format(ic, "[TextBox {0:0.#};{1:0.#} {2:0.#}x{3:0.#} pt] {4}", shape.Left, shape.Top, shape.Width, shape.Height, Plain(shape)));
        }
    }
}

public class BuiltInDocumentProperties
{
    public string Author { get; set; }
    public string Company { get; set; }
    public string Title { get; set; }
    public string Subject { get; set; }
}

public class Section : CompositeNode
{
    public override NodeType NodeType => NodeType.Section;
    public PageSetup PageSetup { get; private set; } = new();
    public Body Body => Children.OfType<Body>().FirstOrDefault();

    internal override Node Clone()
    {
        var copy = (Section)base.Clone();
        copy.PageSetup = PageSetup with { };
        return copy;
    }
}

public record PageSetup
{
    public PaperSize PaperSize { get; set; }
    public Orientation Orientation { get; set; }
    public double PageWidth { get; set; } = 612;
    public double PageHeight { get; set; } = 792;
    public double TopMargin { get; set; } = 72;
    public double RightMargin { get; set; } = 72;
    public double BottomMargin { get; set; } = 72;
    public double LeftMargin { get; set; } = 72;
    public double HeaderDistance { get; set; } = 36;
    public double FooterDistance { get; set; } = 36;
}

public abstract class Story : CompositeNode
{
    public NodeCollection<Paragraph> Paragraphs => new(this);
    public Paragraph FirstParagraph => Paragraphs[0];
    public Paragraph LastParagraph => LastParagraphChild;
}

public class Body : Story
{
    public override NodeType NodeType => NodeType.Body;
}

public class HeaderFooter(HeaderFooterType headerFooterType) : Story
{
    public override NodeType NodeType => NodeType.HeaderFooter;
    public HeaderFooterType HeaderFooterType { get; } = headerFooterType;
}

public class Paragraph : CompositeNode
{
    public override NodeType NodeType => NodeType.Paragraph;
    public ParagraphFormat ParagraphFormat { get; private set; } = new();
    public NodeCollection<Run> Runs => new(this);

    /// <summary>Как в Aspose.Words: текст прогонов и знак конца абзаца \r, у последнего абзаца раздела — \f.</summary>
    public override string GetText() => string.Concat(Runs.Cast<Run>().Select(r => r.Text))
                                        + (ParentNode is Body body && body.Children[^1] == this ? "\f" : "\r");

    internal Paragraph AppendRun(string text)
    {
        if (!string.IsNullOrEmpty(text)) Append(new Run(text));
        return this;
    }

    internal override Node Clone()
    {
        var copy = (Paragraph)base.Clone();
        copy.ParagraphFormat = ParagraphFormat with { };
        return copy;
    }
}

public record ParagraphFormat
{
    public double LineSpacing { get; set; } = 12;
}

public class Run : Node
{
    internal Run(string text) => Text = text;
    public override NodeType NodeType => NodeType.Run;
    internal string Text { get; set; }
    public Font Font { get; private set; } = new();
    public override string GetText() => Text;

    internal override Node Clone()
    {
        var copy = (Run)base.Clone();
        copy.Font = Font with { };
        return copy;
    }
}

public record Font
{
    public double Size { get; set; } = 12;
    public Color Color { get; set; }
}

/// <summary>Курсор вставки: абзац и позиция среди его дочерних узлов.</summary>
public class DocumentBuilder
{
    private Paragraph _paragraph;
    private int _position;
    private Table _table;
    private Row _row;
    private Paragraph _afterTable;

    public DocumentBuilder(Document doc)
    {
        Document = doc ?? throw new ArgumentNullException(nameof(doc));
        MoveToSection(0);
    }

    public Document Document { get; }
    public RowFormat RowFormat { get; } = new();

    public Story CurrentStory
    {
        get
        {
            var node = _paragraph.ParentNode;
            while (node is not (Story or null)) node = node.ParentNode;
            return (Story)node;
        }
    }

    public void MoveToSection(int sectionIndex) => MoveTo(Document.Sections[sectionIndex].Body.FirstParagraph, 0);

    /// <summary>Создает колонтитул раздела под курсором, если его нет.</summary>
    public void MoveToHeaderFooter(HeaderFooterType headerFooterType)
    {
        CompositeNode node = _paragraph;
        while (node is not Section) node = node.ParentNode;
        var headerFooter = node.Children.OfType<HeaderFooter>().FirstOrDefault(h => h.HeaderFooterType == headerFooterType)
                           ?? node.Append(new HeaderFooter(headerFooterType)).AppendBlocks<HeaderFooter>([]);
        MoveTo(headerFooter.FirstParagraph, 0);
    }

    public void MoveTo(Node node)
    {
        var paragraph = node as Paragraph ?? throw new NotSupportedException(node?.NodeType.ToString());
        MoveTo(paragraph, paragraph.Children.Count);
    }

    private void MoveTo(Paragraph paragraph, int position) => (_paragraph, _position) = (paragraph, position);

    /// <summary>Таблица вставляется перед абзацем под курсором; после EndTable курсор возвращается в этот абзац.</summary>
    public Table StartTable()
    {
        _afterTable = _paragraph;
        _row = null;
        return _table = _paragraph.ParentNode.Insert(_paragraph.ParentNode.Children.IndexOf(_paragraph), new Table());
    }

    public Cell InsertCell()
    {
        _row ??= _table.Append(new Row());
        var cell = _row.Append(new Cell());
        MoveTo(cell.Append(new Paragraph()), 0);
        return cell;
    }

    public Row EndRow()
    {
        var row = _row;
        row.RowFormat = RowFormat with { };
        _row = null;
        return row;
    }

    public Table EndTable()
    {
        MoveTo(_afterTable, 0);
        return _table;
    }

    public void InsertHtml(string html) => InsertHtml(html, false);

    /// <summary>Каждый блок фрагмента становится абзацем (таблицей) перед абзацем под курсором; разрывы страниц не учитываются.</summary>
    public void InsertHtml(string html, bool useBuilderFormatting)
    {
        // useBuilderFormatting is ignored in this stub, whereas Aspose.Words applies the builder's
        // formatting to the inserted text when it is true.
        var parent = _paragraph.ParentNode;
        foreach (var block in HtmlLayout.Parse(html ?? string.Empty, false).SelectMany(s => s))
            parent.Insert(parent.Children.IndexOf(_paragraph), CompositeNode.FromBlock(block));
    }

    public void Write(string text) => _paragraph.Insert(_position++, new Run(text));

    public Shape InsertShape(ShapeType shapeType, RelativeHorizontalPosition horzPos, double left, RelativeVerticalPosition vertPos,
        double top, double width, double height, WrapType wrapType)
    {
        var shape = new Shape { ShapeType = shapeType, Left = left, Top = top, Width = width, Height = height };
        shape.Append(new Paragraph());
        return _paragraph.Insert(_position++, shape);
    }
}
