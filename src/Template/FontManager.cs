/*
 * Resolves a requested font family name to one that is installed, using the family list
 * SkiaSharp's default font manager reports when the instance is created. Update rebuilds the
 * substitution lists from configuration: one list per named font, plus a wildcard list from
 * entries whose Substituted value is "*". GetInstalledFontFamily then tries the requested name,
 * then that font's own substitutes followed by the wildcard ones. It falls back to platform
 * default fonts only when no substitution list applies. Font names are matched case-insensitively
 * throughout.
 */
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.Settings.PrintService;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Briraria.Platform.PrintService.Template
{
    public class FontManager
    {
        /// <summary>
        /// Шрифт по умолчанию для Windows.
        /// </summary>
        public const string DefaultFontFamilyForWindows = "Times New Roman";

        /// <summary>
        /// Filled once in the constructor, so a font installed later is not seen by this instance.
        /// </summary>
        public IReadOnlyList<string> InstalledFontFamilies { get; private set; }

        /// <summary>
        /// Keys compare case-insensitively, so a lookup for "arial" finds an entry configured as
        /// "Arial"; Update only stores non-empty lists.
        /// </summary>
        public IReadOnlyDictionary<string, string[]> Substitutions { get; private set; } = new Dictionary<string, string[]>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Подстановки для любых шрифтов.
        /// </summary>
        public IReadOnlyList<string> OverallSubstitutions { get; private set; }

        /// <summary>
        /// Tried in this order on non-Windows hosts, and on Windows when Times New Roman is not
        /// installed.
        /// </summary>
        public readonly string[] DefaultFontFamiliesForOther = new[]
        {
            "PT Astra Serif",
            "PT Astra Serif Regular",
            "PT Astra Sans",
            "DejaVu Serif",
            "DejaVu Sans"
        };

        public FontManager()
        {
            InstalledFontFamilies = SKFontManager.Default.FontFamilies.ToList();
        }

        public void Update(PrintHostCfg cfg)
        {
            ArgumentNullException.ThrowIfNull(cfg, nameof(cfg));

            // Both are reset before the early return, so an update with no substitutions
            // clears entries from earlier updates.
            var substitutions = new Dictionary<string, string[]>(StringComparer.InvariantCultureIgnoreCase);
            Substitutions = substitutions;
            OverallSubstitutions = null;

            if (!cfg.FontFamilySubstitutions.NullableAny())
            {
                return;
            }

            // The "*" test here is an exact ordinal match; the substitutes of all such entries are
            // merged into one list in configuration order.
            var overallSubstitutions = GetDistinctSubstitutes(cfg.FontFamilySubstitutions
                .Where(ffs => ffs.Substituted == "*"));

            // Kept as null rather than an empty array when every wildcard Substitutes string was
            // empty or only commas and spaces.
            OverallSubstitutions = overallSubstitutions.Length > 0 ? overallSubstitutions : null;

            // Grouping is case-insensitive, so entries for "Arial" and "ARIAL" merge under the
            // first key seen. For example, "Liberation Sans, Arimo" and "Arimo,DejaVu Sans" give
            // [Liberation Sans, Arimo, DejaVu Sans].
            var subsDictionary = cfg.FontFamilySubstitutions
                .GroupBy(ffs => ffs.Substituted, StringComparer.InvariantCultureIgnoreCase)
                .Where(g => g.Key != "*")
                .ToDictionary(
                    g => g.Key,
                    g => GetDistinctSubstitutes(new List<FontFamilySubstitution>(g)));

            foreach (var ffs in subsDictionary)
            {
                // A group whose strings split to nothing is skipped, so that font falls through to
                // the wildcard list or the defaults.
                if (ffs.Value.Length > 0)
                {
                    substitutions.Add(ffs.Key, ffs.Value);
                }
            }
        }

        /// <summary>
        /// Проверяет наличие шрифта в системе.
        /// </summary>
        /// <param name="fontFamily">Название шрифта.</param>
        public bool IsFontFamilyInstalled(string fontFamily)
        {
            return InstalledFontFamilies.Contains(fontFamily, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Возвращает шрифт, который можно использовтаь вместо запрошенного.
        /// </summary>
        /// <param name="fontFamilyName">Название запрошенного шрифта.</param>
        /// <exception cref="PrintFormException">
        /// Не найден подходящий шрифт для замены или шрифт по умолчанию.
        /// </exception>

        public string GetInstalledFontFamily(string fontFamilyName)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(fontFamilyName, nameof(fontFamilyName));

            if (IsFontFamilyInstalled(fontFamilyName))
            {
                return fontFamilyName;
            }

            // This branch is taken when the name has its own list or a wildcard list exists;
            // candidates are the font's own substitutes first, then the wildcard ones.
            if (Substitutions.TryGetValue(fontFamilyName, out var substitutes)
                || OverallSubstitutions.NullableAny())
            {
                var substitutesList = new List<string>();

                // substitutes is null here when the dictionary lookup failed and only the wildcard
                // list applies.
                if (substitutes.NullableAny())
                {
                    substitutesList.AddRange(substitutes);
                }

                if (OverallSubstitutions.NullableAny())
                {
                    substitutesList.AddRange(OverallSubstitutions);
                }

                var actualFont = substitutesList.FirstOrDefault(IsFontFamilyInstalled);

                // If no candidate is installed, control falls to the throw below, and the platform
                // defaults are not tried.
                if (actualFont != null)
                {
                    return actualFont;
                }
            }
            else
            {
                // Reached only when no substitution list applies to the requested name.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                    && IsFontFamilyInstalled(DefaultFontFamilyForWindows))
                {
                    return DefaultFontFamilyForWindows; // шрифт по умолчанию для windows
                }

                var actualFont = DefaultFontFamiliesForOther.FirstOrDefault(IsFontFamilyInstalled);

                if (!string.IsNullOrWhiteSpace(actualFont))
                {
                    return actualFont;
                }
            }

            throw new PrintFormException(Errors.CannotFindInstalledFont);
        }


        /// <summary>
        /// Each Substitutes string is split on commas, trimmed and stripped of empty parts.
        /// Duplicates are then removed with a case-sensitive comparison, keeping first occurrences
        /// in order; for example, "A, B,,A" gives [A, B].
        /// </summary>
        internal static string[] GetDistinctSubstitutes(IEnumerable<FontFamilySubstitution> subs)
        {
            return subs
                .SelectMany(ffs => ffs.Substitutes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .Distinct()
                .ToArray();
        }
    }
}
