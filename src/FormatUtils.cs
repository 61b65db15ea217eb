using System.Globalization;

/// <summary>
/// Display formats that do not depend on the device's culture.
/// </summary>
public static class FormatUtils
{
	/// <summary>
	/// 1 gives "January", 12 "December".
	/// </summary>
	public static string MonthName(int month)
	{
		return CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month);
	}
}
