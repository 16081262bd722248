using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Requisites.Utils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace Briraria.Platform.PrintService.Serialization
{
	/// <summary>
	/// Конвертер по умолчанию: читает члены объекта, которые пишет <see cref="BaseJsonConverter{TObj}.Write"/>,
	/// а тип значения членов типа <see cref="object"/> определяет по значениям членов <see cref="TypeMemberNames"/>.
	/// </summary>
	public class DefaultJsonConverter<TObj> : BaseJsonConverter<TObj>
		where TObj : class
	{
		/// <summary>
		/// Имена членов, значения которых определяют тип членов типа <see cref="object"/>
		/// (передаются в <see cref="DefineTypeFromMember"/> в этом порядке).
		/// </summary>
		public virtual string[] TypeMemberNames => new[] { "Type", "IsArray" };

		/// <summary>
		/// Определить тип значения члена <paramref name="propName"/> типа <see cref="object"/>.
		/// <para>По умолчанию: <see cref="PropertyType"/> и признак массива (значения членов Type и IsArray).</para>
		/// </summary>
		/// <param name="propName">Имя члена.</param>
		/// <param name="typeMemberValues">Значения членов <see cref="TypeMemberNames"/> в их порядке.</param>
		protected virtual Type DefineTypeFromMember(string propName, params object[] typeMemberValues) =>
			typeMemberValues.Length > 0 && typeMemberValues[0] is PropertyType type
				? GetPropertyType(type, typeMemberValues.Length > 1 && typeMemberValues[1] is true)
				: typeof(object);

		/// <summary>
		/// Тип значения для <see cref="PropertyType"/> (массив его элементов, если <paramref name="isArray"/>).
		/// </summary>
		protected static Type GetPropertyType(PropertyType type, bool isArray)
		{
			// Значения перечислений сравниваются как числа, поэтому читаются как int.
			var propertyType = type == PropertyType.Enum ? typeof(int?) : type.ToSystemType();
			return isArray ? propertyType.MakeArrayType() : propertyType;
		}

		/// <inheritdoc/>
		public override TObj Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		{
			// Как BaseJsonConverter.Read, но без общего состояния EndReached: экземпляр конвертера общий для
			// всех (в том числе вложенных и параллельных) чтений; ApplyReadJsonLogic сам дочитывает конец объекта.
			if (reader.TokenType == JsonTokenType.Null)
			{
				return null;
			}

			if (reader.TokenType != JsonTokenType.StartObject || !reader.Read())
			{
				throw new JsonException(string.Format(Errors.JsonStartNotFoundOrReadEndedUnexpectedly, GetType().Name, typeToConvert.Name));
			}

			return ApplyReadJsonLogic(ref reader, typeToConvert, options);
		}

		/// <inheritdoc/>
		protected override TObj ApplyReadJsonLogic(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		{
			// Те же члены, что пишет Write: открытые свойства и поля без IgnoreDataMember и JsonIgnore.
			var members = typeToConvert.GetProperties().Cast<MemberInfo>()
				.Concat(typeToConvert.GetFields())
				.Where(m => m.GetCustomAttribute<IgnoreDataMemberAttribute>() == null && m.GetCustomAttribute<JsonIgnoreAttribute>() == null)
				.ToArray();

			var values = new Dictionary<string, object>();
			var untyped = new Dictionary<string, JsonElement>();

			// Свойства JSON читаются в любом порядке; имена сравниваются без учета регистра, неизвестные пропускаются.
			while (reader.TokenType != JsonTokenType.EndObject)
			{
				if (reader.TokenType != JsonTokenType.PropertyName)
				{
					throw new JsonException(Errors.JsonTokenTypeUnexpected);
				}

				var propertyName = reader.GetString();
				var member = members.FirstOrDefault(m => string.Equals(m.Name, propertyName, StringComparison.OrdinalIgnoreCase));
				if (member == null)
				{
					reader.Read();
					reader.Skip();
				}
				else
				{
					var memberType = member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;
					if (memberType == typeof(object))
					{
						// Тип значения известен только после чтения членов TypeMemberNames, поэтому значение
						// откладывается.
						reader.Read();
						untyped[member.Name] = JsonElement.ParseValue(ref reader);
					}
					else
					{
						values[member.Name] = DeserializeProperty(ref reader, member.Name, memberType, options, true);
					}
				}

				if (!reader.Read())
				{
					throw new JsonException(string.Format(Errors.JsonEndNotFoundOrReadEndedUnexpectedly, GetType().Name, typeToConvert.Name));
				}
			}

			// Отсутствующий член типа даёт значение по умолчанию своего типа.
			var typeMemberValues = TypeMemberNames.Select(n => values.TryGetValue(n, out var v) ? v
				: typeToConvert.GetProperty(n)?.PropertyType is { IsValueType: true } t ? Activator.CreateInstance(t) : null).ToArray();
			foreach (var (name, element) in untyped)
			{
				values[name] = element.Deserialize(DefineTypeFromMember(name, typeMemberValues), options);
			}

			return CreateObject(typeToConvert, values);
		}

		/// <summary>
		/// Создать объект: конструктором без параметров, иначе конструктором с <see cref="JsonConstructorAttribute"/>
		/// (или единственным открытым), параметры которого сопоставляются с членами по имени; прочие записываемые члены задаются после.
		/// </summary>
		private static TObj CreateObject(Type type, Dictionary<string, object> values)
		{
			var ctors = type.GetConstructors();
			var ctor = ctors.FirstOrDefault(c => c.GetParameters().Length == 0)
				?? ctors.FirstOrDefault(c => c.GetCustomAttribute<JsonConstructorAttribute>() != null)
				?? (ctors.Length == 1 ? ctors[0] : null)
				?? throw new JsonException(Errors.ClassMissingConstructor);

			var used = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
			var args = ctor.GetParameters().Select(prm =>
			{
				var pair = values.FirstOrDefault(v => string.Equals(v.Key, prm.Name, StringComparison.InvariantCultureIgnoreCase));
				if (pair.Key == null)
				{
					return prm.ParameterType.IsValueType ? Activator.CreateInstance(prm.ParameterType) : null;
				}

				used.Add(pair.Key);
				return pair.Value;
			}).ToArray();

			var result = (TObj)ctor.Invoke(args);

			foreach (var (name, value) in values.Where(v => !used.Contains(v.Key)))
			{
				if (type.GetProperty(name) is { CanWrite: true } property)
				{
					property.SetValue(result, value);
				}
				else if (type.GetField(name) is { IsInitOnly: false } field)
				{
					field.SetValue(result, value);
				}
			}

			return result;
		}
	}
}
