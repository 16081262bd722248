// Заглушка библиотеки Aspose.Words.Drawing (коммерческая, требует лицензии; здесь ее нет): надписи (фигуры
// с текстом) модели документа заглушки Aspose.Words (stubs/Aspose/Words.cs), только с членами, которые
// вызывает AsposeConverter. Текст надписи и ее положение попадают в вывод Document.Save.

using System.Drawing;

namespace Aspose.Words.Drawing;

public enum ShapeType { TextBox }
public enum RelativeHorizontalPosition { LeftMargin }
public enum RelativeVerticalPosition { TopMargin }
public enum WrapType { None }
public enum DashStyle { Solid, Dot, Dash }
public enum ShapeLineStyle { Double }

public record TextBox
{
    public double InternalMarginTop { get; set; }
    public double InternalMarginRight { get; set; }
    public double InternalMarginBottom { get; set; }
    public double InternalMarginLeft { get; set; }
}

public record Stroke
{
    public DashStyle DashStyle { get; set; }
    public ShapeLineStyle LineStyle { get; set; }
}

public class Shape : CompositeNode
{
    /// <summary>
    /// Only DocumentBuilder.InsertShape creates shapes here, whereas Aspose.Words also has a public
    /// constructor that takes the document and the shape type.
    /// </summary>
    internal Shape() { }

    public override NodeType NodeType => NodeType.Shape;
    internal ShapeType ShapeType { get; init; }
    internal double Left { get; init; }
    internal double Top { get; init; }
    internal double Width { get; init; }
    internal double Height { get; init; }

    public TextBox TextBox { get; private set; } = new();
    public bool Stroked { get; set; } = true;
    public double StrokeWeight { get; set; } = 0.75;
    public Color StrokeColor { get; set; } = Color.Black;
    public Stroke Stroke { get; private set; } = new();
    public Color FillColor { get; set; } = Color.White;
    public Paragraph FirstParagraph => Children.OfType<Paragraph>().FirstOrDefault();

    internal override Node Clone()
    {
        var copy = (Shape)base.Clone();
        copy.TextBox = TextBox with { };
        copy.Stroke = Stroke with { };
        return copy;
    }
}
