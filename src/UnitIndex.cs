/*
 * Wraps one int as a unit index that equality, hashing and ordering all compare by that int, so a
 * SortedDictionary orders units by index. Two converters let Json.NET read it both as a value,
 * from a JSON number or numeric string, and as a dictionary key from text such as "42", which is
 * how InitResponse fills its card dictionary. The Obsolete members raise warnings wherever code
 * reaches for the raw number.
 */
using Newtonsoft.Json;

[JsonConverter(typeof(UnitIndexConverter))]
[System.ComponentModel.TypeConverter(typeof(UnitIndexKeyConverter))]
public struct UnitIndex : System.IEquatable<UnitIndex>, System.IComparable<UnitIndex>
{
	/// <summary>
	/// Json.NET reads dictionary keys through this, since JSON keys are text: "42" is index 42.
	/// </summary>
	private class UnitIndexKeyConverter : System.ComponentModel.TypeConverter
	{
		public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			string text = value as string;
			return text != null ? new UnitIndex(int.Parse(text, System.Globalization.CultureInfo.InvariantCulture)) : base.ConvertFrom(context, culture, value);
		}
	}

	private class UnitIndexConverter : JsonConverter
	{
		public override bool CanConvert(System.Type objectType)
		{
			return objectType == typeof(UnitIndexConverter);
		}

		public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
		{
			int index;
			if (reader.TokenType == JsonToken.String || reader.TokenType == JsonToken.Integer)
			{
				// A string token also goes through int deserialization, so "42" and 42 both give
				// index 42; a non-numeric string makes that call throw.
				index = serializer.Deserialize<int>(reader);
			}
			else
			{
				// Any other token, such as null or an object, is rejected.
				throw new JsonSerializationException($"Cannot cast {reader.TokenType} to UnitIndex");
			}
			return new UnitIndex(index);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			UnitIndex unitIndex = (UnitIndex)value;
			// Writes the plain int, so a round trip keeps the same number.
			writer.WriteValue(unitIndex._index);
		}

		public override bool CanRead => true;

		public override bool CanWrite => true;
	}

	private readonly int _index;

	[System.Obsolete("Don't treat UnitIndex as a plain integer")]
	public int RawValue => _index;

	/// <summary>
	/// Private, so outside code gets values only from deserialization or FromRaw;
	/// default(UnitIndex) still wraps 0.
	/// </summary>
	private UnitIndex(int index)
	{
		_index = index;
	}

	[System.Obsolete("Do not construct a UnitIndex manually, they should always be sent by the server")]
	public static UnitIndex FromRaw(int index)
	{
		return new UnitIndex(index);
	}

	public override string ToString()
	{
		return _index.ToString();
	}

	public override int GetHashCode()
	{
		return _index.GetHashCode();
	}

	public override bool Equals(object other)
	{
		if (other is UnitIndex)
		{
			return Equals((UnitIndex)other);
		}
		return false;
	}

	public bool Equals(UnitIndex other)
	{
		return _index == other._index;
	}

	public int CompareTo(UnitIndex other)
	{
		return _index.CompareTo(other._index);
	}

	public static bool operator ==(UnitIndex left, UnitIndex right)
	{
		return left.Equals(right);
	}

	public static bool operator !=(UnitIndex left, UnitIndex right)
	{
		return !left.Equals(right);
	}
}
