using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Client-side progress flags (tutorials, hints, HUD unlocks, age check) kept as key/value text in
/// PlayerPrefs. Lives in the Management scene; Instance is null until it has woken, which the
/// Loader uses to tell a first start from a return to the Loader scene.
/// </summary>
public class GameDataManager : MonoBehaviour
{
	private const string KEY_LIST = "GameDataKeys";
	private const string FIRST_RUN = "FirstRun";
	private const string AGE_CHECK_SHOWN = "AgeCheckShown";
	private const string AGE_GATE = "AgeGate";

	private static GameDataManager s_Instance;

	private Dictionary<string, string> m_Data = new Dictionary<string, string>();

	public static GameDataManager Instance
	{
		get { return s_Instance; }
	}

	void Awake()
	{
		if (s_Instance != null && s_Instance != this)
		{
			Destroy(gameObject);
			return;
		}

		s_Instance = this;
		ToolKit.DontDestroyOnLoad(gameObject);

		LoadData();
		// FirstRun is true only on the very first start of the app.
		SetData(FIRST_RUN, PlayerPrefs.HasKey(FIRST_RUN) ? "false" : "true");
		SaveData();
	}

	void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}

	public void SetData(string key, string value)
	{
		if (string.IsNullOrEmpty(key))
			return;
		m_Data[key] = value;
	}

	public string GetData(string key)
	{
		string value;
		return key != null && m_Data.TryGetValue(key, out value) ? value : null;
	}

	/// <summary>
	/// True only for a stored "true" (any case); missing keys read false.
	/// </summary>
	public bool GetDataBool(string key)
	{
		string value = GetData(key);
		return value != null && value.Trim().ToLowerInvariant() == "true";
	}

	/// <summary>
	/// Writes every key to PlayerPrefs, with the list of keys, so the next start reads them back.
	/// </summary>
	public void SaveData()
	{
		foreach (KeyValuePair<string, string> kvp in m_Data)
			PlayerPrefs.SetString(kvp.Key, kvp.Value ?? string.Empty);
		PlayerPrefs.SetString(KEY_LIST, string.Join("\n", new List<string>(m_Data.Keys).ToArray()));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Drops what is held in memory and reads the stored flags back, as each game start does.
	/// </summary>
	public void ResetData()
	{
		LoadData();
	}

	private void LoadData()
	{
		m_Data.Clear();
		string keys = PlayerPrefs.GetString(KEY_LIST, string.Empty);
		if (string.IsNullOrEmpty(keys))
			return;
		foreach (string key in keys.Split('\n'))
		{
			if (key.Length > 0 && PlayerPrefs.HasKey(key))
				m_Data[key] = PlayerPrefs.GetString(key);
		}
	}

	#region Age check

	/// <summary>
	/// Called when the player has confirmed an age; remembers the answer as the fallback for a
	/// profile without one.
	/// </summary>
	public void AgeCheckShown()
	{
		SetData(AGE_CHECK_SHOWN, "true");
		SetData(AGE_GATE, IsValidAge() ? "true" : "false");
		SaveData();
	}

	public bool HasAgeCheckBeenShown()
	{
		return GetDataBool(AGE_CHECK_SHOWN);
	}

	/// <summary>
	/// The last age answer given on this device, for a profile that has none.
	/// </summary>
	public bool GetAgeGateFallback()
	{
		return GetDataBool(AGE_GATE);
	}

	/// <summary>
	/// Whether the player is old enough for chat, ads and notifications: the loaded profile's
	/// answer, else the one stored on this device.
	/// </summary>
	public bool IsValidAge()
	{
		if (GameManager.PlayerLoaded && GameManager.Instance != null)
			return GameManager.Instance.IsValidAge();
		return GetAgeGateFallback();
	}

	#endregion
}
