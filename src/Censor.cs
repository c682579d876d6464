using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Finds and masks listed words in player text. Words match whole and case-insensitively, so
/// "Class" is not caught by "ass"; a listed phrase may hold spaces.
/// </summary>
public class Censor
{
	private readonly List<string> m_Words = new List<string>();
	private readonly Regex m_Pattern;

	/// <summary>
	/// wordsJson is a JSON array of strings.
	/// </summary>
	public Censor(string wordsJson)
	{
		if (!string.IsNullOrEmpty(wordsJson))
		{
			JALROTIA_JSONObject words = new JALROTIA_JSONObject(wordsJson);
			if (words != null && words.list != null)
			{
				for (int i = 0; i < words.list.Count; i++)
				{
					JALROTIA_JSONObject word = words.list[i];
					if (word != null && word.IsString && !string.IsNullOrEmpty(word.str.Trim()))
						m_Words.Add(word.str.Trim());
				}
			}
		}

		if (m_Words.Count > 0)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(@"(?<![\p{L}\p{N}])(?:");
			// Longest first, so a phrase wins over a word inside it.
			m_Words.Sort((a, b) => b.Length.CompareTo(a.Length));
			for (int i = 0; i < m_Words.Count; i++)
			{
				if (i > 0)
					sb.Append('|');
				sb.Append(Regex.Escape(m_Words[i]).Replace(@"\ ", @"\s+"));
			}
			sb.Append(@")(?![\p{L}\p{N}])");
			m_Pattern = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}
	}

	public bool HasBadWords(ref string text)
	{
		if (m_Pattern == null || string.IsNullOrEmpty(text))
			return false;
		return m_Pattern.IsMatch(text);
	}

	/// <summary>
	/// Replaces each letter of a listed word with '*', writes the result back and returns it.
	/// </summary>
	public string CensorText(ref string text)
	{
		if (m_Pattern == null || string.IsNullOrEmpty(text))
			return text;

		text = m_Pattern.Replace(text, m => Mask(m.Value));
		return text;
	}

	private static string Mask(string word)
	{
		char[] chars = word.ToCharArray();
		for (int i = 0; i < chars.Length; i++)
		{
			if (!char.IsWhiteSpace(chars[i]))
				chars[i] = '*';
		}
		return new string(chars);
	}
}
