/*
 * Turns gameplay, economy, social and tutorial happenings into analytics records. Its static
 * methods gather live player state from GameManager and related managers into DeltaDNA events
 * recorded through EventBuilder, into EMEvent objects returned to callers, or into Hashtables of
 * labelled values. One persistent MonoBehaviour instance, set up in Awake, runs the tutorial-step
 * coroutine and adds play time each frame once a non-zero scene has loaded. Shared static state
 * links calls that must happen in order: RaidStarted resets the consumable counter and creates the
 * match id that later battle reports read, LastLoadedEvilPirateLevel and PossibleLoot store values
 * for later reports, and window timers started by StartTimetrack are closed by WindowClosed or the
 * StopTimetrack overloads. First-time milestones are kept as bits in GameManager.FTEFlags, and the
 * Add helpers at the end fill Hashtables without overwriting keys already present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using DeltaDNA;


/// <summary>
/// MonoBehaviour kept alive across scenes as a single instance; nearly all members are static, so
/// the instance matters only for the coroutine, per-frame play-time accumulation and event
/// subscriptions.
/// </summary>
public class PirateEventCreator : MonoBehaviour
{
    /// <summary>
    /// Targets passed to SkullSpecific. The member name becomes the reported label after
    /// SkullSpecific splits it at capital letters, so renaming a member changes the label sent with
    /// every later skull spend.
    /// </summary>
    public enum SkullUseTarget
    {
        TotalUsage = 0,
        Gold = 1,
        Rum = 2,
        TroopsQueueFinish = 3,// = troops insta finish
        UpgradeTroops = 4,
        BuildingFinish = 5,
        BuildingUpgradeFinish = 6,
        ConsumableQueueFinish = 7, // = normal insta finish ( rocket, bomb, sink )
        ConsumableUpgrade = 8,// = normal insta finish ( rocket, bomb, sink )
        Carpenter = 9,
        Immunity = 10,
        LeaderResurrect = 11,
        LeaderPurchase = 12,
        LeaderTalentReset = 13,
        RaidCampRaid = 14,
        DailyMissionSwap = 15,
        PremiumItem = 16,
        DailyCardGame = 17,
        GridBlockerUnlocked = 18,
        DecorativeItem = 19,
        Shamrocks = 20,
        Pearls = 21,
        GridBlockerLocked = 22,
        CountryChange = 23
    }

	/// <summary>
	/// Selects the label in ReachedLevel; MansionLevel also resets the per-level play timer,
	/// PlayerLevel does not.
	/// </summary>
	public enum LevelUpType
	{
        PlayerLevel = 0,
        MansionLevel
	};

	/// <summary>
	/// Actions reported by GangAction; Unknown makes GangAction return null before anything is
	/// recorded.
	/// </summary>
	public enum GangActionType
	{
		Unknown = 0,
		Join,
		Apply,
		Invite,
		Create,
		Left,
		Rejected,
	}

    /// <summary>
    /// Each value is a bit position in the persisted integer GameManager.FTEFlags (member n uses
    /// mask 1 &lt;&lt; n). Renumbering a member would make it read and write a different stored
    /// flag. Every value stays below 31, so each mask fits in the int.
    /// </summary>
    public enum FirstTimeEvents
    {
        //ALL
        FirstPurchase = 1,
        FirstGoldExchange = 2,
        FirstRumExchange = 3,
        FacebookLogin = 4,
        FirstSkullWindowView = 5,
        FirstSoftCurrencyWindowView = 6,
        FirstPremiumItemWindowView = 7,

        //BUILDINGS       
        FirstRifleTower = 8,
        FirstCannonTower = 9,
        FirstVoodooTower = 10,
        FirstMine = 11,
        FirstBombOClock = 12,
        FirstFreezeTrap = 13,
        FirstBuffTotem = 14,
        FirstWall = 15,

        FirstDefensiveScallywag = 16,
        FirstDefensiveScoundrel = 17,
        FirstDefensiveClubber = 18,
        FirstDefensiveSeadog = 19,

        FirstFacebookStep0 = 20,
        FirstFacebookStep1 = 21,
        FirstFacebookStep2 = 22,
        FirstFacebookStep3 = 23,

        FirstGangJoin = 24,
    }

    /// <summary>
    /// The one live instance. Awake destroys any later copy, and FirstTimeExperience starts its
    /// coroutine on this object, so the object must have woken before that method is called.
    /// </summary>
    private static PirateEventCreator instance;

	/// <summary>
	/// Step names looked up by the step number FTUESender reports. Index 0 is empty and steps 1 to
	/// 49 each have a name, 50 entries in all, so reported step numbers must stay in that range.
	/// </summary>
	private static string[] _tutorialNames = new string[]{string.Empty,
		// 1 to 10
		"App Launch",  "Notifications",  "Loading Tutorial Island starts",  "Loading Tutorial Island finished",  "LeFu: Stronghold Welcome - dismissed",
		"Player Naming prompt",  "Player Naming completed",  "LeFu: Place a tower - dismissed",  "Placing Rifle Tower",  "Placement Confirmed", 
		// 11 to 20
		"RR: Message -dismissed",  "LeFu: Coffers - dismissed",  "Collect 1st Skulls",  "LeFu: Distillery - dismissed",  "Tap on Distillery", 
		"Tap on Upgrade on Radial Menu",  "Tap on Upgrade on Info",  "LeFu: Gold Storage - dismissed",  "Text Prompt: Build Storage",  "Open Shop menu for G.Storage",
		// 21 to 30
		"Open Economy Tab for G.Storage",  "Confirm Purchase of G.Storage",  "Place G.Storage",  "Instantly Finish upgrade (optional)",  "Collect 2nd Skulls",
		"LeFu: Train units -dismissed",  "Hit 'em back text",  "Open Barracks",  "Train Scallywags",  "Scallywag: Ready -dismissed",
		// 31 - 40
		"Open Battle menu for First PvE",  "Explore selected",  "Open first PvE Map Menu",  "Attack first PvE Map",  "Loading First PvE Map done",
		"First PvE Squad Built",  "First PvE Squad Spawned",  "End screen Watch ad (optional)",  "End screen Yo-Ho",  "LeFu: Glorious -dismissed",
		// 41 - 49
		"Collect 3rd Skulls",  "LeFu: Tavern -dismissed",  "Open Shop menu for Tavern",  "Open Military Tab for Tavern",  "Confirm Purchase of Tavern",
		"Place Tavern",  "Collect Final Reward Tap Chest",  "LeFu: Goodluck -dismissed",  "Show me how - arrow Gone"
	};

    /// <summary>
    /// Plain static wrapper around strongholdAgeDays with no range check on the value set.
    /// </summary>
    public static int StrongholdAgeDays
    {
        get
        {
            return strongholdAgeDays;
        }
        set
        {
            strongholdAgeDays = value;
        }
    }

    /// <summary>
    /// Where the player came from before viewing an opponent. FlurryPvpPreview reports nothing
    /// while this holds Unknown, which is also the enum default.
    /// </summary>
    public static VisitSource HowPlayerEndedHere { get; set; }

	/// <summary>
	/// Per-type consumable use counts for the current raid. It is null until the first RaidStarted,
	/// which replaces it with an empty dictionary for every raid. The attack and loss reports then
	/// sum or label these counts.
	/// </summary>
	private static Dictionary<PowerupType, int> consumableCounter;
	/// <summary>
	/// Set by the special-gift Send methods and read later in their server callbacks. Being static,
	/// these flags hold whatever the most recent Send call stored, whichever callback reads them.
	/// </summary>
	private static bool leftMessage;
	private static bool regift;

	/// <summary>
	/// Float division of the accumulated total by 60. Callers that cast to int truncate, so 125 /
	/// 60 = 2.08 is sent as 2.
	/// </summary>
	private static float MinutesSpentInGame
	{
		get
		{
			return GameManager.Instance.TotalPlayTime / 60;
		}
	}
	/// <summary>
	/// Same /60 scale for level time. ReachedLevel zeroes the underlying LevelPlayTime on each
	/// mansion level-up, so this measures time since the last one.
	/// </summary>
	private static float MinutesSpentInLevel
	{
		get
		{
			return GameManager.Instance.LevelPlayTime / 60;
		}
	}
	/// <summary>
	/// Daily-mission play time in the /60 scale; DailyMission sets the underlying value back to 0
	/// after reporting it.
	/// </summary>
	private static float MinutesSpentInDailyMission
	{
		get
		{
			return GameManager.Instance.DailyMissionPlayTime / 60;
		}
	}
    private static int strongholdAgeDays = 0;
	/// <summary>
	/// Sources stored in HowPlayerEndedHere and sent by enum name through ToString in
	/// FlurryPvpPreview.
	/// </summary>
	public enum VisitSource
	{
		Unknown = 0,
		PlayerInfo,
		BattleLog,
		Toplist,
		GlobalChat,
		TribeChat,
		TournamentTopList,
		TournamentMyGroup,
		Map,
		RandomBattle,
		NextButton,
		FriendList,
	}

	/// <summary>
	/// Singleton setup. A second copy destroys its GameObject and returns before subscribing, so
	/// the unsubscribes in OnDestroy only run for the instance that did subscribe.
	/// </summary>
	void Awake()
	{
		if( instance != null )
		{
			Destroy( gameObject );
			return;
		}
		instance = this;
		DontDestroyOnLoad( gameObject );

		// Resets the RecordFTUE clock, so the first tutorial step recorded after this instance
		// wakes reports a gap of 0 seconds.
		previousFTUEtime = -1;

		// If authentication finished before this object woke, the handler is called directly,
		// because subscribing afterwards would not deliver the earlier notification.
		if ( NetworkManager.authenticated )
		{
			OnUserAuthenticated();
		}
		NetworkManager.onAuthenticated += OnUserAuthenticated;
        AdController.OnAdWatched += AdWatched;
	}

    /// <summary>
    /// Records an adShow event for each watched ad with provider, SDK, status and type details.
    /// When the ad info names a follow-up event, that event is recorded too, using the data
    /// returned by info.AddEventSpecificData.
    /// </summary>
    private void AdWatched(AdController.AdWatchedInfo info)
    {

        DeltaDNA.EventBuilder providerInfo = new DeltaDNA.EventBuilder();
        providerInfo.AddParam("mansionLevel", GameManager.Instance.MansionLevel)
        .AddParam("sessionCount", EventManager.Instance.SessionCount)
        .AddParam("adPoint", info.Reward.ToString())
        .AddParam("adProvider", info.AdProvider)
		.AddParam("adProviderVersion", info.AdProviderVersion)
        .AddParam("adSdkVersion", info.AdSdkVersion)
        .AddParam("adStatus", info.AdStatus)
        .AddParam("adType", info.AdType)
        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
		.AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion);
        DeltaDNA.DDNA.Instance.RecordEvent("adShow", providerInfo);

        if (!string.IsNullOrEmpty(info.EventName))
        {
            DeltaDNA.EventBuilder builder = new DeltaDNA.EventBuilder()
                .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                .AddParam("sessionCount", EventManager.Instance.SessionCount);
            builder = info.AddEventSpecificData(providerInfo);
            DeltaDNA.DDNA.Instance.RecordEvent(info.EventName, builder);
        }
    }

	/// <summary>
	/// Only the registered instance clears the static state. FTUErunning is reset so that a later
	/// instance's FirstTimeExperience starts a new sender coroutine instead of relying on one that
	/// died with this object.
	/// </summary>
	void OnDestroy()
	{
		if( instance == this )
		{
			instance = null;
			FTUErunning = false;
			NetworkManager.onAuthenticated -= OnUserAuthenticated;
            AdController.OnAdWatched -= AdWatched;
		}
	}

	void OnUserAuthenticated()
	{
		
	}

    /// <summary>
    /// Scene index 0 never enables play-time accumulation; any later scene turns it on, and nothing
    /// in this class turns it off again.
    /// </summary>
    void OnLevelWasLoaded(int index)
    {
        if (index > 0)
        {
            doUpdateTotalPlayTime = true;
        }
    }

    /// <summary>
    /// Public flag read by Update; while it is false, no level or total play time accumulates.
    /// </summary>
    public static bool doUpdateTotalPlayTime = false;

    /// <summary>
    /// Stores the level key that AttackEvilPirate and AttackPvELosses later pass to GetPvEName. It
    /// must be called when the level loads, before those reports run.
    /// </summary>
    public static void LastLoadedEvilPirateLevel(string level)
    {
        lastLoadedPirateLevel = level;
    }

    /// <summary>
    /// Once enabled, and with both managers present, adds this frame's RealTime.deltaTime to level
    /// and total play time. These totals feed every MinutesSpent property.
    /// </summary>
    void Update()
    {
        if (doUpdateTotalPlayTime && GameDataManager.Instance != null && GameManager.Instance != null)
        {
            GameManager.Instance.LevelPlayTime += RealTime.deltaTime;
            GameManager.Instance.TotalPlayTime += RealTime.deltaTime;
        }
    }

    /// <summary>
    /// Stays empty until LastLoadedEvilPirateLevel runs; GetPvEName maps the empty key to "Error
    /// 404".
    /// </summary>
    private static string lastLoadedPirateLevel = string.Empty;

	/// <summary>
	/// Called when a raid begins. It always resets the consumable counter, then records
	/// missionStarted for PvE camps or matchStarted for enemy strongholds. Other level types only
	/// get the reset.
	/// </summary>
	public static void RaidStarted(LevelType levelType, int enemyMansionLevel)
	{
		// A fresh dictionary for every raid, so UseConsumable counts start at zero and cover only
		// uses from this point on.
		consumableCounter = new Dictionary<PowerupType, int>();

        if (levelType == LevelType.EVIL_PIRATE_CAMP)
        {
            
            // Can be null; missionID then falls back to an empty string.
            CampaignMission currentMission = RaidManager.Instance.GetCurrentCampaignMission();
            DeltaDNA.EventBuilder _providerInfoEvilpirateLevel = new DeltaDNA.EventBuilder();
            _providerInfoEvilpirateLevel.AddParam("userLevel", GameManager.Instance.XPLevel)
                                        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                        .AddParam("sessionCount", EventManager.Instance.SessionCount)
                                        .AddParam("missionName", GameManager.Instance.CurrentLevel.PlayerName)
                                        .AddParam("missionID", currentMission == null ? string.Empty : currentMission.Id)
                                        .AddParam("isTutorial", false)
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion);
            DDNA.Instance.RecordEvent("missionStarted", _providerInfoEvilpirateLevel);
        }
        else if(levelType == LevelType.ENEMY_STRONGHOLD)
        {
            // calculate matchId
            _matchId = System.Guid.NewGuid().ToString();
            // The GUID just stored in _matchId is sent here as matchID and again by AttackPvPAny,
            // which lets the start and result events of one match be joined.
            DeltaDNA.EventBuilder _providerInfoPVP = new DeltaDNA.EventBuilder();
            _providerInfoPVP.AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                                .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                .AddParam("sessionCount", EventManager.Instance.SessionCount)
                                .AddParam("userLevel", GameManager.Instance.XPLevel)
                                .AddParam("defenderMansionLevel", enemyMansionLevel)
                                .AddParam("matchID", _matchId)
                                .AddParam("matchName", GameManager.Instance.CurrentLevel.PlayerName)
                                .AddParam("matchType", RaidManager.Instance._attackType.ToString())
                                .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion);
            DDNA.Instance.RecordEvent("matchStarted", _providerInfoPVP);
        }
	}

    /// <summary>
    /// Only the notoriety figure is kept. FlurryPvpAttack later reports it as the glory the player
    /// could gain.
    /// </summary>
    public static void PossibleLoot(int gold, int rum, int notoriety)
    {
        _availableNotoriety = notoriety;
    }

	private static int _availableNotoriety = 0;

    /// <summary>
    /// Reports one skull spend in three ways: currency tracking through TrackCurrencies, the
    /// DeltaDNA transaction in SkullTransaction, and the returned EMEvent labelled with the spaced
    /// target name.
    /// </summary>
    public static EMEvent SkullSpecific(SkullUseTarget target, int skullsSpent, bool instantFinishUsed, string humanReadableName)
    {
        TrackCurrencies.TrackSkullUsage(target.ToString(), skullsSpent);

        Hashtable data = new Hashtable();
        AddPlayerLevel(data);
        AddMansionLevel(data);
        AddTotalTimeSpent(data);
        AddSessionCount(data);
        AddIAPMade(data);
        data.Add("Instant finish used", instantFinishUsed ? 1 : 0);
        data.Add("Skulls Spent", skullsSpent);

        //Splitting target name to single words
        StringBuilder name = new StringBuilder();
        string enumName = target.ToString();
        // Puts a space before every capital except the first character, so TroopsQueueFinish
        // becomes "Troops Queue Finish" and Gold stays "Gold". Consecutive capitals would each get
        // their own space.
        foreach (char letter in enumName)
        {
            if (Char.IsUpper(letter) && name.Length > 0)
            {
                name.Append(' ');
            }
            name.Append(letter);
        }
        string targetName = name.ToString();

        SkullEconomyNoFlurry(target, targetName, skullsSpent, instantFinishUsed);

        //DeltaDNA event
        SkullTransaction(target, targetName, skullsSpent);

        // The returned event's value is the spaced name, e.g. "Building Upgrade Finish".
        return new EMEvent("Skull Specific", "Target Use", targetName, data);
    }

    /// <summary>
    /// Records a TRADE transaction: the player receives one item named by the spaced target and
    /// spends skullAmount SKULLS tagged PREMIUM. iapDone reflects the FirstPurchase bit, and
    /// balances are read at call time.
    /// </summary>
    private static void SkullTransaction(SkullUseTarget target, string item, int skullAmount)
    {
        string ddnaItemType = "UNKNOWN";
        switch (target)
        {
            case SkullUseTarget.Gold: break;
            case SkullUseTarget.Rum: break;
            case SkullUseTarget.TroopsQueueFinish: break;
            case SkullUseTarget.UpgradeTroops: break;
            case SkullUseTarget.BuildingFinish: break;
            case SkullUseTarget.BuildingUpgradeFinish: break;
            case SkullUseTarget.ConsumableQueueFinish: break;
            case SkullUseTarget.ConsumableUpgrade: break;
            case SkullUseTarget.Carpenter: break;
            case SkullUseTarget.Immunity: break;
            case SkullUseTarget.LeaderResurrect: break;
            case SkullUseTarget.LeaderPurchase: break;
            case SkullUseTarget.LeaderTalentReset: break;
            case SkullUseTarget.RaidCampRaid: break;
            case SkullUseTarget.DailyMissionSwap: break;
            case SkullUseTarget.PremiumItem: break;
            case SkullUseTarget.DailyCardGame: break;
            case SkullUseTarget.GridBlockerUnlocked: break;
            case SkullUseTarget.DecorativeItem: break;
            case SkullUseTarget.Shamrocks: break;
            case SkullUseTarget.Pearls: break;
            case SkullUseTarget.GridBlockerLocked: break;
        }
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("userLevel", GameManager.Instance.XPLevel)
                                        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                                        .AddParam("rum", GameManager.Instance.GetRumAmount())
                                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                                        .AddParam("transactionName", "SkullEconomy")
                                        .AddParam("transactionType", "TRADE")
                                        .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                                        .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddItem(item, ddnaItemType, 1))
                                        .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("SKULLS", "PREMIUM", skullAmount));
        DDNA.Instance.RecordEvent("transaction", _providerInfo);
    }

    /// <summary>
    /// Builds an EMEvent whose value is a spend-size bucket. BuildingFinish gets its own event name
    /// and every other target uses "Skull Economy".
    /// </summary>
    private static EMEvent SkullEconomyNoFlurry(SkullUseTarget target, string targetName, int skullsSpent, bool instantFinishUsed)
    {
        Hashtable data = new Hashtable();
        AddPlayerLevel(data);
        AddMansionLevel(data);
        AddTotalTimeSpent(data);
        AddSessionCount(data);
        AddIAPMade(data);
        data.Add("Instant finish used", instantFinishUsed ? 1 : 0);
        data.Add("Skulls Spent", skullsSpent);

        string skullSpend = string.Empty;
        // Buckets are tested from the top down, so each amount lands in the first range whose
        // lower bound it meets. 250 gives "200.-500", 3000 gives "1000.-3001" and 3001 gives
        // "3001.+". Anything below 5, including 0 or negatives, gives "1.-5".
        if (skullsSpent >= 3001)
            skullSpend = "3001.+";
        else if (skullsSpent >= 1000)
            skullSpend = "1000.-3001";
        else if (skullsSpent >= 500)
            skullSpend = "500.-1000";
        else if (skullsSpent >= 200)
            skullSpend = "200.-500";
        else if (skullsSpent >= 100)
            skullSpend = "100.-200";
        else if (skullsSpent >= 50)
            skullSpend = "50.-100";
        else if (skullsSpent >= 10)
            skullSpend = "10.-50";
        else if (skullsSpent >= 5)
            skullSpend = "5.-10";
        else skullSpend = "1.-5";
        string name = "Skull Economy";
        if (target == SkullUseTarget.BuildingFinish)
            name = "Spend Skulls on Building Finish";

        // The bucket is folded into the value, e.g. "Category_200.-500".
        return new EMEvent(name, targetName, "Category_" + skullSpend, data);
    }

	/// <summary>
	/// Test-and-set over GameManager.PirateLevelFlags, a string in which each character holds four
	/// level flags as one hex digit. It reports whether the bit for levelID was already set, then
	/// sets it and saves. For levelID 9, index is 2 and the mask is 1 &lt;&lt; 1 = 2: a stored '3'
	/// returns true and stays '3', while a stored '0' returns false and becomes '2'.
	/// </summary>
	private static bool HasEvilPirateLevelBeenFlagged( int levelID )
	{
        string pirateLevelFlags = GameManager.Instance.PirateLevelFlags;
        // Null or empty saved flags count as no characters; the next block replaces them with
        // zeros.
        char[] pirateLevels = !string.IsNullOrEmpty(pirateLevelFlags) ? pirateLevelFlags.ToCharArray() : null;
        // Character position of the level. Four levels share each character, so levels 0-3 use
        // index 0 and levels 8-11 use index 2.
        int index = levelID / 4;

		bool result = false;
		bool save = false;

        // With nothing stored, creates index + 1 '0' characters so the target position exists.
        // save stays false here, but the bit-setting step below sets it.
        if (pirateLevels == null || pirateLevels.Length == 0)
        {
            pirateLevels = new char[index + 1];
            for (int i = 0; i < pirateLevels.Length; ++i)
            {
                pirateLevels[i] = '0';
            }
        }

        // Grows a shorter string by copying the existing characters and padding with '0'. For
        // example, "1F" with levelID 13 (index 3) becomes "1F00" and is marked for saving.
        if (index >= pirateLevels.Length)
        {

            char[] newPirateLevels = new char[index + 1];
            int newIndex = 0;
            for (int i = 0; i < newPirateLevels.Length; ++i)
            {
                if (i < pirateLevels.Length)
                {
                    newPirateLevels[newIndex] = pirateLevels[i];
                }
                else
                {
                    newPirateLevels[newIndex] = '0';
                }
                newIndex++;
            }
            pirateLevels = newPirateLevels;
            save = true;
        }
        

		if( index < pirateLevels.Length )
		{
			// Bit within the character: levelID 13 gives 13 % 4 = 1, so the mask is 2.
			int localId = levelID % 4;
			int current;

            // Parse the string hex to int
            string currentStr = string.Format("{0}", pirateLevels[index]);
            System.Globalization.CultureInfo customCulture = new System.Globalization.CultureInfo("fi-FI");
            if (int.TryParse(currentStr, System.Globalization.NumberStyles.HexNumber, customCulture, out current))
			{
				int bitValue = 1 << localId;
				// True only when the level's bit was already set before this call.
				result = ( ( bitValue & current ) == bitValue );

				// OR-ing values in 0-15 stays in 0-15, so {0:X} yields one uppercase hex character
				// and char.TryParse succeeds. Saving therefore happens even when the bit was
				// already set.
				int newValue = bitValue | current;
				char newChar;
                if (char.TryParse(String.Format("{0:X}", newValue), out newChar))
				{
					pirateLevels[index] = newChar;
					save = true;
				}
			}
		}

		// Writes the whole character array back as one string. Nothing is saved only when the
		// parse failed and the string did not grow.
		if( save )
		{
			StringBuilder newPirateLevels = new StringBuilder();
			for( int i = 0; i < pirateLevels.Length; ++i )
			{
				newPirateLevels.Append( pirateLevels[i].ToString() );
			}

			GameManager.Instance.PirateLevelFlags = newPirateLevels.ToString();
		}

		return result;
	}

    /// <summary>
    /// Reads one bit of FTEFlags: FirstPurchase (1) checks mask 1 &lt;&lt; 1 = 2, and FirstGangJoin
    /// (24) checks mask 1 &lt;&lt; 24.
    /// </summary>
    private static bool IsFirstTimeEventDone(FirstTimeEvents fte)
    {
        int bitMask = GameManager.Instance.FTEFlags;
        int mask = 1 << (int)fte;
        return ((bitMask & mask) == mask);
    }

    /// <summary>
    /// Sets or clears one bit in FTEFlags and leaves all other bits as they were; setting a bit
    /// that is already set changes nothing.
    /// </summary>
    private static void SetFirstTimeEvent(FirstTimeEvents fte, bool setDone)
    {
        if (setDone)
        {
            GameManager.Instance.FTEFlags |= 1 << (int)fte;
        }
        else
        {
            GameManager.Instance.FTEFlags &= ~(1 << (int)fte);
        }
    }

	/// <summary>
	/// Queues a tutorial step snapshot for FTUESender and starts that coroutine on the singleton if
	/// it is not running yet, so instance must already be set by Awake. The time stamp and balances
	/// are captured at call time, not when the event is finally sent.
	/// </summary>
	public static void FirstTimeExperience(int step)
	{
		// StartCoroutine runs FTUESender up to its first yield right away, which sets FTUErunning
		// to true. Repeated calls in the same frame therefore do not start a second sender.
		if( !FTUErunning )
		{
			instance.StartCoroutine( instance.FTUESender() );
		}

		FTUEData data = new FTUEData();

		data.step = step;
		data.time = NetworkManager.Now;
		data.realTimeSinceStart = (int)Time.realtimeSinceStartup;
		data.fuseData = new Hashtable();
		AddTotalTimeSpent(data.fuseData);
		AddSessionCount(data.fuseData);
		AddCoinBalance(data.fuseData);
		AddCoinsSpent(data.fuseData);
		AddIAPMade(data.fuseData);
		AddMansionLevel(data.fuseData);
		AddRumBalance(data.fuseData);
		AddRumSpent(data.fuseData);
		AddSkullBalance(data.fuseData);
		AddSkullsSpent(data.fuseData);

		FTUEqueue.Enqueue( data );
	}

	/// <summary>
	/// Steps waiting for FTUESender. FirstTimeExperience fills it, and the coroutine drains it on
	/// the main thread.
	/// </summary>
	private static Queue<FTUEData> FTUEqueue = new Queue<FTUEData>();
	/// <summary>
	/// True from the moment a sender coroutine starts until the singleton is destroyed; the
	/// coroutine itself never clears it.
	/// </summary>
	private static bool FTUErunning = false;
	/// <summary>
	/// Realtime of the previous RecordFTUE call. It is -1 before the first call, so that call
	/// reports a gap of 0.
	/// </summary>
	private static float previousFTUEtime = -1;

	/// <summary>
	/// Snapshot of one tutorial step queued by FirstTimeExperience: step number, NetworkManager
	/// time stamp, seconds since startup, and a table of player figures.
	/// </summary>
	private class FTUEData
	{
		public int step;
		public Hashtable fuseData;
		public DateTime time;
		public float realTimeSinceStart;
	}

	/// <summary>
	/// Sender loop. It waits until the player is loaded, then drains the queue each frame, dropping
	/// any step not greater than GameManager.CurrentTutorialStep so that steps only move forward
	/// and repeats are ignored. For each new step it stores the step and its time as current, works
	/// out the gap since the previous step, and records a tutorial_2 event.
	/// </summary>
	private IEnumerator FTUESender()
	{
		FTUErunning = true;

		while(!GameManager.PlayerLoaded)
		{
			yield return null;
		}

		while( true )
		{
			while( FTUEqueue.Count == 0 )
			{
				yield return null;
			}

			while( FTUEqueue.Count > 0 )
			{
				FTUEData data = FTUEqueue.Dequeue();

				// With current step 5, a queued 3 or 5 is skipped, while a queued 6 is reported
				// and becomes the new current step.
				if( data.step <= GameManager.Instance.CurrentTutorialStep )
				{
					continue;
				}

				GameManager.Instance.CurrentTutorialStep = data.step;

				// Gap between this step's queued time and the previous reported step's time; the
				// first step measures from whatever CurrentTutorialStarted held before.
				TimeSpan ts = data.time - GameManager.Instance.CurrentTutorialStarted;
				GameManager.Instance.CurrentTutorialStarted = data.time;

                DeltaDNA.EventBuilder eventParams = new DeltaDNA.EventBuilder();
                // Label is the two-digit step number plus its name, e.g. step 7 gives "07 Player
                // Naming completed".
                eventParams.AddParam("tutorialStep", string.Format("{0:00} {1}", data.step, _tutorialNames[data.step]));
                eventParams.AddParam("sessionCount", EventManager.Instance.SessionCount);
                // Gap rounded to whole seconds, so 12.6 seconds is sent as 13.
                eventParams.AddParam("timeBetweenSteps", Mathf.RoundToInt((float)ts.TotalSeconds));
                eventParams.AddParam("totalTimeSinceStartup", (int)data.realTimeSinceStart);
                DeltaDNA.DDNA.Instance.RecordEvent("tutorial_2", eventParams);
            }
			yield return null;
		}
	}
	
    /// <summary>
    /// Records a named tutorial step directly, without the queue. It counts attempts for each step
    /// name in PlayerPrefs and measures seconds since the previous call. A null or empty name
    /// returns false and records nothing.
    /// </summary>
    public static bool RecordFTUE(string stepName)
	{       
        if (string.IsNullOrEmpty(stepName))
		{
			return false;
		}
        int stepTryCount;
        // The attempt count persists across sessions; a name seen twice before is stored and
        // reported as 3.
        if (PlayerPrefs.HasKey(stepName))
        {
            stepTryCount = PlayerPrefs.GetInt(stepName) + 1;
        }
        else
        {
            stepTryCount = 1;
        }

        PlayerPrefs.SetInt(stepName, stepTryCount);
        PlayerPrefs.Save();
		// Truncated to whole seconds before use, so the gap is whole too: a previous value of 120
		// and a current 135.8 give 135 - 120 = 15.
		float now = (int)Time.realtimeSinceStartup;
        int timeBetweenSteps = (previousFTUEtime < 0) ? 0 : Mathf.RoundToInt(now - previousFTUEtime);
		previousFTUEtime = now;

        DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
        paramsData.AddParam("tutorialStep", stepName);
        paramsData.AddParam("tutorialStepTryCount", stepTryCount);
        paramsData.AddParam("sessionCount", EventManager.Instance.SessionCount);
        paramsData.AddParam("timeBetweenSteps", timeBetweenSteps);
        paramsData.AddParam("totalTimeSinceStartup", Mathf.RoundToInt(now));
        paramsData.AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion);

        DeltaDNA.DDNA.Instance.RecordEvent("tutorial", paramsData);

		return true;
	}

    /// <summary>
    /// One card_store event for each card entry in the chest, each with chest type, card name and
    /// amount; an empty card list records nothing.
    /// </summary>
    public static void RecordCardStore(Chest chest)
    {
        List<CardBase> cardTypes = chest.GetCardBaseList();
        for (int idx = 0; idx < cardTypes.Count; idx++)
        {
            DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
            paramsData.AddParam("chestType", chest.ChestType.ToString());
            paramsData.AddParam("cardName", cardTypes[idx].Name.ToString());
            paramsData.AddParam("cardAmount", cardTypes[idx].Amount);

            DeltaDNA.DDNA.Instance.RecordEvent("card_store", paramsData);
        }
    }

    /// <summary>
    /// Like RecordCardStore, but records card_reward and adds the current level's player name as
    /// missionName.
    /// </summary>
    public static void RecordReward(Chest chest)
    {
        List<CardBase> cardTypes = chest.GetCardBaseList();
        for (int idx = 0; idx < cardTypes.Count; idx++)
        {
            DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
            paramsData.AddParam("chestType", chest.ChestType.ToString());
            paramsData.AddParam("cardName", cardTypes[idx].Name.ToString());
            paramsData.AddParam("cardAmount", cardTypes[idx].Amount);
            paramsData.AddParam("missionName", GameManager.Instance.CurrentLevel.PlayerName);

            DeltaDNA.DDNA.Instance.RecordEvent("card_reward", paramsData);
        }
    }

    /// <summary>
    /// Reads the card's level and remaining amount from CardManager at call time, so call it after
    /// the upgrade is applied if the new level is meant to be reported.
    /// </summary>
    public static void RecordCardUpgrade(eCardName cardName)
    {
        DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
        paramsData.AddParam("cardName", cardName.ToString());
        paramsData.AddParam("cardUpgradeLevel", CardManager.GetCardLevel(cardName));
        paramsData.AddParam("cardLeftAmount", CardManager.GetCurrentCardAmount(cardName));

        DeltaDNA.DDNA.Instance.RecordEvent("card_upgrade", paramsData);
    }

    /// <summary>
    /// Joins the deck's card names with commas and no spaces, e.g. "A,B,C". The first entry is read
    /// directly, so the deck must hold at least one card.
    /// </summary>
    public static void RecordBattleDeck()
    {
        List<Tuple<eCardName, int>> battleDeckCards = CardManager.BattleDeck;
        DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
        string deck = battleDeckCards[0].First.ToString();
        for (int idx = 1; idx < battleDeckCards.Count; ++idx)
        {
            deck += ",";
            deck += battleDeckCards[idx].First.ToString();
        }
        paramsData.AddParam("deck", deck);

        DeltaDNA.DDNA.Instance.RecordEvent("battle_deck", paramsData);
    }

    /// <summary>
    /// missionName uses the current campaign mission when one is set, otherwise the current level's
    /// PlayerName. The other battle recorders below use the same fallback.
    /// </summary>
    public static void RecordBattleDeploy(eCardName cardName)
    {
        DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
        paramsData.AddParam("cardName", cardName.ToString());
        paramsData.AddParam("levelID", GameManager.Instance.CurrentLevel.LevelIdx);
        paramsData.AddParam("levelType", GameManager.Instance.CurrentLevel.LevelType.ToString());
        paramsData.AddParam("playerID", GameManager.Instance.CurrentLevel.PlayerId);
        paramsData.AddParam("playerName", GameManager.Instance.CurrentLevel.PlayerName);
        if (!string.IsNullOrEmpty(RaidManager.Instance.CurrentCampaignMission))
        {
            paramsData.AddParam("missionName", RaidManager.Instance.CurrentCampaignMission);
        }
        else
        {
            paramsData.AddParam("missionName", GameManager.Instance.CurrentLevel.PlayerName);
        }

        DeltaDNA.DDNA.Instance.RecordEvent("battle_deploy", paramsData);
    }

    /// <summary>
    /// Returns silently when GameManager or its current level is absent, and records only when a
    /// DDNA instance exists.
    /// </summary>
    public static void RecordBattleDie(eCardName cardName)
    {
        if (GameManager.Instance == null || GameManager.Instance.CurrentLevel == null)
        {
            return;
        }
        DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
        paramsData.AddParam("cardName", cardName.ToString());
        paramsData.AddParam("levelID", GameManager.Instance.CurrentLevel.LevelIdx);
        paramsData.AddParam("levelType", GameManager.Instance.CurrentLevel.LevelType.ToString());
        paramsData.AddParam("playerID", GameManager.Instance.CurrentLevel.PlayerId);
        paramsData.AddParam("playerName", GameManager.Instance.CurrentLevel.PlayerName);
        if (RaidManager.Instance != null && !string.IsNullOrEmpty(RaidManager.Instance.CurrentCampaignMission))
        {
            paramsData.AddParam("missionName", RaidManager.Instance.CurrentCampaignMission);
        }
        else
        {
            paramsData.AddParam("missionName", GameManager.Instance.CurrentLevel.PlayerName);
        }

        if (DeltaDNA.DDNA.Instance)
        {
            DeltaDNA.DDNA.Instance.RecordEvent("battle_die", paramsData);
        }
    }

    /// <summary>
    /// For enemy strongholds, counts a PvP win in AchievementManager before recording. Other level
    /// types record without counting.
    /// </summary>
    public static void RecordBattleWin()
    {
		if ( GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD )
			{
				AchievementManager.Instance.PVPWins++;
			}
        DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
        paramsData.AddParam("levelID", GameManager.Instance.CurrentLevel.LevelIdx);
        paramsData.AddParam("levelType", GameManager.Instance.CurrentLevel.LevelType.ToString());
        paramsData.AddParam("playerID", GameManager.Instance.CurrentLevel.PlayerId);
        paramsData.AddParam("playerName", GameManager.Instance.CurrentLevel.PlayerName);
        if (!string.IsNullOrEmpty(RaidManager.Instance.CurrentCampaignMission))
        {
            paramsData.AddParam("missionName", RaidManager.Instance.CurrentCampaignMission);
        }
        else
        {
            paramsData.AddParam("missionName", GameManager.Instance.CurrentLevel.PlayerName);
        }

        DeltaDNA.DDNA.Instance.RecordEvent("battle_win", paramsData);
    }

    public static void RecordBattleLoss()
    {
        DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
        paramsData.AddParam("levelID", GameManager.Instance.CurrentLevel.LevelIdx);
        paramsData.AddParam("levelType", GameManager.Instance.CurrentLevel.LevelType.ToString());
        paramsData.AddParam("playerID", GameManager.Instance.CurrentLevel.PlayerId);
        paramsData.AddParam("playerName", GameManager.Instance.CurrentLevel.PlayerName);
        if (RaidManager.Instance != null && !string.IsNullOrEmpty(RaidManager.Instance.CurrentCampaignMission))
        {
            paramsData.AddParam("missionName", RaidManager.Instance.CurrentCampaignMission);
        }
        else
        {
            paramsData.AddParam("missionName", GameManager.Instance.CurrentLevel.PlayerName);
        }

        DeltaDNA.DDNA.Instance.RecordEvent("battle_loss", paramsData);
    }

    /// <summary>
    /// One battle_destroyBuilding event for each call, with the building type and the current
    /// level's identifiers.
    /// </summary>
    public static void RecordDestroyBuildings(eBuildingType buildingType)
    {
        DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
        paramsData.AddParam("buildingType", buildingType.ToString());
        paramsData.AddParam("levelID", GameManager.Instance.CurrentLevel.LevelIdx);
        paramsData.AddParam("levelType", GameManager.Instance.CurrentLevel.LevelType.ToString());
        paramsData.AddParam("playerID", GameManager.Instance.CurrentLevel.PlayerId);
        paramsData.AddParam("playerName", GameManager.Instance.CurrentLevel.PlayerName);
        if (!string.IsNullOrEmpty(RaidManager.Instance.CurrentCampaignMission))
        {
            paramsData.AddParam("missionName", RaidManager.Instance.CurrentCampaignMission);
        }
        else
        {
            paramsData.AddParam("missionName", GameManager.Instance.CurrentLevel.PlayerName);
        }

        DeltaDNA.DDNA.Instance.RecordEvent("battle_destroyBuilding", paramsData);
    }

    /// <summary>
    /// Reports the reticle's card, its world position as Vector3 text, and the target name,
    /// together with the current level's identifiers.
    /// </summary>
    public static void RecordBattleTarget(TargetReticle target)
    {
        DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
        paramsData.AddParam("cardName", target.CardName.ToString());
        paramsData.AddParam("targetPosition", target.cachedTransform.position.ToString());
        paramsData.AddParam("targetBuilding", target.TargetName);
        paramsData.AddParam("levelID", GameManager.Instance.CurrentLevel.LevelIdx);
        paramsData.AddParam("levelType", GameManager.Instance.CurrentLevel.LevelType.ToString());
        paramsData.AddParam("playerID", GameManager.Instance.CurrentLevel.PlayerId);
        paramsData.AddParam("playerName", GameManager.Instance.CurrentLevel.PlayerName);
        if (!string.IsNullOrEmpty(RaidManager.Instance.CurrentCampaignMission))
        {
            paramsData.AddParam("missionName", RaidManager.Instance.CurrentCampaignMission);
        }
        else
        {
            paramsData.AddParam("missionName", GameManager.Instance.CurrentLevel.PlayerName);
        }

        DeltaDNA.DDNA.Instance.RecordEvent("battle_target", paramsData);
    }

    /// <summary>
    /// Records building_place with the building's type and level plus the current level's
    /// identifiers.
    /// </summary>
    public static void RecordBuildingPlace(Building building)
    {
        DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
        paramsData.AddParam("buildingType", building.buildingType.ToString());
        paramsData.AddParam("buildingLevel", building.Level);
        paramsData.AddParam("levelID", GameManager.Instance.CurrentLevel.LevelIdx);
        paramsData.AddParam("levelType", GameManager.Instance.CurrentLevel.LevelType.ToString());
        paramsData.AddParam("playerID", GameManager.Instance.CurrentLevel.PlayerId);
        paramsData.AddParam("playerName", GameManager.Instance.CurrentLevel.PlayerName);

        DeltaDNA.DDNA.Instance.RecordEvent("building_place", paramsData);
    }

    /// <summary>
    /// Start time is NetworkManager.Now converted with DateTime's default ToString, so its text
    /// format follows the current culture.
    /// </summary>
    public static void RecordTrainingStart(eBuildingType buildingType, eCardName trainingCard)
    {
        DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
        paramsData.AddParam("buildingType", buildingType.ToString());
        paramsData.AddParam("trainingCard", trainingCard.ToString());
        paramsData.AddParam("trainingStartTime", NetworkManager.Now.ToString());

        DeltaDNA.DDNA.Instance.RecordEvent("training_start", paramsData);
    }

    /// <summary>
    /// Counterpart of RecordTrainingStart; matching the two by building and card gives the training
    /// duration.
    /// </summary>
    public static void RecordTrainingFinish(eBuildingType buildingType, eCardName trainingCard)
    {
        DeltaDNA.EventBuilder paramsData = new DeltaDNA.EventBuilder();
        paramsData.AddParam("buildingType", buildingType.ToString());
        paramsData.AddParam("trainingCard", trainingCard.ToString());
        paramsData.AddParam("trainingEndTime", NetworkManager.Now.ToString());

        DeltaDNA.DDNA.Instance.RecordEvent("training_finish", paramsData);
    }

	/// <summary>
	/// Handles a finished construction or upgrade. It logs the gold spend, runs the level tracker
	/// for mansion, blacksmith, alchemist, lounge or outpost, records a DeltaDNA transaction, and
	/// returns an EMEvent. A level of 1 or less is reported as a construction and higher levels as
	/// an upgrade.
	/// </summary>
	public static EMEvent UpgradeBuilding( eBuildingCategory buildingCategory,  eBuildingType buildingType, int level, 
			int coinsSpent, bool instantFinish, int rumSpent, int skullSpent, int pearlSpent, int mansionLevel )
	{
		// CurrencyUse also ignores non-positive amounts; checking here just avoids building its
		// label.
		if(coinsSpent > 0)
		{
			CurrencyUse( InGameCurrency.GOLD, coinsSpent, "Building upgraded - " + buildingCategory.ToString() + " - " + buildingType.ToString() + " level " + level.ToString() );
		}
		//New mansion level
		switch( buildingType )
		{
			case eBuildingType.MANSION:
			{
				//Track the new level up
				MansionConstruction( level );
				break;
			}
			case eBuildingType.BLACKSMITH:
			{
				//Track the new level up
				BlacksmithConstruction( level );
				break;
			}
			case eBuildingType.MAD_ALCHEMIST:
			{
				//Track the new level up
				MadAlchemistConstruction( level );
				break;
			}
			case eBuildingType.LEADERS_LOUNGE:
			{
				//Track the new level up
				LeadersLoungeConstruction( level );
				break;
			}
			case eBuildingType.OUTPOST:
			{
				//Track the new level up
				OutpostConstruction(level);
				break;
			}
		}

		Hashtable data = new Hashtable();

		switch (buildingCategory)
		{
			case eBuildingCategory.MILITARY:
			case eBuildingCategory.SUPPORT:
				AddPlayerLevel (data);
				AddMansionLevel (data);
				AddSessionCount (data);
				AddMultiplayerAttackCount (data);
				AddIAPMade (data);
				data.Add ("Insta Finish Used", instantFinish ? 1 : 0);
				if (buildingType == eBuildingType.MANSION)
				{
					Hashtable tempHashtable = new Hashtable ();
					tempHashtable.Add ("Pirate Mine", BuildingManager.Instance.GetAmountOfBuilding (eBuildingType.MINE));
					tempHashtable.Add ("Bomb-o-Clock", BuildingManager.Instance.GetAmountOfBuilding (eBuildingType.BOMB_O_CLOCK));
					tempHashtable.Add ("Freeze Trap", BuildingManager.Instance.GetAmountOfBuilding (eBuildingType.PIRATE_TRAP));
					tempHashtable.Add ("Wall", BuildingManager.Instance.GetAmountOfBuilding (eBuildingType.WALL));
					tempHashtable.Add ("Wall Corner", BuildingManager.Instance.GetAmountOfBuilding (eBuildingType.WALL_CORNER));
					tempHashtable.Add ("Guard Scallywag", BuildingManager.Instance.GetAmountOfBuilding (eBuildingType.DEFENSIVE_UNIT_SCALLYWAG));
					tempHashtable.Add ("Guard Scoundrel", BuildingManager.Instance.GetAmountOfBuilding (eBuildingType.DEFENSIVE_UNIT_SCOUNDREL));
					tempHashtable.Add ("Guard Clubber", BuildingManager.Instance.GetAmountOfBuilding (eBuildingType.DEFENSIVE_UNIT_CLUBBER));
					tempHashtable.Add ("Guard Sea Dog", BuildingManager.Instance.GetAmountOfBuilding (eBuildingType.DEFENSIVE_UNIT_SEADOG));
					tempHashtable.Add ("Hitpoint Totem", BuildingManager.Instance.GetAmountOfBuilding (eBuildingType.BUFF_TOTEM));
				}
				break;
			case eBuildingCategory.DEFENSIVE:
				switch (buildingType)
				{
					case eBuildingType.MINE:
					case eBuildingType.DEFENSIVE_UNIT_CLUBBER:
						break;
					default:
						if (buildingType != eBuildingType.DEFENSIVE_UNIT_SCALLYWAG &&
							buildingType != eBuildingType.DEFENSIVE_UNIT_SCOUNDREL &&
							buildingType != eBuildingType.DEFENSIVE_UNIT_SEADOG
						)
						{
							AddPlayerLevel (data);
							AddMansionLevel (data);
							AddSessionCount (data);
							AddIAPMade (data);
							data.Add ("Insta Finish Used", instantFinish ? 1 : 0);
						}
						break;
				}
				break;
		}

        Hashtable paramsData = new Hashtable();
        AddPlayerLevel(paramsData);
        AddMansionLevel(paramsData);
        AddTotalTimeSpent(paramsData);
        AddSessionCount(paramsData);
        AddIAPMade(paramsData);
        paramsData.Add("Insta Finish Used", instantFinish ? 1 : 0);

        // A level of 0 or 1 counts as a new building: level 1 gives "Building Constructed" and
        // level 2 gives "Building Upgraded".
        string name = level <= 1 ? "Building Constructed" : "Building Upgraded";

        //DeltaDNA event
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        // The received item is the type plus level + 1 in three digits, so MANSION at level 4
        // gives MANSION_005, while the returned EMEvent below uses the level itself, MANSION_004.
        // All four currencies are listed in productsSpent, including those with zero amounts.
        _providerInfo.AddParam("userLevel", GameManager.Instance.XPLevel)
                                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                                        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                        .AddParam("rum", GameManager.Instance.GetRumAmount())
                                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                                        .AddParam("transactionName", name)
                                        .AddParam("transactionType", "TRADE")
                                        .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                                        .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddItem(buildingType.ToString() + "_" + String.Format("{0:000}", level + 1), "BUILDING", 1))
                                        .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("GOLD", "GRIND", coinsSpent).AddVirtualCurrency("RUM", "GRIND", rumSpent).AddVirtualCurrency("PEARLS", "GRIND", pearlSpent).AddVirtualCurrency("SKULLS", "GRIND", skullSpent));
        DeltaDNA.DDNA.Instance.RecordEvent("transaction", _providerInfo);

        return new EMEvent("Base Progression Economy", "Building Name", buildingType.ToString() + "_" + String.Format("{0:000}", level), paramsData);
	}

	/// <summary>
	/// Returns an EMEvent for a cancelled upgrade with the lost gold, player level and session
	/// count; nothing is recorded here.
	/// </summary>
	public static EMEvent UpgradeBuildingCanceled( string buildingType, int goldLost )
	{
		Hashtable data = new Hashtable();

		AddPlayerLevel(data);
		AddSessionCount(data);
		data.Add("Gold lost", goldLost);

		return new EMEvent( "Upgrade Building Canceled", "Building", buildingType, data );
	}

	public static EMEvent BuyPremiumItem( string itemType, string itemName, int skullsSpent )
	{
		return null;
	}

	/// <summary>
	/// Returns null for a zero or negative spend. Otherwise it returns an EMEvent named after the
	/// currency member, e.g. "Use GOLD" for GOLD, with the item as its value.
	/// </summary>
	public static EMEvent CurrencyUse( InGameCurrency currencyType, int spendAmount, string item )
	{
		//Not even valid
		if( spendAmount <=0 )
		{
			return null;
		}

		Hashtable data = new Hashtable();

		AddPlayerLevel (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		AddMansionLevel (data);
		data.Add("Spend amount", spendAmount);

        Hashtable paramsData = new Hashtable();
        paramsData.Add("Item", item);
        paramsData.Add("Spend amount", spendAmount);
        AddMansionLevel(paramsData);

        return new EMEvent( "Use " + currencyType.ToString(), "Item", item, data );
	}

	/// <summary>
	/// Logs the rum spend through CurrencyUse, which is skipped when rumSpent is 0 or less, then
	/// records a TRADE transaction of one CONSUMABLE for rumSpent RUM. The method returns null.
	/// </summary>
	public static EMEvent BuyConsumable( string consumableType, int rumSpent )
	{
		CurrencyUse( InGameCurrency.RUM, rumSpent, "Consumable - " + consumableType.ToString() );

        //DeltaDNA event
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("userLevel", GameManager.Instance.XPLevel)
                                        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                                        .AddParam("rum", GameManager.Instance.GetRumAmount())
                                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                                        .AddParam("transactionName", "Buy Consumable")
                                        .AddParam("transactionType", "TRADE")
                                        .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                                        .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddItem(consumableType, "CONSUMABLE", 1))
                                        .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("RUM", "GRIND", rumSpent));
        DeltaDNA.DDNA.Instance.RecordEvent("transaction", _providerInfo);

		return null;
	}

	/// <summary>
	/// Counts one use of the consumable type for the current raid. Before the first RaidStarted the
	/// counter is null and the call is ignored. The return value is null either way.
	/// </summary>
	public static EMEvent UseConsumable( PowerupType consumableType, bool isPvP, string evilPirateLevelName )
	{
		if( consumableCounter != null )
		{
			if( consumableCounter.ContainsKey( consumableType ) )
			{
				consumableCounter[consumableType] += 1;
			}
			else
			{
				consumableCounter.Add( consumableType, 1 );
			}
		}

		return null;
	}

	/// <summary>
	/// Records a TRADE transaction of one UNIT for rumSpent RUM and returns an EMEvent with rum and
	/// skull spend; the skull amount appears only in the EMEvent table.
	/// </summary>
	public static EMEvent TrainUnit(string trainType, string unitName, bool instantFinish, int rumSpent, int skullsSpent )
	{
        //DeltaDNA event
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("userLevel", GameManager.Instance.XPLevel)
                                        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                                        .AddParam("rum", GameManager.Instance.GetRumAmount())
                                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                                        .AddParam("transactionName", "Train Unit")
                                        .AddParam("transactionType", "TRADE")
                                        .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                                        .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddItem(unitName, "UNIT", 1))
                                        .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("RUM", "GRIND", rumSpent));
        DeltaDNA.DDNA.Instance.RecordEvent("transaction", _providerInfo);

        Hashtable paramsData = new Hashtable();
        AddPlayerLevel(paramsData);
        AddTotalTimeSpent(paramsData);
        AddSessionCount(paramsData);
        paramsData.Add("Rum spent", rumSpent);
        paramsData.Add("Skulls spent", skullsSpent);

        Hashtable data = new Hashtable();
        data.Add("Rum Spent", rumSpent);
        AddMansionLevel(data);

        // Joins type and unit as "type - unit". An empty unit name leaves just the type, and an
        // empty type with a unit gives " - unit".
        return new EMEvent("Train Unit", "Unit", (trainType == string.Empty ? string.Empty : trainType) + (unitName == string.Empty ? string.Empty : " - " + unitName), paramsData);
	}

	/// <summary>
	/// Reports an instant finish of a training queue. Per-unit counts go into the EMEvent table,
	/// and units with a positive count become items in the DeltaDNA transaction alongside the rum
	/// and skulls spent.
	/// </summary>
	public static EMEvent InstantFinishedUnits(int unitAmount, int skullsSpent, int rumSpent, int scallywags, int scoundrels, int clubbers, int seadogs, int catapults, int cannons, int zeppelins, int sappers, int maids, int kongs, float queueLengthInMinutes, eBuildingType buildingType )
	{
		Hashtable paramsData = new Hashtable();
		AddTotalTimeSpent(paramsData);
		AddSessionCount(paramsData);
		paramsData.Add("Unit amount", unitAmount);
		paramsData.Add("Scallywags", scallywags);
		paramsData.Add("Scoundrels", scoundrels);
		paramsData.Add("Clubbers", clubbers);
		paramsData.Add("Seadogs", seadogs);
		paramsData.Add("Catapults", catapults);
		paramsData.Add("Cannons", cannons);
		paramsData.Add("Zeppelins", zeppelins);
		paramsData.Add("Sappers", sappers);
		paramsData.Add("Maids", maids);
		paramsData.Add("Kongs", kongs);
		paramsData.Add("Skulls spent", skullsSpent);
		paramsData.Add("Queue Length", queueLengthInMinutes);
		paramsData.Add("Rum spent", rumSpent);

        //DeltaDNA event

        DeltaDNA.ProductBuilder unitProducts = new DeltaDNA.ProductBuilder();

        // Only positive counts become products. Seadogs are sent under the name CRAZY_CANNONEER,
        // maids under FIRST_MAID and kongs under CALICO_KONG.
        if (scallywags > 0)
            unitProducts.AddItem("SCALLYWAG", "UNIT", scallywags);
        if (scoundrels > 0)
            unitProducts.AddItem("SCOUNDRELL", "UNIT", scoundrels);
        if (clubbers > 0)
            unitProducts.AddItem("CLUBBER", "UNIT", clubbers);
        if (seadogs > 0)
            unitProducts.AddItem("CRAZY_CANNONEER", "UNIT", seadogs);
        if (cannons > 0)
            unitProducts.AddItem("CANNON_UNIT", "UNIT", cannons);
        if (zeppelins > 0)
            unitProducts.AddItem("ZEPPELIN", "UNIT", zeppelins);
        if (sappers > 0)
            unitProducts.AddItem("SAPPER", "UNIT", sappers);
        if (maids > 0)
            unitProducts.AddItem("FIRST_MAID", "UNIT", maids);
        if (kongs > 0)
            unitProducts.AddItem("CALICO_KONG", "UNIT", kongs);

        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("userLevel", GameManager.Instance.XPLevel)
                                        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                                        .AddParam("rum", GameManager.Instance.GetRumAmount())
                                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                                        .AddParam("transactionName", "Train Unit")
                                        .AddParam("transactionType", "TRADE")
                                        .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                                        .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("productsReceived", unitProducts)
                                        .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("RUM", "GRIND", rumSpent).AddVirtualCurrency("SKULLS", "PREMIUM", skullsSpent));
        DeltaDNA.DDNA.Instance.RecordEvent("transaction", _providerInfo);

		// The value is the mansion level in three digits, e.g. 7 gives "007".
		return new EMEvent( "Insta Train Units", "Mansion level", String.Format("{0:000}",GameManager.Instance.MansionLevel), paramsData );
	}

	/// <summary>
	/// Returns an EMEvent with the tapped value, player level and total time; nothing is recorded
	/// here.
	/// </summary>
	public static EMEvent PromotionServed( string tapped )
	{
		Hashtable data = new Hashtable();

		AddPlayerLevel(data);
		AddTotalTimeSpent(data);

		return new EMEvent( "Promo Served", "Tapped", tapped, data );
	}

	/// <summary>
	/// The event value is the player level in three digits; the skull count goes into the table.
	/// </summary>
	public static EMEvent IAPMenuTap( int skullsPossessed )
	{
		Hashtable data = new Hashtable();

		AddPlayerLevel(data);
		AddTotalTimeSpent(data);

		data.Add("Skulls possessed", skullsPossessed);

		return new EMEvent( "IAPMenuTap", "Player level", String.Format("{0:000}",GameManager.Instance.XPLevel), data );
	}
	
    private static EMEvent FirstPurchase(string purchaseName, int skullsEarned)
	{
		return null;
	}

    /// <summary>
    /// Pack names that InAppPurchase selects from the final digit 0-5 of the product id.
    /// </summary>
    private static string[] iapNames = { "Handful of Skulls", "Bunch of Skulls", "Bag of Skulls", "Crate of Skulls", "Chest of Skulls", "Chamber of Skulls" };

	/// <summary>
	/// Derives a display name for the bought skull pack, sets the FirstPurchase bit on the first
	/// purchase, and returns an EMEvent with a wide snapshot of player figures. It records no
	/// DeltaDNA event; InAppTransactionGoogleDDNA does that for Google purchases.
	/// </summary>
	public static EMEvent InAppPurchase( StoreData productData, string currency)
	{
        string skullPackName = "NaN";
        // Every index is tested and the last match wins. "pack_3" gives "Crate of Skulls", an id
        // ending in 13 also matches 3, and an id ending in 6-9 or a letter keeps "NaN".
        for (int i = 0; i < iapNames.Length; i++)
        {
            if (productData.productId.EndsWith(i.ToString()))
            {
                skullPackName = iapNames[i];
            }
        }

        float price = productData.price;

        int skullsEarned = productData.yield;
        //Set first purchase flag to true, if not already.
        if (!IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
        {
            // The bit is set before AddIAPMade runs below, so for the first purchase the returned
            // table already reports IAP Made as 1.
            SetFirstTimeEvent(FirstTimeEvents.FirstPurchase, true);
            FirstPurchase(skullPackName, skullsEarned);
        }

		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddBuilderCount (data);
		AddFriendCount (data);
		AddRumBalance (data);
		AddCoinBalance (data);
		AddDefencePoints (data);
		AddNotoriety (data);
		AddLeader (data);
		AddSkullBalance (data);
		AddSkullsSpent (data);
		AddGangJoined (data);
		AddMansionLevel (data);
		AddMultiplayerAttackCount (data);
		AddIAPMade (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		AddFacebookCallCompleted (data);
		AddStoreType (data);

		return new EMEvent("IAP Purchased", "IAP Name", skullPackName, data);
	}

	/// <summary>
	/// Track google transaction to DeltaDNA
	/// </summary>
	/// <param name="transaction"></param>
	public static void InAppTransactionGoogleDDNA(IAPTransaction transaction)
	{
		// A null transaction records nothing.
		if (transaction == null)
			return;

		// Dividing micros by 10,000 gives hundredths of the currency unit: 4,990,000 micros (4.99)
		// becomes 499. Integer division drops any remainder below a hundredth, and the result is
		// cast to int after dividing.
		int amountOfMoney = (int)((transaction.priceamountmicros) / 10000);

		DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        // A PURCHASE transaction carrying the order id, product id and purchase token as receipt.
        // The player receives transaction.yield skulls as PREMIUM and spends the amount above in
        // the transaction's currency code.
        _providerInfo.AddParam("userLevel", GameManager.Instance.XPLevel)
                                        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                                        .AddParam("rum", GameManager.Instance.GetRumAmount())
                                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                                        .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                                        .AddParam("transactionName", "IAP - " + transaction.productdescription)
                                        .AddParam("transactionType", "PURCHASE")
                                        .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("transactionID", transaction.orderid)
                                        .AddParam("productID", transaction.productid)
                                        .AddParam("transactionServer", "GOOGLE")
                                        .AddParam("transactionReceipt", transaction.purchasetoken)
                                        .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddVirtualCurrency("SKULLS", "PREMIUM", transaction.yield))
                                        .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddRealCurrency(transaction.currencycode, amountOfMoney));
        DeltaDNA.DDNA.Instance.RecordEvent("transaction", _providerInfo);
	}

	/// <summary>
	/// Builds an IAP EMEvent with the success flag and store. A transaction whose developer payload
	/// is not "SF" is attached whole, while an "SF" one contributes only its product id. A null
	/// transaction adds neither.
	/// </summary>
	internal static EMEvent InAppPurchaseAndroid(IAPTransaction currentTransaction, bool success)
	{
		Hashtable data = new Hashtable();
		data.Add("success", success ? 1 : 0);
		data.Add("store", (int)Config.currentStore);
		if(currentTransaction != null && currentTransaction.developerpayload != "SF")
		{
			// In test builds the caller's transaction object is itself changed to carry "Test" as
			// its payload before it is attached.
			if(Config.testBuild)
			{
				currentTransaction.developerpayload = "Test";
			}
			data.Add ("transaction", currentTransaction);
		}
		else if(currentTransaction != null)
		{
			data.Add ("productId", currentTransaction.productid);
		}
		return new EMEvent("IAP", data);
	}

	/// <summary>
	/// Returns an EMEvent for a first exchange with the pack name, skulls spent and player level.
	/// </summary>
	public static EMEvent FirstExchange( string packName, int skullsSpent )
	{
		Hashtable data = new Hashtable();
		data.Add("Skulls spent", skullsSpent);
		AddPlayerLevel( data );

		return new EMEvent( "First exchange", "Pack", packName, data );
	}

	/// <summary>
	/// Sets the first gold or first rum exchange bit when it applies, records a TRADE transaction
	/// of skulls for the earned currency, and returns an EMEvent labelled by currency with
	/// fillAmount as its value.
	/// </summary>
	public static EMEvent ExchangeSkulls( InGameCurrency exchangedTo, int currencyEarned, int skullsSpent, string fillAmount )
	{
        //Set flag to played_done, if not already done.
        if (exchangedTo == InGameCurrency.GOLD)
        {
            if (!IsFirstTimeEventDone(FirstTimeEvents.FirstGoldExchange))
            {
                SetFirstTimeEvent(FirstTimeEvents.FirstGoldExchange, true);
            }
        }
        else if (exchangedTo == InGameCurrency.RUM)
        {
            if (!IsFirstTimeEventDone(FirstTimeEvents.FirstRumExchange))
            {
                SetFirstTimeEvent(FirstTimeEvents.FirstRumExchange, true);
            }
        }


		// Any currency other than RUM is labelled Gold, not just GOLD. ToUpper below turns these
		// into GOLD or RUM for DeltaDNA.
		string currencyType = "Gold";
		switch(exchangedTo)
		{
			case InGameCurrency.RUM:
			{
				currencyType = "Rum";
				break;
			}
		}


        //DeltaDNA event
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("userLevel", GameManager.Instance.XPLevel)
                                        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                                        .AddParam("rum", GameManager.Instance.GetRumAmount())
                                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                                        .AddParam("transactionName", "Skull Exchange")
                                        .AddParam("transactionType", "TRADE")
                                        .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                                        .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddVirtualCurrency(currencyType.ToUpper(), "GRIND", currencyEarned))
                                        .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("SKULLS", "PREMIUM", skullsSpent));
        DeltaDNA.DDNA.Instance.RecordEvent("transaction", _providerInfo);

		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddBuilderCount (data);
		AddFriendCount (data);
		AddRumBalance (data);
		AddCoinBalance (data);
		AddDefencePoints (data);
		AddNotoriety (data);
		AddLeader (data);
		AddSessionCount (data);
		AddTotalTimeSpent (data);
		AddSkullBalance (data);
		AddSkullsSpent (data);
		AddGangJoined (data);
		AddMansionLevel (data);
		AddMultiplayerAttackCount (data);
		AddIAPMade (data);

		return new EMEvent( "Soft currency", currencyType, fillAmount, data );
	}

	/// <summary>
	/// Builds a broad snapshot of player figures and returns a Progress EMEvent labelled Player
	/// Level or Mansion Level, with the level in three digits, e.g. 12 gives "012".
	/// </summary>
	public static EMEvent ReachedLevel(LevelUpType levelUp, int level, int skullReward, int goldReward, int rumReward  )
	{
		Hashtable data = new Hashtable();
		
		AddBuilderCount (data);
		AddFriendCount (data);
		AddRumBalance (data);
		AddRumSpent (data);
		AddCoinBalance (data);
		AddCoinsSpent (data);
		AddDefencePoints (data);
		AddNotoriety (data);
		AddLeader (data);
		AddSkullBalance (data);
		AddSkullsSpent (data);
		AddGangJoined (data);
		AddMansionLevel (data);
		AddMultiplayerDefendCount (data);
		AddMultiplayerAttackCount (data);
		AddIAPMade (data);
		AddLevelTimeSpent (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		AddDailyMissionsCompleted (data);
		AddFacebookCallCompleted (data);
		AddGameCenterAdded (data);

		// The level timer is cleared only after AddLevelTimeSpent has captured it above. The event
		// therefore carries the time spent in the finished mansion level, and the next level
		// starts from 0.
		if( levelUp == LevelUpType.MansionLevel)
		{
			GameManager.Instance.LevelPlayTime = 0.0f;
		}

		string levelString = "Player Level";

		if( levelUp == LevelUpType.MansionLevel )
		{
			levelString = "Mansion Level";
		}

		return new EMEvent( "Progress", levelString, String.Format("{0:000}", level), data );
	}

    /// <summary>
    /// sessionPaused carries the device id and current balances. SessionEnd sends a similar set
    /// without the device id, and SendResetEvent adds total minutes played instead of the session
    /// count.
    /// </summary>
    public static void SessionPaused()
    {
        DeltaDNA.EventBuilder _params = new DeltaDNA.EventBuilder();
        _params.AddParam("mansionLevel", GameManager.Instance.MansionLevel).AddParam("rum", GameManager.Instance.GetRumAmount())
                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                        .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                        .AddParam("deviceID", NetworkManager.GetUniqueDeviceID())
                        .AddParam("sessionCount", EventManager.Instance.SessionCount);
        DDNA.Instance.RecordEvent("sessionPaused", _params);
    }

	/// <summary>
	/// Records a REWARD transaction. Each collected currency is listed only when positive, with
	/// pearls as PREMIUM_GRIND and skulls as PREMIUM, and a positive rumSpent is listed as spent.
	/// With all amounts at zero, both product lists stay empty.
	/// </summary>
	public static void CollectReward( string transactionName, int goldCollected = 0, int rumCollected = 0, int skullsCollected = 0, int pearlsCollected = 0, int rumSpent = 0)
	{
		DeltaDNA.ProductBuilder received = new DeltaDNA.ProductBuilder();
		if(goldCollected > 0)
			received.AddVirtualCurrency("GOLD", "GRIND", goldCollected);
		if(rumCollected > 0)
			received.AddVirtualCurrency("RUM", "GRIND", rumCollected);
		if(skullsCollected > 0)
			received.AddVirtualCurrency("SKULLS", "PREMIUM", skullsCollected);
		if(pearlsCollected > 0)
			received.AddVirtualCurrency("PEARLS", "PREMIUM_GRIND", pearlsCollected);

        DeltaDNA.ProductBuilder spent = new DeltaDNA.ProductBuilder();
        if(rumSpent > 0)
            spent.AddVirtualCurrency("RUM", "GRIND", rumSpent);

		//DeltaDNA event
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("userLevel", GameManager.Instance.XPLevel)
                                        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                                        .AddParam("rum", GameManager.Instance.GetRumAmount())
                                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                                        .AddParam("transactionName", transactionName)
                                        .AddParam("transactionType", "REWARD")
                                        .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                                        .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("productsReceived", received)
                                        .AddParam("deviceID", NetworkManager.GetUniqueDeviceID())
                                        .AddParam("productsSpent", spent);
        DeltaDNA.DDNA.Instance.RecordEvent("transaction", _providerInfo);
	}

	/// <summary>
	/// Records a LOST transaction for resources taken from the player. mansionLevel here carries
	/// the enemy player's level, not the player's own, and only positive rum or gold amounts are
	/// listed as spent.
	/// </summary>
	public static void ResourcesLost(string transactionName, string defenderID, int enemyPlayerMansionLevel, int goldLost = 0, int rumLost = 0)
	{
		DeltaDNA.ProductBuilder spent = new DeltaDNA.ProductBuilder();
		if(rumLost > 0)
			spent.AddVirtualCurrency("RUM", "GRIND", rumLost);
		if(goldLost > 0)
			spent.AddVirtualCurrency("GOLD", "GRIND", goldLost);

		//DeltaDNA event
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("defenderID", defenderID)
                                        .AddParam("mansionLevel", enemyPlayerMansionLevel)
                                        .AddParam("transactionName", transactionName)
                                        .AddParam("transactionType", "LOST")
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("deviceID", NetworkManager.GetUniqueDeviceID())
                                        .AddParam("productsReceived", new DeltaDNA.ProductBuilder())
                                        .AddParam("productsSpent", spent);
        DeltaDNA.DDNA.Instance.RecordEvent("transaction", _providerInfo);

	}

    /// <summary>
    /// sessionEnd carries the balances and session count as they stand when it is called.
    /// </summary>
    public static void SessionEnd()
    {
        DeltaDNA.EventBuilder _params = new DeltaDNA.EventBuilder();
        _params.AddParam("mansionLevel", GameManager.Instance.MansionLevel).AddParam("rum", GameManager.Instance.GetRumAmount())
                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                        .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                        .AddParam("sessionCount", EventManager.Instance.SessionCount);
        DDNA.Instance.RecordEvent("sessionEnd", _params);
    }

    /// <summary>
    /// gameReset carries balances, total minutes played and realtime, read at the moment of the
    /// call.
    /// </summary>
    public static void SendResetEvent()
    {
        DeltaDNA.EventBuilder _params = new DeltaDNA.EventBuilder();
        _params.AddParam("mansionLevel", GameManager.Instance.MansionLevel).AddParam("rum", GameManager.Instance.GetRumAmount())
                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                        .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                        .AddParam("clientVersion", DDNA.Instance.ClientVersion);
        DDNA.Instance.RecordEvent("gameReset", _params);
    }


    //Used to track how long time player has spent on a certain window. Send an event of the time when the window is closed.
    private static Dictionary<string, DateTime> _timeTracks = new Dictionary<string, DateTime>();

    /// <summary>
    /// Returns a Navigation EMEvent for a window with storage fill percentages, play figures and
    /// the seconds spent on it, and records a matching uiInteraction. Gold and rum are given as
    /// percent of capacity, so 3000 of 10000 gold gives 30.
    /// </summary>
    public static EMEvent Navigation(string viewed, double time)
    {
		Hashtable data = new Hashtable ();
		AddIAPMade (data);
		AddPlayerLevel (data);
		AddMansionLevel (data);
		AddSkullBalance (data);
		float coin = (float)GameManager.Instance.GetGoldAmount () / (float)GameManager.Instance.GetGoldAmountMax ();
		coin *= 100f;
		float rum = (float)GameManager.Instance.GetRumAmount () / (float)GameManager.Instance.GetRumAmountMax ();
		rum *= 100f;
		data.Add ("Current rum storage", rum);
		data.Add ("Current gold storage", coin);
		data.Add ("In-game time spent", MinutesSpentInGame);
		data.Add ("Session count", EventManager.Instance.SessionCount);
		data.Add ("In-game time spent on window", time);
		data.Add ("Purchase made", GameManager.Instance.IapsMade);

        // Only the three shop windows get a First time entry, read from FTEFlags; this method does
        // not set those bits.
        if (viewed == "Premium Items")
        {
            data.Add("First time", IsFirstTimeEventDone(FirstTimeEvents.FirstPremiumItemWindowView) ? "1" : "0");
        }
        else if (viewed == "Skulls")
        {
            data.Add("First time", IsFirstTimeEventDone(FirstTimeEvents.FirstSkullWindowView) ? "1" : "0");
        }
        else if (viewed == "Soft Currency")
        {
            data.Add("First time", IsFirstTimeEventDone(FirstTimeEvents.FirstSoftCurrencyWindowView) ? "1" : "0");
        }
        // The empty location makes UIInteraction leave out UILocation.
        UIInteraction("Window opened", "", viewed, "Window");
        return new EMEvent("Navigation", "Window opened", viewed, data);
	}

    /// <summary>
    /// Ignores windowType and stops every known timer. Each timer that was running produces its own
    /// Navigation report with its elapsed seconds, so closing one window also ends timers for any
    /// other tracked windows still open.
    /// </summary>
    public static void WindowClosed(PanelContainer.ContainerID windowType)
    {
        // Shared output slot, read only right after a StopTimetrack call that returned true and
        // set it.
        double time = 0;
        if (StopTimetrack("skulls", ref time))
        {
            SendWindowClosedEvent("Skulls", time);
        }
        if (StopTimetrack("premium_item", ref time))
        {
            SendWindowClosedEvent("Premium Items", time);
        }
        if (StopTimetrack("soft_currency", ref time))
        {
            SendWindowClosedEvent("Soft Currency", time);
        }
        if (StopTimetrack("special_offer", ref time))
        {
            SendWindowClosedEvent("Special Offers", time);
        }
		if (StopTimetrack("pearl_shop", ref time))
		{
			SendWindowClosedEvent("Pearl Shop", time);
		}
        if (StopTimetrack("shop_window", ref time))
        {
            SendWindowClosedEvent("Shop Window", time);
        }
        if (StopTimetrack("map", ref time))
        {
            SendWindowClosedEvent("Map", time);
        }
        if (StopTimetrack("tournaments", ref time))
        {
            SendWindowClosedEvent("Tournaments", time);
        }
        if (StopTimetrack("leaders", ref time))
        {
            SendWindowClosedEvent("Leaders", time);
        }
        if (StopTimetrack("chat", ref time))
        {
            SendWindowClosedEvent("Chat", time);
        }
        if (StopTimetrack("player_search", ref time))
        {
            SendWindowClosedEvent("Player Search", time);
        }
    }

    /// <summary>
    /// Keeps the first start time when the id is already running, so opening the same window again
    /// does not restart its clock.
    /// </summary>
    public static void StartTimetrack(string id)
    {
        if (_timeTracks.ContainsKey(id))
        {
            return;
        }
        _timeTracks.Add(id, NetworkManager.Now);
    }

    /// <summary>
    /// Returns false for an id that is not running. Otherwise it sets time to the elapsed seconds
    /// from CompareTimeStamp and forgets the id, so a second stop for the same id returns false.
    /// </summary>
    private static bool StopTimetrack(string id, ref double time)
    {
        if (!_timeTracks.ContainsKey(id))
        {
            return false;
        }
        TimeSpan timeSpan = NetworkManager.Instance.CompareTimeStamp(NetworkManager.Now, _timeTracks[id]);
        time = timeSpan.TotalSeconds;
        _timeTracks.Remove(id);

        return true;
    }

    /// <summary>
    /// Stops and reports the timer for one shop category. Categories other than decorative, skulls
    /// and currency return without touching any timer.
    /// </summary>
    public static void StopTimetrack(eBuildingShopCategory category)
    {
        string id;
        string param;
        switch (category)
        {
            case eBuildingShopCategory.DECORATIVE: param = "Premium Items"; id = "premium_item"; break;
            case eBuildingShopCategory.SKULLS: param = "Skulls"; id = "skulls"; break;
            case eBuildingShopCategory.CURRENCY: param = "Soft Currency"; id = "soft_currency"; break;
            default: return;
        }
        double time = 0;
        if (StopTimetrack(id, ref time))
        {
            SendWindowClosedEvent(param, time);
        }
    }

    /// <summary>
    /// Stops any timer by id, but only player_search produces a report; other ids are just removed.
    /// </summary>
    public static void StopTimetrack(string id)
    {
        double time = 0;
        if (StopTimetrack(id, ref time) && id == "player_search")
        {
            SendWindowClosedEvent("Player Search", time);
        }
    }

    /// <summary>
    /// Window-close reports go through Navigation with the measured seconds.
    /// </summary>
    private static void SendWindowClosedEvent(string param, double time)
    {
        Navigation(param, time);
    }

    /// <summary>
    /// Records uiInteraction with the action, name, type and player levels; UILocation is added
    /// only when location is not the empty string.
    /// </summary>
    private static void UIInteraction(string action, string location, string name, string type)
    {
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                        .AddParam("userLevel", GameManager.Instance.XPLevel)
                                        .AddParam("UIAction", action)
                                        .AddParam("UIName", name)
                                        .AddParam("UIType", type)
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion);
        if (location != string.Empty)
        {
            _providerInfo.AddParam("UILocation", location);
        }
        DeltaDNA.DDNA.Instance.RecordEvent("uiInteraction", _providerInfo);
    }

	/// <summary>
	/// Returns an EMEvent named after the result with gold and rum rewards and the bonuses as its
	/// value.
	/// </summary>
	public static EMEvent AttackColony( string result, int coinReward, int rumReward, string bonuses )
	{
		Hashtable data = new Hashtable();
		data.Add("Gold reward", coinReward);
		data.Add("Rum reward", rumReward);
		AddPlayerLevel (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);

		return new EMEvent( "Attack colony - " + result, "Bonuses", bonuses, data );
	}

	/// <summary>
	/// Reports a PvE camp attack: records missionCompleted or missionFailed with duration, progress
	/// and retreat state, and returns an EMEvent whose value is the camp label from GetPvEName.
	/// That label comes from lastLoadedPirateLevel, while the DeltaDNA missionName uses the
	/// pirateLevel argument.
	/// </summary>
	public static EMEvent AttackEvilPirate( bool didWin, string pirateLevel, int chests, int goldReward, int rumReward, int chestGold, int chestSkulls, int chestPearls, int stars, int progress, int timeSpent, int spawnedUnits, int tries )
	{
        // Logs the loaded scene name, its build index and the level name as a warning on every
        // call.
        int buildScenesIndex = BuildScenes.Instance.GetIndexOfLevel(Application.loadedLevelName);
        Debug.LogWarning("Application.loadedLevelName index [" + Application.loadedLevelName + "]: " + buildScenesIndex.ToString() + ". Pirate level name: " + pirateLevel);

        CampaignMission currentMission = RaidManager.Instance.GetCurrentCampaignMission();
        DeltaDNA.EventBuilder _providerInfoAttackPvE = new DeltaDNA.EventBuilder();
        _providerInfoAttackPvE.AddParam("matchDuration", timeSpent)
                                    .AddParam("resultPercentage", progress)
                                    .AddParam("retreat", RaidManager.Instance.Retreated)
                                    .AddParam("userLevel", GameManager.Instance.XPLevel)
                                    .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                    .AddParam("sessionCount", EventManager.Instance.SessionCount)
                                    .AddParam("missionName", pirateLevel)
                                    .AddParam("missionID", currentMission == null ? string.Empty : currentMission.Id)
                                    .AddParam("isTutorial", false)
                                    .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                    .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion);
        DeltaDNA.DDNA.Instance.RecordEvent(didWin ? "missionCompleted" : "missionFailed", _providerInfoAttackPvE);

		Hashtable data = new Hashtable();
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		AddMansionLevel (data);
		AddPlayerLevel (data);
		data.Add("Bonus Gold", chestGold);
		data.Add("Bonus Skulls", chestSkulls);
		data.Add("Gold reward", goldReward);
		data.Add("Rum reward", rumReward);
		data.Add("Chests", chests);
		data.Add("Outcome", progress);
		data.Add("Stars gained", stars);
		data.Add("Time spent on level", timeSpent);

        string name = GetPvEName(lastLoadedPirateLevel);

		return new EMEvent( "Attack PvE Camp", didWin ? "Win" : "Loss", name, data );
	}

    /// <summary>
    /// Maps a loaded level key to its numbered display label by exact, case-sensitive comparison.
    /// Any key not listed, including the empty default, returns "Error 404". The key must not be
    /// null, since Equals is called on it.
    /// </summary>
    private static string GetPvEName(string pirateLevel) 
    {
        if (pirateLevel.Equals("LANDING STRIP")) { return "001.1 Shipwreck Reef"; }
        if (pirateLevel.Equals("BUSHY TREES")) { return "002.1 Mortuga"; }
        if (pirateLevel.Equals("HUGE WOOD")) { return "003.1 Davy's Planes"; }
        if (pirateLevel.Equals("FISHY SHORES")) { return "004.1 Strange Tides"; }
        if (pirateLevel.Equals("THICK GROWTH")) { return "004.2 Thick Growth"; }
        if (pirateLevel.Equals("SANDY HELL II")) { return "004.3 Woods of Theep"; }
        if (pirateLevel.Equals("SPLIT ROADS")) { return "005.1 Split Roads"; }
        if (pirateLevel.Equals("TIMBERLAND")) { return "005.2 Timberland"; }
        if (pirateLevel.Equals("SANDY HELL")) { return "005.3 Sandy Hell"; }
        if (pirateLevel.Equals("MAP_EASY_11")) { return "006.1 Marley's Cove "; }
        if (pirateLevel.Equals("CITY OF LIES")) { return "006.2 Thicket's Deep"; }
        if (pirateLevel.Equals("MAP_EASY_10")) { return "006.3 Isle Le Chuckos"; }
        if (pirateLevel.Equals("MAP_EASY_17")) { return "007.1 Port Roylos"; }
        if (pirateLevel.Equals("MAP_EASY_15")) { return "007.3 Treasure Inland"; }
		if (pirateLevel.Equals("MAP_EASY_13")) { return "007.4 Elayn's Curse"; }
        if (pirateLevel.Equals("MAP_EASY_19")) { return "008.1 Camp of Lies"; }
        if (pirateLevel.Equals("MAP_EASY_18")) { return "008.3 Chaca Care"; }
		if (pirateLevel.Equals("MAP_EASY_14")) { return "008.4 Corsair's Cove"; }
        if (pirateLevel.Equals("MAP_EASY_21")) { return "009.1 Port Privateer"; }
        if (pirateLevel.Equals("MAP_EASY_22")) { return "009.3 Cruel Love"; }
        if (pirateLevel.Equals("MAP_EASY_25")) { return "010.1 F.O. Shore"; }
        if (pirateLevel.Equals("MAP_EASY_24")) { return "010.3 Crab Retreat"; }
		if (pirateLevel.Equals("MEDIUM_SWAMP_01")) { return "011.1 Misty Morass"; }
		if (pirateLevel.Equals("MEDIUM_SWAMP_03")) { return "012.1 Fen Glade"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_02")) { return "012.2 Oozing Moor"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_07")) { return "013.1 Murkfields"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_05")) { return "013.2 Quagmire Woods"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_04")) { return "013.4 Bog Tide"; }
        if (pirateLevel.Equals("MEDIUM_AZTEC_01")) { return "014.1 Montu Ichu"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_08")) { return "014.2 Marshpaddle"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_06")) { return "014.3 Mirebottom"; }
        if (pirateLevel.Equals("MEDIUM_AZTEC_02")) { return "015.1 Thenohitlan"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_10")) { return "015.2 Stampard Moor"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_11")) { return "015.3 Spongy Mud"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_12")) { return "016.1 Polder Pit"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_13")) { return "016.2 Everglades Trees"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_14")) { return "016.3 Slough's End"; }
        if (pirateLevel.Equals("MEDIUM_AZTEC_03")) { return "016.5 Huemac"; }
        if (pirateLevel.Equals("MEDIUM_AZTEC_05")) { return "017.1 Ohitli"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_15")) { return "017.4 Fen's End"; }
        if (pirateLevel.Equals("MEDIUM_AZTEC_04")) { return "017.5 Mc Tulu"; }
        if (pirateLevel.Equals("MEDIUM_AZTEC_06")) { return "018.1 Necalli"; }
        if (pirateLevel.Equals("MEDIUM_SWAMP_09")) { return "018.5 Boggy Slough"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_01")) { return "019.1 Icy Peaks"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_02")) { return "021.1 Frosted Bluff"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_03")) { return "023.2 Chilled Meadow"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_04")) { return "023.1 Brisky Peaks"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_05")) { return "025.2 Frigid Seabottom"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_06")) { return "025.3 Stinging Breeze"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_07")) { return "025.1 Gelid Meadow"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_08")) { return "027.2 Frozen Plains"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_09")) { return "027.1 Icecap Heath"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_10")) { return "029.1 Glacial Expance"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_11")) { return "028.3 Raw Tundra"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_12")) { return "031.1 Freezing Steppes"; }
        if (pirateLevel.Equals("HARD_WRECKAGE_13")) { return "033.1 Solid Throne"; }
        if (pirateLevel.Equals("HARD_FOSSIL_01")) { return "020.1 Boreal Plain"; }
        if (pirateLevel.Equals("HARD_FOSSIL_02")) { return "022.2 Ice Prarie"; }
        if (pirateLevel.Equals("HARD_FOSSIL_03")) { return "022.1 Frosty Tomb"; }
        if (pirateLevel.Equals("HARD_FOSSIL_04")) { return "024.2 Icebox Mounds"; }
        if (pirateLevel.Equals("HARD_FOSSIL_05")) { return "024.1 Thawed Fields"; }
        if (pirateLevel.Equals("HARD_FOSSIL_06")) { return "026.3 Bleak Ridge"; }
        if (pirateLevel.Equals("HARD_FOSSIL_07")) { return "026.2 Frozen Relics"; }
        if (pirateLevel.Equals("HARD_FOSSIL_08")) { return "026.1 Wintry Fields"; }
        if (pirateLevel.Equals("HARD_FOSSIL_09")) { return "028.2 Snowfield"; }
        if (pirateLevel.Equals("HARD_FOSSIL_10")) { return "028.1 Chilled Deposit"; }
        if (pirateLevel.Equals("HARD_FOSSIL_11")) { return "030.1 Frosty Flat"; }
        if (pirateLevel.Equals("HARD_FOSSIL_12")) { return "030.2 Icebound Keep"; }
        if (pirateLevel.Equals("HARD_FOSSIL_13")) { return "032.1 Frozen Final"; }

        return "Error 404";
    }

    /// <summary>
    /// Set by RaidStarted for enemy strongholds and read by AttackPvPAny. It is empty before any
    /// PvP raid starts and otherwise holds the id of the most recent one.
    /// </summary>
    private static string _matchId = string.Empty;

	/// <summary>
	/// Reports the end of a PvP attack. It builds tables of consumables and spawned units, lists
	/// the positive loot amounts as reward products, records matchWon or matchLost with the match
	/// id from RaidStarted, and returns an EMEvent labelled Win or Defeat with the player level in
	/// three digits.
	/// </summary>
	public static EMEvent AttackPvPAny( bool didWin, int enemyMansionLevel, int enemyPlayerLevel, int chests, int rewardGold, int rewardRum, int rewardSkulls, int chestGold, int chestPearls, int stars, TimeSpan raidTime, int notorietyGained, Dictionary<UnitTypes, int> spawnedUnits, int timeSpent, int percentage )
	{
        Hashtable foodsUsed = null;
        // Consumable counts come from the current raid; types other than the six listed get no
        // entry.
        if (consumableCounter != null && consumableCounter.Count > 0)
        {
            
            foodsUsed = new Hashtable();
			foreach (KeyValuePair<PowerupType, int> item in consumableCounter)
			{
				switch (item.Key)
				{
					case PowerupType.GrenadeBomb:
						foodsUsed.Add("Sea-4", item.Value);
						break;
					case PowerupType.ShipSupport:
						foodsUsed.Add("Bombardment", item.Value);
						break;
					case PowerupType.EnragePotion:
						foodsUsed.Add("Enrage Potion", item.Value);
						break;
					case PowerupType.BottleOfGrog:
						foodsUsed.Add("Grog", item.Value);
						break;
					case PowerupType.FoofPowder:
						foodsUsed.Add("Stun Powder", item.Value);
						break;
					case PowerupType.ControlBomb:
						foodsUsed.Add("Control Bomb", item.Value);
						break;
				}
			}
        }

        Hashtable unitSpawned = null;

		if (spawnedUnits != null && spawnedUnits.Count > 0)
		{
			unitSpawned = new Hashtable();
			foreach (var current in spawnedUnits)
			{
				unitSpawned.Add(current.Key.ToString(), current.Value);
			}
		}

        if (LeaderManager.Instance.Leader != UnitTypes.NONE)
        {
            //This part describes the leaders bonus when visiting other peoplestrongholds
            Hashtable leaderStuff = new Hashtable();
            AddPlayerLevel(leaderStuff);
            AddMansionLevel(leaderStuff);
            AddTotalTimeSpent(leaderStuff);
            AddMultiplayerAttackCount(leaderStuff);
            AddSessionCount(leaderStuff);
            AddIAPMade(leaderStuff);
            leaderStuff.Add("Enemy Mansion Level", enemyMansionLevel);
            leaderStuff.Add("Bonus Gold", chestGold + chestGold); // leader has doubled gold
            leaderStuff.Add("Stars Gained", stars);

            string leaderName = string.Empty;
            switch (LeaderManager.Instance.Leader)
            {
                case UnitTypes.LEADER_BREWMASTER_BOB: { leaderName = "Bob"; break; }
                case UnitTypes.LEADER_CAPTAIN_JACK_BARREL: { leaderName = "Dalton"; break; }
                case UnitTypes.LEADER_WALKER_LE_PLANC: { leaderName = "Walker"; break; }
                case UnitTypes.LEADER_MADAME_JUJU: { leaderName = "Juju"; break; }
                case UnitTypes.LEADER_MAXWELL: { leaderName = "Maxwell"; break; }
            }
        }

        //This part describes the rest of the rewards when leader is attacking
        Hashtable leaderRest = new Hashtable();
        AddMansionLevel(leaderRest);
        AddTotalTimeSpent(leaderRest);
        AddMultiplayerAttackCount(leaderRest);
        AddIAPMade(leaderRest);
        AddSessionCount(leaderRest);

        leaderRest.Add("Reward Gold", rewardGold);
        leaderRest.Add("Reward Rum", rewardRum);
        leaderRest.Add("Reward Skulls", rewardSkulls);
        leaderRest.Add("Chest Bonus Gold", chestGold);
        leaderRest.Add("Chest Bonus Pearls", chestPearls);
        leaderRest.Add("Chests found", chests);
        leaderRest.Add("Time taken in Attack", raidTime.TotalSeconds);
        leaderRest.Add("Enemy Mansion Level", enemyMansionLevel);
        leaderRest.Add("Notoriety gained", notorietyGained);
        leaderRest.Add("Stars Gained", stars);

        DeltaDNA.ProductBuilder products = new DeltaDNA.ProductBuilder();
        //add only if price is greater than 0
        if(rewardGold > 0 || chestGold > 0)
            products.AddVirtualCurrency("GOLD", "GRIND", rewardGold + chestGold);
        if (rewardRum > 0)
            products.AddVirtualCurrency("RUM", "GRIND", rewardRum);
        if (rewardSkulls > 0)
            products.AddVirtualCurrency("SKULLS", "PREMIUM", rewardSkulls);
        if (chestPearls > 0)
            products.AddVirtualCurrency("PEARLS", "PREMIUM_GRIND", chestPearls);

        // Sent below as leaderDead, the inverse of this value.
        bool leaderAlive = LeaderManager.Instance.isLeaderAlive(LeaderManager.Instance.Leader);

        //DeltaDNA event
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                        .AddParam("sessionCount", EventManager.Instance.SessionCount)
                        .AddParam("userLevel", GameManager.Instance.XPLevel)
                        .AddParam("defenderMansionLevel", enemyMansionLevel)
                        .AddParam("matchDuration", raidTime.TotalSeconds)
                        .AddParam("leaderDead", !leaderAlive)
                        .AddParam("resultPercentage", percentage)
                        .AddParam("retreat", RaidManager.Instance.Retreated)
                        .AddParam("matchID", _matchId)
                        .AddParam("matchName", GameManager.Instance.CurrentLevel.PlayerName)
                        .AddParam("matchType", RaidManager.AttackType.BRAWL_MATCH.ToString())
                        .AddParam("reward", new DeltaDNA.EventBuilder()
                                                .AddParam("rewardName", "Battle Loot")
                                                .AddParam("rewardProducts", products));

        DeltaDNA.DDNA.Instance.RecordEvent(didWin ? "matchWon" : "matchLost", _providerInfo);

		return new EMEvent( "Attack PvP General", didWin ? "Win" : "Defeat", String.Format("{0:000}",GameManager.Instance.XPLevel), leaderRest );
	}

    /// <summary>
    /// Records a click on the pre-battle Next Button as a uiInteraction and returns null.
    /// </summary>
    public static EMEvent SearchPvPAny(int failedSearches)
    {
        UIInteraction("Click", "Pre-battle", "Next Button", "Button");
		return null;//Not needed anymore
	}

	/// <summary>
	/// Returns an EMEvent for an immunity purchase and records a TRADE transaction of one IMMUNITY
	/// item named typeOfShield for cost skulls.
	/// </summary>
	public static EMEvent Defending( string typeOfShield, int cost )
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddRumBalance (data);
		AddCoinBalance (data);
		AddDefencePoints (data);
		AddNotoriety (data);
		AddLeader (data);
		AddSkullBalance (data);
		AddGangJoined (data);
		AddMansionLevel (data);
		AddMultiplayerAttackCount (data);
		AddIAPMade (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		AddMultiplayerDefendCount (data);

        //DeltaDNA event
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("userLevel", GameManager.Instance.XPLevel)
                                        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                                        .AddParam("rum", GameManager.Instance.GetRumAmount())
                                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                                        .AddParam("transactionName", "Immunity Purchased")
                                        .AddParam("transactionType", "TRADE")
                                        .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                                        .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddItem(typeOfShield, "IMMUNITY", 1))
                                        .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("Skulls", "PREMIUM", cost));
        DeltaDNA.DDNA.Instance.RecordEvent("transaction", _providerInfo);

        return new EMEvent("Immunity Purchased", "Immunity Name", typeOfShield, data);
	}

	/// <summary>
	/// Returns null for Unknown before anything is recorded. Otherwise it records a group event and
	/// returns an EMEvent with the action name.
	/// </summary>
	public static EMEvent GangAction( GangActionType actionType, string gangName )
	{
		if( actionType == GangActionType.Unknown )
		{
			return null;
		}

        Hashtable data = new Hashtable();
        AddFriendCount(data);
        AddTotalTimeSpent(data);
        AddFacebookCallCompleted(data);
        AddSessionCount(data);
        AddDefencePoints(data);
        AddNotoriety(data);
        AddGangJoined(data);
        AddIAPMade(data);
        AddMansionLevel(data);

        // type of group action for DDNA event
        string ddnaActionType = "UNKNOW";
        // Invite and Apply are both sent as APPLY, and Create as FOUNDED.
        switch (actionType)
        {
            case GangActionType.Apply:
                ddnaActionType = "APPLY";
                break;
            case GangActionType.Create:
                ddnaActionType = "FOUNDED";
                break;
            case GangActionType.Invite:
                ddnaActionType = "APPLY";
                break;
            case GangActionType.Join:
                ddnaActionType = "JOINED";
                break;
            case GangActionType.Left:
                ddnaActionType = "LEFT";
                break;
            case GangActionType.Rejected:
                ddnaActionType = "REJECTED";
                break;
        }

        // flag to test if its a first group join event
        bool isFirstJoin = false;
        // Only a Join can be a first join. The bit is set on that first one, so firstTime is true
        // once for the stored FTEFlags.
        if (actionType == GangActionType.Join)
        {
            isFirstJoin = !IsFirstTimeEventDone(FirstTimeEvents.FirstGangJoin);
            if (isFirstJoin)
                SetFirstTimeEvent(FirstTimeEvents.FirstGangJoin, true);
        }
        
        DeltaDNA.EventBuilder groupParams = new DeltaDNA.EventBuilder();
        groupParams.AddParam("mansionLevel", GameManager.Instance.MansionLevel)
             .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
             .AddParam("userLevel", GameManager.Instance.XPLevel)
             .AddParam("groupAction", ddnaActionType)
             .AddParam("groupName", gangName)
             .AddParam("firstTime", isFirstJoin);
        DeltaDNA.DDNA.Instance.RecordEvent("group", groupParams);

		return new EMEvent("Gang Action", "Action Type", actionType.ToString(), data);
	}

    /// <summary>
    /// On login, sets the FacebookLogin bit once a Facebook id exists and records socialConnect on
    /// every call. It returns an EMEvent whose value is "1" or "0" for the login state in either
    /// case.
    /// </summary>
    public static EMEvent FacebookLogin(bool loggedIn)
	{

        if (loggedIn)
        {
            // EVENT: First Facebook connect
            string fb_id = GameManager.Instance.FacebookId;
            if (! string.IsNullOrEmpty(fb_id) && !IsFirstTimeEventDone(FirstTimeEvents.FacebookLogin))
            {
                SetFirstTimeEvent(FirstTimeEvents.FacebookLogin, true);
            }

            // EVENT: any Facebook connect
            DeltaDNA.EventBuilder socialParams = new DeltaDNA.EventBuilder();
            socialParams.AddParam("socialPlatform", "FACEBOOK");
            DeltaDNA.DDNA.Instance.RecordEvent("socialConnect", socialParams);
        }

		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddFriendCount (data);
		AddGameCenterAdded (data);
		AddNotoriety (data);
		AddLeader (data);
		AddSkullBalance (data);
		AddGangJoined (data);
		AddMansionLevel (data);
		AddMultiplayerAttackCount (data);
		AddIAPMade (data);

		return new EMEvent( "Facebook Call Completed", "Facebook Integrated", loggedIn ? "1" : "0", data );
	}

  /// <summary>
  /// Records a social event tagged with shareType and the player's levels and session count.
  /// </summary>
  public static void FacebookShare(string shareType)
  {
    DeltaDNA.EventBuilder socialParams = new DeltaDNA.EventBuilder();
    socialParams.AddParam("mansionLevel", GameManager.Instance.MansionLevel)
        .AddParam("sessionCount", EventManager.Instance.SessionCount)
        .AddParam("userLevel", GameManager.Instance.XPLevel)
        .AddParam("socialType", shareType);
    DeltaDNA.DDNA.Instance.RecordEvent("social", socialParams);
  }

	public static EMEvent FacebookPost( string postName )
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);

		return new EMEvent( "Facebook", "Action", "Post", data );
	}

	public static EMEvent FacebookInvite()
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);

		return new EMEvent( "Facebook", "Action", "Invite", data );
	}

	public static EMEvent LocalNotification( string type )
	{
		return new EMEvent( "Local notification", "Type", type, new Hashtable() );
	}

	public static EMEvent PushNotification( string type )
	{
		return new EMEvent( "Push notification", "Type", type, new Hashtable() );
	}

	/// <summary>
	/// The value is the friend type in three digits, e.g. 2 gives "002"; cumulative visits come
	/// from GameManager.
	/// </summary>
	public static EMEvent VisitFriendStronghold( int friendLevel, int typeOfFriend )
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddFriendCount (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		data.Add("Friend level", friendLevel);
		data.Add("Cumulative visited strongholds", GameManager.Instance.FriendsVisited);

		return new EMEvent( "Visit stronghold", "Friend type", String.Format("{0:000}",typeOfFriend), data );
	}

	public static EMEvent SignSet( int numOfFriends, int friendLevel, string typeOfFriend )
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddFriendCount (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		data.Add("Friend level", friendLevel);

		return new EMEvent( "Sign set", "Friend type", typeOfFriend, data );
	}

	/// <summary>
	/// Records giftSent to the recipient with only the positive amounts as gift products, and
	/// returns an EMEvent listing all three amounts.
	/// </summary>
	public static EMEvent TreasureBuried( string recipient, int typeOfFriend, int gold, int rum, int skulls )
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddFriendCount (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		data.Add("Gold Sent", gold);
		data.Add("Rum Sent", rum);
		data.Add("Skulls Sent", skulls);

        DeltaDNA.ProductBuilder products = new DeltaDNA.ProductBuilder();
        if(gold > 0)
            products.AddVirtualCurrency("GOLD", "GRIND", gold);
        if(rum > 0)
            products.AddVirtualCurrency("RUM", "GRIND", rum);
        if(skulls > 0)
            products.AddVirtualCurrency("SKULLS", "PREMIUM", skulls);

        DeltaDNA.EventBuilder giftParams = new DeltaDNA.EventBuilder();
        giftParams.AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                  .AddParam("sessionCount", EventManager.Instance.SessionCount)
                  .AddParam("userLevel", GameManager.Instance.XPLevel)
                  .AddParam("recipientID", recipient)
                  .AddParam("gift", new DeltaDNA.EventBuilder()
                                        .AddParam("giftName", "GIFT")
                                        .AddParam("giftProducts", products))
                  .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                  .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion);
        DeltaDNA.DDNA.Instance.RecordEvent("giftSent", giftParams);

		return new EMEvent( "Treasure buried", "Friend type", String.Format("{0:000}",typeOfFriend), data );
	}

	public static EMEvent TreasureTapped( int friendLevel, string typeOfFriend )
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddFriendCount (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		data.Add("Cumulative Treasures Sent", GameManager.Instance.BarrelsSent);
		data.Add("Cumulative Treasures Received", GameManager.Instance.BarrelsReceived);
		data.Add("Friend level", friendLevel);

		return new EMEvent( "Treasure tapped", "Friend type", typeOfFriend, data );
	}

    /// <summary>
    /// Records giftReceived from the sender, always with giftAccepted true; only positive amounts
    /// are listed.
    /// </summary>
    public static void GiftCollected(string senderId, int gold, int rum, int skulls)
    {
        DeltaDNA.ProductBuilder products = new DeltaDNA.ProductBuilder();
        if (gold > 0)
            products.AddVirtualCurrency("GOLD", "GRIND", gold);
        if (rum > 0)
            products.AddVirtualCurrency("RUM", "GRIND", rum);
        if (skulls > 0)
            products.AddVirtualCurrency("SKULLS", "PREMIUM", skulls);

        DeltaDNA.EventBuilder giftParams = new DeltaDNA.EventBuilder();
        giftParams.AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                  .AddParam("sessionCount", EventManager.Instance.SessionCount)
                  .AddParam("userLevel", GameManager.Instance.XPLevel)
                  .AddParam("senderID", senderId)
                  .AddParam("giftAccepted", true)
                  .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                  .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                  .AddParam("gift", new DeltaDNA.EventBuilder()
                                        .AddParam("giftName", "GIFT")
                                        .AddParam("giftProducts", products));

        DeltaDNA.DDNA.Instance.RecordEvent("giftReceived", giftParams);
    }

	/// <summary>
	/// Uses the mission's English name followed by its current level, e.g. "&lt;name&gt; 3", as
	/// both the achievement name and the reward name, and reports the mission's skull amount as the
	/// reward.
	/// </summary>
	public static EMEvent MissionComplete( BaseAchievement mission )
	{
		string missionName = Language.GetEnglishString(mission.Name, "Missions");
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		AddMansionLevel (data);
		AddIAPMade (data);

        string achievementName = String.Format("{0} {1}", missionName, mission.CurrentLevel);

        DeltaDNA.EventBuilder achievementParams = new DeltaDNA.EventBuilder();
        achievementParams.AddParam("totalTimeSpent", (int)MinutesSpentInGame)
            .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
            .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
            .AddParam("achievementName", achievementName)
            .AddParam("achievementID", mission.Id)
            .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
            .AddParam("sessionCount", EventManager.Instance.SessionCount)
            .AddParam("userLevel", GameManager.Instance.XPLevel)
            .AddParam("reward", new DeltaDNA.EventBuilder()
                                .AddParam("rewardName", achievementName)
                                .AddParam("rewardProducts", new DeltaDNA.ProductBuilder().AddVirtualCurrency("SKULLS", "PREMIUM", mission.GetSkullAmount())));
        DeltaDNA.DDNA.Instance.RecordEvent("achievement", achievementParams);

		return new EMEvent( "Mission completed", "Mission Name", String.Format("{0} {1}", missionName, mission.CurrentLevel), data );
	}

	public static EMEvent ReviewPopupServed( string fromEvent, string popupType )
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		return new EMEvent( "Review pop-up served", "Event Popup", fromEvent+","+popupType, data );
	}

	public static EMEvent ReviewPopupTapped( string answer, int popupsServed )
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddTotalTimeSpent (data);
		data.Add("Amount of pop-ups served", popupsServed);
		return new EMEvent( "Review pop-up tapped", "Answer", answer, data );
	}

	/// <summary>
	/// Decorative item purchase, also sent to DDNA
	/// </summary>
	/// <param name="itemType"></param>
	/// <param name="skullCost"></param>
	/// <returns></returns>
	public static EMEvent DecorativeItems( string itemType, int skullCost )
	{
		// Returns an EMEvent with the skull cost and records a TRADE transaction of one Decorative
		// Item for skullCost skulls.
		Hashtable data = new Hashtable();
		AddFacebookCallCompleted (data);
		AddMansionLevel (data);
        AddTotalTimeSpent(data);
        AddSessionCount (data);
        AddSkullBalance (data);
        AddPlayerLevel (data);
		data.Add ("Skull Cost", skullCost);

        //DeltaDNA Event
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("userLevel", GameManager.Instance.XPLevel)
                                        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                                        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                                        .AddParam("rum", GameManager.Instance.GetRumAmount())
                                        .AddParam("gold", GameManager.Instance.GetGoldAmount())
                                        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
                                        .AddParam("transactionName", "Buy Decorative Item")
                                        .AddParam("transactionType", "TRADE")
                                        .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                                        .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
                                        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                        .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddItem(itemType, "Decorative Item", 1))
                                        .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("SKULLS", "PREMIUM", skullCost));
        DeltaDNA.DDNA.Instance.RecordEvent("transaction", _providerInfo);

		return new EMEvent( "Buy Decorative Item", "Item type", itemType, data );
	}

	/// <summary>
	/// Reports a completed or swapped daily mission. It snapshots mission play time and session
	/// count, resets both to 0 so the next mission measures from here, records
	/// dailyMissionCompleted, and returns an EMEvent with the player level in three digits.
	/// </summary>
	public static EMEvent DailyMission( BaseQuest mission, bool swap )
	{
		string missionName = Language.GetEnglishString( mission.QuestType.ToString(), "DailyMissions" );
		// Keeps only the first character of the rarity's enum name.
		string rarity = mission.Rarity._rarity.ToString().Substring( 0, 1 );
		int skullsReceived = mission.Rarity._reward;

		Hashtable data = new Hashtable();
		AddDailyMissionPlayTime (data);
		AddDailyMissionSessionCount (data);
		data.Add ("Skulls received", skullsReceived);

		// The reset comes after the values were added above, so the snapshot carries the finished
		// mission's figures.
		GameManager.Instance.DailyMissionPlayTime = 0.0f;
		GameManager.Instance.DailyMissionSessionCount = 0;

		data = new Hashtable();
		AddTotalTimeSpent (data);
		data.Add ("Skull reward claimed", skullsReceived);
		data.Add ("Swap", swap ? 1 : 0);

		data = new Hashtable();
		AddTotalTimeSpent (data);
		data.Add ("Skull reward claimed", skullsReceived);
		data.Add ("Swap", swap ? 1 : 0);

        //DeltaDNA Event
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("mansionLevel", GameManager.Instance.MansionLevel)
            .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
            .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
            .AddParam("sessionCount", EventManager.Instance.SessionCount)
            .AddParam("userLevel", GameManager.Instance.XPLevel)
            .AddParam("missionName", mission.QuestType.ToString())
            .AddParam("missionID", mission.ID)
            .AddParam("isTutorial", false);		
        DeltaDNA.DDNA.Instance.RecordEvent("dailyMissionCompleted", _providerInfo);
		
		return new EMEvent( "Daily Mission", "Player Level", String.Format("{0:000}",GameManager.Instance.XPLevel), data );
	}

    /// <summary>
    /// Records dailyMissionSwap with the mission's type name and id.
    /// </summary>
    public static void DailyMissionSwap(BaseQuest mission)
    {
        //DeltaDNA Event
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("mansionLevel", GameManager.Instance.MansionLevel)
            .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
            .AddParam("sessionCount", EventManager.Instance.SessionCount)
            .AddParam("userLevel", GameManager.Instance.XPLevel)
            .AddParam("missionName", mission.QuestType.ToString())
            .AddParam("missionID", mission.ID)
            .AddParam("isTutorial", false)
            .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup);
        
        DeltaDNA.DDNA.Instance.RecordEvent("dailyMissionSwap", _providerInfo);
    }

    /// <summary>
    /// From timer and From swap are complementary 0/1 values, and the slot number is the event
    /// value.
    /// </summary>
    public static EMEvent DailyMissionLog(BaseQuest mission, int slot, bool fromSwap)
    {
        Hashtable data = new Hashtable();
        AddTotalTimeSpent(data);
        AddSessionCount(data);
        AddMansionLevel(data);
        AddPlayerLevel(data);
        data.Add("From timer", fromSwap ? 0 : 1);
        data.Add("From swap", fromSwap ? 1 : 0);

        return new EMEvent("Daily Mission Log", "Slot", string.Format("{0}", slot), data);
    }

    /// <summary>
    /// Asks the server for info about player friends and gang
    /// </summary>
    public static void SendEventStart()
    {
        // Sends the player id to the friendsAndTribeCount path; StartEvent runs with the response
        // text when the request answers.
        NetworkManager.Instance.Request(new UrlRequest("/friendsAndTribeCount/" + GameManager.Instance.PlayerId, null, StartEvent, false));
    }

    /// <summary>
    /// Builds a table from the server response plus local gift counters: mansion level, gang flag,
    /// gang size, Facebook friend buckets, and hearts sent and received.
    /// </summary>
    private static void StartEvent(string result)
    {
        Hashtable data = new Hashtable();
        AddMansionLevel(data);
        AddGangJoined(data);
        if (data != null)
        {
            AddGangAndFriendAmounts(data, result);
            AddSpecialReceived(data);
            AddSpecialSent(data);
        }
	}

    /// <summary>
    /// Asks the server for info about player friends and gang
    /// </summary>
    public static void SendEventEnd()
    {
        // Same request as SendEventStart, answered into EndEvent.
        NetworkManager.Instance.Request(new UrlRequest("/friendsAndTribeCount/" + GameManager.Instance.PlayerId, null, EndEvent, false));
    }

    /// <summary>
    /// Builds the same table as StartEvent from the response to the end request.
    /// </summary>
    private static void EndEvent(string result)
    {
        Hashtable data = new Hashtable();
        AddMansionLevel(data);
        AddGangJoined(data);
        if (data != null)
        {
            AddGangAndFriendAmounts(data, result);
            AddSpecialReceived(data);
            AddSpecialSent(data);
        }

    }

    /// <summary>
    /// Asks the server if to which ID the gift is sent. (Friend/Barrel)
    /// </summary>
    public static void SendSentSpecialGiftEvent(bool msg, bool isRegift)
    {
        // Stored statically for SentSpecialGiftEvent, which reads them when the server answers.
        leftMessage = msg;
        regift = isRegift;
        // Asks whether the owner of the current level is a friend, a gang member, both or neither.
        string path = string.Format("/isFriendOrGang/{0}?recipient={1}", GameManager.Instance.PlayerId, GameManager.Instance.CurrentLevel.PlayerId);
        NetworkManager.Instance.Request(new UrlRequest(path, null, SentSpecialGiftEvent, false));
    }

    /// <summary>
    /// Builds a table from the friend-or-gang answer plus the Facebook and message flags.
    /// </summary>
    private static void SentSpecialGiftEvent(string result)
    {
        Hashtable data = new Hashtable();
        AddMansionLevel(data);
        AddGangJoined(data);

        if (data != null)
        {
            IsFriendOrGang(data, result);
            if (!data.ContainsKey("Facebook"))
                data.Add("Facebook", (GameManager.Instance.FacebookId != string.Empty));
            if (!data.ContainsKey("Message added"))
                data.Add("Message added", (leftMessage ? 1 : 0));
            if (!data.ContainsKey("Regift"))
                data.Add("Regift", (regift ? 1 : 0));
            if (data.ContainsKey("Regift"))
                data.Remove("Regift");
        }
    }

    /// <summary>
    /// Stores the message flag and asks the server about the gift's author;
    /// ReceivedSpecialGiftEvent handles the answer.
    /// </summary>
    public static void SendReceivedSpecialGiftEvent(bool msg, string author)
    {
        leftMessage = msg;
        string path = string.Format("/isFriendOrGang/{0}?recipient={1}", GameManager.Instance.PlayerId, author);
        NetworkManager.Instance.Request(new UrlRequest(path, null, ReceivedSpecialGiftEvent, false));
    }

    private static void ReceivedSpecialGiftEvent(string result)
    {
        Hashtable data = new Hashtable();
        AddMansionLevel(data);
        AddGangJoined(data);

        if (data != null)
        {
            IsFriendOrGang(data, result);
            if (!data.ContainsKey("Facebook"))
                data.Add("Facebook", (GameManager.Instance.FacebookId != string.Empty));
            if (!data.ContainsKey("Message added"))
                data.Add("Message added", (leftMessage ? 1 : 0));
        }
    }

    /// <summary>
    /// Parses the response JSON for tribeMembers and friends. Gang members count only when the
    /// player has a tribe id, and the friend count becomes five 0/1 buckets only when a Facebook id
    /// exists. A null or empty response fills every field with its no-data default: 0 members, no
    /// Facebook, and the "= 0" bucket set.
    /// </summary>
    private static void AddGangAndFriendAmounts(Hashtable data, string result)
    {
        if (data == null)
            return;

        if (result != null && result != string.Empty)
        {
            JALROTIA_JSONObject json = new JALROTIA_JSONObject(result, -2, false, false);
            if (!data.ContainsKey("Gang Members"))
                if (GameManager.Instance.TribeId != string.Empty && json.HasField("tribeMembers"))
                    data.Add("Gang Members", json["tribeMembers"].n);
                else
                    data.Add("Gang Members", 0);
            if (!data.ContainsKey("Facebook"))
                if (GameManager.Instance.FacebookId != string.Empty && json.HasField("friends"))
                {
                    data.Add("Facebook", 1);
                    int friendCount = (int)json["friends"].n;
                    // Exactly one bucket is 1: 0 friends sets "= 0", 7 sets "<=10", 15 sets
                    // "11-20", 35 sets "21-49", and 50 or more sets ">=50".
                    data.Add("Facebook friends = 0", friendCount == 0 ? 1 : 0);
                    data.Add("Facebook friends <=10", (friendCount > 10 || friendCount == 0) ? 0 : 1);
                    data.Add("Facebook friends 11-20", (friendCount > 10 && friendCount <= 20) ? 1 : 0);
                    data.Add("Facebook friends 21-49", (friendCount > 20 && friendCount < 50) ? 1 : 0);
                    data.Add("Facebook friends >=50", (friendCount >= 50) ? 1 : 0);
                }
                else
                {
                    data.Add("Facebook", 0);
                    data.Add("Facebook friends = 0", 1);
                    data.Add("Facebook friends <=10", 0);
                    data.Add("Facebook friends 11-20", 0);
                    data.Add("Facebook friends 21-49", 0);
                    data.Add("Facebook friends >=50", 0);
                }
        }
        else
        {
            data.Add("Gang Members", 0);
            data.Add("Facebook friends = 0", 1);
            data.Add("Facebook friends <=10", 0);
            data.Add("Facebook friends 11-20", 0);
            data.Add("Facebook friends 21-49", 0);
            data.Add("Facebook friends >=50", 0);
            data.Add("Facebook", 0);
        }
    }
    /// <summary>
    /// Labels selected by the server's numeric value: 0 NONE, 1 FRIEND, 2 GANG, 3 BOTH.
    /// </summary>
    private static string[] friendStates = { "NONE", "FRIEND", "GANG", "BOTH" };

    /// <summary>
    /// Adds Friend status from the value field, so 2 gives GANG. Without a tribe id, without the
    /// field, or with an empty response it is NONE.
    /// </summary>
    private static void IsFriendOrGang(Hashtable data, string result)
    {
        if (data == null)
            return;

        if (result != null && result != string.Empty)
        {
            JALROTIA_JSONObject json = new JALROTIA_JSONObject(result, -2, false, false);
            if (!data.ContainsKey("Friend status"))
                if (GameManager.Instance.TribeId != string.Empty && json.HasField("value"))
                    data.Add("Friend status", friendStates[(int)json["value"].n]);
                else
                    data.Add("Friend status", friendStates[0]);
        }
        else
        {
            data.Add("Friend status", friendStates[0]);
        }
    }

    /// <summary>
    /// Adds the hearts-sent counter unless the key is already present.
    /// </summary>
    private static void AddSpecialSent(Hashtable data)
    {
        if (data != null)
        {
            if (!data.ContainsKey("Hearts Sent"))
                data.Add("Hearts Sent", GameManager.Instance.SpecialSent);
        }
    }

    /// <summary>
    /// Adds the hearts-received counter unless the key is already present.
    /// </summary>
    private static void AddSpecialReceived(Hashtable data)
    {
        if (data != null)
        {
            if (!data.ContainsKey("Hearts Received"))
                data.Add("Hearts Received", GameManager.Instance.SpecialReceived);
        }
    }

	/// <summary>
	/// Sends the build something special event.
	/// </summary>
	/// <param name="level">Level.</param>
	public static void SendSpecialBuildingEvent(int level)
	{
		// Collects event figures under the fixed labels Bunnies and Eggs: catches, finds, currency
		// collected and bought, and reward videos watched.
		Hashtable data = new Hashtable();
		AddMansionLevel (data);
		AddGangJoined (data);
		AddFacebookCallCompleted (data);

		AddEventAnimalsCaught( data, "Bunnies" );
		AddEventAnimalsFound( data, "Bunnies" );
		if (data != null && !data.ContainsKey("Eggs collected"))
		    data.Add("Eggs collected", GameManager.Instance.EventCurrencyCollected);
		if (data != null && !data.ContainsKey("Eggs bought"))
			data.Add("Eggs bought", GameManager.Instance.EventCurrencyBought);
		if (data != null && !data.ContainsKey("Reward Videos watched"))
			data.Add("Reward Videos watched", GameManager.Instance.RewardVideosWatched);
		AddSessionCount (data);
	}

	/// <summary>
	/// Sends the rewarded ad event.
	/// </summary>
	/// <param name="storeCategory">What is the reward Category</param>
	public static void SendRewardedAdEvent( StoreCategory storeCategory )
	{
			
		// Contents depend on the store category. PEARL adds videos watched and drops Mansion
		// Level, EVENT_EASTER adds the Egg balance and videos watched, and other categories keep
		// just the three base figures.
		Hashtable data = new Hashtable();
		AddMansionLevel (data);
		AddIAPMade (data);
		AddSkullBalance (data);

		if (storeCategory == StoreCategory.PEARL)
		{
			AddRewardVideosWatched( data );
			if (data.ContainsKey("Mansion Level")) data.Remove("Mansion Level");
		}
		else if (storeCategory == StoreCategory.EVENT_EASTER) {
			AddSpecialBalance (data, "Egg");
			if (data != null && !data.ContainsKey ("Reward Videos watched"))
				data.Add ("Reward Videos watched", GameManager.Instance.RewardVideosWatched);

		}
	}		
	/// <summary>
	/// Sends the event boost purchase event.
	/// </summary>
	public static void SendEventBoostPurchaseEvent(InGameCurrency currency)
	{
		// Gold and rum boosts get the purchase names EasterBoostGold or EasterBoostRum; any other
		// currency keeps "None".
		Hashtable data = new Hashtable();
		AddMansionLevel (data);
		AddIAPsMade (data);
		AddSpecialBalance (data, "Egg");
		AddEventAnimalsCaught (data, "Bunnies");
		AddEventAnimalsFound (data, "Bunnies");
		AddPacksBought (data);
		AddEventBuildingLevel (data, "Easter Statue");
		AddSpecialSpent(data, "Eggs");

		string purchaseName = "None";

		if ( currency == InGameCurrency.GOLD)
		{
			purchaseName = "EasterBoostGold";
		}
		else if (currency == InGameCurrency.RUM)
		{
			purchaseName = "EasterBoostRum";
		}

		if (data.ContainsKey ("Eggs Spent"))
			data.Remove ("Eggs Spent");

		string nsData = "None"; 

		if ( currency == InGameCurrency.GOLD)
			nsData = "Boost Gold";
		else if (currency == InGameCurrency.RUM)
		    nsData = "Boost Rum";
	}

	/// <summary>
	/// Sends the event pack purchase event.
	/// </summary>
	public static void SendEventPackPurchaseEvent(int size)
	{
		// Builds the pack purchase table; the Egg Balance and Eggs Spent entries added above are
		// then removed from it.
		Hashtable data = new Hashtable();
		AddMansionLevel (data); 
		AddPlayerLevel (data);
		AddIAPsMade (data);
		AddSkullBalance (data);
		AddEventAnimalsCaught (data, "Bunnies");
		AddEventAnimalsFound (data, "Bunnies");
		AddPacksBought (data);
		AddSessionCount (data);
		AddSpecialBalance (data, "Egg");
		AddSpecialSpent (data, "Eggs");

		if (data.ContainsKey("Egg Balance"))
			data.Remove ("Egg Balance");

		if (data.ContainsKey ("Eggs Spent"))
			data.Remove ("Eggs Spent");
	}

	/// <summary>
	/// Jail and online flags are sent as "1" or "0" strings.
	/// </summary>
	public static EMEvent LoginEvent( bool jail, bool online )
	{
		Hashtable data = new Hashtable();
		data.Add("Online Profile", online ? "1" : "0");
		return new EMEvent( "Login", "Jail Status", jail ? "1" : "0" , data );
	}

	/// <summary>
	/// The target reads as leader enum name, underscore, level, e.g. "&lt;leader&gt;_3". The
	/// EMEvent carries the full GetEventData snapshot.
	/// </summary>
	public static EMEvent InstantLeaderRespawned(UnitTypes leader, int level, int pricePaid)
	{
		string target = leader + "_" + level;
        return new EMEvent("Instant Finished Used", "Target", target, GetEventData());
	}

	/// <summary>
	/// The target reads as unit_upgradeType-level, using the enum names.
	/// </summary>
	public static EMEvent InstantUnitUpgrade(UnitTypes unit , UpgradeType upgradeType, int level, int skullsUsed)
	{		
        return new EMEvent("Instant Finished Used", "Target", unit + "_" + upgradeType + "-" + level, GetEventData());
	}

	/// <summary>
	/// The target is "Upgraded " followed by type and level, e.g. "Upgraded &lt;type&gt;_2".
	/// </summary>
	public static EMEvent InstantConsumableUpgrade(PowerupType type , int level, int pricePaid)
	{
        return new EMEvent("Instant Finished Used", "Target", "Upgraded " + type + "_" + level, GetEventData());
	}

	/// <summary>
	/// The target is "Brewed " followed by type and level, in the same form as the upgrade case.
	/// </summary>
	public static EMEvent InstantConsumableBrewed( PowerupType type, int level, int pricePaid )
	{
        return new EMEvent("Instant Finished Used", "Target", "Brewed " + type + "_" + level, GetEventData());
	}

	/// <summary>
	/// Uses the two-argument EMEvent form, with brawl count, league level, outcome and stars in the
	/// table.
	/// </summary>
	public static EMEvent AttackBrawl(int bonusGold, int bonusSkulls, int chestsFound, int result, int stars)
	{
		Hashtable data = new Hashtable();
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		AddMansionLevel (data);
		AddIAPMade (data);
		data.Add("Bonus Gold", bonusGold);
		data.Add("Bonus Skulls", bonusSkulls);
		data.Add("# of Brawl Battles Fought", GameManager.Instance.BrawlBattleCount);
		data.Add("Brawl Division", GameManager.Instance.LeagueLevel);
		data.Add("Outcome", result);
		data.Add("Stars Gained", stars);
		return new EMEvent("Attack Brawl", data);
	}

	/// <summary>
	/// Records levelUp named Mansion_ plus the level in two digits, e.g. 5 gives Mansion_05, with
	/// total minutes and the minutes spent at the previous level; returns null.
	/// </summary>
	private static EMEvent MansionConstruction( int level )
	{
		Hashtable data = new Hashtable();
		AddMultiplayerAttackCount (data);
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		AddPlayerLevel (data);
		AddIAPMade (data);
		AddGangJoined (data);
		AddSkullsSpent (data);
		AddLeaderType (data);
		AddFacebookCallCompleted (data);

        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("totalTimeSpent", (int)MinutesSpentInGame)
            .AddParam("levelUpName", "Mansion_" + string.Format("{0:00}", level))
            .AddParam("timePreviousLevel", (int)MinutesSpentInLevel);
        DeltaDNA.DDNA.Instance.RecordEvent("levelUp", _providerInfo);
		return null;
	}

	/// <summary>
	/// The upgrade count is added only for levels above 1.
	/// </summary>
	private static EMEvent BlacksmithConstruction( int level )
	{
		Hashtable data = new Hashtable();
		data.Add("# Multiplayer Wins", GameManager.Instance.MultiplayerWins);
		data.Add("# Multiplayer Defeats", GameManager.Instance.MultiplayerDefeats);
		AddGangJoined (data);
		AddSessionCount (data);
		AddTotalTimeSpent (data);
		AddNotoriety (data);
		AddPlayerLevel (data);
		AddMansionLevel (data);
		if (level > 1)
		{
			data.Add ("Upgrades finished", UnitManager.Instance.GetNumberOfUpgrades ());
		}
		return null;
	}

	private static EMEvent MadAlchemistConstruction( int level )
	{
		Hashtable data = new Hashtable();
		AddMansionLevel (data);
		AddPlayerLevel (data);
		data.Add("# Multiplayer Wins", GameManager.Instance.MultiplayerWins);
		AddSessionCount (data);
		AddTotalTimeSpent (data);
		AddNotoriety (data);
		AddMansionLevel (data);
		data.Add ("Consumables upgraded", GameManager.Instance.ConsumablesUpgraded);
		data.Add ("Consumables Brewed", GameManager.Instance.ConsumablesBrewed);
		
		return null;
	}

	private static EMEvent LeadersLoungeConstruction( int level )
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddMansionLevel (data);
		AddSkullsSpent (data);
		data.Add("# Multiplayer Wins", GameManager.Instance.MultiplayerWins);
		data.Add("# Multiplayer Defeats", GameManager.Instance.MultiplayerDefeats);
		AddSessionCount (data);
		AddTotalTimeSpent (data);
		AddIAPMade (data);
		return null;
	}

	private static EMEvent LighthouseConstruction( int level )
	{
		Hashtable data = new Hashtable();
		AddMansionLevel (data);
		AddTotalTimeSpent (data);
		AddDailyMissionsCompleted (data);
		AddSessionCount (data);
		AddFacebookCallCompleted (data);
		AddPlayerLevel (data); //for balancing requested to add to all buildings
		return null;
	}

	private static EMEvent OutpostConstruction( int level )
	{
		Hashtable data = new Hashtable();
		AddMansionLevel (data);
		AddTotalTimeSpent (data);
		AddIAPMade (data);
		AddPlayerLevel (data);
		AddSessionCount (data);
		return null;
	}

	/// <summary>
	/// Picks a key from category, currency and item index, e.g. GOLD with index 2 gives
	/// PearlBoostGold_2. Outside the PEARL category the key stays Unknown.
	/// </summary>
	public static EMEvent FlurryPearlShopPurchase( StoreCategory category, InGameCurrency type, int itemIndex )
	{
		Hashtable data = new Hashtable();

		AddMansionLevel (data);

		string key = "Unknown";


        if ( category == StoreCategory.PEARL )
		{
			if ( type == InGameCurrency.GOLD || type == InGameCurrency.RUM || type == InGameCurrency.LEADERXP )
			{
				AddIAPsMade (data);
				switch ( type )
				{
					case InGameCurrency.GOLD:
                        key = "PearlBoostGold_" + itemIndex.ToString();
					break;
					case InGameCurrency.RUM:
                        key = "PearlBoostRum_" + itemIndex.ToString();
					break;
                    case InGameCurrency.LEADERXP:
                        key = "PearlBoostLeaderXP_" + itemIndex.ToString();
                        break;
				}
            }
            else if (type == InGameCurrency.DECORATIVE)
			{
				AddFacebookCallCompleted (data);
				AddRewardVideosWatched (data);
				AddPlayerLevel (data);
				key = "Ad_Decorative"+ itemIndex.ToString();
            }
            else if (type == InGameCurrency.PEARLS)
			{
				AddPlayerLevel (data);
				AddIAPsMade (data);
				AddSessionCount (data);
				AddSkullBalance (data);
				key = "Pack_of_Pearls"+itemIndex.ToString();
            }
		}

        return null;
	}
	
  /// <summary>
  /// Records a TRADE transaction for a pearl shop item and returns an EMEvent keyed by shop
  /// section. In the PEARL category, GOLD, RUM and LEADERXP become boost items named like Gold2,
  /// DECORATIVE becomes Decorative plus the index, and SKULLS a pack named like "Pack 3". Other
  /// inputs keep the Unknown labels.
  /// </summary>
  public static EMEvent PearlShopPurchase( StoreCategory category, InGameCurrency type, int itemIndex, int price ) {
    Hashtable data = new Hashtable();
    AddMansionLevel(data);
    string key = "Unknown";
    string description = "Unknown";
    string name = "Unknown";
    string productType = "PEARLS";
      
    if (category == StoreCategory.PEARL) {
      if (type == InGameCurrency.GOLD || type == InGameCurrency.RUM || type == InGameCurrency.LEADERXP ) {
        AddIAPsMade(data);
        AddRewardVideosWatched(data);
        switch (type) {
        case InGameCurrency.GOLD:
          name = "Gold" + itemIndex;
          break;
        case InGameCurrency.RUM:
          name = "Rum" + itemIndex;
          break;
        case InGameCurrency.LEADERXP:
          name = "LeaderXP" + itemIndex;
          break;
        }
        key = "PearlBoosts";
        description = "Boost";
        productType = "PEARLS";
      }
      else if (type == InGameCurrency.DECORATIVE) {
        AddGangJoined(data);
        AddFacebookCallCompleted(data);
        AddRewardVideosWatched(data);
        AddSessionCount(data);
        key = "Ad_Decoratives";
        description = "Decorative";
        name = "Decorative" + itemIndex;
        productType = "PEARLS";
      }
      else if (type == InGameCurrency.SKULLS) {
        AddPlayerLevel(data);
        AddIAPsMade(data);
        AddSessionCount(data);
        AddSkullBalance(data);
        AddRewardVideosWatched(data);
        key = "Pearl Packs";
        description ="Pack name";
        name = "Pack " + itemIndex;
        productType = "SKULLS";
      }
    }

    // SKULLS spends are tagged PREMIUM and every other product type PREMIUM_GRIND.
    string realCurrencyFornsProductBuilder = productType == "SKULLS" ? "PREMIUM" : "PREMIUM_GRIND";

    DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
    _providerInfo.AddParam("userLevel", GameManager.Instance.XPLevel)
        .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
        .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
        .AddParam("rum", GameManager.Instance.GetRumAmount())
        .AddParam("gold", GameManager.Instance.GetGoldAmount())
        .AddParam("skulls", GameManager.Instance.playerData.Skulls)
        .AddParam("transactionName", key)
        .AddParam("transactionType", "TRADE")
        .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
        .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
        .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
        .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddItem(name, description, 1))
        .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency(productType, realCurrencyFornsProductBuilder, price));
    DeltaDNA.DDNA.Instance.RecordEvent("transaction", _providerInfo);
		
	return new EMEvent(key, description, name, data);
  }

  /// <summary>
  /// Picks a label and first-time bit for a defensive building, adding its current count for
  /// towers, traps, mines and totems. The bit is set only once no main tutorials remain, so
  /// buildings placed during the tutorial never count as first. Building types not listed keep the
  /// Unknown label and the FirstRifleTower bit.
  /// </summary>
  public static EMEvent FlurryDefensiveBuilding(eBuildingType buildingType) {
    Hashtable data = new Hashtable();
    AddPlayerLevel(data);
    string key = "Unknown";
    FirstTimeEvents fte = FirstTimeEvents.FirstRifleTower;
    switch (buildingType) {
    case eBuildingType.MINE:
      key = "Defensive Mine";
      data.Add("# of Mines", BuildingManager.Instance.GetAmountOfBuilding(buildingType));
      fte = FirstTimeEvents.FirstMine;
      break;
    case eBuildingType.BOMB_O_CLOCK:
      key = "Defensive Bomb-o-clock";
      data.Add("# of Bomb-o-clocks", BuildingManager.Instance.GetAmountOfBuilding(buildingType));
      fte = FirstTimeEvents.FirstBombOClock;
      break;
    case eBuildingType.PIRATE_TRAP:
      key = "Defensive Freeze Trap";
      data.Add("# of Freeze traps", BuildingManager.Instance.GetAmountOfBuilding(buildingType));
      fte = FirstTimeEvents.FirstFreezeTrap;
      break;
    case eBuildingType.BUFF_TOTEM:
      key = "Defensive Hitpoint Totem";
      data.Add("# of totems", BuildingManager.Instance.GetAmountOfBuilding(buildingType));
      fte = FirstTimeEvents.FirstBuffTotem;
      break;
    case eBuildingType.RIFLE_TOWER:
      key = "Defensive Tower Rifle";
      data.Add("# of Rifle Towers", BuildingManager.Instance.GetAmountOfBuilding(buildingType));
      fte = FirstTimeEvents.FirstRifleTower;
      break;
    case eBuildingType.CANNON_TOWER:
      key = "Defensive Tower Cannon";
      data.Add("# of Cannon Towers", BuildingManager.Instance.GetAmountOfBuilding(buildingType));
      fte = FirstTimeEvents.FirstCannonTower;
      break;
    case eBuildingType.VOODOO_TOWER:
      key = "Defensive Tower Voodoo";
      data.Add("# of Voodoo Towers", BuildingManager.Instance.GetAmountOfBuilding(buildingType));
      fte = FirstTimeEvents.FirstVoodooTower;
      break;
    case eBuildingType.WALL:
      key = "Defensive Wall";
      fte = FirstTimeEvents.FirstWall;
      break;
    // Wall and wall corner share the FirstWall bit, so whichever is built first claims it.
    case eBuildingType.WALL_CORNER:
      key = "Defensive Wall";
      fte = FirstTimeEvents.FirstWall;
      break;

    case eBuildingType.DEFENSIVE_UNIT_SCALLYWAG:
      key = "Defensive Scallywag";
      fte = FirstTimeEvents.FirstDefensiveScallywag;
      break;
    case eBuildingType.DEFENSIVE_UNIT_SCOUNDREL:
      key = "Defensive Scoundrel";
      fte = FirstTimeEvents.FirstDefensiveScoundrel;
      break;
    case eBuildingType.DEFENSIVE_UNIT_CLUBBER:
      key = "Defensive Clubber";
      fte = FirstTimeEvents.FirstDefensiveClubber;
      break;
    case eBuildingType.DEFENSIVE_UNIT_SEADOG:
      key = "Defensive Sea-Dog";
      fte = FirstTimeEvents.FirstDefensiveSeadog;
      break;
    }

    //Havnt done this type, do it once
    string firstTime = "0";
    if (!IsFirstTimeEventDone(fte) && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
    {
        SetFirstTimeEvent(fte,true);
		firstTime = "1";
    }
    data.Add("First time built", firstTime);

    AddMansionLevel(data);
    AddGangJoined(data);
    AddSessionCount(data);
    AddTotalTimeSpent(data);
    AddIAPMade(data);
    AddNotoriety(data);

    return null;
  }

  /// <summary>
  /// Maps steps 1 to 3 to their own first-time bits and every other step to the step 0 bit. As in
  /// FlurryDefensiveBuilding, the bit is set only after all main tutorials are done.
  /// </summary>
  public static EMEvent FlurryFacebookEvent(int step) {
    Hashtable data = new Hashtable();
    AddPlayerLevel(data);
    AddMansionLevel(data);
    AddGangJoined(data);
    AddSessionCount(data);
    AddTotalTimeSpent(data);
    AddIAPMade(data);
    AddNotoriety(data);

    FirstTimeEvents fte = FirstTimeEvents.FirstFacebookStep0;
    if (step == 1)
      fte = FirstTimeEvents.FirstFacebookStep1;
    else if (step == 2)
      fte = FirstTimeEvents.FirstFacebookStep2;
    if (step == 3)
      fte = FirstTimeEvents.FirstFacebookStep3;

    //Havnt done this type, do it once
    string firstTime = "0";
    if (!IsFirstTimeEventDone(fte) && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
    {
        SetFirstTimeEvent(fte, true);
      firstTime = "1";
    }
    data.Add("First time presse", firstTime);
    // Step 0 is labelled Settings menu; other steps read like "Facebook call_Step2".
    string type = string.Format("Facebook call_Step{0}", step);
    if (step == 0)
      type = "Settings menu";

    return null;
  }

	public static EMEvent FlurryMusicToggle( bool on )
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddMansionLevel (data);
		AddSessionCount (data);
		AddTotalTimeSpent (data);
		data.Add("Toggle", on ? "1" : "0");

		return null;
	}

	public static EMEvent FlurrySupport()
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddMansionLevel (data);
		AddSessionCount (data);
		AddTotalTimeSpent (data);
		data.Add("# of times pressed", GameManager.Instance.SupportPresses);

		return null;
	}

	/// <summary>
	/// First try is "1" when tries is 0 or negative.
	/// </summary>
	private static EMEvent FlurryPveAttack( string levelName, int percentage, int stars, int fightDuration, int spawnedUnits, int tries )
	{
		Hashtable data = new Hashtable();
		AddPlayerLevel (data);
		AddMansionLevel (data);
		AddSessionCount (data);
		AddTotalTimeSpent (data);
		data.Add("Percentage", percentage);
		data.Add("Stars", stars);
		AddLeaderType (data);
		data.Add("Fight duration", fightDuration);
		data.Add("Spawned units", spawnedUnits);
		data.Add("First try", tries <= 0 ? "1" : "0");
            
		return null;
	}

	/// <summary>
	/// Sums every consumable use in the current raid, so {GrenadeBomb: 2, BottleOfGrog: 1} gives 3.
	/// The camp name comes from lastLoadedPirateLevel.
	/// </summary>
	public static EMEvent AttackPvELosses( string levelName, int lostUnits, bool retreated )
	{
		// Consumables
		int foods = 0;

		if (consumableCounter != null && consumableCounter.Count > 0)
		{
			foreach (var current in consumableCounter)
			{
				foods += current.Value;
			}
		}

        string name = GetPvEName(lastLoadedPirateLevel);

		Hashtable data = new Hashtable();

        data.Add("PvE Camp name", name);
		AddLeaderType (data);
		data.Add("Units Lost", lostUnits);
		data.Add("Leader Alive", GameManager.Instance.IsLeaderAlive() ? "1" : "0");
		data.Add("Consumables used", foods);

		return null;
	}

	/// <summary>
	/// The level difference subtracts the player's XP level from the defender's: 12 - 10 = 2. Glory
	/// comes from the last PossibleLoot call.
	/// </summary>
	private static EMEvent FlurryPvpAttack( int percentage, int duration, int stars, int defenderMansionLevel, int defenderLevel )
	{
		Hashtable data = new Hashtable();
		int mansionLevelDifference = defenderLevel - GameManager.Instance.XPLevel;
		data.Add("Stars", stars);
		data.Add("Fight Duration", duration);
		data.Add("Glory to be gained", _availableNotoriety);
		data.Add("Attacker Mansion Level", BuildingManager.Instance.GetMansionLevel());
		data.Add("Defender Mansion Level", defenderMansionLevel);
		data.Add("Player Level difference", mansionLevelDifference);
		data.Add("Attack", 1);
		AddNotoriety (data);

		return null;
	}
	
    /// <summary>
    /// Same consumable total as AttackPvELosses, alongside both mansion levels, units lost, leader
    /// state and the retreat flag.
    /// </summary>
    public static EMEvent FlurryPvpLosses( int targetMansionLevel, int lostUnits, bool retreated ) {
      // Consumables
    int foods = 0;

		if( consumableCounter != null && consumableCounter.Count > 0 )
		{
			foreach( var current in consumableCounter )
			{
				foods += current.Value;
			}
		}

		Hashtable data = new Hashtable();

		AddLeaderType( data );

		data.Add("Attacker Mansion Level", BuildingManager.Instance.GetMansionLevel());
		data.Add("Defender Mansion Level", targetMansionLevel);
        data.Add("Units Lost", lostUnits);
		data.Add("Leader Alive", GameManager.Instance.IsLeaderAlive()?"1":"0");
        data.Add("Consumables used", foods);
		data.Add("Retreat", retreated ? "1" : "0");

		return null;
	}


	private static EMEvent FlurryPvpLoot(int enemyMansionLevel, int rewardGold, int rewardRum, int chests, int notorietyGained, int chestGold, int chestPearls)
	{
		Hashtable data = new Hashtable();
		data.Add("Attacker Mansion Level", BuildingManager.Instance.GetMansionLevel());
		data.Add("Defender Mansion Level", enemyMansionLevel);
		data.Add("Rum Looted", rewardRum);
		data.Add("Gold Looted", rewardGold);
		data.Add("Chests Found", chests);
		data.Add("Glory Gained", notorietyGained);
		data.Add("Chest Gold", chestGold);
		data.Add("Chest Pearls", chestPearls);
		return null;
	}

	private static EMEvent FlurryPvpLeader()
	{
		Hashtable data = new Hashtable();
		AddMansionLevel(data);
		AddNotoriety(data);
		data.Add("Leader Level", LeaderManager.Instance.GetLevel(LeaderManager.Instance.Leader));
		return null;
	}

	/// <summary>
	/// Returns null at once while HowPlayerEndedHere is Unknown.
	/// </summary>
	public static EMEvent FlurryPvpPreview(string nextStep)
	{
		if( HowPlayerEndedHere == VisitSource.Unknown )
		{
			//Nothing to report
			return null;
		}

		Hashtable data = new Hashtable();
		AddMansionLevel(data);
		AddNotoriety(data);
		data.Add("Player Coming from", HowPlayerEndedHere.ToString());
		data.Add("Next Action", nextStep);
		AddPlayerLevel(data);
		AddGangJoined(data);
		AddIAPMade(data);
		return null;
	}

	/// <summary>
	/// Puts the total load time into ten-second buckets with an inclusive upper bound: 10 gives
	/// 0-10, 25 gives 20-30, 61 gives 60+, and 0 or negative stays 0-10. Network load time is what
	/// remains after scene loading, so 12 total minus 4 scene gives 8.
	/// </summary>
	public static void LoadingScreenTime( float totalTime, float sceneLoadTime, LevelData levelData )
	{
		string totalTimeString = "0-10";

		if( totalTime > 10.0f && totalTime <= 20.0f )
		{
			totalTimeString = "10-20";
		}
		else if( totalTime > 20.0f && totalTime <= 30.0f )
		{
			totalTimeString = "20-30";
		}
		else if( totalTime > 30.0f && totalTime <= 40.0f )
		{
			totalTimeString = "30-40";
		}
		else if( totalTime > 40.0f && totalTime <= 50.0f )
		{
			totalTimeString = "40-50";
		}
		else if( totalTime > 50.0f && totalTime <= 60.0f )
		{
			totalTimeString = "50-60";
		}
		else if( totalTime > 60.0f )
		{
			totalTimeString = "60+";
		}

		string levelName = "N/A";

		if( levelData != null )
		{
			switch( levelData.LevelType )
			{
				case LevelType.ENEMY_STRONGHOLD:
				{
					levelName = "Attack";
					break;
				}
				case LevelType.FRIEND_STRONGHOLD:
				{
					levelName = "Visit";
					break;
				}
				case LevelType.MAP:
				{
					levelName = "Map";
					break;
				}
				case LevelType.EVIL_PIRATE_CAMP:
				{
					levelName = "PvE Camp";
					break;
				}
				case LevelType.PLAYER_STRONGHOLD:
				{
					levelName = "Player Stronghold";
					break;
				}
			}
		}

		// Level index 1 is named Stronghold and 3 is named Map; a null levelData counts as index
		// 0.
		int levelIndex = levelData == null ? 0 : levelData.LevelIdx;
		string scenename = levelIndex.ToString();
		if(levelIndex == 1)
		{
			scenename = "Stronghold";
		}
		else if(levelIndex == 3)
		{
			scenename = "Map";
		}
		Hashtable data = new Hashtable();
		data.Add("Scene", scenename);
		data.Add("Level", levelName);
		data.Add("Scene load time", sceneLoadTime);
		data.Add("Network load time", totalTime - sceneLoadTime);
		AddMansionLevel(data);
		data.Add("Total time", totalTimeString);
	}

	/// <summary>
	/// Same bucketing as LoadingScreenTime but with five-second steps between 10 and 30, so 12
	/// gives 10-15 and 27 gives 25-30.
	/// </summary>
	public static void ColdStartTime( float time )
	{
		string totalTimeString = "0-10";

		if( time > 10.0f && time <= 15.0f )
		{
			totalTimeString = "10-15";
		}
		else if ( time > 15.0f && time <= 20.0f )
		{
			totalTimeString = "15-20";
		}
		else if( time > 20.0f && time <= 25.0f )
		{
			totalTimeString = "20-25";
		}
		else if( time > 25.0f && time <= 30.0f )
		{
			totalTimeString = "25-30";
		}
		else if( time > 30.0f && time <= 40.0f )
		{
			totalTimeString = "30-40";
		}
		else if( time > 40.0f && time <= 50.0f )
		{
			totalTimeString = "40-50";
		}
		else if( time > 50.0f && time <= 60.0f )
		{
			totalTimeString = "50-60";
		}
		else if( time > 60.0f )
		{
			totalTimeString = "60+";
		}

		Hashtable data = new Hashtable();
		data.Add("Total time", totalTimeString);
	}

	/// <summary>
	/// Records giftSent of one consumable to the recipient under the gift name GANG_CONSUMABLE.
	/// </summary>
	public static void GangConsumableDonate( PowerupType type, string recipient )
	{
		Hashtable data = new Hashtable();
		AddMansionLevel(data);
		AddGangJoined (data);
		AddFacebookCallCompleted (data);
		data.Add( "Mad Alchemist Level", BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST) );
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		data.Add( "Consumables Donated", GameManager.Instance.ConsumablesDonated );
		AddSkullBalance (data);

        DeltaDNA.ProductBuilder products = new DeltaDNA.ProductBuilder();
        products.AddItem(type.ToString(), "CONSUMABLE", 1);

        DeltaDNA.EventBuilder giftParams = new DeltaDNA.EventBuilder();
        giftParams.AddParam("userLevel", GameManager.Instance.XPLevel)
                  .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
                  .AddParam("sessionCount", EventManager.Instance.SessionCount)
                  .AddParam("recipientID", recipient)
                  .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                  .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion)
                  .AddParam("gift", new DeltaDNA.EventBuilder()
                                        .AddParam("giftName", "GANG_CONSUMABLE")
                                        .AddParam("giftProducts", products));

        DeltaDNA.DDNA.Instance.RecordEvent("giftSent", giftParams);
	}

	public static void GangConsumableRequest()
	{
		Hashtable data = new Hashtable();
		AddFacebookCallCompleted (data);
		data.Add( "Mad Alchemist Level", BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST) );
		AddTotalTimeSpent (data);
		AddSessionCount (data);
		data.Add( "Consumables Donated", GameManager.Instance.ConsumablesDonated );
		AddNotoriety (data);
		AddSkullBalance (data);
	}

	/// <summary>
	/// Maps the grid id to a zone label; an id not in the list gives Unknown. The same label
	/// becomes the featureName of a featureUnlocked event of type AREA.
	/// </summary>
	public static void UnlockArea(string gridId, int currentNumber)
	{
		Hashtable data = new Hashtable();
		AddMansionLevel(data);
		AddSessionCount(data);
		AddIAPsMade(data);
		data.Add("Unlock Number", currentNumber);

		string gridName = "Unknown";

        switch (gridId)
        {
            case "c0b4d1d1-2807-4d25-a666-3ea98fc0d744":
                gridName = "Zone 01";
                break;
            case "bbddd4a6-8000-470c-b7ba-86c7ffeb1383":
                gridName = "Zone 02";
                break;
            case "11ffebc5-7d8e-4195-b2a2-8b01fe2b72ac":
                gridName = "Zone 09";
                break;
            case "54f33079-f633-4689-9cc4-ed284d81fd74":
                gridName = "Zone 03";
                break;
            case "e9255e26-bfc0-4bff-89f8-e8bf8e55b966":
                gridName = "Zone 05";
                break;
            case "a0d4d26c-7321-452f-ac66-e14597457c84":
                gridName = "Zone 04";
                break;
            case "c3c6854b-e2ed-4ef1-9b6b-d688db673eab":
                gridName = "Zone 11";
                break;
            case "94b984b9-cad3-4cf6-8554-6ec65dc01cac":
                gridName = "Zone 12";
                break;
            case "bea6a20b-475b-4cb3-a3d4-8568655a043c":
                gridName = "Zone 10";
                break;
            case "b0793706-feb8-4783-9b06-ec3a31154074":
                gridName = "Zone 07";
                break;
            case "9b2f4de0-0b3a-4014-9ff5-cb5cd350e51b":
                gridName = "Zone 08";
                break;
            case "d998c7a4-3ef4-490e-b723-38d89b7a8571":
                gridName = "Zone 06";
                break;
        }

        data.Add("Zone Name", gridName);

        //DeltaDNA event
        DeltaDNA.EventBuilder providerInfo = new DeltaDNA.EventBuilder();
        providerInfo.AddParam("mansionLevel", GameManager.Instance.MansionLevel)
            .AddParam("sessionCount", EventManager.Instance.SessionCount)
            .AddParam("featureName", gridName)
            .AddParam("featureType", "AREA")
            .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
            .AddParam("clientVersion", DeltaDNA.DDNA.Instance.ClientVersion);
        DeltaDNA.DDNA.Instance.RecordEvent("featureUnlocked", providerInfo);
	}

	/// <summary>
	/// Records offerOpened with the offer's identifiers, how many offers are available, the next
	/// action, and the remaining time as a short string of EndDate minus now.
	/// </summary>
	public static void OfferViewedDDNA( OffersManager.Offer offer, string nextAction, int count )
	{
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("offerIdentifier", offer.GetEventIdentifier())
            .AddParam("offerStoreID", offer.StoreId)
            .AddParam("offersAvailable", count)
            .AddParam("nextAction", nextAction)
            .AddParam("offerTimeLeft", ToolKit.GetTimeAsShortString(offer.EndDate - NetworkManager.Now))
            .AddParam("mansionLevel", GameManager.Instance.MansionLevel)
            .AddParam("rum", GameManager.Instance.GetRumAmount())
            .AddParam("gold", GameManager.Instance.GetGoldAmount())
            .AddParam("skulls", GameManager.Instance.Skulls)
            .AddParam("totalTimeSpent", (int)MinutesSpentInGame)
            .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
			.AddParam("clientVersion",DeltaDNA.DDNA.Instance.ClientVersion);
        DeltaDNA.DDNA.Instance.RecordEvent("offerOpened", _providerInfo);
	}

	/// <summary>
	/// Gathers the offer identifier, active count, next action and remaining time into a table.
	/// </summary>
	public static void OfferViewed( OffersManager.Offer offer, string nextAction, int count )
	{
		Hashtable data = new Hashtable();
		data.Add("Active Offer", offer.GetEventIdentifier());
		data.Add("No of active offers", count);
		data.Add( "Next action", nextAction );
		data.Add( "Time Left", ToolKit.GetTimeAsShortString( offer.EndDate - NetworkManager.Now ) );
	}

	/// <summary>
	/// Gathers the offer identifier, purchase count, remaining time and added value into a table.
	/// </summary>
	public static void OfferPurchased( OffersManager.Offer offer )
	{
		Hashtable data = new Hashtable();
		data.Add("Name of the Offer", offer.GetEventIdentifier());
		AddIAPsMade(data);
		data.Add( "Time Left", ToolKit.GetTimeAsShortString( offer.EndDate - NetworkManager.Now ) );
		data.Add( "Added Value", offer.AddedValue );
	}

	public static void LeaderPurchased( UnitTypes leaderType, int price, int amount )
	{
		Hashtable data = new Hashtable();
		data.Add("Leader Name", leaderType.ToString());
		data.Add("Order", amount);
		AddSkullsSpent(data);
		AddMansionLevel (data);
	}

    public static void DailyCardGame(int skullAmount, int goldAmount, int rumAmount)
    {
        Hashtable data = new Hashtable();
       data.Add("Skull Reward Amount", skullAmount);
       data.Add("Gold Reward Amount",goldAmount);
       data.Add("Rum Reward Amount", rumAmount);
       AddMansionLevel (data);
    }

    public static void WorkOrderCompleted(string name, int price, int goldReward, int skullReward)
    {
        Hashtable data = new Hashtable();
        data.Add("Gold Reward Amount",goldReward);
        data.Add("Skull Reward Amount", skullReward);
        data.Add("Work Order", name);
        data.Add("Rum Spent", price);
        AddMansionLevel (data);
    }

    public static void AnimalPopped(RewardEventTypes type, int reward )
    {
        Hashtable data = new Hashtable();
        data.Add("Pearl Reward", reward);
    }

    /// <summary>
    /// SuggestBuilding is reported as Carpenter Idle; every other type uses its enum name.
    /// </summary>
    public static void ShowMeHow(ShowMeHowManager.ShowMeHow type)
    {
        Hashtable data = new Hashtable();
        string recType = type.ToString();
        if(type == ShowMeHowManager.ShowMeHow.SuggestBuilding)
        {
            recType = "Carpenter Idle";
        }
        data.Add("Rec Name", recType);
        AddTotalTimeSpent (data);
        AddMansionLevel (data);
        AddPlayerLevel (data);
    }

	public static EMEvent BuffPurchased( BuffID buffId )
	{
		Hashtable data = new Hashtable();
		data.Add("Buff Name", buffId.ToString());
		AddTotalTimeSpent (data);
		AddMansionLevel (data);

		return null;
	}

	/// <summary>
	/// Records an options event carrying only the option and the action.
	/// </summary>
	public static void Options( string option, string action )
	{
        DeltaDNA.EventBuilder _providerInfo = new DeltaDNA.EventBuilder();
        _providerInfo.AddParam("option", option)
            .AddParam("action", action);
        DeltaDNA.DDNA.Instance.RecordEvent("options", _providerInfo);
	}

    /// <summary>
    /// Full player snapshot used by the Instant reports, built from the Add helpers below.
    /// </summary>
    public static System.Collections.Hashtable GetEventData()
    {
        System.Collections.Hashtable eventData = new System.Collections.Hashtable();
        AddBuilderCount(eventData);
        AddFriendCount(eventData);
        AddRumBalance(eventData);
        AddRumSpent(eventData);
        AddCoinBalance(eventData);
        AddCoinsSpent(eventData);
        AddDefencePoints(eventData);
        AddNotoriety(eventData);
        AddLeader(eventData);
        AddSkullBalance(eventData);
        AddSkullsSpent(eventData);
        AddGangJoined(eventData);
        AddMansionLevel(eventData);
        AddMultiplayerDefendCount(eventData);
        AddMultiplayerAttackCount(eventData);
        AddIAPMade(eventData);
        AddLevelTimeSpent(eventData);
        AddTotalTimeSpent(eventData);
        AddSessionCount(eventData);
        AddDailyMissionsCompleted(eventData);
        AddFacebookCallCompleted(eventData);
        AddGameCenterAdded(eventData);
        return eventData;
    }

	/// <summary>
	/// Every Add helper below ignores a null table and leaves an existing key alone, so the first
	/// value written for a key wins and repeated calls on one table are harmless.
	/// </summary>
	private static void AddPlayerLevel(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Player Level"))
			data.Add("Player Level", GameManager.Instance.XPLevel);
	}

	private static void AddBuilderCount(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Builders"))
			data.Add("Builders", BuildingManager.Instance.GetCarpenterAmount());
	}

	private static void AddFriendCount(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Friends"))
			data.Add("Friends", GameManager.Instance.FriendCount);
	}

	private static void AddRumBalance(System.Collections.Hashtable data)
	{
	    if (data != null && !data.ContainsKey("Rum Balance"))
			data.Add("Rum Balance", GameManager.Instance.GetRumAmount());
	}

	private static void AddRumSpent(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Rum Spent"))
			data.Add("Rum Spent", GameManager.Instance.RumSpent);
	}

	private static void AddCoinBalance(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Coin Balance"))
			data.Add("Coin Balance", GameManager.Instance.GetGoldAmount());
	}

	private static void AddCoinsSpent(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Coins Spent"))
			data.Add("Coins Spent", GameManager.Instance.GoldSpent);
	}

	private static void AddDefencePoints(System.Collections.Hashtable data)
	{

	}

	private static void AddNotoriety(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Glory"))
			data.Add("Glory", GameManager.Instance.Notoriety);
	}

	/// <summary>
	/// Leader here is 0 or 1. AddLeaderType writes the same key with the leader's name, so
	/// whichever helper runs first on a table decides its form.
	/// </summary>
	private static void AddLeader(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Leader"))
			data.Add("Leader", LeaderManager.Instance.Leader == UnitTypes.NONE ? 0 : 1);
	}

	private static void AddLeaderType(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Leader"))
			data.Add("Leader", LeaderManager.Instance.Leader.ToString());
	}

	private static void AddSkullBalance(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Skull Balance"))
			data.Add("Skull Balance", GameManager.Instance.Skulls);
	}

	private static void AddSkullsSpent(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Skulls Spent"))
			data.Add("Skulls Spent", GameManager.Instance.SkullsSpent);
	}

	private static void AddSpecialBalance(System.Collections.Hashtable data, string currency)
	{
		if (data != null && !data.ContainsKey(currency + " Balance"))
			data.Add(currency + " Balance", GameManager.Instance.SpecialCurrency);
	}

	private static void AddSpecialSpent(System.Collections.Hashtable data, string currency)
	{
		if (data != null && !data.ContainsKey(currency + " Spent"))
			data.Add(currency + " Spent", GameManager.Instance.EventCurrencySpent);
	}

	private static void AddEventAnimalsCaught(System.Collections.Hashtable data, string animal)
	{
		if (data != null && !data.ContainsKey(animal + " Caught"))
			data.Add(animal + " Caught", GameManager.Instance.EventAnimalCatch);
	}

	private static void AddEventAnimalsFound(System.Collections.Hashtable data, string animal)
	{
		if (data != null && !data.ContainsKey(animal + " Found"))
			data.Add(animal + " Found", GameManager.Instance.EventAnimalTreasure);
	}

	private static void AddPacksBought(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Packs bought"))
			data.Add("Packs bought", GameManager.Instance.PacksBought);
	}

	private static void AddRewardVideosWatched(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Reward Videos watched"))
			data.Add("Reward Videos watched", GameManager.Instance.RewardVideosWatched);
	}

	private static void AddEventBuildingLevel(System.Collections.Hashtable data, string buildingName)
	{
		if (data != null && !data.ContainsKey(buildingName + " Level") )
			data.Add(buildingName + " Level", GameManager.Instance.eventStatueLevel);
	}

	/// <summary>
	/// Gang Joined is 0 when the tribe id is the empty string and 1 otherwise.
	/// </summary>
	private static void AddGangJoined(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Gang Joined"))
			data.Add("Gang Joined", GameManager.Instance.TribeId == string.Empty ? 0 : 1);
	}

	private static void AddMansionLevel(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Mansion Level"))
			data.Add("Mansion Level", GameManager.Instance.MansionLevel);
	}

	private static void AddMultiplayerDefendCount(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Multiplayer Defenses"))
			data.Add("Multiplayer Defenses", GameManager.Instance.playerData.TotalDefences);
	}

	private static void AddMultiplayerAttackCount(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Multiplayer Attacks"))
			data.Add("Multiplayer Attacks", GameManager.Instance.PVPBattleCount);
	}

	/// <summary>
	/// IAP Made reflects the FirstPurchase bit and is 1 once any purchase was flagged; AddIAPsMade
	/// below gives the purchase count instead.
	/// </summary>
	private static void AddIAPMade(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("IAP Made"))
			data.Add("IAP Made",  (IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))? 1 : 0);
	}

	private static void AddIAPsMade(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("IAPs Made"))
			data.Add("IAPs Made", GameManager.Instance.IapsMade);
	}

	/// <summary>
	/// Level and total time use the /60 scale of the MinutesSpent properties and are stored as
	/// floats.
	/// </summary>
	private static void AddLevelTimeSpent(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("In-game level time spent"))
			data.Add("In-game level time spent", MinutesSpentInLevel);
	}

	private static void AddTotalTimeSpent(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("In-game total time spent"))
			data.Add("In-game total time spent", MinutesSpentInGame);
	}

	private static void AddSessionCount(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Session Count"))
			data.Add("Session Count", EventManager.Instance.SessionCount);
	}

	private static void AddDailyMissionSessionCount(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Session Count Daily Missions"))
			data.Add("Session Count Daily Missions", GameManager.Instance.DailyMissionSessionCount);
	}

	private static void AddDailyMissionsCompleted(System.Collections.Hashtable data)
	{
	}

	private static void AddDailyMissionPlayTime(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Time Spent in mission"))
			data.Add("Time Spent in mission", MinutesSpentInDailyMission);
	}

	private static void AddFacebookCallCompleted(System.Collections.Hashtable data)
	{
		if (data != null && !data.ContainsKey("Facebook Call completed"))
			data.Add("Facebook", string.IsNullOrEmpty(GameManager.Instance.FacebookId) ? 0 : 1);
	}

    private static void AddGameCenterAdded(System.Collections.Hashtable data)
    {
        if (data != null && !data.ContainsKey("GameCenter added"))
            data.Add("GameCenter added", SocialManager.Instance.IsLoggedToGameCenter() ? 1 : 0);
    }

	private static void AddStoreType(System.Collections.Hashtable data)
	{
		if(data != null && !data.ContainsKey("store"))
			data.Add("store", (int)Config.currentStore);
	}

	/// <summary>
	/// Formats Google purchase and product details into one string of name: {value} pairs under the
	/// transaction key, with verifyurl left empty.
	/// </summary>
	private static void AddIAPTransaction(System.Collections.Hashtable data, Prime31.GooglePurchase currentTransaction, Prime31.IAPProduct productDetails)
	{
		if (data != null && !data.ContainsKey("transaction"))
		{
			string transactionString = "<Transaction> ";

			transactionString += "productid: {" + productDetails.productId + "}";
			transactionString += ", formattedprice: {" + productDetails.price + "}";
			transactionString += ", currencycode: {" + productDetails.currencyCode + "}";
			transactionString += ", priceAmountmicros: {" + productDetails.priceAmountMicros + "}";
			transactionString += ", producttitle: {" + productDetails.title + "}";
			transactionString += ", productdescription: {" + productDetails.description + "}";
			transactionString += ", orderid: {" + currentTransaction.orderId + "}";
			transactionString += ", developerpayload: {" + currentTransaction.developerPayload + "}";
			transactionString += ", purchasetoken: {" + currentTransaction.purchaseToken + "}";
			transactionString += ", signature: {" + currentTransaction.signature + "}";
			transactionString += ", verifyurl: {}";
			data.Add("transaction", transactionString);
		}
	}
}
