using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Localization;

namespace Briraria.Platform.PrintService.Extensions;

/// <summary>
/// Методы расширения для <see cref="IEnumerable{T}"/>
/// </summary>
public static class EnumerableExtensions
{
	/// <summary>
	/// Перечисление содержит элементы?
	/// </summary>
	public static bool NullableAny<T>(this IEnumerable<T>? items)
	{
		return items is not null && items.Any();
	}

	/// <summary>
	/// Перечисление содержит элементы, для которых истинно выражение?
	/// </summary>
	public static bool NullableAny<T>(this IEnumerable<T>? items, Func<T, bool> predicate)
	{
		return items is not null && items.Any(predicate);
	}
	
	/// <summary>
	/// Определяет хэш-код для коллекции из значений переданного перечисления типа <see cref="T"/>.
	/// </summary>
	public static int GetValueHashCode<T>(this IEnumerable<T>? enumerable)
	{
		if (!enumerable.NullableAny())
		{
			return 0;
		}

		var hash = 0;
		foreach (var item in enumerable)
		{
			// XOR ignores order, so the same items in any order give the same hash. Pairs of equal
			// items cancel each other, and an empty or null sequence gives 0. A null item throws.
			hash ^= item!.GetHashCode();
		}

		return hash;
	}

	/// <summary>
	/// Создаёт клон перечисления. Компилятор выберет, какой клон сделать в зависимости от типа элементов: поверхностный или глубокий.
	/// </summary>
	public static IEnumerable<T>? MixedClone<T>(this IEnumerable<T>? enumerable)
	{
		// A null or empty input returns null, not an empty sequence. The result is lazy, so Clone
		// runs again on every enumeration. Only ICloneable items are copied, and the others are
		// shared.
		return !enumerable.NullableAny() ? null : enumerable.Select(v => v is ICloneable c ? (T)c.Clone() : v);
	}
	
	/// <summary>
	/// Создаёт клон перечисления. Компилятор выберет, какой клон сделать в зависимости от типа элементов: поверхностный или глубокий.
	/// </summary>
	public static Dictionary<TKey, TValue>? MixedClone<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>>? enumerable)
	{
		// Keys that clone into equal values make ToDictionary throw on the duplicate.
		return !enumerable.NullableAny() ? null : enumerable.ToDictionary(kvp => kvp.Key is ICloneable ck ? (TKey)ck.Clone() : kvp.Key, kvp => kvp.Value is ICloneable cv ? (TValue)cv.Clone(): kvp.Value);
	}

	/// <summary>
	/// Получить значение атрибута для тегов BlockTag, ShortTag, RouteStartTag
	/// </summary>
	public static bool TryGetAttributeValue<T>(this IEnumerable<KeyValuePair<string, string>>? attributes, string attributeName, out T? value, Func<string, T> convert)
	{
		return attributes.TryGetAttributeValue<string, T>(attributeName, out value, convert);
	}

	/// <summary>
	/// Получить значение enum атрибута для тегов BlockTag, ShortTag, RouteStartTag
	/// </summary>
	public static bool TryGetEnumAttributeValue<T>(this IEnumerable<KeyValuePair<string, string?>>? attributes, string attributeName, out T? value, bool ignoreCase = false) where T : struct
	{
		// An attribute with a value that does not parse makes Enum.Parse throw instead of
		// returning false. A null value is passed to Parse as well.
		return attributes.TryGetAttributeValue<T?>(attributeName, out value, stringValue =>
		{
			return Enum.Parse<T>(stringValue!, ignoreCase);
		});
	}

	/// <summary>
	/// Обновить значение в словаре. Если значения не было - будет создан список для key, иначе будет добавлено это значение (если значение не было добавлено ранее и <paramref name="isUnique"/> равно true).
	/// </summary>
	public static void UpdateListItem<TItem>(this IDictionary<string, object> dictionary, string key, TItem item, bool isUnique = false)
	{
		if (!dictionary.TryGetValue(key, out var value))
		{
			dictionary[key] = new List<TItem> { item };
			return;
		}

		// A key already holding a different value type is an error, so lists of different item
		// types never share a key.
		if (value is not List<TItem> list)
		{
			throw new InvalidOperationException(string.Format(Errors.InvalidDictionaryValueType, key, typeof(TItem).Name));
		}

		if (!isUnique || !list.Contains(item))
		{
			list.Add(item);
		}
	}

	#region Приватные методы
	
	/// <summary>
	/// Получить значение атрибута для тегов BlockTag, ShortTag, RouteStartTag
	/// </summary>
	private static bool TryGetAttributeValue<TSource, TResult>(this IEnumerable<KeyValuePair<string, TSource>>? attributes, string attributeName, out TResult? value, Func<TSource, TResult> convert)
	{
		if (attributes == null || !attributes.TryGetValue(attributeName, out var sourceValue))
		{
			value = default;
			return false;
		}

		value = convert(sourceValue!);
		return true;
	}

	/// <summary>
	/// Попытаться получить значение по ключу из перечисления атрибутов.
	/// </summary>
	private static bool TryGetValue<T>(this IEnumerable<KeyValuePair<string, T?>>? attributes, string attributeName, out T? value)
	{
		// Keys are compared ordinally and case-sensitively, and the first match wins. A present
		// key with a null value equals the default pair and is reported as missing.
		var attribute = attributes!.FirstOrDefault(p => p.Key == attributeName);
		if (attribute.Equals(default(KeyValuePair<string, T?>)))
		{
			value = default;
			return false;
		}

		value = attribute.Value;
		return true;
	}

	#endregion
}
