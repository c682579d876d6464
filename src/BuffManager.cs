using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps the static buff data and the active buffs of the player and of the enemy being looked at,
/// and answers how much each buff or yield type adds.
/// </summary>
public class BuffManager : SimpleSingleton<BuffManager>
{
	/// <summary>
	/// Fired with the buff, whether it is now on, and whether it belongs to the enemy.
	/// </summary>
	public static Action<BuffID, bool, bool> OnRefresh;
	/// <summary>
	/// Fired when the enemy's buff indicators need redrawing.
	/// </summary>
	public static Action OnIndicatorUpdate;

	/// <summary>
	/// Sprite names indexed by buffYieldType, for the shop icons and their small versions.
	/// </summary>
	public string[] _buffIcons = new string[0];
	public string[] _buffIconsSmall = new string[0];

	internal List<StaticBuff> _buffStats = new List<StaticBuff>();
	internal bool _dataLoaded;

	private ActiveBuffContainer _playerBuffs = new ActiveBuffContainer();
	private ActiveBuffContainer _enemyBuffs = new ActiveBuffContainer();
	private Dictionary<string, CountryBuffs> _countryBuffs = new Dictionary<string, CountryBuffs>();
	private CountryBuffs _noCountryBuff = new CountryBuffs();
	private int _playerRequestID = -1;
	private int _enemyRequestID = -1;

	private IEnumerator Start()
	{
		// Buff data comes with the dataset; the player's buffs need the player id.
		while (GameManager.Instance == null || string.IsNullOrEmpty(GameManager.Instance.PlayerId))
		{
			yield return null;
		}
		if (LoadConfigDataRequest.dataLoaded)
		{
			OnConfigDataLoaded();
		}
		else
		{
			LoadConfigDataRequest.OnDataLoaded += OnConfigDataLoaded;
			NetworkManager.Instance.Request(new LoadConfigDataRequest("/dataset", false, 1000));
		}
	}

	private void OnDestroy()
	{
		LoadConfigDataRequest.OnDataLoaded -= OnConfigDataLoaded;
	}

	private void OnConfigDataLoaded()
	{
		LoadConfigDataRequest.OnDataLoaded -= OnConfigDataLoaded;
		LoadConfigDataRequest.GetDatasetValue("country_buffs", OnCountryBuffsReceived);
		LoadConfigDataRequest.GetDatasetValue("buffs", OnBuffsReceived);
	}

	private void OnBuffsReceived(string data)
	{
		LoadBuffsFromJSON(new JALROTIA_JSONObject(data, -2, false, false));
		if (_dataLoaded && GameManager.Instance != null)
		{
			_playerBuffs.GetActiveBuffs(GameManager.Instance.PlayerId, ref _playerRequestID);
		}
	}

	private void OnCountryBuffsReceived(string data)
	{
		LoadCountryBuffsFromJSON(new JALROTIA_JSONObject(data, -2, false, false));
	}

	/// <summary>
	/// Reads {"buffs":[{"buffid","category","yield_type","yield","duration","currency","price",
	/// "level","priority","localization"}]}; entries with an unknown buffid are skipped.
	/// </summary>
	internal void LoadBuffsFromJSON(JALROTIA_JSONObject j)
	{
		JALROTIA_JSONObject list = j ? j.GetField("buffs") : null;
		if (!list || list.list == null)
		{
			Debug.LogError("BuffManager: no buff data");
			return;
		}
		_buffStats.Clear();
		for (int i = 0; i < list.list.Count; i++)
		{
			JALROTIA_JSONObject item = list.list[i];
			if (!item)
			{
				continue;
			}
			StaticBuff buff = new StaticBuff();
			buff.Init();
			string text = string.Empty;
			if (!item.GetField(ref text, "buffid") || !ToolKit.TryParseEnum(ref buff.ID, text) || buff.ID == BuffID.NONE)
			{
				continue;
			}
			text = string.Empty;
			if (item.GetField(ref text, "category"))
			{
				ToolKit.TryParseEnum(ref buff.category, text);
			}
			text = string.Empty;
			if (item.GetField(ref text, "yield_type"))
			{
				ToolKit.TryParseEnum(ref buff.yieldType, text);
			}
			text = string.Empty;
			if (item.GetField(ref text, "currency"))
			{
				ToolKit.TryParseEnum(ref buff.currency, text);
			}
			item.GetField(ref buff.yield, "yield");
			item.GetField(ref buff.duration, "duration");
			item.GetField(ref buff.price, "price");
			item.GetField(ref buff.levelRequirement, "level");
			item.GetField(ref buff.priority, "priority");
			if (!item.GetField(ref buff.localization, "localization"))
			{
				buff.localization = buff.ID.ToString();
			}
			_buffStats.Add(buff);
		}
		_dataLoaded = true;
	}

	/// <summary>
	/// Reads {"country_buffs":{"change_price","unlock_level","unlock_with_player_level",
	/// "buffs":{"COUNTRY_BUFF_01":{"upgrade_discount","squad_repair_discount","leader_upgrade_discount"}}}}.
	/// </summary>
	internal void LoadCountryBuffsFromJSON(JALROTIA_JSONObject j)
	{
		JALROTIA_JSONObject data = j ? j.GetField("country_buffs") : null;
		if (!data)
		{
			return;
		}
		data.GetField(ref CountryBuffs.countryChangePrice, "change_price");
		data.GetField(ref CountryBuffs.unlockLVL, "unlock_level");
		data.GetField(ref CountryBuffs.unlockWithPlayerLVL, "unlock_with_player_level");
		_countryBuffs.Clear();
		JALROTIA_JSONObject buffs = data.GetField("buffs");
		if (!buffs || buffs.keys == null)
		{
			return;
		}
		for (int i = 0; i < buffs.keys.Count; i++)
		{
			JALROTIA_JSONObject item = buffs.list[i];
			CountryBuffs countryBuff = new CountryBuffs();
			item.GetField(ref countryBuff.upgrade_discount, "upgrade_discount");
			item.GetField(ref countryBuff.squad_repair_discount, "squad_repair_discount");
			item.GetField(ref countryBuff.leader_upgrade_discount, "leader_upgrade_discount");
			_countryBuffs[buffs.keys[i]] = countryBuff;
		}
	}

	private ActiveBuffContainer GetContainer(bool inPlayer)
	{
		return inPlayer ? _playerBuffs : _enemyBuffs;
	}

	internal ActiveBuffContainer GetPlayerActiveBuffs()
	{
		return _playerBuffs;
	}

	/// <summary>
	/// Fetches the active buffs of the player whose stronghold is being attacked or visited.
	/// </summary>
	internal void LoadEnemyBuffs(string playerId)
	{
		_enemyBuffs = new ActiveBuffContainer();
		_enemyBuffs.GetActiveBuffs(playerId, ref _enemyRequestID);
	}

	internal float GetBuffAmountByID(bool inPlayer, BuffID buffID)
	{
		return GetContainer(inPlayer).GetBuffAmountByID(buffID);
	}

	internal float GetBuffAmountByType(bool inPlayer, buffYieldType type)
	{
		return GetContainer(inPlayer).GetBuffAmountByType(type);
	}

	internal bool GetBuffStatusByID(bool inPlayer, BuffID buffID)
	{
		return GetContainer(inPlayer).GetBuffStatusByID(buffID);
	}

	internal ActiveBuff GetActiveBuffByID(bool inPlayer, BuffID buffID)
	{
		return GetContainer(inPlayer).GetActiveBuffByID(buffID);
	}

	internal bool IsIndicatorVisible(BuffCategory category)
	{
		return _enemyBuffs.IsIndicatorVisible(category);
	}

	internal void AddNewBuff(BuffID buffID)
	{
		_playerBuffs.AddNewBuff(buffID);
	}

	/// <summary>
	/// Starts a buff that runs the given hours instead of its own duration.
	/// </summary>
	internal void AddNewBuff(BuffID buffID, int duration)
	{
		_playerBuffs.AddNewBuff(buffID, duration);
	}

	/// <summary>
	/// Copies the static data of buffID into buff; false when there is none.
	/// </summary>
	internal bool GetBuffStat(BuffID buffID, ref StaticBuff buff)
	{
		for (int i = 0; i < _buffStats.Count; i++)
		{
			if (_buffStats[i].ID == buffID)
			{
				buff = _buffStats[i];
				return true;
			}
		}
		return false;
	}

	internal string GetCategoryLocalization(BuffCategory category)
	{
		return Language.Get(category.ToString(), "Buildings");
	}

	internal void SetBuffShopIcon(buffYieldType type, UISprite sprite, bool setSmallSprite = true)
	{
		if (sprite == null)
		{
			return;
		}
		string[] icons = setSmallSprite ? _buffIconsSmall : _buffIcons;
		int index = (int)type;
		if (icons != null && index < icons.Length && !string.IsNullOrEmpty(icons[index]))
		{
			sprite.spriteName = icons[index];
		}
	}

	/// <summary>
	/// The bonuses of the player's flag; all zero without a country.
	/// </summary>
	internal CountryBuffs GetCurrentCountryBuff()
	{
		string key;
		CountryBuffs buff;
		if (GameManager.Instance != null && CountryBuffPanel.buffTexts.TryGetValue(GameManager.Instance.Country, out key) && _countryBuffs.TryGetValue(key, out buff))
		{
			return buff;
		}
		return _noCountryBuff;
	}

	/// <summary>
	/// Raises the player's new flag; GameManager saves it with the player.
	/// </summary>
	internal void ChangeCountry(COUNTRY country)
	{
		if (GameManager.Instance == null)
		{
			return;
		}
		GameManager.Instance.Country = country;
		GameManager.Instance.SavePlayerData();
	}
}
