namespace Briraria.Platform.PrintService.Render.Razor;

/// <summary>
/// Represents view interface for RazorTemplateEngine.
/// </summary>
public interface IRazorEngineCompiledTemplate<out T> : IDisposable where T : IRazorEngineTemplate
{
	/// <summary>
	/// Runs code template and produces end result.
	/// </summary>
	/// <param name="initializer">Initializer for dynamic class.</param>
	/// <returns>Final text after razor engine executes with init data.</returns>
	string Run(Action<T> initializer);

	/// <summary>
	/// Runs code template asynchonously and produces end result.
	/// </summary>
	/// <param name="initializer">Initializer for dynamic class.</param>
	/// <returns>Final text after razor engine executes with init data.</returns>
	Task<string> RunAsync(Action<T> initializer);
}
