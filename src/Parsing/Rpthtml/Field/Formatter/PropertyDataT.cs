using Briraria.Platform.PrintService.Serialization;

using System.Text.Json;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter
{
	/// <summary>
	/// Данные для форматирования свойства с предоставлением аргументов для форматирования.
	/// </summary>
	/// <typeparam name="TArgs">Тип аргументов для форматирования.</typeparam>
	public class PropertyDataT<TArgs> : PropertyData
	{
		/// <summary>
		/// Аргументы форматирования.
		/// </summary>
		public TArgs Args
		{
			// Arguments of the formatting type TArgs.
			get;
			set;
		}
	}
}
