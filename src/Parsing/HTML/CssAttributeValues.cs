namespace Briraria.Platform.PrintService.Parsing.HTML
{
    /// <summary>
    /// Ключевые слова значений CSS свойств (имена совпадают с написанием в CSS).
    /// </summary>
    public enum CssAttributeValues
    {
        unset,
        none,
        thin,
        medium,
        thick
    }
}
