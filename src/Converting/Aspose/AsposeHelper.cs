using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Words;
using Briraria.Platform.PrintService.Parsing.HTML.Enums;
using Briraria.Platform.PrintService.Parsing.HTML.Helpers;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace Briraria.Platform.PrintService.Converting.Aspose
{
    /// <summary>
    /// Вспомогательные функции работы с Aspose.
    /// </summary>
    public static class AsposeHelper
    {
        /// <summary>
        /// Автор в метаданных Aspose.
        /// </summary>
        public const string BrirariaAuthorName = "СЕВЕРСОФТ";

        /// <summary>
        /// Полное название компании в метаданных Aspose.
        /// </summary>
        public const string BrirariaAuthorFullName = "Северные Программные Решения";

        #region HTML
        /// <summary>
        /// Применить вычисления в Css выражениях <see cref="htmlBody"/>.
        /// </summary>
        /// <param name="logger">Журнал логгирования.</param>
        /// <param name="htmlBody">Тело отчёта.</param>
        public static bool TryCalculateCalcCssFunction(ILogger logger, IHtmlDocument htmlBody)
        {
            logger.LogTrace("Поиск и вычисление выражений стиля...");
            
            var appliedExpression = false;
            
            // AngleSharp не поддерживает функцию CSS.calc, для вычисления CSS.calc
            // используем обработку строки стиля и вычисление выражения.
            // Пример: width: calc(400pt - 20px);
            // Вычисляем выражение в CSS и подставляем только вычесленное значение.
            foreach (var htmlElement in htmlBody.QuerySelectorAll("[style*='calc(']").Cast<IHtmlElement>())
            {
                logger.LogTrace(
                    "Обнаружен элемент, требующий вычисления стиля: {calcStyleElement}.",
                    htmlElement.OuterHtml
                );
                
                var style = htmlElement.GetAttribute("style")!;
                const string cssValueRe = @"(cm|pt|px|mm)";
                
                // Only binary expressions with whitespace around the operator match; other calc
                // forms stay in the style unchanged.
                foreach (Match calc in Regex.Matches(style,
                             @"calc\(\d+(px)?(cm)?(pt)?(mm)?\s+(\+)?(\-)?(\\)?(/)?(\*)?\s+\d+(\.\d+)?(px)?(cm)?(pt)?(mm)?\)",
                             RegexOptions.Multiline).Cast<Match>())
                {
                    // Strips the leading "calc(" (five characters) and the closing parenthesis, so
                    // "calc(400pt - 20px)" becomes "400pt - 20px".
                    var elementStyleExpression = calc.Value.Remove(0, 5).TrimEnd(')');
                    // The unit of the first operand is kept for the result, so in "400pt - 20px"
                    // the result is written in pt; unitless operands give a unitless result.
                    var cssValue = Regex.Match(elementStyleExpression, cssValueRe).Value;
                    // Operands are converted to that unit and the units removed, so "400pt - 20px"
                    // becomes "400 - 15", which DataTable.Compute evaluates to 385, and the style
                    // receives "385pt".
                    var toCalc = Regex.Replace(elementStyleExpression, @"([\d.]+)" + cssValueRe, match => UnitConverter.Convert(
                        double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), Enum.Parse<MeasureUnit>(match.Groups[2].Value, true),
                        Enum.Parse<MeasureUnit>(cssValue, true)).ToString(CultureInfo.InvariantCulture));
                    var dt = new DataTable();
                    
                    var result = dt.Compute(toCalc, string.Empty).ToString() ?? "";

                    // IndexOf is taken on the same string twice before the removal takes effect,
                    // so the first occurrence of the match is replaced in place; identical calc
                    // expressions are each replaced on their own pass.
                    style = style.Remove(style.IndexOf(calc.Value), calc.Value.Length)
                        .Insert(style.IndexOf(calc.Value),
                            double.Parse(result).ToString(CultureInfo.GetCultureInfo("en-US")) + cssValue);
                }
                
                htmlElement.SetAttribute("style", style);
                logger.LogTrace("Результат форматирования выражения стиля: {calculatedStyle}.", style);
                
                // Set for every element whose style contains "calc(", even when none of its
                // expressions matched the pattern.
                appliedExpression = true;
            }

            return appliedExpression;
        }

        /// <summary>
        /// Применить вычисления в Css выражениях <see cref="source"/>.
        /// </summary>
        /// <param name="source">Поток тела отчёта HTML.</param>
        /// <param name="logger">Журнал логгирования.</param>
        /// <returns>Разобранный документ HTML с вычисленными выражениями.</returns>
        public static IHtmlDocument TryCalculateCssFunction(Stream source, ILogger logger)
        {
            var htmlBody = new HtmlParser().ParseDocument(source);
            
            // The result flag is ignored; the parsed document is returned whether or not anything
            // was computed.
            TryCalculateCalcCssFunction(logger, htmlBody);
            
            return htmlBody;
        }

        /// <summary>
        /// Записать в <see cref="destination"/> тело HTML-документа <see cref="htmlBody"/>.
        /// </summary>
        /// <param name="destination">Результирующий поток.</param>
        /// <param name="htmlBody">Тело отчёта.</param>
        /// <param name="logger">Журнал логгирования.</param>
        /// <param name="htmlModifier">Функция модицифации Html.</param>
        public static void WriteHtmlToStream(
            MemoryStream destination,
            IHtmlDocument htmlBody,
            ILogger logger,
            Func<string, string>? htmlModifier = null
        )
        {
            var htmlBodyContent = htmlBody.ToHtml();

            if (htmlModifier != null)
            {
                htmlBodyContent = htmlModifier(htmlBodyContent);
            }
            
            // The writer is not disposed, because disposing it would close the destination stream
            // the caller still reads.
            var writer = new StreamWriter(destination);
            writer.Write(htmlBodyContent);
            writer.Flush();
            // Rewinds so the caller can read the HTML from the beginning.
            destination.Position = 0;
            
            logger.LogTrace("Тело отчёта переписано.");
        } 
        #endregion

        #region Misc
        /// <summary>
        /// Перевести миллиметры в пункты (pt).
        /// </summary>
        /// <param name="value">Значение перевода (mm).</param>
        public static double MmToPt(double value)
        {
            // Zero, negative and NaN inputs all give 0.
            if (!(value > 0)) return 0;
            
            return ConvertUtil.MillimeterToPoint(value);
        }

        /// <summary>
        /// Перевести сантиметры в пункты (pt).
        /// </summary>
        /// <param name="value">Значение перевода (cm).</param>
        public static double CmToPt(double value)
        {
            // Unlike MmToPt, negative values are converted rather than clamped to zero.
            return ConvertUtil.MillimeterToPoint(value * 10);
        }

        /// <summary>
        /// Конвертировать <see cref="SKColor"/> в <see cref="System.Drawing.Color"/>.
        /// </summary>
        /// <param name="color">Значение <see cref="SKColor"/>.</param>
        public static Color? FromSKColor(SKColor? color)
        {
            // A missing colour stays null instead of becoming a default colour.
            if (color == null)
            {
                return null;
            }
            
            return Color.FromArgb(
                color.Value.Alpha,
                color.Value.Red,
                color.Value.Green,
                color.Value.Blue
            );
        }
        #endregion
    }
}
