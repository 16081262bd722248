namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Extensions;

public static class StringExtensions
{
	/// <summary>
	/// Null, empty and whitespace-only input all throw. For example, ".a.b" gives ["a", "b"].
	/// </summary>
	public static string[] ParseDataPath(this string dataPath)
	{
		if (string.IsNullOrWhiteSpace(dataPath))
		{
			throw new ArgumentNullException(nameof(dataPath));
		}

		// Only one leading dot is dropped.
		var path = dataPath.StartsWith(".") ? dataPath[1..] : dataPath;

		return path.Split("."); // Относительные пути типа ".." в рамках данной аннотации не предполагаются
	}
}
