using System;
using System.Text;

/// <summary>
/// String checks and allocation-free number appending.
/// </summary>
public static class StringExtensions
{
	/// <summary>
	/// True for non-empty text that decodes as base64 (length a multiple of 4, base64 alphabet,
	/// at most two '=' at the end).
	/// </summary>
	public static bool IsBase64String(this string s)
	{
		if (string.IsNullOrEmpty(s))
			return false;

		s = s.Trim();
		if (s.Length == 0 || s.Length % 4 != 0)
			return false;

		Span<byte> buffer = new byte[s.Length];
		int written;
		return Convert.TryFromBase64String(s, buffer, out written);
	}

	/// <summary>
	/// True for non-empty text made only of decimal digits.
	/// </summary>
	public static bool IsNumber(this string s)
	{
		if (string.IsNullOrEmpty(s))
			return false;

		for (int i = 0; i < s.Length; i++)
		{
			if (s[i] < '0' || s[i] > '9')
				return false;
		}
		return true;
	}

	/// <summary>
	/// Appends the digits of value without building a string; with allowColours a negative
	/// value is wrapped in NGUI's red colour tag.
	/// </summary>
	public static StringBuilder AppendNumber(this StringBuilder sb, int value, bool allowColours = true)
	{
		bool negative = value < 0;
		if (negative && allowColours)
			sb.Append("[ff0000]");
		if (negative)
			sb.Append('-');

		long abs = Math.Abs((long)value);
		int start = sb.Length;
		do
		{
			sb.Insert(start, (char)('0' + (int)(abs % 10)));
			abs /= 10;
		}
		while (abs > 0);

		if (negative && allowColours)
			sb.Append("[-]");
		return sb;
	}
}
