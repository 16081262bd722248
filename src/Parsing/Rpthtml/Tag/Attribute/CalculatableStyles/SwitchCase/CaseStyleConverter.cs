using Briraria.Platform.PrintService.Serialization;

using System;
using System.Text.Json;


namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles.SwitchCase
{
	#region CaseStyleConverter
	/// <summary>
	/// Convert <see cref="CaseStyleContainer"/>.
	/// </summary>
	public class CaseStyleConverter : BaseJsonConverter<CaseStyleContainer>
	{
		/// <inheritdoc/>
		protected override CaseStyleContainer ApplyReadJsonLogic(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			=> new(
				DeserializeProperty<CaseStyleValue>(ref reader, nameof(CaseStyleContainer.Value), options),
				ReadAndDeserializeProperty<string>(ref reader, nameof(CaseStyleContainer.ExpressionId), options)
			);
	}
	#endregion
}
