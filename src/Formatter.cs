using System.Globalization;

/// <summary>
/// Number formatting for labels.
/// </summary>
public static class Formatter {
	/// <summary>
	/// Thousands separated by commas: 1234567 gives "1,234,567".
	/// </summary>
	public static string commaSep(int n) {
		return n.ToString("#,0", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Zero-padded to at least width digits: padLeft(7, 3) gives "007".
	/// </summary>
	public static string padLeft(int value, int width) {
		if (value < 0) {
			return "-" + (-(long)value).ToString(CultureInfo.InvariantCulture).PadLeft(width, '0');
		}
		return value.ToString(CultureInfo.InvariantCulture).PadLeft(width, '0');
	}
}
