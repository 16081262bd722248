/*
 * Records one formatter call on a field: the part's key and its argument text. FieldFormatter sets
 * that text as a JSON-quoted literal, or null for defaults. Equality and hashing use both key and
 * text. With a null left operand, == is true only when the right operand is null too.
 */
using System;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;

public class FormatterFieldModifier : IFieldModifier, IEquatable<IFieldModifier>, ICloneable {
	private readonly string _propertyData;

	public string Key {
		get;
		private set;
	}

	public object Args =>
		_propertyData;

	public FormatterFieldModifier(string key, string? propertyData) {
		Key = key ?? throw new ArgumentNullException(nameof(key));
		_propertyData = propertyData;
	}

	public object Clone() =>
		new FormatterFieldModifier(Key, _propertyData);

	public bool Equals(IFieldModifier other) =>
		ReferenceEquals(this, other)
		|| (other is FormatterFieldModifier ffm && ffm.Key == Key && ffm._propertyData == _propertyData);

	public override bool Equals(object obj) =>
		obj is IFieldModifier ff
		&& Equals(ff);

	public override int GetHashCode() =>
		Key.GetHashCode()
		^ (_propertyData ?? string.Empty).GetHashCode();

	public static bool operator ==(FormatterFieldModifier x, object y) =>
		x is not null
			? x.Equals(y)
			: y == null;

	public static bool operator !=(FormatterFieldModifier x, object y) =>
		!(x == y);
}
