using UnityEngine;
using Xunit;

[Collection("Engine")]
public class GameDataTests
{
	public GameDataTests()
	{
		Host.Reset();
	}

	/// <summary>
	/// Checks how game data built from JALROTIA_JSONObject text is read: unit stats and their
	/// levels, unit level requirements, quests and their progress, campaign records and buffs. Each
	/// test parses a small JSON string and asserts on the object built from it, including the null
	/// or default value given for names the game does not know. The Engine collection keeps these
	/// tests from running alongside the other engine tests. The constructor calls Host.Reset before
	/// every test, since xUnit makes a new instance for each one.
	/// </summary>
	private static JALROTIA_JSONObject Json(string text)
	{
		return new JALROTIA_JSONObject(text);
	}

	[Fact]
	public void UnitStatSortsLevelsAndReadsLevelZeroAsTheFirst()
	{
		// Levels arrive out of order, 2 before 1, and level 2's price carries a BOGUS currency, so
		// the test sees both the sorting and the dropping of unknown currencies.
		UnitStat stat = UnitStat.CreateFromJson(Json(
			"{\"unit\":\"SCALLYWAG\",\"levels\":[" +
			"{\"level\":2,\"hitpoints\":120,\"damage\":12,\"price\":{\"GOLD\":300,\"BOGUS\":1}}," +
			"{\"level\":1,\"hitpoints\":100,\"damage\":10,\"price\":{\"RUM\":50}}]}"), 1);

		Assert.Equal(UnitTypes.SCALLYWAG, stat.type);
		// Asking for level 0 gives the first level, here level 1 with 100 hitpoints.
		Assert.Equal(100, stat.GetLevelStats(0).maxHitpoints);
		Assert.Equal(300, stat.GetLevelStats(2).price.Get(InGameCurrency.GOLD));
		// Only GOLD survives in level 2's price, so one entry remains.
		Assert.Single(stat.GetLevelStats(2).price.currencyPrices);
		// There is no level 3, which reads as null, and the highest level is 2.
		Assert.Null(stat.GetLevelStats(3));
		Assert.Equal(2, stat.GetMaxLevelStats().level);
		// An unknown unit name makes the whole stat null.
		Assert.Null(UnitStat.CreateFromJson(Json("{\"unit\":\"NOT_A_UNIT\",\"levels\":[{\"level\":1}]}"), 1));
	}

	[Fact]
	public void UnitLevelRequirementsCheckTheBuildingLevelGiven()
	{
		UnitLevelStat stat = UnitLevelStat.CreateFromJson(Json(
			"{\"level\":3,\"requirements\":[{\"type\":\"BUILDING_LEVEL\",\"building\":\"BLACKSMITH\",\"level\":2}]," +
			"\"building_damage_mul\":{\"BLACKSMITH\":2.5}}"));

		// BLACKSMITH needs level 2, while MANSION has no requirement, which reads as 0, and no
		// multiplier, which reads as 1.
		Assert.Equal(2, stat.GetBuildingRequirementLevel(eBuildingType.BLACKSMITH));
		Assert.Equal(0, stat.GetBuildingRequirementLevel(eBuildingType.MANSION));
		// The building level given must reach the required level: 2 meets it and 1 does not.
		Assert.True(stat.MeetsRequirements(eBuildingType.BLACKSMITH, 2));
		Assert.False(stat.MeetsRequirements(eBuildingType.BLACKSMITH, 1));
		Assert.Equal(2.5f, stat.GetDamageAgainstBuildingMultiplier(eBuildingType.BLACKSMITH));
		Assert.Equal(1f, stat.GetDamageAgainstBuildingMultiplier(eBuildingType.MANSION));

		// A requirement of type IMPOSSILE is never met, even with building level 99.
		UnitLevelStat impossible = UnitLevelStat.CreateFromJson(Json("{\"level\":1,\"requirements\":[{\"type\":\"IMPOSSILE\"}]}"));
		Assert.False(impossible.MeetsRequirements(eBuildingType.BLACKSMITH, 99));
	}

	[Fact]
	public void QuestTypePicksTheQuestClassAndSurvivesARoundTrip()
	{
		// The type field chooses the quest class: USE_CONSUMABLES gives UseConsumableDailyMission.
		BaseQuest quest = BaseQuest.CreateFromJson(Json(
			"{\"_id\":\"q1\",\"type\":\"USE_CONSUMABLES\",\"category\":\"GENERAL\",\"consumable\":\"BottleOfGrog\"," +
			"\"rarity\":{\"rarity\":\"RARE\",\"requirement\":3,\"reward\":5,\"weight\":2},\"progress\":1," +
			"\"creation_date\":\"2026-01-02T03:04:05.000Z\"}"));

		Assert.IsType<UseConsumableDailyMission>(quest);
		// ToJson followed by CreateFromJson must give back the same class, id, rarity, reward,
		// progress and creation date.
		BaseQuest copy = BaseQuest.CreateFromJson(quest.ToJson());
		Assert.IsType<UseConsumableDailyMission>(copy);
		Assert.Equal("q1", copy.ID);
		Assert.Equal(eCardRarity.RARE, copy.Rarity._rarity);
		Assert.Equal(5, copy.Rarity._reward);
		Assert.Equal(1, copy.Progress);
		Assert.Equal(new System.DateTime(2026, 1, 2, 3, 4, 5), copy.CreationDate);
		// An unknown type gives null rather than a base quest.
		Assert.Null(BaseQuest.CreateFromJson(Json("{\"type\":\"NOT_A_QUEST\"}")));
	}

	[Fact]
	public void QuestsAreEqualWhenTheyAskTheSameThing()
	{
		BaseQuest a = BaseQuest.CreateFromJson(Json("{\"_id\":\"a\",\"type\":\"TRAIN_UNITS\",\"category\":\"TIMED\",\"unit\":\"CLUBBER\",\"progress\":4}"));
		BaseQuest b = BaseQuest.CreateFromJson(Json("{\"_id\":\"b\",\"type\":\"TRAIN_UNITS\",\"category\":\"TIMED\",\"unit\":\"CLUBBER\"}"));
		BaseQuest c = BaseQuest.CreateFromJson(Json("{\"_id\":\"a\",\"type\":\"TRAIN_UNITS\",\"category\":\"TIMED\",\"unit\":\"SCALLYWAG\"}"));

		// Equality ignores id and progress: a and b differ only in those and are equal, while c
		// differs in unit and is not. Comparing with null gives false rather than throwing.
		Assert.True(a == b);
		Assert.True(a != c);
		Assert.False(a == null);
	}

	[Fact]
	public void QuestProgressCountsOnlyItsOwnTaskAndNotWhileAHiddenTimedQuest()
	{
		BaseQuest quest = BaseQuest.CreateFromJson(Json(
			"{\"type\":\"TRAIN_UNITS\",\"category\":\"TIMED\",\"unit\":\"CLUBBER\",\"rarity\":{\"requirement\":5}}"));

		// A TIMED quest that is not yet visible counts nothing, so progress stays at 0.
		quest.AddUnitTrained(UnitTypes.CLUBBER, 3);
		Assert.Equal(0, quest.Progress);

		quest.Visible = true;
		quest.AddUnitTrained(UnitTypes.CLUBBER, 3);
		// Only trained CLUBBER units count: the SCALLYWAG training and the gold are ignored,
		// leaving 3 of the 5 required.
		quest.AddUnitTrained(UnitTypes.SCALLYWAG, 3);
		quest.AddGoldCollected(100);
		Assert.Equal(3, quest.Progress);
		Assert.False(quest.Completed());

		// Two more make 5, which meets the requirement, and the quest is marked as modified.
		quest.AddUnitTrained(UnitTypes.CLUBBER, 2);
		Assert.True(quest.Completed());
		Assert.True(quest.Modified);
	}

	[Fact]
	public void CampaignRecordsDecideConquestStarsAndUnlocks()
	{
		CampaignMissions missions = new GameObject("missions").AddComponent<CampaignMissions>();
		// Three missions over two campaigns are loaded, and only C1_M1 gets a colony record, with
		// 2 stars and 3 tries.
		missions.LoadMissionsFromJSON(Json("{\"campaign_missions\":[" +
			"{\"_id\":\"C1_M1\",\"campaign\":\"CAMPAIGN1\",\"loot\":{\"GOLD\":500,\"RUM\":200}}," +
			"{\"_id\":\"C1_M2\",\"campaign\":\"CAMPAIGN1\"}," +
			"{\"_id\":\"C2_M1\",\"campaign\":\"CAMPAIGN2\"}]}"));
		missions.LoadColoniesFromJSON(Json("[{\"colonyId\":\"C1_M1\",\"stars\":2,\"tries\":3,\"loot\":{\"GOLD\":100}}]"));

		// The mission's own loot, 500 GOLD, is kept apart from the 100 GOLD loot in the colony
		// record.
		Assert.Equal(500, missions.FindMissionWithId("C1_M1").LootAmounts.Get(InGameCurrency.GOLD));
		Assert.True(missions.IsLevelConquered("C1_M1"));
		Assert.False(missions.HasLevelBeenPlayed("C1_M2"));
		Assert.Equal(100, missions.FindCampaignMissionDataWithId("C1_M1").LootData.Get(InGameCurrency.GOLD));
		// A mission that has never been played still gives a record, with 0 tries.
		Assert.Equal(0, missions.FindCampaignMissionDataWithId("C1_M2").Tries);
		// CAMPAIGN1 has 2 stars gained out of a maximum of 6. First holds the stars gained and
		// Second holds the maximum.
		Tuple<int, int> stars = missions.GetStarsGainedAndMax("CAMPAIGN1");
		Assert.Equal(2, stars.First);
		Assert.Equal(6, stars.Second);
		// CAMPAIGN1 is unlocked and CAMPAIGN2 is not, and one level of CAMPAIGN1 counts as
		// complete.
		Assert.True(missions.IsCampaignUnlocked("CAMPAIGN1"));
		Assert.False(missions.IsCampaignUnlocked("CAMPAIGN2"));
		Assert.Equal(1, missions.GetCampaignCompleteLevelCount(missions.GetCampaign("CAMPAIGN1")));
	}

	[Fact]
	public void BuffDataSkipsUnknownBuffs()
	{
		BuffManager manager = new GameObject("buffs").AddComponent<BuffManager>();
		// The second entry names an unknown buff and is skipped.
		manager.LoadBuffsFromJSON(Json("{\"buffs\":[" +
			"{\"buffid\":\"SHARPEN_SWORDS\",\"category\":\"BUFF_SHOP_UNITS\",\"yield_type\":\"UNIT_DAMAGE\"," +
			"\"yield\":25,\"duration\":8,\"currency\":\"RUM\",\"price\":500,\"level\":2}," +
			"{\"buffid\":\"NO_SUCH_BUFF\",\"yield\":99}]}"));

		// GetBuffStat fills the passed StaticBuff by ref and returns whether the buff was found.
		StaticBuff buff = new StaticBuff();
		Assert.True(manager.GetBuffStat(BuffID.SHARPEN_SWORDS, ref buff));
		Assert.Single(manager._buffStats);
		Assert.Equal(buffYieldType.UNIT_DAMAGE, buff.yieldType);
		Assert.Equal(25f, buff.yield);
		Assert.Equal(InGameCurrency.RUM, buff.currency);
		// A known BuffID that was never loaded gives false.
		Assert.False(manager.GetBuffStat(BuffID.HIDDEN_STASH, ref buff));
	}
}
