namespace Briraria.Platform.PrintService.Template.Page;

/// <summary>
/// Выбор страниц, на которых должен появится колонтитул.
/// </summary>
public enum PageSelection
{
    /// <summary>
    /// Pages where a running title appears; Doc values count pages of the whole document, Item
    /// values of each printed item.
    /// </summary>
    All,
    Custom,
    DocFirst,
    DocLast,
    DocFirstAndLast,
    DocEven,
    DocOdd,
    ItemFirst,
    ItemLast,
    ItemFirstAndLast,
    ItemEven,
    ItemOdd
}
