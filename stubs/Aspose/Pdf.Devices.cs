// Заглушка библиотеки Aspose.Pdf.Devices (коммерческая, требует лицензии; здесь ее нет): «растеризация»
// страниц документа заглушки Aspose.Pdf в TIFF. Пишет простой текст по страницам (параметры TIFF, размеры и поля
// страницы, ее верхний колонтитул, тело и нижний колонтитул), помеченный как вывод без лицензии (Evaluation Only),
// как настоящая библиотека без лицензии.

using System.Globalization;
using System.Text;

namespace Aspose.Pdf.Devices;

public enum CompressionType { None }
public enum ColorDepth { Default }

public class Resolution(int value)
{
    public int X { get; } = value;
    public int Y { get; } = value;
}

public class TiffSettings
{
    public CompressionType Compression { get; set; }
    public ColorDepth Depth { get; set; }
    public bool SkipBlankPages { get; set; }
}

public class TiffDevice(Resolution resolution, TiffSettings settings)
{
    public void Process(Document document, Stream output)
    {
        var pages = document.Pages.Select(p => p.Render())
            .Where(p => !settings.SkipBlankPages || !string.IsNullOrWhiteSpace(p.Header + p.Text + p.Footer)).ToList();
        using var writer = new StreamWriter(output, new UTF8Encoding(false), 4096, leaveOpen: true);
        writer.WriteLine(string.Format(CultureInfo.InvariantCulture,
            "TIFF Evaluation Only. Created with Aspose.Pdf stand-in (unlicensed). {0}x{1} dpi, compression {2}, depth {3}.",
            resolution.X, resolution.Y, settings.Compression, settings.Depth));
        for (var i = 0; i < pages.Count; i++)
        {
            var info = pages[i].PageInfo;
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "=== Page {0} of {1}: {2:0.#}x{3:0.#} pt{4}, margins {5:0.#} {6:0.#} {7:0.#} {8:0.#} pt ===",
                i + 1, pages.Count, info.Width, info.Height, info.IsLandscape ? ", landscape" : "",
                info.Margin.Top, info.Margin.Right, info.Margin.Bottom, info.Margin.Left));
            if (pages[i].Header is not null) writer.WriteLine($"[Header] {pages[i].Header}");
            writer.WriteLine(pages[i].Text);
            if (pages[i].Footer is not null) writer.WriteLine($"[Footer] {pages[i].Footer}");
        }
    }
}
