using System;
using System.Collections.Generic;

/// <summary>
/// The app_parameters and game_parameters the server sends on /auth: named values read as
/// JSON values (.b, .n, .f, .str). Either set may come as an object of name: value or as a list
/// of {"key", "value"} entries. SaveLocally keeps them for the next start.
/// </summary>
public static class LocalGame
{
	private const string APP_PARAMETERS_KEY = "app_parameters";
	private const string GAME_PARAMETERS_KEY = "game_parameters";

	private static Dictionary<string, JALROTIA_JSONObject> s_AppParameters;
	private static Dictionary<string, JALROTIA_JSONObject> s_GameParameters;
	private static JALROTIA_JSONObject s_GameParametersJson;
	private static JALROTIA_JSONObject s_AppParametersJson;

	/// <summary>
	/// The game parameters as one JSON object of name: value.
	/// </summary>
	public static JALROTIA_JSONObject GameParameters
	{
		get
		{
			LoadSavedIfUnset();
			return s_GameParametersJson;
		}
	}

	public static void SetAppParameters(JALROTIA_JSONObject parameters)
	{
		s_AppParameters = Parse(parameters);
		s_AppParametersJson = ToObject(s_AppParameters);
	}

	/// <summary>
	/// Replaces the game parameters, then calls onSet when given.
	/// </summary>
	public static void SetGameParameters(JALROTIA_JSONObject parameters, Action onSet)
	{
		s_GameParameters = Parse(parameters);
		s_GameParametersJson = ToObject(s_GameParameters);
		if (onSet != null)
			onSet();
	}

	public static bool HasAppParameter(string name)
	{
		LoadSavedIfUnset();
		return name != null && s_AppParameters != null && s_AppParameters.ContainsKey(name);
	}

	/// <summary>
	/// The value, or an empty (null) JSON value when the parameter is not set.
	/// </summary>
	public static JALROTIA_JSONObject GetAppParameterValue(string name)
	{
		JALROTIA_JSONObject value;
		if (HasAppParameter(name) && s_AppParameters.TryGetValue(name, out value) && value != null)
			return value;
		return new JALROTIA_JSONObject();
	}

	public static bool HasGameParameter(string name)
	{
		LoadSavedIfUnset();
		return name != null && s_GameParameters != null && s_GameParameters.ContainsKey(name);
	}

	public static JALROTIA_JSONObject GetGameParameterValue(string name)
	{
		JALROTIA_JSONObject value;
		if (HasGameParameter(name) && s_GameParameters.TryGetValue(name, out value) && value != null)
			return value;
		return new JALROTIA_JSONObject();
	}

	/// <summary>
	/// Stores both sets in LocalDB; they are read back when nothing has been set yet.
	/// </summary>
	public static void SaveLocally()
	{
		if (s_AppParametersJson != null)
			LocalDB.SaveString(APP_PARAMETERS_KEY, s_AppParametersJson.Print(false));
		if (s_GameParametersJson != null)
			LocalDB.SaveString(GAME_PARAMETERS_KEY, s_GameParametersJson.Print(false));
	}

	private static void LoadSavedIfUnset()
	{
		if (s_AppParameters == null && LocalDB.HasKey(APP_PARAMETERS_KEY))
			SetAppParameters(new JALROTIA_JSONObject(LocalDB.GetString(APP_PARAMETERS_KEY)));
		if (s_GameParameters == null && LocalDB.HasKey(GAME_PARAMETERS_KEY))
			SetGameParameters(new JALROTIA_JSONObject(LocalDB.GetString(GAME_PARAMETERS_KEY)), null);
	}

	private static Dictionary<string, JALROTIA_JSONObject> Parse(JALROTIA_JSONObject parameters)
	{
		Dictionary<string, JALROTIA_JSONObject> result = new Dictionary<string, JALROTIA_JSONObject>(StringComparer.Ordinal);
		if (parameters == null || parameters.list == null)
			return result;

		if (parameters.IsObject)
		{
			for (int i = 0; i < parameters.list.Count && i < parameters.keys.Count; i++)
				result[parameters.keys[i]] = parameters.list[i];
		}
		else if (parameters.IsArray)
		{
			for (int i = 0; i < parameters.list.Count; i++)
			{
				JALROTIA_JSONObject entry = parameters.list[i];
				if (entry == null || !entry.HasField("key") || !entry["key"].IsString)
					continue;
				result[entry["key"].str] = entry.HasField("value") ? entry["value"] : new JALROTIA_JSONObject();
			}
		}
		return result;
	}

	private static JALROTIA_JSONObject ToObject(Dictionary<string, JALROTIA_JSONObject> parameters)
	{
		JALROTIA_JSONObject obj = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		foreach (KeyValuePair<string, JALROTIA_JSONObject> kvp in parameters)
			obj.AddField(kvp.Key, kvp.Value);
		return obj;
	}
}
