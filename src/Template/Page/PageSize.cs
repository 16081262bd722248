/*
 * Page dimensions as optional integer width and height, with a table mapping A0 to A6 to their ISO
 * 216 portrait sizes in millimetres. Implicit conversions turn a format into its table entry and a
 * size back into the matching format, and each throws NotImplementedException when no entry fits.
 * Equality compares only width and height, also against a PageFormat, and the operators route
 * through the same comparisons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Localization;

namespace Briraria.Platform.PrintService.Template.Page;

public class PageSize : ICloneable, IEquatable<PageSize>, IEquatable<PageFormat>
{
    /// <summary>
    /// Cловарь, содержащий все поддерживаемые форматы страниц, которые задаются ключевыми словами для описания формата страницы. <br/>
    /// Описание: <see href="http://www.xsl-fo.ru/css3_pagecss_page.html#_part_2002"/>
    /// </summary>
    public static readonly IReadOnlyDictionary<PageFormat, PageSize> PageFormatSizes = new Dictionary<PageFormat, PageSize>
    {
        { PageFormat.A0, new PageSize(width: 841, height: 1189) },
        { PageFormat.A1, new PageSize(width:  594, height:  841) },
        { PageFormat.A2, new PageSize(width:  420, height:  594) },
        { PageFormat.A3, new PageSize(width:  297, height:  420) },
        { PageFormat.A4, new PageSize(width:  210, height:  297) },
        { PageFormat.A5, new PageSize(width:  148, height:  210) },
        { PageFormat.A6, new PageSize(width:  105, height:  148) },
    };

    public int? Width { get; set; }

    public int? Height { get; set; }

    public PageSize() { }

    public PageSize(int width, int height)
    {
        Width = width;
        Height = height;
    }

    /// <summary>
    /// Only a width strictly greater than the height is landscape. 297 by 210 gives Landscape,
    /// while 200 by 200 or a missing dimension gives Portrait, since a lifted comparison with null
    /// is false.
    /// </summary>
    public PageOrientation OrientationFromSize()
    {
        // long sizes (height > width) are considered portrait mode
        return Width > Height ? PageOrientation.Landscape : PageOrientation.Portrait;
    }

    #region ICloneable

    public object Clone()
    {
        return new PageSize() { Width = Width, Height = Height };
    }

    #endregion

    #region IEquatable<PageSize>, IEquatable<PageFormat>

    public override bool Equals(object obj)
    {
        return obj != null && ((obj is PageSize ps && Equals(ps)) || (obj is PageFormat pf && Equals(pf)));
    }

    public bool Equals(PageSize ps) => ps is not null && ps.Width == Width && ps.Height == Height;

    /// <summary>
    /// The format is converted through the table, so a format without an entry, such as Custom,
    /// throws instead of returning false.
    /// </summary>
    public bool Equals(PageFormat pf)
    {
        return ((PageSize)pf).Width == Width && ((PageSize)pf).Height == Height;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"{{ {nameof(Width)}: {Width}; {nameof(Height)}: {Height}; }}";
    }

    #endregion

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Equal width and height give equal hashes. 210 by 297 and 297 by 210 also share a hash,
        // since XOR ignores order.
        return Width.GetHashCode() ^ Height.GetHashCode();
    }

    #region implicit casts

    public static implicit operator PageSize(PageFormat format)
    {
        return PageFormatSizes.TryGetValue(format, out var pageSize)
            ? pageSize
            : throw new NotImplementedException(string.Format(Errors.PageSizeForFormatNotSpecified, format));
    }

    /// <summary>
    /// Searches by value, so any 210 by 297 instance maps to A4. A null size gives null, and an
    /// unmatched size such as 297 by 210 throws.
    /// </summary>
    public static implicit operator PageFormat?(PageSize size)
    {
        if (size == null)
        {
            return default;
        }

        var sizeFound = PageFormatSizes.SingleOrDefault(p => p.Value == size);
        return sizeFound.Equals(default) || sizeFound.Value == null
            ? throw new NotImplementedException(string.Format(Errors.PageFormatForSizeNotSpecified, size.Width, size.Height))
            : sizeFound.Key;
    }

    #endregion

    #region comparison operators
    public static bool operator ==(PageSize x, PageSize y) => ReferenceEquals(x, y) || (x is not null && x.Equals(y));

    public static bool operator ==(PageSize x, PageFormat y) => (x is not null) && x.Equals(y);

    public static bool operator !=(PageSize x, PageSize y) => !(x == y);

    public static bool operator !=(PageSize x, PageFormat y) => !(x == y);
    #endregion
}
