/*
 * Decides whether an absolutely positioned element is printed on a given page. It matches the
 * element's page-selection mode against the page's number in the whole document or in the current
 * item's pages.
 */
using System;
using System.Linq;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Template.Page;

namespace Briraria.Platform.PrintService.Extensions;

/// <summary>
/// Методы расширения для <see cref="AbsolutePositionedElementBase"/>
/// </summary>
public static class AbsolutePositionedElementBaseExtensions
{
	/// <summary>
	/// Содержит ли страница с переданными параметрами заданный элемент?
	/// </summary>
	public static bool PrintsOn(this AbsolutePositionedElementBase settings, int docPage, int docTotalPages, int itemPage, int itemTotalPages)
	{
		// Doc modes use docPage and docTotalPages, and Item modes use itemPage and itemTotalPages,
		// where the first page is 1. For example, DocLast with docPage 5 of 5 is true, and DocOdd
		// with page 3 is true. With a one-page item, ItemFirstAndLast checks {1, 1}, which still
		// matches page 1. Unknown modes throw.
		return settings.PageSelection switch
		{
			PageSelection.All => true,
			PageSelection.Custom => settings.CustomPageSelection.Contains(docPage),
			PageSelection.DocFirst => docPage == 1,
			PageSelection.DocLast => docPage == docTotalPages,
			PageSelection.DocFirstAndLast => new[] { 1, docTotalPages }.Contains(docPage),
			PageSelection.DocEven => docPage % 2 == 0,
			PageSelection.DocOdd => docPage % 2 != 0,
			PageSelection.ItemFirst => itemPage == 1,
			PageSelection.ItemLast => itemPage == itemTotalPages,
			PageSelection.ItemFirstAndLast => new[] { 1, itemTotalPages }.Contains(itemPage),
			PageSelection.ItemEven => itemPage % 2 == 0,
			PageSelection.ItemOdd => itemPage % 2 != 0,
			_ => throw new InvalidOperationException(string.Format(Errors.NotSupportedEnumValue, settings.PageSelection, nameof(PageSelection)))
		};
	}
}
