using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using UnityEngine;

// The army's jobs as the player does them: squads, cards, leaders, consumables, buffs, the country flag.
[Collection("Engine")]
public class ArmyJobTests
{
	// What the server stand-in keeps for the player.
	private static JObject Saved(GameSession s)
	{
		return (JObject)((JObject)JObject.Parse(File.ReadAllText(s.Server.DataFile))["players"])[GameManager.Instance.PlayerId];
	}

	// The player closes the game (it saves as it goes to the background) and starts it again.
	private static void Reopen(GameSession s)
	{
		Host.Pause(true);
		s.Restart();
		s.Settle();
	}

	// Cards granted by the server (the route a chest or gift uses), then the game started again to load them.
	private static void GiveCards(GameSession s, string card, int amount)
	{
		using (HttpClient http = new HttpClient())
		{
			string data = new JObject { ["card_id"] = card, ["amount"] = amount }.ToString();
			http.PostAsync(s.Server.Url + "/cardsystem/card/" + GameManager.Instance.PlayerId, new FormUrlEncodedContent(new Dictionary<string, string> { ["data"] = data })).Result.EnsureSuccessStatusCode();
		}
		Reopen(s);
	}

	// A card upgrade at the blacksmith (CardManager.CanUpgrade/UpgradeCard → /cardsystem/upgrade/).
	[Fact]
	public void UpgradingACardSpendsItsCopiesAndGoldAndIsKept()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			GiveCards(s, "SQUAD1", 3);
			int gold = GameManager.Instance.GetGoldAmount();
			Assert.True(CardManager.CanUpgrade(eCardName.SQUAD1));
			bool? done = null;
			CardManager.UpgradeCard(eCardName.SQUAD1, ok => done = ok);
			s.Settle();
			Assert.True(done);
			Assert.Equal(2, CardManager.GetCardLevel(eCardName.SQUAD1));
			Assert.Equal(1, CardManager.GetPlayerCardAmount(eCardName.SQUAD1));
			Assert.Equal(gold - 200, GameManager.Instance.GetGoldAmount());

			Reopen(s);
			Assert.Equal(2, CardManager.GetCardLevel(eCardName.SQUAD1));
			Assert.Equal(1, CardManager.GetPlayerCardAmount(eCardName.SQUAD1));
			Assert.Equal(gold - 200, GameManager.Instance.GetGoldAmount());
		}
	}

	[Fact]
	public void CardUpgradeIsRefusedWithoutTheCopiesOrTheGold()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			GiveCards(s, "SQUAD1", 1);
			bool? done = null;
			CardManager.UpgradeCard(eCardName.SQUAD1, ok => done = ok);
			Assert.False(done);
			Assert.False(CardManager.CanUpgrade(eCardName.SQUAD2));

			GiveCards(s, "SQUAD1", 2);
			GameManager.Instance.Pay(InGameCurrency.GOLD, GameManager.Instance.GetGoldAmount() - 150);
			Assert.False(CardManager.CanUpgrade(eCardName.SQUAD1));
			CardManager.UpgradeCard(eCardName.SQUAD1, ok => done = ok);
			s.Settle();
			Assert.False(done);
			Assert.Equal(1, CardManager.GetCardLevel(eCardName.SQUAD1));
			Assert.Equal(3, CardManager.GetPlayerCardAmount(eCardName.SQUAD1));
			Assert.Equal(150, GameManager.Instance.GetGoldAmount());
		}
	}

	[Fact]
	public void UnitUpgradeStartsForItsGoldAndFinishesForSkullsAndIsKept()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			UnitManager units = UnitManager.Instance;
			int level = units.GetUnitLevel(UnitTypes.SCALLYWAG);
			int gold = GameManager.Instance.GetGoldAmount();
			units.StartUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level, null);
			EngineCollection.StepUntil(() => units.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
			s.Settle();
			Assert.True(units.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
			Assert.Equal(gold - 300, GameManager.Instance.GetGoldAmount());

			Reopen(s);
			units = UnitManager.Instance;
			Assert.True(units.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
			int skulls = GameManager.Instance.Skulls;
			Assert.True(units.InstantFinishUpgrade(UnitTypes.SCALLYWAG, UpgradeType.Level));
			s.Settle();
			Assert.False(units.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
			Assert.Equal(level + 1, units.GetUnitLevel(UnitTypes.SCALLYWAG));
			Assert.True(GameManager.Instance.Skulls < skulls);

			Reopen(s);
			Assert.False(UnitManager.Instance.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
			Assert.Equal(level + 1, UnitManager.Instance.GetUnitLevel(UnitTypes.SCALLYWAG));
			Assert.Equal(level + 1, (int)Saved(s)["upgrades"]["SCALLYWAG/LEVEL"]["level"]);
		}
	}

	[Fact]
	public void CancelledUnitUpgradeIsDroppedOnTheServer()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			UnitManager.Instance.StartUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level, null);
			EngineCollection.StepUntil(() => UnitManager.Instance.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
			s.Settle();
			UnitManager.Instance.CancelUpgrade(UnitTypes.SCALLYWAG, UpgradeType.Level, null);
			s.Settle();
			Assert.False(UnitManager.Instance.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
			Assert.Empty((JArray)Saved(s)["ongoing_upgrades"]);
			Reopen(s);
			Assert.False(UnitManager.Instance.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
		}
	}

	// The buff manager as the buff shop starts it (first use), with its static buffs and the player's own loaded.
	private static BuffManager Buffs(GameSession s)
	{
		EngineCollection.StepUntil(() => BuffManager.Instance._dataLoaded);
		s.Settle();
		return BuffManager.Instance;
	}

	// The shop's buy button for a buff, set up as BuffShopItem.Init sets it (the buff's currency and price).
	private static BuyBuffButton BuyButton(BuffID id)
	{
		StaticBuff stat = new StaticBuff();
		Assert.True(BuffManager.Instance.GetBuffStat(id, ref stat));
		BuyBuffButton button = new GameObject("BuyBuff").AddComponent<BuyBuffButton>();
		button._bought = new GameObject("Bought");
		button._available = new GameObject("Available");
		button.Init(null, id, stat.currency, (int)stat.price);
		return button;
	}

	// A base buff bought through its shop button (BuyBuffButton.OnClick → BuffManager.AddNewBuff → /buffs/add/).
	[Fact]
	public void BoughtBuffIsActiveAndKeptOnTheServer()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Buffs(s);
			BuyBuffButton button = BuyButton(BuffID.BOLSTER_LOCKS);
			int rum = GameManager.Instance.GetRumAmount();
			UICamera.Notify(button.gameObject, "OnClick", null);
			s.Settle();
			Assert.Equal(rum - 20, GameManager.Instance.GetRumAmount());
			Assert.True(BuffManager.Instance.GetBuffStatusByID(true, BuffID.BOLSTER_LOCKS));
			Assert.True(button._bought.activeSelf);

			Reopen(s);
			Assert.True(Buffs(s).GetBuffStatusByID(true, BuffID.BOLSTER_LOCKS));
			Assert.Equal("BOLSTER_LOCKS", (string)Saved(s)["buffs"][0]["buffid"]);
			Assert.Equal(rum - 20, GameManager.Instance.GetRumAmount());
		}
	}

	[Fact]
	public void BuffIsRefusedWithoutTheGoldAndRunsOutWhenItsTimeIsUp()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Buffs(s);
			GameManager.Instance.Pay(InGameCurrency.GOLD, GameManager.Instance.GetGoldAmount() - 10);
			UICamera.Notify(BuyButton(BuffID.SHARPEN_SWORDS).gameObject, "OnClick", null);
			s.Settle();
			Assert.False(BuffManager.Instance.GetBuffStatusByID(true, BuffID.SHARPEN_SWORDS));
			Assert.Equal(10, GameManager.Instance.GetGoldAmount());

			// A buff of no hours has run out: on the next start it is dropped, on the server too.
			BuffManager.Instance.AddNewBuff(BuffID.SHARPEN_SWORDS, 0);
			s.Settle();
			Assert.Single((JArray)Saved(s)["buffs"]);
			Reopen(s);
			Assert.False(Buffs(s).GetBuffStatusByID(true, BuffID.SHARPEN_SWORDS));
			Assert.Empty((JArray)Saved(s)["buffs"]);
		}
	}

	// The country panel as the code wires it: a country chosen (onCountrySelect), the raise button, the confirm dialog.
	private static CountryBuffPanel CountryPanel()
	{
		GameObject go = new GameObject("CountryBuffPanel");
		go.SetActive(false);
		CountryBuffPanel panel = go.AddComponent<CountryBuffPanel>();
		panel.subTitle = new GameObject("SubTitle").AddComponent<UILabel>();
		panel.buffLabel = new GameObject("Buff").AddComponent<UILabel>();
		panel.priceLabel = new GameObject("Price").AddComponent<UILabel>();
		panel.countryImage = new GameObject("Flag").AddComponent<UISprite>();
		panel.alienCountryOverlay = new GameObject("Overlay").AddComponent<UITexture>();
		panel.RaiseFlagButton = new GameObject("RaiseFlag");
		panel.buttonGrid = new GameObject("Grid").AddComponent<UIGrid>();
		panel.disabledText = new GameObject("Disabled").AddComponent<UILabel>();
		panel.disabledPanel = new GameObject("DisabledPanel");
		go.SetActive(true);
		return panel;
	}

	private static void RaiseFlag(GameSession s, CountryBuffPanel panel, COUNTRY country)
	{
		CountryBuffPanel.onCountrySelect(country);
		UICamera.Click(panel.RaiseFlagButton);
		CountryConfirmDialog dialog = Object.FindObjectOfType<CountryConfirmDialog>();
		Assert.NotNull(dialog);
		dialog.OkClicked();
		s.Settle();
	}

	[Fact]
	public void RaisingAFlagIsFreeFirstThenCostsSkullsAndIsKept()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			CountryBuffPanel panel = CountryPanel();
			Host.Step();
			int skulls = GameManager.Instance.Skulls;
			RaiseFlag(s, panel, COUNTRY.UK);
			Assert.Equal(COUNTRY.UK, GameManager.Instance.Country);
			Assert.Equal(skulls, GameManager.Instance.Skulls);

			GameManager.Instance.Skulls = 150;
			RaiseFlag(s, panel, COUNTRY.FRANCE);
			Assert.Equal(COUNTRY.FRANCE, GameManager.Instance.Country);
			Assert.Equal(50, GameManager.Instance.Skulls);

			Reopen(s);
			Assert.Equal(COUNTRY.FRANCE, GameManager.Instance.Country);
			Assert.Equal(50, GameManager.Instance.Skulls);
		}
	}

	// The squad selection screen as its prefab holds it: pages, three deck slots, the go/heal/apply buttons.
	private static SquadSelectionScreen DeckScreen()
	{
		GameObject root = new GameObject("SquadSelection");
		root.SetActive(false);
		GameObject slotsObject = new GameObject("Slots");
		slotsObject.transform.parent = root.transform;
		SelectionSlots slots = slotsObject.AddComponent<SelectionSlots>();
		slots.slots = new SelectionSlot[3];
		for (int i = 0; i < 3; i++)
		{
			GameObject slotObject = new GameObject("Slot" + i);
			slotObject.transform.parent = slots.transform;
			SelectionSlot slot = slotObject.AddComponent<SelectionSlot>();
			slot.highlight = new GameObject("Highlight");
			slot.slotLabel = new GameObject("Label");
			slot.removeButton = new GameObject("Remove");
			slot.removeButton.transform.parent = slot.transform;
			slot.ContentRoot = new GameObject("Content");
			slot.ContentRoot.transform.parent = slot.transform;
			slots.slots[i] = slot;
		}
		SquadSelectionScreen screen = root.AddComponent<SquadSelectionScreen>();
		screen.pageGrid = new GameObject("Pages").AddComponent<UIGrid>();
		screen.pageScroll = screen.pageGrid.gameObject.AddComponent<UIScrollView>();
		screen.cardPrefab = new GameObject("Card");
		screen.goButtons = new GameObject("Go");
		screen.instantHeal = new GameObject("InstantHeal");
		screen.applyButton = new GameObject("Apply");
		screen.RepairButton = new GameObject("Repair");
		root.SetActive(true);
		Host.Step();
		return screen;
	}

	// Choosing the battle deck: cards put in slots (UseCard), one taken out again (the slot's remove button), Go.
	[Fact]
	public void ChosenBattleDeckIsSavedAndComesBackAfterARestart()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			GiveCards(s, "SQUAD1", 1);
			GiveCards(s, "SQUAD2", 1);
			SquadSelectionScreen screen = DeckScreen();
			screen.UseCard(eCardName.SQUAD2);
			screen.UseCard(eCardName.SQUAD1);
			Assert.Equal(eCardName.SQUAD2, SelectionSlots.instance.slots[0].cardName);
			Assert.Equal(eCardName.SQUAD1, SelectionSlots.instance.slots[1].cardName);
			UICamera.Click(SelectionSlots.instance.slots[0].gameObject);
			UICamera.Click(SelectionSlots.instance.slots[0].removeButton);
			Assert.Equal(eCardName.NONE, SelectionSlots.instance.slots[0].cardName);
			// A card the player does not own stays out of the slot.
			screen.UseCard(eCardName.SQUAD3);
			Assert.Equal(eCardName.NONE, SelectionSlots.instance.slots[0].cardName);
			screen.Go();
			s.Settle();
			Assert.Equal(new[] { "SQUAD1:1" }, CardManager.BattleDeck.Select(t => t.First + ":" + t.Second).ToArray());

			Reopen(s);
			Assert.Equal(new[] { "SQUAD1:1" }, CardManager.BattleDeck.Select(t => t.First + ":" + t.Second).ToArray());
			Assert.Equal("SQUAD1", (string)Saved(s)["deck"].Single()["card"]);
			// The screen shows the saved deck in its slots again.
			DeckScreen();
			Assert.Equal(eCardName.NONE, SelectionSlots.instance.slots[0].cardName);
			Assert.Equal(eCardName.SQUAD1, SelectionSlots.instance.slots[1].cardName);
		}
	}

	// The leaders' lounge talent tab as its prefab holds it: seven talent buttons, apply, cancel and reset.
	private static LeaderTalents Lounge()
	{
		GameObject root = new GameObject("LeaderTalents");
		root.SetActive(false);
		LeaderTalents lounge = root.AddComponent<LeaderTalents>();
		for (int i = 0; i < 7; i++)
		{
			GameObject button = new GameObject("Talent" + i);
			button.transform.parent = root.transform;
			lounge.talentButtons[i] = button.AddComponent<SelectLeaderTalent>();
			lounge.talentButtons[i].talentGroup = (LeaderTalents.LeaderTalentGroup)i;
			button.AddComponent<LeaderTooltipButton>();
		}
		lounge.xpBar = new GameObject("XP").AddComponent<XPBar>();
		lounge.leaderLabel = new GameObject("Leader").AddComponent<UILabel>();
		lounge.talentPointsLeftNumber = new GameObject("PointsLeft").AddComponent<UILabel>();
		lounge.applyLabel = new GameObject("ApplyLabel").AddComponent<UILabel>();
		lounge.cancelLabel = new GameObject("CancelLabel").AddComponent<UILabel>();
		lounge.resetLabel = new GameObject("ResetLabel").AddComponent<UILabel>();
		lounge.applyButton = new GameObject("Apply");
		lounge.cancelButton = new GameObject("Cancel");
		lounge.cancelButton.transform.parent = root.transform;
		lounge.resetPointsButton = new GameObject("Reset");
		lounge.resetPointsElement = new GameObject("ResetElement");
		root.SetActive(true);
		lounge.cancelButton.AddComponent<CancelTalentSelection>();
		Host.Step();
		return lounge;
	}

	// The selected leader gains levels (xp from raids), then spends his points in the lounge.
	private static void LeaderWithPoints(GameSession s)
	{
		s.Settle();
		LeaderManager.Instance.Leader = UnitTypes.LEADER_WALKER_LE_PLANC;
		LeaderManager.Instance.Leader_XP = 600;
		LeaderManager.Instance.CheckLeaderXPLevel();
		s.Settle();
	}

	// Talents chosen and applied in the lounge (SelectLeaderTalent.OnClick → SkillSelected, apply → ApplySkills → SaveLeaderData).
	[Fact]
	public void AppliedLeaderTalentsAreSavedWithTheLeader()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			LeaderWithPoints(s);
			int points = LeaderManager.Instance.Leader_Skillpoints - LeaderManager.Instance.GetLeaderUsedSkillpoints();
			Assert.True(points >= 2);
			LeaderTalents lounge = Lounge();
			GameObject damage = lounge.talentButtons[(int)LeaderTalents.LeaderTalentGroup.DAMAGE].gameObject;
			UICamera.Click(damage);
			Assert.True(lounge.applyButton.activeSelf);
			// Cancel drops the choice; nothing is spent.
			UICamera.Click(lounge.cancelButton);
			Assert.False(lounge.applyButton.activeSelf);
			Assert.Equal(0, LeaderManager.Instance.Leader_Points_Damage);

			for (int i = 0; i < points + 1; i++)
				UICamera.Click(damage);
			Assert.Equal("0", lounge.talentPointsLeftNumber.text);
			UICamera.Click(lounge.applyButton);
			s.Settle();
			Assert.Equal(points, LeaderManager.Instance.Leader_Points_Damage);

			Reopen(s);
			Assert.Equal(UnitTypes.LEADER_WALKER_LE_PLANC, LeaderManager.Instance.Leader);
			Assert.Equal(points, LeaderManager.Instance.Leader_Points_Damage);
			Assert.Equal(3, LeaderManager.Instance.Leader_XPLevel);
			Assert.Equal("LEADER_WALKER_LE_PLANC", (string)Saved(s)["leaders"]["selected_leader"]);
		}
	}

	// Resetting the talents costs skulls and gives the points back; refused without the skulls.
	[Fact]
	public void LeaderTalentResetCostsSkulls()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			LeaderWithPoints(s);
			LeaderTalents lounge = Lounge();
			GameObject damage = lounge.talentButtons[(int)LeaderTalents.LeaderTalentGroup.DAMAGE].gameObject;
			UICamera.Click(damage);
			UICamera.Click(damage);
			UICamera.Click(lounge.applyButton);
			int price = LeaderManager.Instance.GetLeaderResetPrice;
			GameManager.Instance.Skulls = price - 1;
			UICamera.Click(lounge.resetPointsButton);
			Assert.Equal(2, LeaderManager.Instance.Leader_Points_Damage);

			GameManager.Instance.Skulls = price + 5;
			UICamera.Click(lounge.resetPointsButton);
			s.Settle();
			Assert.Equal(0, LeaderManager.Instance.Leader_Points_Damage);
			Assert.Equal(5, GameManager.Instance.Skulls);

			Reopen(s);
			Assert.Equal(0, LeaderManager.Instance.Leader_Points_Damage);
			Assert.Equal(5, GameManager.Instance.Skulls);
		}
	}

	// Healing the battle deck (SquadSelectionScreen.HealAllCards → barracks queue → UnitManager.InstantHealBattleUnit → /cardsystem/card_healed/).
	// A new player: his barracks stands on its default spot (a veteran's does not come back, see the report).
	[Fact]
	public void DamagedSquadInTheDeckIsHealedAndTheServerKeepsItHealed()
	{
		using (GameSession s = new GameSession())
		{
			GiveCards(s, "SQUAD1", 1);
			Assert.NotNull(BuildingManager.mainBarracks);

			// A raid cost the squad two men (the battle's end sends the damage).
			CardManager.GetPlayerCard(eCardName.SQUAD1).AddDamage(UnitTypes.SCALLYWAG, 2);
			CardManager.SendDamagedCards();
			s.Settle();
			Reopen(s);
			Assert.True(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());

			SquadSelectionScreen screen = DeckScreen();
			screen.UseCard(eCardName.SQUAD1);
			Host.Step();
			Assert.True(screen.RepairButton.activeSelf);
			screen.HealAllCards();
			s.Settle();
			Assert.False(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());
			Assert.True(CardManager.IsBattleCard(eCardName.SQUAD1));

			Reopen(s);
			Assert.False(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());
			Assert.Empty((JArray)Saved(s)["cards"]["SQUAD1"]["damage"]);
		}
	}

	// A leader fallen in a raid waits for his respawn time; respawning brings him back at once, and that is kept.
	[Fact]
	public void RespawnedLeaderIsAliveAgainAfterARestart()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			LeaderWithPoints(s);
			LeaderManager.Instance.Leader_RespawnTime = NetworkManager.Now.AddHours(1);
			LeaderManager.Instance.SaveLeaderData();
			Reopen(s);
			Assert.False(LeaderManager.Instance.isLeaderAlive(UnitTypes.LEADER_WALKER_LE_PLANC));

			LeaderManager.Instance.RespawnLeader(0);
			s.Settle();
			Assert.True(LeaderManager.Instance.isLeaderAlive(UnitTypes.LEADER_WALKER_LE_PLANC));
			Reopen(s);
			Assert.True(LeaderManager.Instance.isLeaderAlive(UnitTypes.LEADER_WALKER_LE_PLANC));
		}
	}

	// Brewing needs a Mad Alchemist of the consumable's level: without one nothing is queued or saved.
	[Fact]
	public void BrewingIsRefusedWithoutTheMadAlchemist()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			int rum = GameManager.Instance.GetRumAmount();
			Assert.False(UnitManager.Instance.StartBrewingConsumable(PowerupType.BottleOfGrog));
			s.Settle();
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingBrewed());
			Assert.Equal(rum, GameManager.Instance.GetRumAmount());
			Assert.Empty((JArray)Saved(s)["brewing_consumables"]);
		}
	}
}
