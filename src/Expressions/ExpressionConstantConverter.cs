/*
 * Reads an ExpressionConstant from JSON by taking its Type, ObjectId and IsArray from the same
 * reader one after another, then its Value.
 */
using Briraria.Platform.PrintService.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Briraria.Platform.PrintService.Expressions;

public class ExpressionConstantConverter : BaseJsonConverter<ExpressionConstant>
{
	protected override ExpressionConstant ApplyReadJsonLogic(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		const string valuePropertyName = "Value";

		var constant = new ExpressionConstant
		{
			Type = DeserializeProperty<Requisites.Utils.PropertyType>(ref reader, nameof(ExpressionConstant.Type), options),
			ObjectId = ReadAndDeserializeProperty<string>(ref reader, nameof(ExpressionConstant.ObjectId), options),
			IsArray = ReadAndDeserializeProperty<bool>(ref reader, nameof(ExpressionConstant.IsArray), options)
		};

		// Value comes last because Type and IsArray, read just before, choose how it is decoded.
		constant.Value = DeserializeObjectValue(ref reader, valuePropertyName, constant.Type, constant.IsArray, options);

		return constant;
	}
}
