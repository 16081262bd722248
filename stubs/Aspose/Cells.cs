// Заглушка библиотеки Aspose.Cells (коммерческая, требует лицензии; здесь ее нет): книга из одного листа,
// в которую HTML загружается построчно (абзац — строка из одной ячейки, строка таблицы — строка листа),
// только с членами, которые вызывает AsposeConverter. Save пишет простой текст (ячейки через табуляцию),
// помеченный как вывод без лицензии (Evaluation Only), как настоящая библиотека без лицензии.

using System.Globalization;
using System.Text;

namespace Aspose.Cells;

public enum CountryCode { Russia }
public enum SaveFormat { Xlsx }
public enum PageOrientationType { Portrait, Landscape }

public class LoadOptions
{
    public CountryCode LanguageCode { get; set; }
}

public class Workbook
{
    public Workbook(Stream stream, LoadOptions loadOptions)
    {
        var rows = HtmlLayout.Read(stream, Encoding.UTF8).SelectMany(s => s)
            .SelectMany(b => b.Rows?.Select(r => r.Select(c => c.Text).ToList()) ?? [[b.Text]]);
        Worksheets = [new Worksheet("Sheet1", rows.ToList())];
    }

    public IReadOnlyList<Worksheet> Worksheets { get; }

    public void Save(Stream stream, SaveFormat saveFormat)
    {
        using var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true);
        writer.WriteLine($"Evaluation Only. Created with Aspose.Cells stand-in (unlicensed). Format: {saveFormat}.");
        foreach (var sheet in Worksheets)
        {
            var setup = sheet.PageSetup;
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "=== {0}: paper {1:0.##}x{2:0.##} in, {3}, wrap text: {4} ===",
                sheet.Name, setup.PaperWidth, setup.PaperHeight, setup.Orientation, sheet.Cells.WrapText));
            foreach (var row in sheet.Cells.Rows) writer.WriteLine(string.Join('\t', row));
        }
    }
}

public class Worksheet
{
    internal Worksheet(string name, List<List<string>> rows) => (Name, Cells) = (name, new Cells(rows));

    internal string Name { get; }
    public Cells Cells { get; }
    public PageSetup PageSetup { get; } = new();

    /// <summary>Высоты строк в заглушке не моделируются.</summary>
    public void AutoFitRows() { }
}

public class Cells
{
    internal Cells(List<List<string>> rows) => Rows = rows;

    internal List<List<string>> Rows { get; }
    internal bool WrapText { get; private set; }
    public Style Style { get; set; } = new();

    public void ApplyStyle(Style style, StyleFlag flag)
    {
        if (flag.WrapText) WrapText = style.IsTextWrapped;
    }
}

public class PageSetup
{
    internal double PaperWidth { get; private set; } = 8.5;
    internal double PaperHeight { get; private set; } = 11;
    public PageOrientationType Orientation { get; set; }

    public void CustomPaperSize(double width, double height) => (PaperWidth, PaperHeight) = (width, height);
}

public class CellsFactory
{
    public Style CreateStyle() => new();
}

public class Style
{
    public bool IsTextWrapped { get; set; }
}

public class StyleFlag
{
    public bool WrapText { get; set; }
}
