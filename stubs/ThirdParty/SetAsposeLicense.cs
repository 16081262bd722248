// Замена кода платформы Briraria.Platform.ThirdParty.AsposeLicense: установка лицензий Aspose.
// Лицензии здесь нет, поэтому ничего не устанавливается: заглушка Aspose (stubs/Aspose) помечает
// свой вывод как нелицензионный, как это делает настоящая библиотека без лицензии.

namespace Briraria.Platform.ThirdParty.AsposeLicense;

public static class SetAsposeLicense
{
    /// <summary>Лицензия Aspose.Words: отсутствует, не устанавливается.</summary>
    public static void WordsLicense() { }

    /// <summary>Лицензия Aspose.Cells: отсутствует, не устанавливается.</summary>
    public static void CellsLicense() { }

    /// <summary>Лицензия Aspose.Pdf: отсутствует, не устанавливается.</summary>
    public static void PdfLicense() { }
}
