// Заглушка библиотеки Aspose.Words.Loading (коммерческая, требует лицензии; здесь ее нет): параметры загрузки
// HTML в заглушку Aspose.Words (stubs/Aspose/Words.cs). Из них читается только кодировка.

using System.Text;

namespace Aspose.Words.Loading;

public enum EditingLanguage { Russian }

public class LanguagePreferences
{
    public EditingLanguage DefaultEditingLanguage { get; set; }
}

public class LoadOptions
{
    public LoadFormat LoadFormat { get; set; }
    public Encoding Encoding { get; set; }
    public LanguagePreferences LanguagePreferences { get; } = new();
}

public class HtmlLoadOptions : LoadOptions
{
    public HtmlLoadOptions() => LoadFormat = LoadFormat.Html;
}
