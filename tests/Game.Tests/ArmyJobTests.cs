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

			// A buff whose time was up an hour ago: on the next start it is dropped, on the server too.
			// (An hour, not none: the game's clock is the server's plus half the login's lag.)
			BuffManager.Instance.AddNewBuff(BuffID.SHARPEN_SWORDS, -1);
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
	// A new player: his barracks stands on its default spot.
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

	// A raid cost the squad two men (the battle's end sends the damage).
	private static void Damage(GameSession s, eCardName card)
	{
		CardManager.GetPlayerCard(card).AddDamage(UnitTypes.SCALLYWAG, 2);
		CardManager.SendDamagedCards();
		s.Settle();
	}

	// The main barracks' data, once the stronghold's buildings have spawned.
	private static BuildingData Barracks()
	{
		EngineCollection.StepUntil(() => BuildingManager.mainBarracks != null);
		return BuildingManager.mainBarracks.Data;
	}

	// The barracks' production screen as its prefab holds it: the queue grid and its item template.
	private static ProductionScreen BarracksScreen()
	{
		Barracks();
		GameObject root = new GameObject("ProductionScreen");
		root.SetActive(false);
		ProductionScreen screen = root.AddComponent<ProductionScreen>();
		screen.productionQueueGrid = new GameObject("Queue").AddComponent<UIGrid>();
		screen.productQueueItem = new GameObject("QueueItem");
		ProductItem item = screen.productQueueItem.AddComponent<ProductItem>();
		item.CardUIBase = new GameObject("Card").AddComponent<CardUIBase>();
		item.CardUIBase.transform.parent = item.transform;
		screen.productQueueItem.AddComponent<ProductQueueUnit>();
		screen.productQueueItem.AddComponent<TweenAlpha>().enabled = false;
		root.SetActive(true);
		Host.Step();
		return screen;
	}

	// A damaged squad queued for healing at the barracks (ProductionScreen.EnqueueProductClicked → BuildingData.QueueUnit),
	// kept with the barracks, then finished at once (InstantFinishQueueClicked → UnitManager.InstantHireUnitsFrom → /cardsystem/card_healed/).
	[Fact]
	public void SquadQueuedAtTheBarracksIsKeptAndFinishedForSkulls()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			GiveCards(s, "SQUAD1", 1);
			Damage(s, eCardName.SQUAD1);
			int rum = GameManager.Instance.GetRumAmount();
			int price = 0;
			CardManager.GetHealingPrice(eCardName.SQUAD1).TryGetPrice(InGameCurrency.RUM, out price);
			BarracksScreen().EnqueueProductClicked(eCardName.SQUAD1);
			s.Settle();
			Assert.True(Barracks().IsTraining(eCardName.SQUAD1));
			Assert.Equal(rum - price, GameManager.Instance.GetRumAmount());

			Reopen(s);
			Assert.True(Barracks().IsTraining(eCardName.SQUAD1));
			int skulls = GameManager.Instance.Skulls;
			BarracksScreen().InstantFinishQueueClicked();
			EngineCollection.StepUntil(() => !Barracks().IsTraining(eCardName.SQUAD1));
			s.Settle();
			Assert.False(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());
			Assert.True(GameManager.Instance.Skulls < skulls);

			Reopen(s);
			Assert.False(Barracks().IsTraining(eCardName.SQUAD1));
			Assert.False(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());
		}
	}

	// Healing a squad is refused without its rum; a queued one can be taken out again (DequeueProductClicked, confirmed).
	[Fact]
	public void SquadHealIsRefusedWithoutTheRumAndCanBeDequeued()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			GiveCards(s, "SQUAD1", 1);
			Damage(s, eCardName.SQUAD1);
			ProductionScreen screen = BarracksScreen();
			GameManager.Instance.RemoveRum(GameManager.Instance.GetRumAmount());
			screen.EnqueueProductClicked(eCardName.SQUAD1);
			Host.Step();
			Assert.False(Barracks().IsTraining(eCardName.SQUAD1));

			GameManager.Instance.AddRum(1000, false);
			screen.EnqueueProductClicked(eCardName.SQUAD1);
			s.Settle();
			Assert.True(Barracks().IsTraining(eCardName.SQUAD1));
			screen.DequeueProductClicked(eCardName.SQUAD1);
			Object.FindObjectOfType<OkCancelDialog>().OkClicked();
			s.Settle();
			Assert.False(Barracks().IsTraining(eCardName.SQUAD1));
			Reopen(s);
			Assert.False(Barracks().IsTraining(eCardName.SQUAD1));
			Assert.True(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());
		}
	}

	// Finishes a building's construction or upgrade at once, with the building panel's finish button (skulls).
	private static void FinishNow(GameSession s, Building building)
	{
		BuildingInfoPanel panel = ((GameObject)Object.Instantiate(Resources.Load("GUI/Panels/BuildingInfoPanel"))).GetComponent<BuildingInfoPanel>();
		panel.ParentBuilding = building;
		panel.FinishUpgrade(null);
		s.Settle();
		Object.Destroy(panel.gameObject);
	}

	// The mansion raised to level 2, then a Mad Alchemist bought in the building menu and placed (the HUD's
	// place button), each finished at once.
	private static Building BuildMadAlchemist(GameSession s)
	{
		BaseJobTests.Spawned(s);
		GameManager.Instance.Skulls = 5000;
		int rum = GameManager.Instance.GetRumAmount();
		Building mansion = Building.AllInstances.First(b => b != null && b.buildingType == eBuildingType.MANSION);
		BuildingManager.Instance.PayBuilding(eBuildingType.MANSION, 2);
		mansion.BeginUpgrading();
		// Rum outside the storages would move into the grown mansion with a save racing its new level.
		GameManager.Instance.RemoveRum(rum);
		s.Settle();
		FinishNow(s, mansion);
		GameManager.Instance.AddRum(rum, false);
		GameManager.Instance.AddGold(500, true);

		Building alchemist = BaseJobTests.Build(s, eBuildingType.MAD_ALCHEMIST);
		FinishNow(s, alchemist);
		Assert.Equal(1, BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST));
		return alchemist;
	}

	// A consumable's panel in the Mad Alchemist as its prefab holds it: the brew button, the upgrade button, the effect labels.
	private static BuyPowerupPanel PowerupPanel(PowerupType type)
	{
		GameObject root = new GameObject("BuyPowerupPanel");
		BuyPowerupPanel panel = root.AddComponent<BuyPowerupPanel>();
		panel.powerupType = type;
		foreach (string name in new[] { "Buy", "Upgrade", "Effect" })
			new GameObject(name).transform.parent = root.transform;
		GameObject brew = new GameObject("Brew");
		brew.transform.parent = root.transform.FindChild("Buy");
		brew.AddComponent<BuyPowerupButton>();
		GameObject upgrade = new GameObject("UpgradeButton");
		upgrade.transform.parent = root.transform.FindChild("Upgrade");
		upgrade.AddComponent<UpgradePowerupButton>();
		new GameObject("EffectUpgradeDiff").AddComponent<UILabel>().transform.parent = root.transform.FindChild("Effect");
		panel.Init();
		return panel;
	}

	// Brewing at the Mad Alchemist (BuyPowerupButton.OnClick → BuyPowerupPanel.BuyPowerup → UnitManager.StartBrewingConsumable
	// → /brewing_consumables/), then finished at once (BuildingMadAlchemist.InstaFinishClicked → /powerups/purchased/).
	[Fact]
	public void BrewedConsumableIsPaidKeptAndFinishedForSkulls()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			BuildMadAlchemist(s);
			int rum = GameManager.Instance.GetRumAmount();
			UICamera.Notify(PowerupPanel(PowerupType.BottleOfGrog).GetComponentInChildren<BuyPowerupButton>().gameObject, "OnClick", null);
			s.Settle();
			Assert.True(UnitManager.Instance.isBrewingConsumable(PowerupType.BottleOfGrog));
			Assert.Equal(rum - 100, GameManager.Instance.GetRumAmount());

			Reopen(s);
			Assert.True(UnitManager.Instance.isBrewingConsumable(PowerupType.BottleOfGrog));
			Assert.Equal("BottleOfGrog", (string)Saved(s)["brewing_consumables"][0]["type"]);
			int skulls = GameManager.Instance.Skulls;
			new GameObject("MadAlchemist").AddComponent<BuildingMadAlchemist>().InstaFinishClicked();
			s.Settle();
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingBrewed());
			Assert.True(GameManager.Instance.Skulls < skulls);
			Assert.Equal(1, (int)Saved(s)["powerups"]["BOTTLEOFGROG"]["count"]);

			Reopen(s);
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingBrewed());
		}
	}

	// A consumable upgrade (UpgradePowerupButton: first tap shows the gain, the second starts it → /consumable_upgrades/),
	// kept, then cancelled in the Mad Alchemist (CancelUpgradeClicked, confirmed).
	[Fact]
	public void ConsumableUpgradeIsKeptAndCanBeCancelled()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			BuildMadAlchemist(s);
			GameObject upgrade = PowerupPanel(PowerupType.BottleOfGrog).GetComponentInChildren<UpgradePowerupButton>().gameObject;
			UICamera.Notify(upgrade, "OnClick", null);
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingUpgraded());
			UICamera.Notify(upgrade, "OnClick", null);
			s.Settle();
			Assert.True(UnitManager.Instance.IsUpgradingConsumable(PowerupType.BottleOfGrog));
			// Nothing is brewed while an upgrade runs.
			Assert.False(UnitManager.Instance.StartBrewingConsumable(PowerupType.BottleOfGrog));

			Reopen(s);
			Assert.True(UnitManager.Instance.IsUpgradingConsumable(PowerupType.BottleOfGrog));
			new GameObject("MadAlchemist").AddComponent<BuildingMadAlchemist>().CancelUpgradeClicked();
			Object.FindObjectOfType<OkDialog>().OkClicked();
			s.Settle();
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingUpgraded());
			Assert.Empty((JArray)Saved(s)["consumable_upgrades"]);
			Reopen(s);
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingUpgraded());
		}
	}

	// A call to the server stand-in's own route (what another device or the server's side of a gang would do).
	private static void Post(GameSession s, string path, string id, JObject data)
	{
		using (HttpClient http = new HttpClient())
		{
			Dictionary<string, string> form = new Dictionary<string, string> { ["id"] = id, ["playerid"] = id, ["data"] = data.ToString() };
			http.PostAsync(s.Server.Url + path, new FormUrlEncodedContent(form)).Result.EnsureSuccessStatusCode();
		}
	}

	// Plays on another device from now on (another process: the game's cache of answers starts empty).
	private static void Play(GameSession s, string device)
	{
		((System.Collections.IDictionary)typeof(Cache).GetField("s_Entries", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();
		System.Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", device);
		s.Restart();
		s.Settle();
	}

	// A player new on this device goes through his tutorials (as GameSession's veteran does) and starts again.
	private static void PlayAsVeteran(GameSession s, string device)
	{
		Play(s, device);
		GameSession.CompleteTutorials();
		Play(s, device);
	}

	// The Mad Alchemist's panel as its prefab holds it (category grids, background, the gang request button), opened on the building.
	private static BuildingMadAlchemist AlchemistPanel(Building alchemist)
	{
		GameObject root = new GameObject("MadAlchemistPanel");
		foreach (string path in new[] { "Left/Contents/PanelLeft/Grid", "Right/Contents/PanelRight/Grid", "Background" })
		{
			Transform parent = root.transform;
			foreach (string name in path.Split('/'))
			{
				Transform child = parent.FindChild(name) ?? new GameObject(name).transform;
				child.parent = parent;
				parent = child;
			}
		}
		BuildingMadAlchemist panel = root.AddComponent<BuildingMadAlchemist>();
		panel.RequestDonationButton = new GameObject("RequestDonation");
		panel.ParentBuilding = alchemist;
		return panel;
	}

	// Asking the gang for consumables at the Mad Alchemist (request button → UnitManager.CanRequestConsumable → /gang_consumable/request/),
	// once per cooldown; a gang mate taps Donate on the request in the gang chat (TribeChatDonation.OnDonateClicked →
	// GUIManager.ShowConsumableDonation → the donation dialog).
	[Fact]
	public void GangMateSeesTheConsumableRequestAndOpensTheDonation()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			BuildMadAlchemist(s);
			string me = GameManager.Instance.PlayerId;
			Post(s, "/tribes", me, new JObject { ["name"] = "Brewers" });
			Reopen(s);
			string tribe = GameManager.Instance.TribeId;
			Assert.NotEqual(string.Empty, tribe);

			Building alchemist = null;
			EngineCollection.StepUntil(() => (alchemist = Building.AllInstances.FirstOrDefault(b => b != null && b.buildingType == eBuildingType.MAD_ALCHEMIST)) != null);
			BuildingMadAlchemist panel = AlchemistPanel(alchemist);
			UICamera.Click(panel.RequestDonationButton);
			s.Settle();
			// A second ask waits for the cooldown.
			UICamera.Click(panel.RequestDonationButton);
			s.Settle();
			JObject donations = (JObject)JObject.Parse(File.ReadAllText(s.Server.DataFile))["donations"];
			JProperty request = Assert.Single(donations.Properties());
			Assert.Equal(me, (string)request.Value["requester"]);
			Assert.Equal(tribe, (string)request.Value["tribe"]);

			// A gang mate on his own device sees the request in the gang chat and taps Donate.
			PlayAsVeteran(s, "device-" + System.Guid.NewGuid().ToString("N"));
			string mate = GameManager.Instance.PlayerId;
			Post(s, "/tribes/" + tribe + "/invite", mate, new JObject());
			Post(s, "/tribes/" + tribe, mate, new JObject { ["action"] = "acceptjoin", ["playerid"] = mate });
			Reopen(s);
			TribeChatHandler chat = new GameObject("TribeChat").AddComponent<TribeChatHandler>();
			GameObject entry = new GameObject("DonationRequest");
			entry.SetActive(false);
			TribeChatDonation item = entry.AddComponent<TribeChatDonation>();
			item.DonateButton = new GameObject("Donate");
			item.DonatedLabel = new GameObject("Donated").AddComponent<UILabel>();
			item.RankLabel = new GameObject("Rank").AddComponent<UILabel>();
			entry.SetActive(true);
			Host.Step();
			item.Init(me, tribe, request.Name, chat);
			EngineCollection.StepUntil(() => item.DonateButton.activeSelf);
			UICamera.Click(item.DonateButton);
			EngineCollection.StepUntil(() => Object.FindObjectOfType<DonateConsumable>() != null);
			Assert.NotNull(Object.FindObjectOfType<DonateConsumable>());
			Assert.False(item.DonateButton.activeSelf);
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
