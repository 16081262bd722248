// Заглушка библиотеки Aspose.Pdf (коммерческая, требует лицензии; здесь ее нет): документ из страниц,
// загружаемый из HTML (страницы — разделы по разрывам страниц, stubs/Aspose/HtmlLayout.cs) или из «PDF»,
// который пишет сама заглушка: строка "%PDF-1.7 Evaluation Only..." и JSON со страницами. Только члены,
// которые вызывают AsposeConverter и AsposeToPdfConverter.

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
}

public class LoadOptions;

public class HtmlLoadOptions : LoadOptions
{
    public PageInfo PageInfo { get; set; } = new();
}

public sealed class Document : IDisposable
{
    private const string Signature = "%PDF-1.7 Evaluation Only. Created with Aspose.Pdf stand-in (unlicensed).";

    internal sealed record Content(PageInfo PageInfo, bool DisableFontLicenseVerifications, List<string> Pages);

    internal Content Data { get; private set; }

    /// <summary>Загрузка «PDF», записанного <see cref="Save"/>.</summary>
    public Document(Stream stream)
    {
        using var reader = new StreamReader(stream, Encoding.UTF8, false, 4096, leaveOpen: true);
        if (reader.ReadLine() != Signature) throw new InvalidDataException("Not a PDF written by the Aspose.Pdf stand-in.");
        Data = JsonSerializer.Deserialize<Content>(reader.ReadToEnd());
    }

    /// <summary>Загрузка HTML (<see cref="HtmlLoadOptions"/>).</summary>
    public Document(Stream stream, LoadOptions options)
    {
        var pageInfo = (options as HtmlLoadOptions ?? throw new NotSupportedException(options?.GetType().Name)).PageInfo;
        var pages = HtmlLayout.Read(stream, Encoding.UTF8)
            .Select(blocks => string.Join('\n', blocks.Select(b => b.Text ?? string.Join('\n', b.Rows.Select(r => string.Join(" | ", r.Select(c => c.Text)))))));
        Data = new Content(pageInfo, false, pages.ToList());
    }

    public bool DisableFontLicenseVerifications
    {
        get => Data.DisableFontLicenseVerifications;
        set => Data = Data with { DisableFontLicenseVerifications = value };
    }

    public void Save(Stream stream)
    {
        using var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true);
        writer.WriteLine(Signature);
        writer.Write(JsonSerializer.Serialize(Data));
    }

    public void Dispose() { }
}
