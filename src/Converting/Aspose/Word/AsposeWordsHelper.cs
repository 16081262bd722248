/*
 * Maps the extensions in converter arguments to Aspose.Words load and save formats. It also
 * removes a stray "html>" fragment that can start the first section of a loaded document.
 */
using Aspose.Words;
using Aspose.Words.Loading;

using Briraria.Platform.PrintService.Converting;

using Microsoft.Extensions.Logging;

using System;
using System.Linq;

namespace Briraria.Platform.PrintService.Converting.Aspose.Word;

public static class AsposeWordsHelper
{
	/// <summary>Получить формат загружаемого файла.</summary>
	/// <param name="arguments">Параметры конвертера.</param>
	/// <returns>Формат загружаемого файла.</returns>
	public static LoadFormat GetLoadFormat(ConverterArguments arguments)
	{
		var result = arguments.InputFormat;
		// The first character, expected to be the dot, is dropped and the rest is parsed ignoring
		// case, so ".docx" gives LoadFormat.Docx. An unknown name makes Enum.Parse throw, and an
		// empty string makes the range throw.
		return Enum.Parse<LoadFormat>(result[1..], true);
	}

	/// <summary>Получить формат выходного файла.</summary>
	/// <param name="arguments">Параметры конвертера.</param>
	/// <returns>Формат выходного файла.</returns>
	public static SaveFormat GetSaveFormat(ConverterArguments arguments)
	{
		var result = arguments.OutputFormat;
		// Same rule as for the input: ".pdf" gives SaveFormat.Pdf.
		return Enum.Parse<SaveFormat>(result[1..], true);
	}

	/// <summary>Удаляет некорректный в Document html.</summary>
	public static void RemoveWrongHtmlText(Document document, ILogger logger)
	{
		// Only direct children of the first section's body are scanned, because the search is not
		// deep.
		var nodes = document.FirstSection.Body.GetChildNodes(NodeType.Any, false);
		var first = nodes.First();

		// A node whose whole text is "html>" plus a paragraph break is removed entirely.
		if (first.GetText() == "html>\r")
		{
			nodes.Remove(first);
		}
		else if (first is Paragraph paragraph)
		{
			var firstChild = paragraph.GetChildNodes(NodeType.Any, false).FirstOrDefault();

			// Otherwise only a leading run with exactly "html>" is removed, and the paragraph is
			// dropped too if that leaves it empty.
			if (firstChild is not null && firstChild.NodeType == NodeType.Run && firstChild.GetText() == "html>")
			{
				paragraph.GetChildNodes(NodeType.Any, false).Remove(firstChild);

				if (paragraph.GetChildNodes(NodeType.Any, false).Count == 0)
				{
					nodes.Remove(paragraph);
				}
			}
		}

		// The trace is written whether or not anything was removed.
		logger.LogTrace("Из документа удалён некорректный html-код.");
	}
}
