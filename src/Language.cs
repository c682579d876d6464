using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts by sheet and key, loaded per language from Resources "Languages/&lt;code&gt;"
/// (a JSON object of sheet: {key: text}). A key missing in the current language falls back to
/// English, then to the key itself.
/// </summary>
public static class Language
{
	/// <summary>
	/// Sheet names of the text tables.
	/// </summary>
	public static class Sections
	{
		public const string Text = "Text";
		public const string Buildings = "Buildings";
		public const string Units = "Units";
	}

	private const string DEFAULT_SHEET = Sections.Text;
	private const string LANGUAGE_FOLDER = "Languages/";

	public static Action onLanguageChanged;

	/// <summary>
	/// The game parameters, set once the player's data has arrived.
	/// </summary>
	public static JALROTIA_JSONObject _miscData;

	private static LanguageCode s_Current = LanguageCode.NONE;
	private static bool s_Loaded = false;
	private static Dictionary<string, Dictionary<string, string>> s_Texts = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
	private static Dictionary<string, Dictionary<string, string>> s_English;

	public static bool IsLoaded()
	{
		return s_Loaded;
	}

	public static LanguageCode CurrentLanguage()
	{
		return s_Current == LanguageCode.NONE ? LanguageCode.ENGLISH : s_Current;
	}

	/// <summary>
	/// Two-letter code of the current language, e.g. "EN".
	/// </summary>
	public static string CurrentLanguageString()
	{
		return LocalizationSettings.GetLanguageString(CurrentLanguage());
	}

	public static LanguageCode LanguageNameToCode(SystemLanguage language)
	{
		LanguageCode code = LanguageCode.NONE;
		ToolKit.TryParseEnum(ref code, language.ToString().ToUpperInvariant());
		return code;
	}

	/// <summary>
	/// Loads the texts of a language; NONE loads English. Listeners hear of the change.
	/// </summary>
	public static void LoadLanguageData(LanguageCode language)
	{
		if (language == LanguageCode.NONE)
			language = LanguageCode.ENGLISH;

		s_Texts = ReadTexts(language);
		s_Current = language;
		s_Loaded = true;
		Debug.Log("Language: loaded " + language + " (" + s_Texts.Count + " sheets)");

		if (onLanguageChanged != null)
			onLanguageChanged();
	}

	/// <summary>
	/// Switches to the language of a two-letter code ("EN") and stores it as the player's choice.
	/// An unknown code changes nothing.
	/// </summary>
	public static void ApplyLanguage(string twoLetterCode)
	{
		LanguageCode language = LocalizationSettings.GetLanguageEnum(twoLetterCode);
		if (language == LanguageCode.NONE)
		{
			Debug.LogWarning("Language: unknown language " + twoLetterCode);
			return;
		}

		LocalizationSettings.SaveSelectedLanguage(language);
		if (language != s_Current || !s_Loaded)
			LoadLanguageData(language);
	}

	public static string Get(string key, string sheet = DEFAULT_SHEET)
	{
		if (string.IsNullOrEmpty(key))
			return string.Empty;

		string text;
		if (TryGet(s_Texts, key, sheet, out text))
			return text;
		if (TryGet(GetEnglish(), key, sheet, out text))
			return text;
		return key;
	}

	/// <summary>
	/// The English text whatever language is shown, for analytics.
	/// </summary>
	public static string GetEnglishString(string key, string sheet = DEFAULT_SHEET)
	{
		string text;
		if (TryGet(GetEnglish(), key, sheet, out text))
			return text;
		return key;
	}

	public static bool HasKey(string key, string sheet = DEFAULT_SHEET)
	{
		string text;
		return TryGet(s_Texts, key, sheet, out text) || TryGet(GetEnglish(), key, sheet, out text);
	}

	private static bool TryGet(Dictionary<string, Dictionary<string, string>> texts, string key, string sheet, out string text)
	{
		text = null;
		Dictionary<string, string> table;
		if (texts == null || key == null || !texts.TryGetValue(sheet ?? DEFAULT_SHEET, out table))
			return false;
		return table.TryGetValue(key, out text) && text != null;
	}

	private static Dictionary<string, Dictionary<string, string>> GetEnglish()
	{
		if (s_Current == LanguageCode.ENGLISH && s_Loaded)
			return s_Texts;
		if (s_English == null)
			s_English = ReadTexts(LanguageCode.ENGLISH);
		return s_English;
	}

	/// <summary>
	/// Reads the language file into sheet -> key -> text; a missing file gives no texts.
	/// </summary>
	internal static Dictionary<string, Dictionary<string, string>> ReadTexts(LanguageCode language)
	{
		TextAsset asset = Resources.Load(LANGUAGE_FOLDER + LocalizationSettings.GetLanguageString(language)) as TextAsset;
		return ParseTexts(asset != null ? asset.text : null);
	}

	internal static Dictionary<string, Dictionary<string, string>> ParseTexts(string json)
	{
		Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
		if (string.IsNullOrEmpty(json))
			return result;

		JALROTIA_JSONObject root = new JALROTIA_JSONObject(json);
		if (root == null || !root.IsObject || root.list == null)
			return result;

		for (int s = 0; s < root.list.Count && s < root.keys.Count; s++)
		{
			JALROTIA_JSONObject sheet = root.list[s];
			if (sheet == null || !sheet.IsObject || sheet.list == null)
				continue;

			Dictionary<string, string> table = new Dictionary<string, string>(StringComparer.Ordinal);
			for (int k = 0; k < sheet.list.Count && k < sheet.keys.Count; k++)
			{
				if (sheet.list[k] != null && sheet.list[k].IsString)
					table[sheet.keys[k]] = sheet.list[k].str;
			}
			result[root.keys[s]] = table;
		}
		return result;
	}
}
