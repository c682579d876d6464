using System;
using System.Collections.Generic;

/// <summary>
/// Compares strings with their runs of digits taken as numbers, so "UNIT10" sorts after "UNIT9".
/// Creating one makes it the active instance, which keeps the split strings of one sort; disposing
/// it hands back to the shared one.
/// </summary>
public class NaturalComparer : IComparer<string>, IDisposable
{
	private static readonly NaturalComparer s_Shared = new NaturalComparer(false);

	public static NaturalComparer instance = s_Shared;

	private readonly Dictionary<string, string[]> _parts = new Dictionary<string, string[]>();

	public NaturalComparer() : this(true)
	{
	}

	private NaturalComparer(bool activate)
	{
		if (activate)
		{
			instance = this;
		}
	}

	public void Dispose()
	{
		_parts.Clear();
		if (instance == this)
		{
			instance = s_Shared;
		}
	}

	public int Compare(string x, string y)
	{
		if (x == y)
		{
			return 0;
		}
		if (x == null)
		{
			return -1;
		}
		if (y == null)
		{
			return 1;
		}
		string[] a = Split(x);
		string[] b = Split(y);
		for (int i = 0; i < a.Length && i < b.Length; i++)
		{
			int result = ComparePart(a[i], b[i]);
			if (result != 0)
			{
				return result;
			}
		}
		return a.Length.CompareTo(b.Length);
	}

	private static int ComparePart(string a, string b)
	{
		bool aDigits = char.IsDigit(a[0]);
		bool bDigits = char.IsDigit(b[0]);
		if (aDigits && bDigits)
		{
			string aTrim = a.TrimStart('0');
			string bTrim = b.TrimStart('0');
			if (aTrim.Length != bTrim.Length)
			{
				return aTrim.Length.CompareTo(bTrim.Length);
			}
			int result = string.CompareOrdinal(aTrim, bTrim);
			return result != 0 ? result : a.Length.CompareTo(b.Length);
		}
		return string.CompareOrdinal(a, b);
	}

	/// <summary>
	/// Runs of digits and runs of anything else, in order.
	/// </summary>
	private string[] Split(string text)
	{
		string[] parts;
		if (_parts.TryGetValue(text, out parts))
		{
			return parts;
		}
		List<string> list = new List<string>();
		int start = 0;
		for (int i = 1; i <= text.Length; i++)
		{
			if (i == text.Length || char.IsDigit(text[i]) != char.IsDigit(text[start]))
			{
				list.Add(text.Substring(start, i - start));
				start = i;
			}
		}
		parts = list.ToArray();
		if (this != s_Shared)
		{
			_parts[text] = parts;
		}
		return parts;
	}
}
