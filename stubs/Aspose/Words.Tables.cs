// Заглушка библиотеки Aspose.Words.Tables (коммерческая, требует лицензии; здесь ее нет): таблицы модели
// документа заглушки Aspose.Words (stubs/Aspose/Words.cs), только с членами, которые вызывает AsposeConverter.

namespace Aspose.Words.Tables;

public enum PreferredWidthType { Auto, Points }
public enum TableAlignment { Left }

public class PreferredWidth
{
    public static readonly PreferredWidth Auto = new(PreferredWidthType.Auto, 0);

    private PreferredWidth(PreferredWidthType type, double value) => (Type, Value) = (type, value);

    public PreferredWidthType Type { get; }
    public double Value { get; }

    public static PreferredWidth FromPoints(double points) => new(PreferredWidthType.Points, points);
}

public class Table : CompositeNode
{
    public override NodeType NodeType => NodeType.Table;
    public NodeCollection<Row> Rows => new(this);
    public Row FirstRow => Rows[0];
    /// <summary>
    /// Alignment, LeftIndent, PreferredWidth and ClearBorders only store values here, because Save
    /// prints just the table text, whereas Aspose.Words lays out and draws the table with them.
    /// </summary>
    public TableAlignment Alignment { get; set; }
    public double LeftIndent { get; set; }
    public PreferredWidth PreferredWidth { get; set; } = PreferredWidth.Auto;
    internal bool HasBorders { get; private set; } = true;

    public void ClearBorders() => HasBorders = false;
}

public class Row : CompositeNode
{
    public override NodeType NodeType => NodeType.Row;
    public NodeCollection<Cell> Cells => new(this);
    public Cell FirstCell => Cells[0];
    internal RowFormat RowFormat { get; set; } = new();

    /// <summary>Как в Aspose.Words: строка оканчивается знаком \a.</summary>
    public override string GetText() => base.GetText() + "\a";
}

public class Cell : CompositeNode
{
    public override NodeType NodeType => NodeType.Cell;
    public CellFormat CellFormat { get; private set; } = new();
    public Paragraph LastParagraph => LastParagraphChild;

    /// <summary>Как в Aspose.Words: ячейка оканчивается знаком \a.</summary>
    public override string GetText() => base.GetText().TrimEnd('\r') + "\a";

    internal override Node Clone()
    {
        var copy = (Cell)base.Clone();
        copy.CellFormat = CellFormat with { };
        return copy;
    }
}

public record CellFormat
{
    public PreferredWidth PreferredWidth { get; set; } = PreferredWidth.Auto;
}

public record RowFormat
{
    public double Height { get; set; }
    public HeightRule HeightRule { get; set; }
}
