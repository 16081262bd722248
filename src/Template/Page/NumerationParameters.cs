using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Localization;

namespace Briraria.Platform.PrintService.Template.Page;

/// <summary>
/// Both values must be at least 1.
/// </summary>
public class NumerationParameters
{
    /// <summary>
    /// Стартовое числовое значение нумерации.
    /// </summary>
    public int StartValue { get; init; }

    /// <summary>
    /// Стартовый номер страницы для применения нумерации.
    /// </summary>
    public int StartPage { get; init; }

    /// <summary>
    /// Инициализирует экземпляр объекта.
    /// </summary>
    /// <param name="startValue">Стартовое числовое значение нумерации.</param>
    /// <param name="startPage">Стартовый номер страницы для применения нумерации.</param>
    public NumerationParameters(int startValue = 1, int startPage = 1)
    {
        if (startValue <= 0 || startPage <= 0)
        {
            // The message depends on which value is invalid: both, only startValue, or only
            // startPage.
            throw new TemplateStructureException(
                startValue <= 0 && startPage <= 0 
                    ? string.Format(Errors.NumerationParametersInvalid, startValue, startPage)
                    : startValue <= 0 
                        ? Errors.NumerationParameterInvalidStartValue
                        : Errors.NumerationParameterInvalidStartPage);
        }

        StartValue = startValue;
        StartPage = startPage;
    }

    public object Clone()
    {
        return new NumerationParameters
        {
            StartValue = StartValue,
            StartPage = StartPage
        };
    }
}
