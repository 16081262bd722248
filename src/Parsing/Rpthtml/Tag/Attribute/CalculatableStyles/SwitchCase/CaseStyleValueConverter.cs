using Briraria.Platform.PrintService.Serialization;

using System;
using System.Text.Json;


namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles.SwitchCase
{
	#region CaseStyleValueConverter
	/// <summary>
	/// Convert <see cref="CaseStyleValue"/>.
	/// </summary>
	public class CaseStyleValueConverter : BaseJsonConverter<CaseStyleValue>
	{
		/// <inheritdoc/>
		protected override CaseStyleValue ApplyReadJsonLogic(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			=> new(
				DeserializeProperty<CaseStyleValueType>(ref reader, nameof(CaseStyleValue.Type), options),
				ReadAndDeserializeProperty<string>(ref reader, nameof(CaseStyleValue.Value), options)
			);
	}
	#endregion
}
