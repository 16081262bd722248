using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.Storage.Extensions;

using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace Briraria.Platform.PrintService.Serialization
{
	/// <summary>
	/// Базовый класс, для создания конвертеров для "кастомной" десериализации объектов.
	/// </summary>
	public abstract class BaseJsonConverter<TObj> : JsonConverter<TObj>
		where TObj : class
	{
		/// <summary>
		/// Был достигнут конец объекта? Свой для каждого потока: экземпляр конвертера общий для всех чтений.
		/// </summary>
		[ThreadStatic]
		protected static bool EndReached;

		/// <summary>
		/// Команды чтения и десериализации данных в объект.
		/// </summary>
		/// <param name="reader">Читатель JSON.</param>
		/// <param name="typeToConvert">Тип объекта, вне конвертера.</param>
		/// <param name="options">Параметры десериализации JSON.</param>
		/// <returns></returns>
		/// <exception cref="Exception"></exception>
		protected abstract TObj ApplyReadJsonLogic(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options);

		/// <summary>
		/// Прочитать значение, экстраполируя на <see cref="Utf8JsonReader"/>.
		/// <para>Стандартная функция, упрощающая задачу (если существует соответствующий метод) чтения значений свойств объекта из JSON.</para>
		/// </summary>
		/// <typeparam name="TValue">Тип значения.</typeparam>
		/// <param name="reader">Читатель JSON.</param>
		/// <returns>Прочитанное значение, приведенное в требуемому типу.</returns>
		public static TValue GetReaderValue<TValue>(ref Utf8JsonReader reader, JsonSerializerOptions options)
			=> (TValue)GetReaderValue(ref reader, typeof(TValue), options);

		/// <summary>
		/// Прочитать значение, экстраполируя на <see cref="Utf8JsonReader"/>.
		/// <para>Стандартная функция, упрощающая задачу (если существует соответствующий метод) чтения значений свойств объекта из JSON.</para>
		/// </summary>
		/// <param name="reader">Читатель JSON.</param>
		/// <param name="options">Параметры десериализации JSON.</param>
		/// <returns>Прочитанное значение, приведенное в требуемому типу.</returns>
		public static object GetReaderValue(ref Utf8JsonReader reader, Type propertyType, JsonSerializerOptions options)
		{
			// Nullable types are unwrapped first, so int? is read with GetInt32; a JSON null must
			// be handled by the caller before this call.
			if (propertyType.IsNullable())
			{
				propertyType = Nullable.GetUnderlyingType(propertyType);
			}

			// Types without a matching reader method fall through to JsonSerializer.Deserialize;
			// char is read from a one-character string, nint and nuint from their 64-bit values.
			return
					propertyType == typeof(bool) ? reader.GetBoolean() :
					propertyType == typeof(byte) ? reader.GetByte() :
					propertyType == typeof(sbyte) ? reader.GetSByte() :
					propertyType == typeof(short) ? reader.GetInt16() :
					propertyType == typeof(ushort) ? reader.GetUInt16() :
					propertyType == typeof(int) ? reader.GetInt32() :
					propertyType == typeof(uint) ? reader.GetUInt32() :
					propertyType == typeof(long) ? reader.GetInt64() :
					propertyType == typeof(nint) ? (nint)reader.GetInt64() :
					propertyType == typeof(ulong) ? reader.GetUInt64() :
					propertyType == typeof(nuint) ? (nuint)reader.GetUInt64() :
					propertyType == typeof(decimal) ? reader.GetDecimal() :
					propertyType == typeof(char) ? char.Parse(reader.GetString()) :
					propertyType == typeof(float) ? reader.GetSingle() :
					propertyType == typeof(double) ? reader.GetDouble() :
					propertyType == typeof(DateTime) ? reader.GetDateTime() :
					propertyType == typeof(DateTimeOffset) ? reader.GetDateTimeOffset() :
					propertyType == typeof(DateTimeOffset) ? reader.GetDateTimeOffset() :
					propertyType == typeof(Guid) ? reader.GetGuid() :
					JsonSerializer.Deserialize(ref reader, propertyType, options);
		}

		#region Write

		/// <inheritdoc/>
		public override void Write(Utf8JsonWriter writer, TObj value, JsonSerializerOptions options)
		{
			// Public properties are written first, then public fields, each under its member name
			// with no naming policy applied.
			writer.WriteStartObject();

			var type = value.GetType();
			foreach (var prop in type
					// Исключаем IgnoreDataMember и JsonIgnore.
					.GetProperties()
						.Where(p => p.GetCustomAttribute<IgnoreDataMemberAttribute>() == null && p.GetCustomAttribute<JsonIgnoreAttribute>() == null)
							.ToArray())
			{
				LocalWrite(prop.Name, prop.GetValue(value));
			}

			foreach (var field in type
					// Исключаем IgnoreDataMember и JsonIgnore.
					.GetFields()
						.Where(p => p.GetCustomAttribute<IgnoreDataMemberAttribute>() == null && p.GetCustomAttribute<JsonIgnoreAttribute>() == null)
							.ToArray())
			{
				LocalWrite(field.Name, field.GetValue(value));
			}

			void LocalWrite(string propName, object propValue)
			{
				// Null members are written as explicit JSON null rather than omitted.
				if (propValue == null)
				{
					writer.WriteNull(propName);
					return;
				}

				var propType = propValue.GetType();

				writer.WritePropertyName(propName);

				// Enums are always written as strings regardless of options, matching
				// DeserializeProperty, which parses enum strings case-insensitively.
				var converter =
					propType.IsEnum ? new JsonStringEnumConverter().CreateConverter(propType, options) :
					options.GetConverter(propType);

				// The converter's Write is found by reflection on the runtime type, so a value of
				// a derived type uses the converter for that type, not the declared one.
				converter
					.GetType()
					.GetMethod("Write", new[] { typeof(Utf8JsonWriter), propType, typeof(JsonSerializerOptions) })
					.Invoke(converter, new object[] { writer, propValue, options });
			}

			writer.WriteEndObject();
		}

		#endregion

		#region Read

		#region Converter.Read

		/// <inheritdoc/>
		public override TObj Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		{
			if (reader.TokenType == JsonTokenType.Null)
			{
				return null;
			}

			// On return the reader is positioned on the first token inside the object, which is
			// where ApplyReadJsonLogic starts.
			if (reader.TokenType != JsonTokenType.StartObject || !reader.Read())
			{
				throw new JsonException(string.Format(Errors.JsonStartNotFoundOrReadEndedUnexpectedly, GetType().Name, typeToConvert.Name));
			}

			// EndReached is reset for each object, so an object that ended early does not cut short
			// the next one read on this thread.
			EndReached = false;
			var value = ApplyReadJsonLogic(ref reader, typeToConvert, options);

			// Если конец не был резолвлен в ApplyReadJsonLogic.
			if (!EndReached)
			{
				// If the object end was not met while reading properties, the next token must be
				// the closing brace; extra properties make this throw.
				if (!reader.Read() || reader.TokenType != JsonTokenType.EndObject)
				{
					throw new JsonException(string.Format(Errors.JsonEndNotFoundOrReadEndedUnexpectedly, GetType().Name, typeToConvert.Name));
				}
			}

			return value;
		}

		#endregion

		#region .Deserialize

		#region DeserializeProperty

		/// <inheritdoc cref="DeserializeProperty(ref Utf8JsonReader, string, Type, JsonSerializerOptions, bool)"/>
		protected TProperty DeserializeProperty<TProperty>(ref Utf8JsonReader reader, string propertyName, JsonSerializerOptions options, bool deserializeOnlyValue = false)
			=> (TProperty)DeserializeProperty(ref reader, propertyName, typeof(TProperty), options, deserializeOnlyValue);

		/// <summary>
		/// Прочитать значение свойства объекта <typeparamref name="TObj"/>.
		/// </summary>
		/// <param name="reader">Читатель JSON.</param>
		/// <param name="propertyName">Имя свойства (для проверки).</param>
		/// <param name="propertyType">Тип свойства (для определения типа производителя).</param>
		/// <param name="options">Параметры десериализации.</param>
		/// <param name="deserializeOnlyValue">Производить чтение только значения (без чтения свойства) озанчает, что каретка уже находится именно в свойстве.</param>
		/// <returns>Прочитанное значение свойства.</returns>
		protected object DeserializeProperty(ref Utf8JsonReader reader, string propertyName, Type propertyType, JsonSerializerOptions options, bool deserializeOnlyValue = false)
		{
			// An early end of object marks EndReached and yields null, so later
			// ReadAndDeserializeProperty calls return default without reading.
			if (reader.TokenType == JsonTokenType.EndObject)
			{
				EndReached = true;
				return null;
			}

			// Первоначально идет "имя" свойства.
			if (!deserializeOnlyValue && (reader.TokenType != JsonTokenType.PropertyName || reader.GetString() != propertyName) || !reader.Read())
			{
				throw new JsonException(string.Format(Errors.JsonPropertyNotFoundOrReadEndedUnexpectedly, GetType().Name, typeof(TObj).Name, propertyName));
			}

			if (reader.TokenType == JsonTokenType.Null)
			{
				return null;
			}

			Type enumType;
			// Если тип является enum.
			// Если тип является nullable и underlying type есть enum.
			if (propertyType.IsEnum || ((enumType = Nullable.GetUnderlyingType(propertyType)) != null && enumType.IsEnum))
			{
				var type = propertyType.IsEnum ? propertyType : Nullable.GetUnderlyingType(propertyType);

				// Enums are parsed case-insensitively from a string; an unknown name makes
				// Enum.Parse throw.
				return (reader.GetString() is string value) ? Enum.Parse(type, value, true) : null;
			}
			else
			{
				return GetReaderValue(ref reader, propertyType, options);
			}
		}
		#endregion

		#region ReadAndDeserializeProperty

		/// <inheritdoc cref="ReadAndDeserializeProperty(ref Utf8JsonReader, string, Type, JsonSerializerOptions)"/>
		protected TProperty ReadAndDeserializeProperty<TProperty>(ref Utf8JsonReader reader, string propertyName, JsonSerializerOptions options)
		{
			// Once the object end is reached, remaining properties get their default value instead
			// of reading past the object.
			if (EndReached)
			{
				return default;
			}

			if (!reader.Read())
			{
				throw new JsonException(string.Format(Errors.JsonEndedUnexpectedlyExpectedProperty, GetType().Name, typeof(TObj).Name));
			}

			return DeserializeProperty<TProperty>(ref reader, propertyName, options);
		}

		/// <inheritdoc cref="DeserializeProperty(ref Utf8JsonReader, string, Type, JsonSerializerOptions, bool)"/>
		/// <returns>Прочитанное значение свойства.</returns>
		/// <exception cref="JsonException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		protected object ReadAndDeserializeProperty(ref Utf8JsonReader reader, string propertyName, Type propertyType, JsonSerializerOptions options)
		{
			if (EndReached)
			{
				return null;
			}

			if (!reader.Read())
			{
				throw new JsonException(string.Format(Errors.JsonEndedUnexpectedlyExpectedProperty, GetType().Name, typeof(TObj).Name));
			}

			return DeserializeProperty(ref reader, propertyName, propertyType, options);
		}

		#endregion

		#region DeserializeObjectValue

		/// <summary>
		/// Прочитать значение свойства объекта <typeparamref name="TObj"/>, конвертируемое из <see cref="PropertyType"/>.
		/// </summary>
		/// <param name="reader">Читатель JSON.</param>
		/// <param name="propertyName">Имя свойства (для проверки).</param>
		/// <param name="type">Тип, который конвертируется в <see cref="Type"/>.</param>
		/// <param name="isArray">Является ли тип массивом?</param>
		/// <param name="options">Параметры десериализации.</param>
		/// <param name="deserializeOnlyValue">Производить чтение только значения (без чтения свойства) озанчает, что каретка уже находится именно в свойстве.</param>
		/// <returns>Прочитанное значение свойства.</returns>
		/// <exception cref="NotSupportedException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="JsonException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		protected object DeserializeObjectValue(ref Utf8JsonReader reader, string propertyName, PropertyType type, bool isArray, JsonSerializerOptions options, bool deserializeOnlyValue = false)
		{
			// Only the six listed PropertyType values are accepted; any other value throws before
			// the reader moves.
			if (type != PropertyType.String && type != PropertyType.Int && type != PropertyType.Double && type != PropertyType.Decimal && type != PropertyType.Date && type != PropertyType.Bool)
			{
				throw new NotSupportedException(string.Format(Errors.DeserializationOfPropertyTypeNotSupported, type));
			}

			Type propertyType = type.ToSystemType();
			// Array properties become T[] of the mapped system type, e.g. Int with isArray gives
			// the array form of that type.
			if (isArray)
			{
				propertyType = propertyType.MakeArrayType();
			}

			return deserializeOnlyValue ?
				DeserializeProperty(ref reader, propertyName, propertyType, options) :
				ReadAndDeserializeProperty(ref reader, propertyName, propertyType, options);
		}
		#endregion
		#endregion

		#region .DeserializeObjectValue

		/// <summary>
		/// Прочитать значение свойства объекта <see cref="JsonElement"/>, конвертируемое из <see cref="PropertyType"/>.
		/// </summary>
		/// <param name="value">Свойство объекта JSON.</param>
		/// <param name="type">Тип, который конвертируется в <see cref="Type"/>.</param>
		/// <param name="isArray">Является ли тип массивом?</param>
		/// <returns>JSON-представление в определенный тип значения.</returns>
		public static object DeserializeObjectValue(JsonElement value, PropertyType type, bool isArray)
		{
			if (type != PropertyType.String && type != PropertyType.Int && type != PropertyType.Double && type != PropertyType.Decimal && type != PropertyType.Date && type != PropertyType.Bool)
			{
				throw new NotSupportedException(string.Format(Errors.DeserializationOfPropertyTypeNotSupported, type));
			}

			Type propertyType = type.ToSystemType();
			if (isArray)
			{
				propertyType = propertyType.MakeArrayType();
			}

			// Unlike the reader-based overload, this uses default serializer options, so custom
			// converters are not applied.
			return JsonSerializer.Deserialize(value, propertyType);
		}
		#endregion
		#endregion
	}
}
