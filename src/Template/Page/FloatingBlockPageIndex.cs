using System;

namespace Briraria.Platform.PrintService.Template.Page;

/// <summary>
/// Перечисление номеров страниц элемента плавающей позиции
/// </summary>
[Obsolete("В данный момент есть в некоторых ПФ, так что оставлено для совместимости.")]
public enum FloatingBlockPageIndex
{
    /// <summary>
    /// Values are fixed explicitly, so stored templates depend on these numbers; AllPages is 0 and
    /// is the default value.
    /// </summary>
    FirstPage = 2,
    LastPage = 3,
    AllPages = 0,
}
