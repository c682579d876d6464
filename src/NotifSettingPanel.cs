/*
 * A settings popup with four notification toggles, each backed by its own PlayerPrefs key. Opening
 * the popup loads each toggle from storage. Any toggle change writes all four back. The static
 * getters and setters give the same stored values to code outside the panel.
 */
using UnityEngine;

/// <summary>
/// Settings popup with one toggle per kind of local notification. Each choice is kept in
/// PlayerPrefs (on unless turned off) and read by NotificationManager when it schedules.
/// </summary>
public class NotifSettingPanel : SettingsPopupPanel
{
	private const string IMMUNITY_KEY = "notif_immunity";
	private const string SQUAD_HEAL_KEY = "notif_squad_heal";
	private const string RESOURCE_COLLECT_KEY = "notif_resource_collect";
	private const string BUILDING_COMPLETE_KEY = "notif_building_complete";

	public UIToggle immunityToggle;
	public UIToggle squadHealToggle;
	public UIToggle resourceCollectToggle;
	public UIToggle buildingCompleteToggle;

	protected override void Start()
	{
		base.Start();
		if (immunityToggle)
		{
			// All four toggles share one handler, which rewrites every setting rather than only
			// the one that changed.
			EventDelegate.Add(immunityToggle.onChange, OnToggleChanged);
		}
		if (squadHealToggle)
		{
			EventDelegate.Add(squadHealToggle.onChange, OnToggleChanged);
		}
		if (resourceCollectToggle)
		{
			EventDelegate.Add(resourceCollectToggle.onChange, OnToggleChanged);
		}
		if (buildingCompleteToggle)
		{
			EventDelegate.Add(buildingCompleteToggle.onChange, OnToggleChanged);
		}
	}

	public override void OpenPanel()
	{
		base.OpenPanel();
		if (immunityToggle)
		{
			// Loaded on each open, so changes made through the static setters elsewhere show up
			// here.
			immunityToggle.value = GetImmunityNotif();
		}
		if (squadHealToggle)
		{
			squadHealToggle.value = GetSquadHealNotif();
		}
		if (resourceCollectToggle)
		{
			resourceCollectToggle.value = GetResourceCollectNotif();
		}
		if (buildingCompleteToggle)
		{
			buildingCompleteToggle.value = GetBuildingCompleteNotif();
		}
	}

	private void OnToggleChanged()
	{
		if (immunityToggle)
		{
			SetImmunityNotif(immunityToggle.value);
		}
		if (squadHealToggle)
		{
			SetSquadHealNotif(squadHealToggle.value);
		}
		if (resourceCollectToggle)
		{
			SetResourceCollectNotif(resourceCollectToggle.value);
		}
		if (buildingCompleteToggle)
		{
			SetBuildingCompleteNotif(buildingCompleteToggle.value);
		}
	}

	public static void SetImmunityNotif(bool on)
	{
		Set(IMMUNITY_KEY, on);
	}

	public static bool GetImmunityNotif()
	{
		return Get(IMMUNITY_KEY);
	}

	public static void SetSquadHealNotif(bool on)
	{
		Set(SQUAD_HEAL_KEY, on);
	}

	public static bool GetSquadHealNotif()
	{
		return Get(SQUAD_HEAL_KEY);
	}

	public static void SetResourceCollectNotif(bool on)
	{
		Set(RESOURCE_COLLECT_KEY, on);
	}

	public static bool GetResourceCollectNotif()
	{
		return Get(RESOURCE_COLLECT_KEY);
	}

	public static void SetBuildingCompleteNotif(bool on)
	{
		Set(BUILDING_COMPLETE_KEY, on);
	}

	public static bool GetBuildingCompleteNotif()
	{
		return Get(BUILDING_COMPLETE_KEY);
	}

	private static void Set(string key, bool on)
	{
		PlayerPrefs.SetInt(key, on ? 1 : 0);
		// Saved on every write, so a choice survives even if the game closes right after.
		PlayerPrefs.Save();
	}

	private static bool Get(string key)
	{
		// A missing key reads as on through the default of 1, and any stored value other than 1
		// reads as off.
		return PlayerPrefs.GetInt(key, 1) == 1;
	}
}
