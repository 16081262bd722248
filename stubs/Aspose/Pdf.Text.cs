// Заглушка библиотеки Aspose.Pdf.Text (коммерческая, требует лицензии; здесь ее нет): извлечение текста
// страницы документа заглушки Aspose.Pdf (stubs/Aspose/Pdf.cs), только с членами, которые вызывает
// AsposeToPdfConverter.

namespace Aspose.Pdf.Text;

public class TextAbsorber
{
    /// <summary>Текст последней посещенной страницы; строки — через "\n".</summary>
    public virtual string Text { get; private set; } = string.Empty;

    public virtual void Visit(Page page) => Text = page.ContentText;
}
