using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Render.Razor;

/// <summary>
/// Шаблон RazorEngine, результат которого возвращается строкой (см. <see cref="IRazorEngineCompiledTemplate{T}"/>).
/// </summary>
public interface IRazorEngineTemplate
{
    /// <summary>
    /// Выполняет шаблон.
    /// </summary>
    Task ExecuteAsync();

    /// <summary>
    /// Возвращает текст, записанный шаблоном при выполнении.
    /// </summary>
    Task<string> ResultAsync();
}
