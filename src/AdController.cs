/*
 * Holds the game's rewarded-ad settings and requests which ad to show. Init asks the server for
 * each ad zone id, reward amount and show-button flag, and DatabaseValueLoaded writes each reply
 * into the matching static field. ShowAd maps a reward type to one of the loaded zone ids, stores
 * it as the current zone and passes it to GameManager.onWatchAdButtonClicked. Every handler that
 * receives a zone compares it with that stored zone, so the ShowAd call has to come before a
 * matching callback. The nested info classes carry the analytics fields for an ad event.
 */
using System;
using UnityEngine;
using DeltaDNA;

public class AdController
{
	public static float _battleEndPercentBonus = 10f;
	private static bool _eventsRegistered = false;
    /// <summary>
    /// Current zone, overwritten by every ShowAd call; it keeps this default text until the first
    /// call.
    /// </summary>
    public static string _adZoneFuseboxx = "AD_ZONE_ID";
	private static int _skullReward = 0;
	/// <summary>
	/// Read-only view of the value loaded for the PEARL_AD_REWARD key; it stays 0 if that key never
	/// arrives or its value is null.
	/// </summary>
	public static int SkullReward { get { return _skullReward; } }
	public static int _maxSeconds = 3600;
	public static bool _showDailyCardGameSwapAd = true;
	public static bool _showDailyCardGameSwapSkulls = true;
	public static bool _showInstantFinishAd = true;
	public static bool _showBattleEndAd = true;
	public static RadialMenu _radialMenu = null;
	public static string _adZoneIdPearlshop = string.Empty;
	public static string _adZoneIdBattleEnd = string.Empty;
	public static string _adZoneIdDailyMissionSwap = string.Empty;
	public static string _adZoneIdInstantFinishBuilding = string.Empty;
	
	/// <summary>
	/// Reward type and daily mission of the latest ShowAd call, kept for later handling of the
	/// watched ad.
	/// </summary>
	private static RewardType _rewardType = RewardType.NONE;
	private static DailyMissionItem _dailyMission = null;
	
	/// <summary>
	/// Set to true by ShowAd even when no listener receives the request.
	/// </summary>
	public static bool WatchingAd = false;
	public static System.Action<AdWatchedInfo> OnAdWatched;

	public enum RewardType
	{
		NONE,
		PEARLS,
		INSTANT_FINISH,
		BATTLE_END_BONUS,
		SWAP_DAILY_MISSION
	}
	/// <summary>
	/// Base record of an ad event; the plain base leaves EventName unset, and each subclass gives
	/// its own name and extra parameters.
	/// </summary>
	public class AdWatchedInfo
	{
		public RewardType Reward = RewardType.NONE;
		public string EventName { get; protected set; }
		public string AdProviderVersion;
		public string AdProvider;
		public string AdSdkVersion;
		public string AdStatus;
		public string AdType;
		
		/// <summary>
		/// Returns the same builder it gets, so callers can chain; subclasses add their parameters
		/// to it first.
		/// </summary>
		public virtual EventBuilder AddEventSpecificData(EventBuilder data)
		{
			return data;
		}
	}
	public class BattleAdWatchedInfo : AdWatchedInfo
	{
		private int _goldReward;
		private int _rumReward;
		public BattleAdWatchedInfo(int goldReward, int rumReward)
		{
			_goldReward = goldReward;
			_rumReward = rumReward;
			EventName = "adBattle";
		}
		
		public override EventBuilder AddEventSpecificData(EventBuilder data)
		{
			data.AddParam("rewardGold", _goldReward);
			data.AddParam("rewardRum", _rumReward);
			return data;
		}
	}
	public class PearlsAdWatchedInfo : AdWatchedInfo
	{
		private int _currentPearls;
		public PearlsAdWatchedInfo(int pearlAmount)
		{
			_currentPearls = pearlAmount;
			EventName = "adPearls";
		}
		
		public override EventBuilder AddEventSpecificData(EventBuilder data)
		{
			data.AddParam("currentPearls", _currentPearls);
			return data;
		}
	}
	public class DailyAdWatchedInfo : AdWatchedInfo
	{
		private string _missionInfo;
		public DailyAdWatchedInfo(string missionInfo)
		{
			_missionInfo = missionInfo;
			EventName = "adDaily";
		}
		
		public override EventBuilder AddEventSpecificData(EventBuilder data)
		{
			data.AddParam("missionInfo", _missionInfo);
			return data;
		}
	}
	public class InstaFinishAdWatchedInfo : AdWatchedInfo
	{
		private int _totalConstructionTime;
		public InstaFinishAdWatchedInfo(int totalConstructionTime)
		{
			_totalConstructionTime = totalConstructionTime;
			EventName = "adInstantFinish";
		}
		
		public override EventBuilder AddEventSpecificData(EventBuilder data)
		{
			data.AddParam("totalUpgradetime", _totalConstructionTime);
			return data;
		}
	}
	
	/// <summary>
	/// Undoes Init's subscriptions and clears the flag, so a later Init subscribes again without
	/// doubling the handlers.
	/// </summary>
	public static void Destroy()
	{
		if (_eventsRegistered)
		{
			GameManager.onNoAdAvailable -= NoAdAvailableFuseboxx;
			GameManager.onPlayerStrongholdLoaded -= StartAdPreload;
			_eventsRegistered = false;
		}
	}
	
	/// <summary>
	/// Each call sends all eleven parameter requests again, but the event handlers are added only
	/// while the flag is false. Replies arrive through DatabaseValueLoaded in whatever order the
	/// server answers.
	/// </summary>
	public static void Init()
	{
		// Fetch zone ids
		NetworkManager.Instance.Request(new GameParameterRequest("ANDROID_AD_ZONE_ID_PEARLSHOP", DatabaseValueLoaded, true));
		NetworkManager.Instance.Request(new GameParameterRequest("ANDROID_AD_ZONE_ID_BATTLE_END", DatabaseValueLoaded, true));
		NetworkManager.Instance.Request(new GameParameterRequest("ANDROID_AD_ZONE_ID_DAILY_MISSION_SWAP", DatabaseValueLoaded, true));
		NetworkManager.Instance.Request(new GameParameterRequest("ANDROID_AD_ZONE_ID_INSTANT_FINISH_BUILDING", DatabaseValueLoaded, true));
		
		if (!_eventsRegistered)
		{
			GameManager.onNoAdAvailable += NoAdAvailableFuseboxx;
			GameManager.onPlayerStrongholdLoaded += StartAdPreload;
			_eventsRegistered = true;
		}
        NetworkManager.Instance.Request(new GameParameterRequest("PEARL_AD_REWARD", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("AD_INSTANT_FINISH_MAX_SEC", DatabaseValueLoaded, true));
		NetworkManager.Instance.Request(new GameParameterRequest("AD_BATTLE_END_BONUS", DatabaseValueLoaded, true));
		NetworkManager.Instance.Request(new GameParameterRequest("DAILY_CARD_GAME_SHOW_AD_BUTTON", DatabaseValueLoaded, true));
		NetworkManager.Instance.Request(new GameParameterRequest("DAILY_CARD_GAME_SHOW_SWAP_BUTTON", DatabaseValueLoaded, true));
		NetworkManager.Instance.Request(new GameParameterRequest("INSTANT_FINISH_BUILDING_SHOW_AD_BUTTON", DatabaseValueLoaded, true));
		NetworkManager.Instance.Request(new GameParameterRequest("BATTLE_END_SHOW_AD_BUTTON", DatabaseValueLoaded, true));
    }
	
	/// <summary>
	/// Removes itself from the event, so it runs once for each subscription.
	/// </summary>
	public static void StartAdPreload()
	{
		Debug.Log("StartAdPreload()");
        GameManager.onPlayerStrongholdLoaded -= StartAdPreload;
	}
	
	/// <summary>
	/// NONE and any other unlisted type fall back to the pearl-shop zone. For example,
	/// SWAP_DAILY_MISSION sets the current zone to the loaded daily-mission zone id, and that zone
	/// is passed on if a listener is attached.
	/// </summary>
	public static void ShowAd(RewardType reward, DailyMissionItem dailyMission = null)
	{
		_rewardType = reward;
		_dailyMission = dailyMission;
		switch (reward)
		{
			case RewardType.BATTLE_END_BONUS: _adZoneFuseboxx = _adZoneIdBattleEnd; break;
			case RewardType.INSTANT_FINISH: _adZoneFuseboxx = _adZoneIdInstantFinishBuilding; break;
			case RewardType.PEARLS: _adZoneFuseboxx = _adZoneIdPearlshop; break;
			case RewardType.SWAP_DAILY_MISSION: _adZoneFuseboxx = _adZoneIdDailyMissionSwap; break;
			default: _adZoneFuseboxx = _adZoneIdPearlshop; break;
		}
		if (GameManager.onWatchAdButtonClicked != null)
		{
			GameManager.onWatchAdButtonClicked(_adZoneFuseboxx);
		}
		WatchingAd = true;
	}
	
    /// <summary>
    /// Replies to zones other than the current one are ignored. For the current zone it shows a
    /// dialog whose button targets the special shop panel.
    /// </summary>
    private static void NoAdAvailableFuseboxx(string zone)
	{
		if (zone != _adZoneFuseboxx) return;
		string title = Language.Get("NO_AD_AVAILABLE_TITLE", "Events");
		string message = Language.Get("NO_AD_AVAILABLE_MESSAGE", "Events");
		string purchase = Language.Get("PURCHASE_BUTTON", "Store");
		GUIManager.Instance.ShowOkDialog(title, message, purchase, null, null, PanelContainer.ContainerID.SPECIAL_SHOP);
	}
	
	private static AdWatchedInfo CreateAdWatchedInfo(RewardType rewardType)
	{
		AdWatchedInfo info = null;
		switch (rewardType)
		{
			case RewardType.BATTLE_END_BONUS:
				info = new BattleAdWatchedInfo(RaidManager.Instance.GetCollectedGold(), RaidManager.Instance.GetCollectedRum());
				break;
			case RewardType.INSTANT_FINISH:
				if (_radialMenu && _radialMenu.SelectedBuilding && _radialMenu.SelectedBuilding.Upgrading)
				{
					BuildingLevel newLvl = BuildingManager.Instance.GetBuildingLevelDataFor(
						_radialMenu.SelectedBuilding.buildingType,
						_radialMenu.SelectedBuilding.Level + 1);
					info = new InstaFinishAdWatchedInfo(newLvl == null ? 0 : (int)newLvl.buildingtime);
				}
				else
				{
					info = new AdWatchedInfo();
				}
				break;
			case RewardType.PEARLS:
				info = new AdWatchedInfo();
				break;
			case RewardType.SWAP_DAILY_MISSION:
				info = new AdWatchedInfo();
				break;
			default:
				info = new AdWatchedInfo();
				break;
		}
		info.AdProvider = "UNKNOWN";
		info.AdProviderVersion = "UNKNOWN";
		info.AdSdkVersion = "0";
		info.AdStatus = "WATCHED";
		info.AdType = "INCENTIVE";
		return info;
	}
	
	private static void AdSeen(string zone)
	{
		if (zone != _adZoneFuseboxx) return;
		
		int reward = 0;
		string sound = "SFX/easter_purchase_eggs";
		
		if (zone == _adZoneFuseboxx)
		{
			GameManager.Instance.AddReward(RewardEventTypes.AD, reward);
			GameManager.Instance.Skulls += _skullReward;
			sound = "SFX/easter_purchase_eggs";
		}
		
		GameManager.Instance.RewardVideosWatched++;
		AudioManager.sharedInstance.PlaySound(sound, true);
		if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SPECIAL_SHOP)
		{
			SpecialShopWindow window = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<SpecialShopWindow>();
			if (window)
			{
				window.Refresh();
			}
		}
	}
	
	private static void ConfirmUpgrade()
	{
		if (_radialMenu == null) return;
		UIPlaySound sound = _radialMenu.gameObject.GetComponent<UIPlaySound>();
		if (sound)
		{
			sound.audioClip = UnityEngine.Object.Instantiate(Resources.Load("SFX/instant_finish")) as AudioClip;
		}
		if (_radialMenu)
		{
			if (_radialMenu.SelectedBuilding.Upgrading)
			{
				_radialMenu.SelectedBuilding.InstantFinishUpgrade(true);
			}
			_radialMenu.Close();
		}
	}
	
	private static void HandOutBattleBonus()
	{
		if (RaidManager.Instance != null)
			RaidManager.Instance.GiveAdLootBonus(_battleEndPercentBonus);
	}
	
	/// <summary>
	/// Parses one reply and copies its value into the field named by its key. A reply missing the
	/// key or value field, or with a null value, changes nothing, so the defaults remain. Keys that
	/// match none of the lines are ignored.
	/// </summary>
	private static void DatabaseValueLoaded(string data)
	{
		JALROTIA_JSONObject reply = new JALROTIA_JSONObject(data);
		if (reply.HasField("key") && reply.HasField("value") && !reply["value"].IsNull)
		{
			if (reply["key"].str == "PEARL_AD_REWARD") _skullReward = (int)reply["value"].n;
			if (reply["key"].str == "AD_INSTANT_FINISH_MAX_SEC") _maxSeconds = (int)reply["value"].n;
			// The value is cast to int before it is stored in the float field, so a fraction is
			// cut off; 12.5 becomes 12.
			if (reply["key"].str == "AD_BATTLE_END_BONUS") _battleEndPercentBonus = (int)reply["value"].n;
			if (reply["key"].str == "DAILY_CARD_GAME_SHOW_AD_BUTTON") _showDailyCardGameSwapAd = reply["value"].b;
			if (reply["key"].str == "DAILY_CARD_GAME_SHOW_SWAP_BUTTON") _showDailyCardGameSwapSkulls = reply["value"].b;
			if (reply["key"].str == "INSTANT_FINISH_BUILDING_SHOW_AD_BUTTON") _showInstantFinishAd = reply["value"].b;
			if (reply["key"].str == "BATTLE_END_SHOW_AD_BUTTON") _showBattleEndAd = reply["value"].b;
			if (reply["key"].str == "ANDROID_AD_ZONE_ID_PEARLSHOP") _adZoneIdPearlshop = reply["value"].str;
			if (reply["key"].str == "ANDROID_AD_ZONE_ID_BATTLE_END") _adZoneIdBattleEnd = reply["value"].str;
			if (reply["key"].str == "ANDROID_AD_ZONE_ID_DAILY_MISSION_SWAP") _adZoneIdDailyMissionSwap = reply["value"].str;
			if (reply["key"].str == "ANDROID_AD_ZONE_ID_INSTANT_FINISH_BUILDING") _adZoneIdInstantFinishBuilding = reply["value"].str;
		}
	}
}
