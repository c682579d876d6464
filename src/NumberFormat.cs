using System.Globalization;

/// <summary>
/// Numbers as the UI shows them: whole, with a separator between thousands (12,345). Usable as
/// NumberFormat.ToThousandFormat(n) or n.ToThousandFormat().
/// </summary>
public static class NumberFormat
{
	public static string ToThousandFormat(this int value)
	{
		return ToThousandFormat((long)value);
	}

	public static string ToThousandFormat(this long value)
	{
		return value.ToString("N0", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Fractions are dropped, e.g. 1234.9 shows 1,234.
	/// </summary>
	public static string ToThousandFormat(this double value)
	{
		return ToThousandFormat((long)System.Math.Floor(value));
	}
}
