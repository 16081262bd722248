/*
 * Base class for converters that requires a logger and builds the CSS rule that sets the document
 * font. Subclasses supply the id, formats, the conversion and font detection. GetFontStyleString
 * tries Times New Roman first, then DejaVu Sans with a logged warning, and throws when neither is
 * found.
 */
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Razor;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace Briraria.Platform.PrintService.Converting;
public abstract class BaseConverter : IConverter
{
    /// <summary>
    /// Логгер для информативных сообщений (либо критических ошибок)
    /// </summary>
    protected readonly ILogger Logger;

    /// <inheritdoc/>
    public abstract string ConverterId { get; }

    public abstract IReadOnlyList<string> InputFormats { get; }

    public abstract IReadOnlyList<string> OutputFormats { get; }

    public abstract Task ConvertAsync(
		Stream source, Stream destination,
		ConverterArguments arguments,
		CancellationToken cancellationToken = default);

	public BaseConverter(ILogger logger)
    {
        // A null logger fails here in the constructor, so derived classes can use Logger without a
        // null check.
        Logger = logger
			?? throw new ArgumentNullException(nameof(logger));
    }

    protected abstract bool IsFontInstalled(string fontName);

    public string GetFontStyleString()
    {
        const string TargetFont = "Times New Roman";
        const string FirstFallbackFont = "DejaVu Sans";

        string activeFont;

		// Each font is also probed under a second spelling, and a match on either name counts.
		if (IsFontInstalled(TargetFont) || IsFontInstalled("times"))
		{
			activeFont = "Times New Roman";
		}
		else if (IsFontInstalled(FirstFallbackFont) || IsFontInstalled("DejaVuSans"))
		{
			// Логгируем warning (запрошенный шрифт не установлен.)
			Logger.LogWarning("В системе не обнаружен целевой шрифт документа: «{notFoundFont}».", TargetFont);

			activeFont = FirstFallbackFont;
		}
		else
		{
			throw new InvalidOperationException(string.Format(Errors.SupportedFontNotFound, $"{TargetFont}, {FirstFallbackFont}"));
		}

		// With the fallback this yields html * { font-family: "DejaVu Sans"; } with CRLF breaks,
		// so the font applies to every element under html.
		var context = "html * {\r\n  font-family: \"" + activeFont + "\";\r\n}";

        return context;
    }
}
