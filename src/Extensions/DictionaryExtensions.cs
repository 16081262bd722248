using System.Collections.Generic;

namespace Briraria.Platform.PrintService.Extensions;

/// <summary>
/// Методы расширения для <see cref="IDictionary{TKey,TValue}"/>
/// </summary>
public static class DictionaryExtensions
{
	/// <summary>
	/// Получает значение из словаря как указанный тип или null если значение не найдено или не удалось привести к заданному типу.
	/// </summary>
	public static bool TryGetValueOfT<TAs>(this IDictionary<string, object> dictionary, string key, out TAs? value) where TAs : class
	{
		return dictionary.TryGetValueOfT<string, object, TAs>(key, out value);
	}
	
	/// <summary>
	/// Получает значение из словаря как указанный тип или null если значение не найдено или не удалось привести к заданному типу.
	/// </summary>
	public static bool TryGetValueOfT<TKey, TValue, TAs>(this IDictionary<TKey, TValue> dictionary, TKey key, out TAs? value) where TAs : class
	{
		// Returns true only when the key exists and its value is a non-null TAs. A null
		// dictionary, a missing key, a null value or a value of another type all give false with
		// value null.
		value = default;
		if (dictionary is null)
		{
			return false;
		}

		if (dictionary.TryGetValue(key, out TValue? originValue))
		{
			value = originValue as TAs;
			return value is not null;
		}

		return false;
	}
}
