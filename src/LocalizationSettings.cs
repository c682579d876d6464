using UnityEngine;

/// <summary>
/// The player's language choice and the two-letter codes of the languages.
/// </summary>
public static class LocalizationSettings
{
	private const string LANGUAGE_KEY = "language";

	/// <summary>
	/// Two-letter ISO code of each language, upper case, as the server stores it.
	/// </summary>
	private static readonly string[,] s_Codes = new string[,]
	{
		{ "ENGLISH", "EN" }
	};

	/// <summary>
	/// True once a language has been chosen and stored.
	/// </summary>
	public static bool IsLanguageSelected()
	{
		return PlayerPrefs.HasKey(LANGUAGE_KEY);
	}

	internal static void SaveSelectedLanguage(LanguageCode code)
	{
		PlayerPrefs.SetString(LANGUAGE_KEY, code.ToString());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// The language of a two-letter code in any case ("en", "EN"); NONE for an unknown one.
	/// </summary>
	public static LanguageCode GetLanguageEnum(string twoLetterCode)
	{
		if (string.IsNullOrEmpty(twoLetterCode))
			return LanguageCode.NONE;

		string code = twoLetterCode.Trim().ToUpperInvariant();
		for (int i = 0; i < s_Codes.GetLength(0); i++)
		{
			if (s_Codes[i, 1] == code)
			{
				LanguageCode result = LanguageCode.NONE;
				ToolKit.TryParseEnum(ref result, s_Codes[i, 0]);
				return result;
			}
		}
		return LanguageCode.NONE;
	}

	/// <summary>
	/// The two-letter code of a language; empty for NONE.
	/// </summary>
	public static string GetLanguageString(LanguageCode language)
	{
		string name = language.ToString();
		for (int i = 0; i < s_Codes.GetLength(0); i++)
		{
			if (s_Codes[i, 0] == name)
				return s_Codes[i, 1];
		}
		return string.Empty;
	}
}
