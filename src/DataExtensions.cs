using System.Globalization;

/// <summary>
/// Conversions for data keys, which arrive as text: "12".ToInt() gives 12.
/// </summary>
public static class DataExtensions
{
	/// <summary>
	/// Throws FormatException when the text is not a whole number.
	/// </summary>
	public static int ToInt(this string value)
	{
		return int.Parse(value, CultureInfo.InvariantCulture);
	}
}
