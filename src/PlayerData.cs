/*
 * Holds one player's state in memory: identity strings, currencies, hero stats, buffs, counters
 * and flags, each with a default for a fresh player. Most members are plain get/set pairs. Gold,
 * rum, skulls, special currency and XP level are kept as ObscuredInt and turned into int on each
 * access. RatingData and AnalyticsData turn groups of fields into pipe-separated strings and parse
 * them back by position, so the order of appends must match the RatingNames and AnalyticNames
 * values. Immunity cooldowns are filled from a JSON object by ParseImmunityCooldowns and then read
 * by day count.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The field initializers are the state of a player before any loaded values are assigned.
/// </summary>
public class PlayerData {
	
	private string playerId = string.Empty;
	internal string PlayerId {
		get { return playerId; }
		set { playerId = value; }
	}
	
	private string facebookId = string.Empty;
	internal string FacebookId {
		get { return facebookId; }
		set { facebookId = value; }
	}
	
	private string tribeId = string.Empty;
	internal string TribeId {
		get { return tribeId; }
		set { tribeId = value; }
	}
	
	private TribeBasicInfo tribeInfo;
	internal TribeBasicInfo TribeInfo {
		get { return tribeInfo; }
		set { tribeInfo = value; }
	}
	
	private string tribeChatId = string.Empty;
	internal string TribeChatId {
		get { return tribeChatId; }
		set { tribeChatId = value; }
	}
	
	private string name = string.Empty;
	internal string Name {
		get { return name; }
		// Every assignment goes through NetworkManager.SanitizeName, so reading Name can return
		// something different from what was assigned.
		set { name = NetworkManager.SanitizeName(value); }
	}
	
	private string socialId = string.Empty;
	internal string SocialId {
		get { return socialId; }
		set { socialId = value; }
	}
	
	/// <summary>
	/// ObscuredInt from the anti-cheat library keeps the value from sitting in memory as a plain
	/// int, and the property converts to and from int on each get and set. A fresh player starts
	/// with 1000 gold.
	/// </summary>
	private ObscuredInt gold = 1000;
	internal int Gold {
		get { return (int)gold; }
		set { gold = (int)value; }
	}
	
	private ObscuredInt rum = 1000;
	internal int Rum {
		get { return (int)rum; }
		set { rum = (int)value; }
	}
	
	/// <summary>
	/// Skulls start at 100 where gold and rum start at 1000.
	/// </summary>
	private ObscuredInt skulls = 100;
	internal int Skulls {
		get { return (int)skulls; }
		set { skulls = (int)value; }
	}

	private ObscuredInt specialCurrency = 0;
	internal int SpecialCurrency {
		get { return (int)specialCurrency; }
		set { specialCurrency = (int)value; }
	}

	/// <summary>
	/// Unlike specialCurrency, the sent and received counters are plain ints.
	/// </summary>
	private int specialReceived;
	internal int SpecialReceived {
		get { return specialReceived; }
		set { specialReceived = value; }
	}

	private int specialSent;
	internal int SpecialSent {
		get { return specialSent; }
		set { specialSent = value; }
	}
	
	private int xp;
	internal int XP {
		get { return xp; }
		set { xp = value; }
	}
	
	/// <summary>
	/// XPLevel is obscured but XP itself is a plain int.
	/// </summary>
	private ObscuredInt xplevel = 0;
	internal int XPLevel {
		get { return (int)xplevel; }
		set { xplevel = (int)value; }
	}
	
	private int mansionlevel = 0;
	internal int MansionLevel {
		get { return mansionlevel; }
		set {  mansionlevel = value; }
	}

	/// <summary>
	/// The wall level starts at 1 while the mansion level starts at 0.
	/// </summary>
	private int walllevel = 1;
	internal int WallLevel {
		get { return walllevel; }
		set {  walllevel = value; }
	}
	
	private int notoriety;
	internal int Notoriety {
		get { return notoriety; }
		set { notoriety = value; }
	}
	
	private int colonyprogress;
	internal int ColonyProgress {
		get { return colonyprogress; }
		set { colonyprogress = value; }
	}
	
	//Hero
	private UnitTypes leader;
	internal UnitTypes Leader {
		get { return leader; }
		set { leader = value; }
	}
	
	private int leader_xp;
	internal int Leader_XP {
		get { return leader_xp; }
		set { leader_xp = value; }
	}
	
	/// <summary>
	/// The hero level starts at 1, and its XP and skill point fields start at 0.
	/// </summary>
	private int leader_xplevel = 1;
	internal int Leader_XPLevel {
		get { return leader_xplevel; }
		set { leader_xplevel = value; }
	}
	
	private int leader_skillpoints;
	internal int Leader_Skillpoints {
		get { return leader_skillpoints; }
		set { leader_skillpoints = value; }
	}
	
	private int leader_points_damage;
	internal int Leader_Points_Damage {
		get { return leader_points_damage; }
		set { leader_points_damage = value; }
	}

	private int leader_points_hitpoints;
	internal int Leader_Points_Hitpoints {
		get { return leader_points_hitpoints; }
		set { leader_points_hitpoints = value; }
	}
	
	private int leader_points_movement;
	internal int Leader_Points_Movement {
		get { return leader_points_movement; }
		set { leader_points_movement = value; }
	}
	
	private int leaderResets;
	internal int LeaderResets {
		get { return leaderResets; }
		set { leaderResets = value; }
	}
	
	/// <summary>
	/// This is set from NetworkManager.Now when the object is built, so a fresh player's respawn
	/// time is already at or before the present.
	/// </summary>
	private System.DateTime leader_respawntime = NetworkManager.Now;
	internal System.DateTime Leader_RespawnTime {
		get { return leader_respawntime; }
		set { leader_respawntime = value; }
	}

	
	
	//Gifting
	private int giftsigns;
	internal int GiftSigns {
		get { return giftsigns; }
		set { giftsigns = value; }
	}
	
	private int giftbarrels;
	internal int GiftBarrels {
		get { return giftbarrels; }
		set { giftbarrels = value; }
	}
	
	private bool receivedAllianceGift;
	internal bool ReceivedAllianceGift {
		get { return receivedAllianceGift; }
		set { receivedAllianceGift = value; }
	}
	
	//Buff
	private System.DateTime goldBuffEndTime = System.DateTime.MinValue;
	/// <summary>
	/// Buff end times start at DateTime.MinValue, which is earlier than any real time, so a fresh
	/// buff has already ended. Each end time is paired with a float amount that starts at 0.
	/// </summary>
	internal System.DateTime GoldBuffEndTime {
		get { return goldBuffEndTime; }
		set { goldBuffEndTime = value; }
	}
	
	private float goldBuff = 0f;
	internal float GoldBuff {
		get { return goldBuff; }
		set { goldBuff = value; }
	}

	/// <summary>
	/// The special gold and rum buffs keep their own end times and amounts, separate from the
	/// normal buffs.
	/// </summary>
	private System.DateTime specialGoldBuffEndTime = System.DateTime.MinValue;
	internal System.DateTime SpecialGoldBuffEndTime {
		get { return specialGoldBuffEndTime; }
		set { specialGoldBuffEndTime = value; }
	}
	
	private float specialGoldBuff = 0f;
	internal float SpecialGoldBuff {
		get { return specialGoldBuff; }
		set { specialGoldBuff = value; }
	}

	private System.DateTime rumBuffEndTime = System.DateTime.MinValue;
	internal System.DateTime RumBuffEndTime {
		get { return rumBuffEndTime; }
		set { rumBuffEndTime = value; }
	}
	
	private float rumBuff = 0f;
	internal float RumBuff {
		get { return rumBuff; }
		set { rumBuff = value; }
	}

	private System.DateTime specialRumBuffEndTime = System.DateTime.MinValue;
	internal System.DateTime SpecialRumBuffEndTime {
		get { return specialRumBuffEndTime; }
		set { specialRumBuffEndTime = value; }
	}
	
	private float specialRumBuff = 0f;
	internal float SpecialRumBuff {
		get { return specialRumBuff; }
		set { specialRumBuff = value; }
	}
	
	private Faction faction;
	internal Faction PlayerFaction {
		get { return faction; }
		set { faction = value; }
	}

	private COUNTRY _country;
	internal COUNTRY PlayerCountry {
		get { return _country; }
		set { _country = value; }
	}

	private eEventType lastEvent;
	internal eEventType LastEvent {
		get { return lastEvent; }
		set { lastEvent = value; }
	}
	
	private int goldEarned = 0;
	internal int GoldEarned {
		get { return goldEarned; }
		set { goldEarned = value; }
	}
	
	private int goldEarnedPVP = 0;
	internal int GoldEarnedPVP {
		get { return goldEarnedPVP; }
		set { goldEarnedPVP = value; }
	}
	
	private int goldSpent = 0;
	internal int GoldSpent {
		get { return goldSpent; }
		set { goldSpent = value; }
	}
	
	private int rumEarned = 0;
	internal int RumEarned {
		get { return rumEarned; }
		set { rumEarned = value; }
	}
	
	private int rumEarnedPVP = 0;
	internal int RumEarnedPVP {
		get { return rumEarnedPVP; }
		set { rumEarnedPVP = value; }
	}

	private int rumSpent = 0;
	internal int RumSpent {
		get { return rumSpent; }
		set { rumSpent = value; }
	}
	
	private int skullsEarned = 0;
	internal int SkullsEarned {
		get { return skullsEarned; }
		set { skullsEarned = value; }
	}
	
	private int skullsEarnedPVP = 0;
	internal int SkullsEarnedPVP {
		get { return skullsEarnedPVP; }
		set { skullsEarnedPVP = value; }
	}
	
	private int skullsSpent = 0;
	internal int SkullsSpent {
		get { return skullsSpent; }
		set { skullsSpent = value; }
	}

	private int specialEarned = 0;
	internal int SpecialEarned {
		get { return specialEarned; }
		set { specialEarned = value; }
	}
	
	private int specialSpent = 0;
	internal int SpecialSpent {
		get { return specialSpent; }
		set { specialSpent = value; }
	}
	
	private int fteFlags = 0;
	internal int FTEFlags {
		get { return fteFlags; }
		set { fteFlags = value; }
	}
	
	private float dailyMissionPlayTime = 0f;
	internal float DailyMissionPlayTime {
		get { return dailyMissionPlayTime; }
		set { dailyMissionPlayTime = value; }
	}
	
	private float levelPlayTime = 0f;
	internal float LevelPlayTime {
		get { return levelPlayTime; }
		set { levelPlayTime = value; }
	}

	private float totalPlayTime = 0f;
	internal float TotalPlayTime {
		get { return totalPlayTime; }
		set { totalPlayTime = value; }
	}

	private int friendsVisited = 0;
	internal int FriendsVisited {
		get { return friendsVisited; }
		set { friendsVisited = value; }
	}
	
	private int currentTutorialStep = 0;
	internal int CurrentTutorialStep {
		get { return currentTutorialStep; }
		set { currentTutorialStep = value; }
	}
	
	private int barrelsSent = 0;
	internal int BarrelsSent {
		get { return barrelsSent; }
		set { barrelsSent = value; }
	}
	
	private int barrelsReceived = 0;
	internal int BarrelsReceived {
		get { return barrelsReceived; }
		set { barrelsReceived = value; }
	}
	
	private int pvpBattleCount = 0;
	internal int PVPBattleCount {
		get { return pvpBattleCount; }
		set { pvpBattleCount = value; }
	}
	
	private int pvpDefendCount = 0;
	internal int PVPDefendCount {
		get { return pvpDefendCount; }
		set { pvpDefendCount = value; }
	}
	
	private int dailyMissionSessionCount = 0;
	internal int DailyMissionSessionCount {
		get { return dailyMissionSessionCount; }
		set { dailyMissionSessionCount = value; }
	}
	
	private int completedDailyMissions = 0;
	internal int CompletedDailyMissions {
		get { return completedDailyMissions; }
		set { completedDailyMissions = value; }
	}

	private int campaignLastCompleted = 0;
	internal int CampaignLastCompleted {
		get { return campaignLastCompleted; }
		set { campaignLastCompleted = value;}
	}

	private int iapMade = 0;
	internal int IapsMade {
		get { return iapMade; }
		set { iapMade = value; }
	}

	private int brawlBattleCount = 0;
	internal int BrawlBattleCount
	{
		get { return brawlBattleCount; }
		set { brawlBattleCount = value; }
	}

	private int multiPlayerWins= 0;
	internal int MultiplayerWins
	{
		get { return multiPlayerWins; }
		set { multiPlayerWins = value; }
	}

	private int multiPlayerDefeats= 0;
	internal int MultiplayerDefeats
	{
		get { return multiPlayerDefeats; }
		set { multiPlayerDefeats = value; }
	}

	private int consumablesBrewed = 0;
	internal int ConsumablesBrewed
	{
		get { return consumablesBrewed; }
		set { consumablesBrewed = value; }
	}

	/// <summary>
	/// This auto-property is the last value in AnalyticsData, at position ConsumablesDonated.
	/// </summary>
	public int ConsumablesDonated { get; set; }

	private int consumablesUpgraded = 0;
	internal int ConsumablesUpgraded
	{
		get { return consumablesUpgraded; }
		set { consumablesUpgraded = value; }
	}

	private int goldPurchased = 0;
	internal int GoldPurchased
	{
		get { return goldPurchased; }
		set { goldPurchased = value; }
	}

	private int rumPurchased = 0;
	internal int RumPurchased
	{
		get { return rumPurchased; }
		set { rumPurchased = value; }
	}

	private int shieldPurchased = 0;
	internal int ShieldsPurchased
	{
		get { return shieldPurchased; }
		set { shieldPurchased = value; }
	}

	private int supportPresses = 0;
	internal int SupportPresses
	{
		get { return supportPresses; }
		set { supportPresses = value; }
	}

	private int eventAnimalTreasures = 0;
	internal int EventAnimalTreasure
	{
		get { return eventAnimalTreasures; }
		set { eventAnimalTreasures = value; }
	}

	private int eventAnimalCatches = 0;
	internal int EventAnimalCatch
	{
		get { return eventAnimalCatches; }
		set { eventAnimalCatches = value; }
	}

	/// <summary>
	/// These counters are public fields and also have internal properties, so both paths read and
	/// write the same storage.
	/// </summary>
	public int videosWatched = 0;
	internal int RewardVideosWatched
	{
		get { return videosWatched; }
		set { videosWatched = value; }
	}

	public int eventCurrencyCollected = 0;
	internal int EventCurrencyCollected
	{
		get { return eventCurrencyCollected; }
		set { eventCurrencyCollected = value; }
	}

	public int eventCurrencyBought = 0;
	internal int EventCurrencyBought
	{
		get { return eventCurrencyBought; }
		set { eventCurrencyBought = value; }
	}

	public int eventCurrencySpent = 0;
	internal int EventCurrencySpent
	{
		get { return eventCurrencySpent; }
		set { eventCurrencySpent = value; }
	}
	
	public int packsBought = 0;
	internal int PacksBought
	{
		get { return packsBought; }
		set { packsBought = value; }
	}

	/// <summary>
	/// Each value is the zero-based position of one field in the AnalyticsData string. To stay
	/// compatible with strings already written, a new field must go just before MAX and be appended
	/// last in the getter.
	/// </summary>
	public enum AnalyticNames {
		GoldEarnedPvP,
		RumEarnedPvP,
		SkullsEarnedPvP,
		GoldEarnedPvE,
		RumEarnedPvE,
		SkullsEarnedPvE,
		GoldSpent,
		RumSpent,
		SkullsSpent,
		FTEFlags,
		CurrentTutorialStep,
		/// <summary>
		/// TreasuresBuried and TreasuresTapped are read into barrelsSent and barrelsReceived.
		/// </summary>
		TreasuresBuried,
		TreasuresTapped,
		FriendsVisited,
		PVPBattles,
		PVPDefends,
		CompletedDailies,
		LevelPlayTime,
		LastCampaingCompleted,
		DailyMissionPlayTime,
		DailyMissionSessionCount,
		IapMade,
		BrawlBattleCount,
		MultiplayerWins,
		MultiplayerDefeats,
		ConsumablesBrewed,
		ConsumablesUpgraded,
		GoldPurchased,
		RumPurchased,
		ShieldPurchased,
		SupportPresses,
		EventAnimalTreasure,
		EventAnimalCatch,
		VideosWatched,
		EventCurrencyCollected,
		EventCurrencyBought,
		EventCurrencySpent,
		PacksBought,
		ConsumablesDonated,
		/// <summary>
		/// MAX is not a field. Its value, 39, is the number of entries above it and the bound of
		/// the parse loop.
		/// </summary>
		MAX
	}

	/// <summary>
	/// The version number is static and can be written at runtime. Nothing in this class reads it.
	/// </summary>
	static public int PLAYER_DATA_VERSION = 16;

	/// <summary>
	/// The pirate level flags string is stored and returned exactly as given. This class does not
	/// parse it.
	/// </summary>
	private string rawPirateLevelFlags = string.Empty;
	
	internal string PirateLevelFlags {
		get { return rawPirateLevelFlags; } 
		set { rawPirateLevelFlags = value; }
	}

	private bool rate_shouldRate = true;
	internal bool RATE_ShouldRate {
		get { return rate_shouldRate; }
		set { rate_shouldRate = value; }
	}
	
	private bool rate_victory = true;
	internal bool RATE_Victory {
		get { return rate_victory; }
		set { rate_victory = value; }
	}
	
	private bool rate_levelUp = true;
	internal bool RATE_LevelUp {
		get { return rate_levelUp; }
		set { rate_levelUp = value; }
	}

	private bool rate_showPopup = false;
	internal bool RATE_ShowPopup {
		get { return rate_showPopup; }
		set { rate_showPopup = value; }
	}

	private int rate_popUpCounter = 0;
	internal int RATE_PopUpCounter {
		get { return rate_popUpCounter; }
		set { rate_popUpCounter = value; }
	}

	private int rate_sessionCounter = 0;
	internal int RATE_SessionCounter {
		get { return rate_sessionCounter; }
		set { rate_sessionCounter = value; }
	}

	/// <summary>
	/// With the defaults, the three rating flags start true, the popup flag starts false, both
	/// counters start at 0, and the level criterion starts at 4.
	/// </summary>
	private int rate_levelCriterion = 4;
	internal int RATE_LevelCriterion {
		get { return rate_levelCriterion; }
		set { rate_levelCriterion = value; }
	}

	/// <summary>
	/// Positions of the fields in the RatingData string. The getter appends the fields in this
	/// order, and the setter's loop relies on it.
	/// </summary>
	public enum RatingNames {
		ShouldRate,
		Victory,
		LevelUp,
		ShowPopup,
		PopUpCounter,
		SessionCounter,
		LevelCriterion
	}

	/// <summary>
	/// Holds the last string that RatingData produced or was given.
	/// </summary>
	private string rawRating = string.Empty;

	internal string RatingData {
		// The defaults serialize as "1|1|1|0|0|0|4": four booleans written as 1 or 0, then three
		// ints, separated by six pipes.
		get { 
			StringBuilder sb = new StringBuilder();
			sb.Append(rate_shouldRate ? 1 : 0);
			sb.Append("|");
			sb.Append(rate_victory ? 1 : 0);
			sb.Append("|");
			sb.Append(rate_levelUp ? 1 : 0);
			sb.Append("|");
			sb.Append(rate_showPopup ? 1 : 0);
			sb.Append("|");
			sb.Append(rate_popUpCounter);
			sb.Append("|");
			sb.Append(rate_sessionCounter);
			sb.Append("|");
			sb.Append(rate_levelCriterion);
			
			rawRating = sb.ToString();
			
			return rawRating;
		} 
		set {
			rawRating = value;
			// The shortest full string, seven one-digit fields and six pipes, is 13 characters. A
			// shorter or empty value sets initRating and leaves every rating field as it was.
			if(string.IsNullOrEmpty(rawRating) || rawRating.Length < 13) {
				initRating = true;
				return;
			}
			string[] analytics = rawRating.Split('|');
			if(analytics == null || analytics.Length <= 0) {
				return;
			}
			
			int temp;
			// The bound is LevelCriterion + 1, which is 7 fields. Any extra pipe-separated parts
			// are ignored.
			for (int i = 0; i < (int)RatingNames.LevelCriterion + 1; i++)
			{
				// A missing or non-integer part is skipped, and that field keeps its current
				// value.
				if(analytics.Length <= i || !int.TryParse(analytics[i], out temp)) {
					continue;
				}
				switch((RatingNames)i) 
				{
					// Any nonzero number reads as true, so "2" and "-1" both set the flag.
					case RatingNames.ShouldRate : 		rate_shouldRate = temp == 0 ? false : true;		break;
					case RatingNames.Victory : 			rate_victory = temp == 0 ? false : true;			break;
					case RatingNames.LevelUp : 			rate_levelUp = temp == 0 ? false : true;			break;
					case RatingNames.ShowPopup : 		rate_showPopup = temp == 0 ? false : true;		break;
					case RatingNames.PopUpCounter : 	rate_popUpCounter = temp;						break;
					case RatingNames.SessionCounter:	rate_sessionCounter = temp;						break;
					case RatingNames.LevelCriterion : 	rate_levelCriterion = temp;						break;
				}
			}
		}
	}
	
	
	
	/// <summary>
	/// Set to true only by the RatingData setter, on a short or empty input. This class never
	/// clears it.
	/// </summary>
	public bool initRating = false;

	/// <summary>
	/// Holds the last string that AnalyticsData produced or was given.
	/// </summary>
	private string rawAnalytics = string.Empty;

	internal string AnalyticsData {
		get { 
			// There are 39 values separated by 38 pipes, in AnalyticNames order. The playtime
			// floats are floored to ints, and ConsumablesDonated comes last.
			StringBuilder sb = new StringBuilder();
			sb.Append(goldEarnedPVP);
			sb.Append("|");
			sb.Append(rumEarnedPVP);
			sb.Append("|");
			sb.Append(skullsEarnedPVP);
			sb.Append("|");
			sb.Append(goldEarned);
			sb.Append("|");
			sb.Append(rumEarned);
			sb.Append("|");
			sb.Append(skullsEarned);
			sb.Append("|");
			sb.Append(goldSpent);
			sb.Append("|");
			sb.Append(rumSpent);
			sb.Append("|");
			sb.Append(skullsSpent);
			sb.Append("|");
			sb.Append(fteFlags);
			sb.Append("|");
			sb.Append(currentTutorialStep);
			sb.Append("|");
			sb.Append(barrelsSent);
			sb.Append("|");
			sb.Append(barrelsReceived);
			sb.Append("|");
			sb.Append(friendsVisited);
			sb.Append("|");
			sb.Append(pvpBattleCount);
			sb.Append("|");
			sb.Append(pvpDefendCount);
			sb.Append("|");
			sb.Append(completedDailyMissions);
			sb.Append("|");
			// Flooring means the fraction is lost on a round trip, so 59.9 comes back as 59.
			sb.Append(Mathf.FloorToInt(levelPlayTime));
			sb.Append("|");
			sb.Append(campaignLastCompleted);
			sb.Append("|");
			// Floored so the value parses back as int; a play time of 12.5 is written as 12.
			sb.Append(Mathf.FloorToInt(dailyMissionPlayTime));
			sb.Append("|");
			sb.Append(dailyMissionSessionCount);
			sb.Append("|");
			sb.Append(iapMade);
			sb.Append("|");
			sb.Append(brawlBattleCount);
			sb.Append("|");
			sb.Append(multiPlayerWins);
			sb.Append("|");
			sb.Append(multiPlayerDefeats);
			sb.Append("|");
			sb.Append(consumablesBrewed);
			sb.Append("|");
			sb.Append(consumablesUpgraded);
			sb.Append("|");
			sb.Append(goldPurchased);
			sb.Append("|");
			sb.Append(rumPurchased);
			sb.Append("|");
			sb.Append(shieldPurchased);
			sb.Append("|");
			sb.Append(supportPresses);
			sb.Append("|");
			sb.Append(eventAnimalTreasures);
			sb.Append("|");
			sb.Append(eventAnimalCatches);
			sb.Append("|");
			sb.Append(videosWatched);
			sb.Append("|");
			sb.Append(eventCurrencyCollected);
			sb.Append("|");
			sb.Append(eventCurrencyBought);
			sb.Append("|");
			sb.Append(eventCurrencySpent);
			sb.Append("|");
			sb.Append(packsBought);
			sb.Append("|");
			sb.Append(ConsumablesDonated);
			
			rawAnalytics = sb.ToString();
			
			return rawAnalytics;
		} 
		set {
			rawAnalytics = value;
			// Null or empty input leaves all the counters unchanged.
			if(string.IsNullOrEmpty(rawAnalytics)) {
				return;
			}
			string[] analytics = rawAnalytics.Split('|');
			if(analytics == null || analytics.Length <= 0) {
				return;
			}
			int temp;
			// A shorter string keeps working: with "5|3" only goldEarnedPVP becomes 5 and
			// rumEarnedPVP becomes 3, and every later field keeps its current value.
			for (int i = 0; i < (int)AnalyticNames.MAX; i++)
			{
				// Parts that are missing or not integers, such as "abc", are skipped without
				// changing their field.
				if(analytics.Length <= i || !int.TryParse(analytics[i], out temp)) {
					continue;
				}
				switch((AnalyticNames)i) 
				{
					case AnalyticNames.GoldEarnedPvP : 			goldEarnedPVP = temp;			break;
					case AnalyticNames.RumEarnedPvP : 			rumEarnedPVP = temp;			break;
					case AnalyticNames.SkullsEarnedPvP : 		skullsEarnedPVP = temp;			break;
					case AnalyticNames.GoldEarnedPvE : 			goldEarned = temp;				break;
					case AnalyticNames.RumEarnedPvE : 			rumEarned = temp;				break;
					case AnalyticNames.SkullsEarnedPvE : 		skullsEarned = temp;			break;
					case AnalyticNames.GoldSpent : 				goldSpent = temp;				break;
					case AnalyticNames.RumSpent : 				rumSpent = temp;				break;
					case AnalyticNames.SkullsSpent : 			skullsSpent = temp;				break;
					case AnalyticNames.FTEFlags :				fteFlags = temp;				break;
					case AnalyticNames.CurrentTutorialStep : 	currentTutorialStep = temp;		break;
					case AnalyticNames.TreasuresBuried :		barrelsSent = temp;				break;
					case AnalyticNames.TreasuresTapped : 		barrelsReceived = temp;			break;
					case AnalyticNames.FriendsVisited :			friendsVisited = temp;			break;
					case AnalyticNames.PVPBattles : 			pvpBattleCount = temp;			break;
					case AnalyticNames.PVPDefends : 			pvpDefendCount = temp;			break;
					case AnalyticNames.CompletedDailies :		completedDailyMissions = temp;	break;
					// The parsed int is stored in a float field, so a playtime comes back as a
					// whole number.
					case AnalyticNames.LevelPlayTime : 			levelPlayTime = temp;			break;
					case AnalyticNames.LastCampaingCompleted:	campaignLastCompleted = temp;	break;
					case AnalyticNames.DailyMissionPlayTime :	dailyMissionPlayTime = temp;	break;
					case AnalyticNames.DailyMissionSessionCount:dailyMissionSessionCount = temp;break;
					case AnalyticNames.IapMade:					iapMade = temp;					break;
					case AnalyticNames.BrawlBattleCount:		brawlBattleCount = temp;		break;
					case AnalyticNames.MultiplayerWins:			multiPlayerWins = temp;			break;
					case AnalyticNames.MultiplayerDefeats:		multiPlayerDefeats = temp;		break;
					case AnalyticNames.ConsumablesBrewed:		consumablesBrewed = temp;		break;
					case AnalyticNames.ConsumablesUpgraded:		consumablesUpgraded = temp;		break;
					case AnalyticNames.GoldPurchased:			goldPurchased = temp;			break;
					case AnalyticNames.RumPurchased:			rumPurchased = temp;			break;
					case AnalyticNames.ShieldPurchased:			shieldPurchased = temp;			break;
					case AnalyticNames.SupportPresses:			supportPresses = temp;			break;
					case AnalyticNames.EventAnimalTreasure:		eventAnimalTreasures = temp;	break;
					case AnalyticNames.EventAnimalCatch:		eventAnimalCatches = temp;		break;
					case AnalyticNames.VideosWatched:			videosWatched = temp;			break;
					case AnalyticNames.EventCurrencyCollected:	eventCurrencyCollected = temp;	break;
					case AnalyticNames.EventCurrencyBought:		eventCurrencyBought = temp;		break;
					case AnalyticNames.EventCurrencySpent:		eventCurrencySpent = temp;		break;
					case AnalyticNames.PacksBought:				packsBought = temp;				break;
					case AnalyticNames.ConsumablesDonated:		ConsumablesDonated = temp;		break;
				}
			}
		}
	}

	/// <summary>
	/// The tutorial start time is set from NetworkManager.Now when the object is built.
	/// </summary>
	private System.DateTime currentTutorialStarted = NetworkManager.Now;
	internal System.DateTime CurrentTutorialStarted {
		get { return currentTutorialStarted; }
		set { currentTutorialStarted = value;}
	}


	/// <summary>
	/// These auto-properties start at 0 and are not part of AnalyticsData.
	/// </summary>
	internal int FailedAttacksInRow { get; set; }
	internal int FailedDefencesInRow { get; set; }
	internal int TotalDefences { get; set; }

	/// <summary>
	/// There is no setter, so the list is never replaced. Callers add to and remove from this same
	/// instance, which starts empty.
	/// </summary>
	private List<string> gangInvitations = new List<string>();
	internal List<string> GangInvitations {
		get { return gangInvitations; }
	}
	
	/// <summary>
	/// The league level and number start at -1, while the other league fields start at 0.
	/// </summary>
	private int league_level = -1;
	internal int LeagueLevel {
		get { return league_level; }
		set { league_level = value; }
	}
	
	private int league_number = -1;
	internal int LeagueNumber {
		get { return league_number; }
		set { league_number = value; }
	}
	
	private int league_pending_skulls;
	internal int LeaguePendingSkulls {
		get { return league_pending_skulls; }
		set { league_pending_skulls = value; }
	}
	
	private int league_previous_level;
	internal int LeaguePreviousLevel {
		get { return league_previous_level; }
		set { league_previous_level = value; }
	}
	
	private int league_previous_position;
	internal int LeaguePreviousPosition {
		get { return league_previous_position; }
		set { league_previous_position = value; }
	}
	
	private int league_brawl_points;
	internal int LeagueBrawlPoints {
		get { return league_brawl_points; }
		set { league_brawl_points = value; }
	}
	
	/// <summary>
	/// The shield end time starts at the build time, the same as the respawn time.
	/// </summary>
	private System.DateTime shieldEndTime = NetworkManager.Now;
	internal System.DateTime ShieldEnd {
		get { return shieldEndTime; }
		set { shieldEndTime = value; }
	}
	
	private string startDate = string.Empty;
	internal string OfflineStartDate {
		get { return startDate; }
		set { startDate = value; }
	}

	/// <summary>
	/// These string auto-properties start as null, unlike the fields above that start as
	/// string.Empty.
	/// </summary>
	internal string OfflineId { get; set; }

	/// <summary>
	/// Starts true for a fresh player.
	/// </summary>
	private bool samsungFreeUsed = true;

	internal bool SamsungFreeUsed {
		get { return samsungFreeUsed; }
		set { samsungFreeUsed = value; }
	}

	internal string SupportId { get; set; }
	internal string Lang { get; set; }
	internal string NotificationToken { get; set; }
	internal string RetentionId { get; set; }

	internal bool AgeGate { get; set; }
	/// <summary>
	/// Defaults to default(DateTime), which is DateTime.MinValue.
	/// </summary>
	internal System.DateTime DonationRequestTime { get; set; }

	/// <summary>
	/// Maps a day count, stored as its decimal string, to the UTC time when that immunity's
	/// cooldown ends.
	/// </summary>
	private Dictionary<string,System.DateTime> _immunityCooldowns = new Dictionary<string, System.DateTime>();

	/// <summary>
	/// Only the keys "1", "2" and "7" are read from j, and any other fields are ignored. A key that
	/// is present overwrites the stored time, and a key that is absent keeps the time from an
	/// earlier parse.
	/// </summary>
	internal void ParseImmunityCooldowns(JALROTIA_JSONObject j) {
		foreach (var type in new string[]{"1","2","7"}) {
			if (j.HasField(type)) {
				// The field's string value is converted with
				// NetworkManager.DateStringToDateTimeUtc.
				var cooldown = NetworkManager.DateStringToDateTimeUtc(j[type].str);	
				if (_immunityCooldowns.ContainsKey(type))_immunityCooldowns[type] = cooldown;
				else _immunityCooldowns.Add(type,cooldown);
			}
		}	
	}

	/// <summary>
	/// The day count becomes the lookup key, so 7 looks up "7". A count with no stored entry
	/// returns NetworkManager.Now, meaning its cooldown ends at the present moment.
	/// </summary>
	internal System.DateTime GetImmunityCooldown(int days) {
		string index = days.ToString();
		if (!_immunityCooldowns.ContainsKey(index)) return NetworkManager.Now;
		return _immunityCooldowns[index];
	}

	/// <summary>
	/// True only when the stored end time is strictly later than the current NetworkManager.Now.
	/// </summary>
	internal bool IsImmunityOnCooldown(int days) {
		return GetImmunityCooldown(days) > NetworkManager.Now;
	}
	
}
