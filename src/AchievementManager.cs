using UnityEngine;

/// <summary>
/// Counts what achievements follow across sessions: wins, destroyed headquarters and walls, the
/// medals, titanium and plasma gained, and squads repaired or upgraded. Each count is kept in
/// PlayerPrefs.
/// </summary>
public class AchievementManager : DeltaDNA.Singleton<AchievementManager>
{
	public int PVPWins
	{
		get { return Get("PVPWins"); }
		set { Set("PVPWins", value); }
	}

	public int DestroyHQa
	{
		get { return Get("DestroyHQa"); }
		set { Set("DestroyHQa", value); }
	}

	public int DestroyWalls
	{
		get { return Get("DestroyWalls"); }
		set { Set("DestroyWalls", value); }
	}

	public int GainMedal
	{
		get { return Get("GainMedal"); }
		set { Set("GainMedal", value); }
	}

	public int GainTitanium
	{
		get { return Get("GainTitanium"); }
		set { Set("GainTitanium", value); }
	}

	public int GainPlasma
	{
		get { return Get("GainPlasma"); }
		set { Set("GainPlasma", value); }
	}

	public int RepairSquads
	{
		get { return Get("RepairSquads"); }
		set { Set("RepairSquads", value); }
	}

	public int UpgradeSquads
	{
		get { return Get("UpgradeSquads"); }
		set { Set("UpgradeSquads", value); }
	}

	private static int Get(string key)
	{
		return PlayerPrefs.GetInt("Achievement_" + key, 0);
	}

	private static void Set(string key, int value)
	{
		PlayerPrefs.SetInt("Achievement_" + key, value);
		PlayerPrefs.Save();
	}
}
