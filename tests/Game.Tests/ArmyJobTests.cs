using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The army's jobs as the player taps them: healing squads, the battle deck, cards, leaders,
// consumables, buffs, the country flag.
[Collection("Engine")]
public class ArmyJobTests
{
	private static string Pid
	{
		get { return GameManager.Instance.PlayerId; }
	}

	// What the server stand-in keeps for the player.
	private static JObject Saved(GameSession s)
	{
		return (JObject)((JObject)JObject.Parse(File.ReadAllText(s.Server.DataFile))["players"])[Pid];
	}

	// The player closes the game (it saves as it goes to the background) and starts it again.
	private static void Reopen(GameSession s)
	{
		Host.Pause(true);
		s.Restart();
		s.Settle();
	}

	// Changes the player's saved state through the server stand-in's routes (what a chest, a raid's
	// end or the player's other device sends), then starts the game again to load it.
	private static void Setup(GameSession s, params (string path, JToken data)[] calls)
	{
		s.Settle();
		using (HttpClient http = new HttpClient())
		{
			foreach ((string path, JToken data) in calls)
			{
				Dictionary<string, string> form = new Dictionary<string, string> { ["id"] = Pid, ["data"] = data.ToString() };
				http.PostAsync(s.Server.Url + path, new FormUrlEncodedContent(form)).Result.EnsureSuccessStatusCode();
			}
		}
		s.Restart();
		s.Settle();
	}

	// Copies of a card, as a chest gives them.
	private static (string, JToken) Cards(string card, int amount)
	{
		return ("/cardsystem/card/" + Pid, new JObject { ["card_id"] = card, ["amount"] = amount });
	}

	// A squad that lost two men in a raid, as the battle's end reports it.
	private static (string, JToken) Wounded(string card)
	{
		JArray damage = new JArray(new JObject { ["unit"] = "SCALLYWAG", ["amount"] = 2 });
		return ("/cardsystem/cards_damaged/" + Pid, new JArray(new JObject { ["card"] = card, ["damage"] = damage }));
	}

	// The player's purse and other fields of his record, as his other device saves them.
	private static (string, JToken) Record(JObject fields)
	{
		return ("/players/" + Pid, fields);
	}

	// A finished building of the type and level, standing at a free place.
	private static (string, JToken) Built(eBuildingType type, float x, int level = 1)
	{
		JObject building = new JObject
		{
			["_id"] = System.Guid.NewGuid().ToString(), ["type"] = (int)type, ["building"] = type.ToString(), ["level"] = level,
			["position"] = new JObject { ["x"] = x, ["y"] = 1, ["z"] = 20 }, ["rotation"] = new JObject { ["x"] = 0, ["y"] = 0, ["z"] = 0, ["w"] = 1 },
			["hitpoints"] = 100, ["upgrading"] = false
		};
		return ("/buildings", building);
	}

	// The player's building of the type, once the stronghold's buildings have spawned.
	private static Building Find(eBuildingType type)
	{
		EngineCollection.StepUntil(() => Building.GetBuilding(type) != null);
		return Building.GetBuilding(type);
	}

	// Taps a widget once it is shown.
	private static void Tap(string path)
	{
		EngineCollection.StepUntil(() => Taps.Find(path) != null);
		Taps.Tap(path);
		Host.Step();
	}

	// Touches a building and taps a button of its radial menu.
	private static void Radial(eBuildingType type, string button)
	{
		EngineCollection.StepUntil(() => !GUIManager.Instance.loadingSreenIsOn && !GUIManager.Instance.AnyInGameWindowVisible() && HUDPanel.instance != null && HUDPanel.instance.gameObject.activeInHierarchy);
		Taps.Touch(Find(type).gameObject);
		Tap("RadialMenu/" + button);
	}

	// The text of a label on the screen.
	private static string Label(string path)
	{
		EngineCollection.StepUntil(() => Taps.Find(path) != null);
		return Taps.Find(path).GetComponent<UILabel>().text;
	}

	// The main barracks' data, with its healing queue.
	private static BuildingData Barracks()
	{
		return Find(eBuildingType.BASIC_BARRACKS).Data;
	}

	// Healing a squad at the barracks (the radial menu's repair button → ProductionScreen, its heal button
	// → the barracks' queue), kept with the barracks, then finished at once for skulls (→ /cardsystem/card_healed/).
	[Fact]
	public void SquadHealedAtTheBarracksIsPaidKeptAndFinishedForSkulls()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Cards("SQUAD1", 1), Wounded("SQUAD1"));
			int rum = GameManager.Instance.GetRumAmount();
			Radial(eBuildingType.BASIC_BARRACKS, "info2Button");
			int price = int.Parse(Label("ProductItem 0/PriceLabel"));
			Tap("ProductionScreen/productionListGrid/ProductItem 0/purchaseButton");
			s.Settle();
			Assert.True(Barracks().IsTraining(eCardName.SQUAD1));
			Assert.Equal(rum - price, GameManager.Instance.GetRumAmount());

			Reopen(s);
			Assert.True(Barracks().IsTraining(eCardName.SQUAD1));
			int skulls = GameManager.Instance.Skulls;
			Radial(eBuildingType.BASIC_BARRACKS, "info2Button");
			Tap("ProductionScreen/QueueInfo/InstantFinish");
			EngineCollection.StepUntil(() => !Barracks().IsTraining(eCardName.SQUAD1));
			s.Settle();
			Assert.False(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());
			Assert.True(GameManager.Instance.Skulls < skulls);

			Reopen(s);
			Assert.False(Barracks().IsTraining(eCardName.SQUAD1));
			Assert.False(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());
		}
	}

	// Healing is refused without its rum (the dialog offering skulls for it is closed); a queued squad is
	// taken out of the queue again with its cancel button, once confirmed.
	[Fact]
	public void SquadHealIsRefusedWithoutTheRumAndCanBeTakenOutOfTheQueue()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Cards("SQUAD1", 1), Wounded("SQUAD1"), Record(new JObject { ["rum"] = 0 }));
			Radial(eBuildingType.BASIC_BARRACKS, "info2Button");
			Tap("ProductItem 0/purchaseButton");
			Tap("UseSkullsDialog/CloseButton");
			s.Settle();
			Assert.False(Barracks().IsTraining(eCardName.SQUAD1));

			Setup(s, Record(new JObject { ["rum"] = 1000 }));
			Radial(eBuildingType.BASIC_BARRACKS, "info2Button");
			Tap("ProductItem 0/purchaseButton");
			s.Settle();
			Assert.True(Barracks().IsTraining(eCardName.SQUAD1));
			Tap("QueueItem 1/cancelButton");
			Tap("OkCancelDialog/OkButton");
			s.Settle();
			Assert.False(Barracks().IsTraining(eCardName.SQUAD1));
			Reopen(s);
			Assert.False(Barracks().IsTraining(eCardName.SQUAD1));
			Assert.True(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());
		}
	}

	// The player's first leader after a few raids: level 3, his three talent points spent as given.
	private static (string, JToken) Leader(int active1, string name = "LEADER_WALKER_LE_PLANC")
	{
		JObject leader = new JObject
		{
			["leader"] = name, ["lockstate"] = "BOUGHT", ["xp"] = 600, ["xplevel"] = 3, ["skillpoints"] = 3,
			["points_damage"] = 0, ["points_hitpoints"] = 0, ["points_movement"] = 0, ["points_active1"] = active1,
			["points_active2"] = 0, ["points_passive1"] = 0, ["points_passive2"] = 0, ["resets"] = 0
		};
		return ("/leaders/" + Pid, new JObject { ["version"] = 3, ["playerid"] = Pid, ["selected_leader"] = name, ["leaders"] = new JArray(leader) });
	}

	// The HUD's leader button (shown while he has points to spend) opens the leaders' lounge on its talents.
	private static void Lounge()
	{
		EngineCollection.StepUntil(() => !GUIManager.Instance.loadingSreenIsOn);
		Tap("LeaderXP/leader_levelUp");
	}

	// Without a leader the lounge's info button opens its leader shop, the talents' tab hidden; its radial
	// upgrade button opens the lounge's info with the upgrade.
	[Fact]
	public void LoungeOpensOnItsLeaderShopWithoutALeaderAndOnItsInfoForAnUpgrade()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Built(eBuildingType.LEADERS_LOUNGE, -40));
			Radial(eBuildingType.LEADERS_LOUNGE, "infoButton");
			EngineCollection.StepUntil(() => Taps.Find("Tab2/LeaderShop") != null || Taps.Find("Tab1/BuildingInfoPanel") != null);
			Assert.NotNull(Taps.Find("Tab2/LeaderShop"));
			Assert.Null(Taps.Find("Tabs/Tab3"));
			Tap("Building_Window_Group/Window/CloseButton");

			Radial(eBuildingType.LEADERS_LOUNGE, "upgradeButton");
			Assert.NotNull(Taps.Find("Tab1/BuildingInfoPanel/Contents/UpgradePanel/content/Upgrade/Button"));
		}
	}

	// Talents chosen and applied in the lounge (a talent's button → LeaderTalents.SkillSelected, apply →
	// LeaderManager.SaveLeaderData → /leaders/), cancelled choices spending nothing.
	[Fact]
	public void AppliedLeaderTalentsAreSavedWithTheLeader()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Built(eBuildingType.LEADERS_LOUNGE, -40), Leader(0, "LEADER_CAPTAIN_JACK_BARREL"));
			Lounge();
			// A talent pressed shows its tooltip, from the leader's own table of it.
			Tap("Talents/PASSIVE2");
			SimpleTooltip tooltip = Taps.Find("Talents/PASSIVE2").GetComponentsInChildren<SimpleTooltip>(true).Single();
			Assert.Contains(tooltip.GetComponentsInChildren<UILabel>(true), l => l.text == Language.Get("LEADER_SKILL_NAME_ARMORED", "Text"));
			Tap("Talents/ACTIVE1");
			Tap("LeaderTalents/cancelButton");
			Assert.Null(Taps.Find("LeaderTalents/applyButton"));
			Assert.Equal("3", Label("LeaderTalents/talentPointsLeftNumber"));

			for (int i = 0; i < 4; i++)
				Tap("Talents/ACTIVE1");
			Assert.Equal("0", Label("LeaderTalents/talentPointsLeftNumber"));
			Tap("LeaderTalents/applyButton");
			s.Settle();
			Assert.Equal(3, LeaderManager.Instance.Leader_Points_Active1);

			Reopen(s);
			Assert.Equal(3, LeaderManager.Instance.Leader_Points_Active1);
			Assert.Equal(3, (int)Saved(s)["leaders"]["leaders"].Single(l => (string)l["leader"] == "LEADER_CAPTAIN_JACK_BARREL")["points_active1"]);
		}
	}

	// Resetting the talents costs the skulls the lounge shows and gives the points back; without the
	// skulls the dialog offering them opens and nothing changes.
	[Fact]
	public void LeaderTalentResetCostsSkulls()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Built(eBuildingType.LEADERS_LOUNGE, -40), Leader(2), Record(new JObject { ["skulls"] = 0 }));
			Lounge();
			int price = int.Parse(Label("LeaderTalents/resetPriceText"));
			Tap("resetPointsElement/resetPointsButton");
			Tap("BuySkullsDialog/CloseButton");
			Assert.Equal(2, LeaderManager.Instance.Leader_Points_Active1);

			Setup(s, Record(new JObject { ["skulls"] = price + 5 }));
			Lounge();
			Tap("resetPointsElement/resetPointsButton");
			s.Settle();
			Assert.Equal(1, LeaderManager.Instance.Leader_Points_Active1);
			Assert.Equal(5, GameManager.Instance.Skulls);

			Reopen(s);
			Assert.Equal(1, LeaderManager.Instance.Leader_Points_Active1);
			Assert.Equal(5, GameManager.Instance.Skulls);
		}
	}

	// The Mad Alchemist's tab (its radial menu's info button opens the window on it).
	private static void Alchemist()
	{
		Radial(eBuildingType.MAD_ALCHEMIST, "infoButton");
		EngineCollection.StepUntil(() => Object.FindObjectOfType<BuyPowerupPanel>() != null);
	}

	// A button of the alchemist's panel of a consumable.
	private static GameObject Consumable(PowerupType type, string button)
	{
		return Object.FindObjectsOfType<BuyPowerupPanel>().First(p => p.powerupType == type).transform.FindChild(button).gameObject;
	}

	// Brewing at the Mad Alchemist (the consumable's brew button → BuyPowerupPanel.BuyPowerup →
	// /brewing_consumables/), kept, then finished at once for skulls (→ /powerups/purchased/); a
	// consumable above the alchemist's level is not offered.
	[Fact]
	public void BrewedConsumableIsPaidKeptAndFinishedForSkulls()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Built(eBuildingType.MAD_ALCHEMIST, -20));
			Alchemist();
			Assert.Throws<System.InvalidOperationException>(() => Taps.Tap(Consumable(PowerupType.GrenadeBomb, "Buy/Brew")));
			int rum = GameManager.Instance.GetRumAmount();
			int price = int.Parse(Consumable(PowerupType.BottleOfGrog, "Buy/Price Text").GetComponent<UILabel>().text);
			Taps.Tap(Consumable(PowerupType.BottleOfGrog, "Buy/Brew"));
			s.Settle();
			Assert.True(UnitManager.Instance.isBrewingConsumable(PowerupType.BottleOfGrog));
			Assert.Equal(rum - price, GameManager.Instance.GetRumAmount());

			Reopen(s);
			Assert.Equal("BottleOfGrog", (string)Saved(s)["brewing_consumables"][0]["type"]);
			int skulls = GameManager.Instance.Skulls;
			Alchemist();
			Tap("Top/Progress/InstaFinish");
			s.Settle();
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingBrewed());
			Assert.True(GameManager.Instance.Skulls < skulls);
			Assert.Equal(1, (int)Saved(s)["powerups"]["BOTTLEOFGROG"]["count"]);

			Reopen(s);
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingBrewed());
		}
	}

	// A consumable upgrade (its upgrade button: the first tap shows the gain, the second starts it →
	// /consumable_upgrades/), no brewing meanwhile (the dialog offering to finish it instead is
	// closed), kept, then cancelled from the progress bar, once confirmed.
	[Fact]
	public void ConsumableUpgradeIsKeptAndCanBeCancelled()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Built(eBuildingType.MAD_ALCHEMIST, -20));
			Alchemist();
			Taps.Tap(Consumable(PowerupType.BottleOfGrog, "Upgrade/UpgradeButton"));
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingUpgraded());
			Taps.Tap(Consumable(PowerupType.BottleOfGrog, "Upgrade/UpgradeButton"));
			s.Settle();
			Assert.True(UnitManager.Instance.IsUpgradingConsumable(PowerupType.BottleOfGrog));
			Taps.Tap(Consumable(PowerupType.BottleOfGrog, "Buy/Brew"));
			Tap("UseSkullsDialog/CloseButton");
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingBrewed());

			Reopen(s);
			Assert.True(UnitManager.Instance.IsUpgradingConsumable(PowerupType.BottleOfGrog));
			Alchemist();
			Tap("Top/Progress/Cancel");
			Tap("OkDialog/OkButton");
			s.Settle();
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingUpgraded());
			Assert.Empty((JArray)Saved(s)["consumable_upgrades"]);
			Reopen(s);
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingUpgraded());
		}
	}

	// Asking the gang for consumables (the alchemist's gang category, its request button →
	// UnitManager.CanRequestConsumable → /gang_consumable/request/), once per cooldown.
	[Fact]
	public void ConsumablesAreAskedOfTheGangOncePerCooldown()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Built(eBuildingType.MAD_ALCHEMIST, -20), ("/tribes", new JObject { ["name"] = "Brewers" }));
			Alchemist();
			Tap("ConsumableSelectionButton[" + Language.Get("MAD_ALCHEMIST_GANG_TITLE", "Text") + "]");
			Tap("GangTopObject/RequestDonationButton");
			s.Settle();
			Tap("GangTopObject/RequestDonationButton");
			s.Settle();
			JProperty request = Assert.Single(((JObject)JObject.Parse(File.ReadAllText(s.Server.DataFile))["donations"]).Properties());
			Assert.Equal(Pid, (string)request.Value["requester"]);
			Assert.Equal(GameManager.Instance.TribeId, (string)request.Value["tribe"]);
		}
	}

	// The buy button of a buff in the buff shop (its radial menu's veteran hall button opens it). The shop
	// lists the buffs the game has loaded when it opens, so it is opened once they are in.
	private static GameObject BuyBuff(eBuildingType shop, BuffID buff)
	{
		EngineCollection.StepUntil(() => BuffManager.Instance._dataLoaded);
		Radial(shop, "veteranHallButton");
		EngineCollection.StepUntil(() => Object.FindObjectsOfType<BuffShopItem>().Any(i => i._buffID == buff));
		return Object.FindObjectsOfType<BuffShopItem>().First(i => i._buffID == buff)._buttonScript.gameObject;
	}

	// A base buff bought in the buff shop, built from its card in the construction menu (its buy button →
	// BuffManager.AddNewBuff → /buffs/add/); a buff above the shop's level is not sold until the shop is
	// upgraded from its radial menu.
	[Fact]
	public void BoughtBuffIsActiveAndKeptOnTheServerAndTheUpgradedShopSellsTheNextLevelsBuff()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			BaseJobTests.Build(s, eBuildingType.BUFF_SHOP);
			Radial(eBuildingType.BUFF_SHOP, "finishButton");
			s.Settle();
			int rum = GameManager.Instance.GetRumAmount();
			GameObject buy = BuyBuff(eBuildingType.BUFF_SHOP, BuffID.BOLSTER_LOCKS);
			Assert.Throws<System.InvalidOperationException>(() => Taps.Tap(Object.FindObjectsOfType<BuffShopItem>().First(i => i._buffID == BuffID.SHARPEN_SWORDS)._buttonScript.gameObject));
			int price = int.Parse(buy.GetComponent<BuyBuffButton>()._currencyLabel.text);
			Taps.Tap(buy);
			s.Settle();
			Assert.Equal(rum - price, GameManager.Instance.GetRumAmount());
			Assert.True(BuffManager.Instance.GetBuffStatusByID(true, BuffID.BOLSTER_LOCKS));
			Assert.True(buy.GetComponent<BuyBuffButton>()._bought.activeSelf);

			Reopen(s);
			buy = BuyBuff(eBuildingType.BUFF_SHOP, BuffID.BOLSTER_LOCKS);
			s.Settle();
			Assert.True(buy.GetComponent<BuyBuffButton>()._bought.activeSelf);
			Assert.True(BuffManager.Instance.GetBuffStatusByID(true, BuffID.BOLSTER_LOCKS));
			Assert.Equal("BOLSTER_LOCKS", (string)Saved(s)["buffs"][0]["buffid"]);
			Assert.Equal(rum - price, GameManager.Instance.GetRumAmount());

			// With the mansion at level 2 and the gold for the upgrade and the buff (from another device),
			// the shop's upgrade button opens its info, whose button asks, then upgrades; finished for
			// skulls, the shop sells the level-2 buff.
			JObject mansion = (JObject)((JObject)Saved(s)["buildings"]).Properties().Select(p => p.Value).First(b => (string)b["building"] == "MANSION");
			mansion["level"] = 2;
			Setup(s, ("/buildings/" + mansion["_id"], mansion), Record(new JObject { ["gold"] = 1100 }));
			Radial(eBuildingType.BUFF_SHOP, "upgradeButton");
			Tap("Upgrade/Button");
			Tap("Upgrade/Button");
			EngineCollection.StepUntil(() => Find(eBuildingType.BUFF_SHOP).Upgrading);
			Radial(eBuildingType.BUFF_SHOP, "finishButton");
			s.Settle();
			Assert.Equal(2, Find(eBuildingType.BUFF_SHOP).Level);
			Taps.Tap(BuyBuff(eBuildingType.BUFF_SHOP, BuffID.SHARPEN_SWORDS));
			s.Settle();
			Assert.True(BuffManager.Instance.GetBuffStatusByID(true, BuffID.SHARPEN_SWORDS));
		}
	}

	// A buff is refused without its gold (the dialog offering skulls for it is closed); a buff whose time
	// was up an hour ago is dropped on the next start, on the server too.
	[Fact]
	public void BuffIsRefusedWithoutTheGoldAndRunsOutWhenItsTimeIsUp()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Built(eBuildingType.BUFF_SHOP, 0, 2), Record(new JObject { ["gold"] = 10 }));
			Taps.Tap(BuyBuff(eBuildingType.BUFF_SHOP, BuffID.SHARPEN_SWORDS));
			Tap("UseSkullsDialog/CloseButton");
			s.Settle();
			Assert.False(BuffManager.Instance.GetBuffStatusByID(true, BuffID.SHARPEN_SWORDS));
			Assert.Equal(10, GameManager.Instance.GetGoldAmount());

			string hourAgo = System.DateTime.UtcNow.AddHours(-1).ToString(new System.Globalization.CultureInfo("fi-FI"));
			Setup(s, ("/buffs/add/" + Pid, new JObject { ["buffid"] = "SHARPEN_SWORDS", ["endtime"] = hourAgo }));
			GameObject buy = BuyBuff(eBuildingType.BUFF_SHOP, BuffID.SHARPEN_SWORDS);
			s.Settle();
			Assert.False(buy.GetComponent<BuyBuffButton>()._bought.activeSelf);
			Assert.False(BuffManager.Instance.GetBuffStatusByID(true, BuffID.SHARPEN_SWORDS));
			Assert.Empty((JArray)Saved(s)["buffs"]);
		}
	}

	// The mansion's country tab: its radial menu's info button opens the window, the second tab shows it.
	private static void CountryTab()
	{
		Radial(eBuildingType.MANSION, "infoButton");
		Tap("Tabs/Tab2");
	}

	// A country chosen, its flag raised and confirmed.
	private static void RaiseFlag(GameSession s, string country)
	{
		CountryTab();
		Tap("buttonGrid/" + country);
		Tap("CountryBuffPanel/RaiseFlagButton");
		Tap("CountryConfirmDialog/OkButton");
		s.Settle();
	}

	// The flag opens at player level 5; the first one raised is free, a change costs skulls
	// (CountryBuffPanel's raise button → the confirm dialog → BuffManager.ChangeCountry); both are kept.
	[Fact]
	public void RaisingAFlagIsFreeFirstThenCostsSkullsAndIsKept()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			CountryTab();
			Assert.NotNull(Taps.Find("buttonGrid/UK"));
			Assert.Null(Taps.Find("CountryBuffPanel/RaiseFlagButton"));

			Setup(s, Record(new JObject { ["xplevel"] = 5, ["skulls"] = 150 }));
			RaiseFlag(s, "UK");
			Assert.Equal(COUNTRY.UK, GameManager.Instance.Country);
			Assert.Equal(150, GameManager.Instance.Skulls);
			RaiseFlag(s, "FRANCE");
			Assert.Equal(COUNTRY.FRANCE, GameManager.Instance.Country);
			Assert.Equal(50, GameManager.Instance.Skulls);

			Reopen(s);
			Assert.Equal(COUNTRY.FRANCE, GameManager.Instance.Country);
			Assert.Equal(50, GameManager.Instance.Skulls);
		}
	}

	// The battle deck as the server keeps it, as "card:slot".
	private static string[] Deck()
	{
		return CardManager.BattleDeck.Select(t => t.First + ":" + t.Second).ToArray();
	}

	// Choosing the battle deck (the HUD's battle button opens the squad selection): a card tapped in the
	// pages of the selected slot's kind shows its info, its use button puts it in the slot; a slot tapped
	// twice shows its remove button; Go saves the deck (→ /cardsystem/player_deck/) and opens the battle menu.
	[Fact]
	public void ChosenBattleDeckIsSavedAndComesBackAfterARestart()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Cards("SQUAD1", 1), Cards("SQUAD2", 1));
			Tap("BattleMenuButton");
			Tap("page_0/Grid/0002");
			Assert.EndsWith("SQUAD2", Label("SquadSelectionScreen/unitInfoName"));
			Tap("0002/CardBase/UseButton");
			Tap("page_0/Grid/0001");
			Tap("0001/CardBase/UseButton");
			Assert.NotNull(Taps.Find("Slots/Slot1/ContentRoot/0002"));
			Assert.NotNull(Taps.Find("Slots/Slot2/ContentRoot/0001"));
			Tap("Slots/Slot1");
			Tap("Slots/Slot1/removeButton");
			Assert.Null(Taps.Find("Slots/Slot1/ContentRoot/0002"));
			Tap("goButtons/Go");
			s.Settle();
			Assert.Equal(new[] { "SQUAD1:1" }, Deck());
			Assert.Equal(PanelContainer.ContainerID.BATTLE_MENU, GUIManager.Instance.CurrentInGamePanelID);

			Reopen(s);
			Assert.Equal(new[] { "SQUAD1:1" }, Deck());
			Assert.Equal("SQUAD1", (string)Saved(s)["deck"].Single()["card"]);
			Tap("BattleMenuButton");
			Assert.NotNull(Taps.Find("Slots/Slot2/ContentRoot/0001"));
			Assert.Null(Taps.Find("Slots/Slot1/ContentRoot/0001"));
		}
	}

	// A damaged squad in the deck is healed at once for skulls from the squad selection (its heal button →
	// the barracks' queue → UnitManager.InstantHealBattleUnit → /cardsystem/card_healed/).
	[Fact]
	public void DamagedSquadInTheDeckIsHealedAndTheServerKeepsItHealed()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Cards("SQUAD1", 1), Wounded("SQUAD1"), ("/cardsystem/player_deck/" + Pid, new JArray(new JObject { ["card"] = "SQUAD1", ["slot"] = 0 })));
			int skulls = GameManager.Instance.Skulls;
			Tap("BattleMenuButton");
			Tap("SquadSelectionScreen/instantHeal");
			s.Settle();
			Assert.False(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());
			Assert.True(GameManager.Instance.Skulls < skulls);
			Assert.Equal(new[] { "SQUAD1:0" }, Deck());

			Reopen(s);
			Assert.False(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());
			Assert.Empty((JArray)Saved(s)["cards"]["SQUAD1"]["damage"]);
		}
	}

	// The blacksmith's units tab (its radial menu's blacksmith button opens the window on it).
	private static void Blacksmith()
	{
		Radial(eBuildingType.BLACKSMITH, "info2Button");
		Tap("Tabs/Tab2");
	}

	// A unit's next level started at the blacksmith for its gold (UpgradeUnitPanel's button →
	// UnitManager.StartUpgrading → /ongoing_upgrades/), kept, then finished for skulls when another unit's
	// upgrade is asked for meanwhile (the dialog's apply → UnitManager.InstantFinishUpgrade → /upgrades/).
	[Fact]
	public void UnitUpgradeStartsForItsGoldAndFinishesForSkullsAndIsKept()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Built(eBuildingType.BLACKSMITH, 20));
			int level = UnitManager.Instance.GetUnitLevel(UnitTypes.SCALLYWAG);
			int gold = GameManager.Instance.GetGoldAmount();
			Blacksmith();
			Tap("Units/SCALLYWAG/upgradeButton");
			s.Settle();
			Assert.True(UnitManager.Instance.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
			Assert.Equal(gold - 300, GameManager.Instance.GetGoldAmount());

			Reopen(s);
			Assert.True(UnitManager.Instance.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
			int skulls = GameManager.Instance.Skulls;
			Blacksmith();
			Tap("Units/CLUBBER/upgradeButton");
			Tap("UseSkullsDialog/ApplyButton");
			EngineCollection.StepUntil(() => UnitManager.Instance.IsUpgrading(UnitTypes.CLUBBER, UpgradeType.Level));
			s.Settle();
			Assert.False(UnitManager.Instance.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
			Assert.Equal(level + 1, UnitManager.Instance.GetUnitLevel(UnitTypes.SCALLYWAG));
			Assert.True(GameManager.Instance.Skulls < skulls);
			Assert.False(GUIManager.Instance.NotEnoughDialogOpen);

			Reopen(s);
			Assert.Equal(level + 1, UnitManager.Instance.GetUnitLevel(UnitTypes.SCALLYWAG));
			Assert.Equal(level + 1, (int)Saved(s)["upgrades"]["SCALLYWAG/LEVEL"]["level"]);
		}
	}

	// A running unit upgrade cancelled from the blacksmith's radial menu, once confirmed, gives half its
	// gold back and is dropped on the server.
	[Fact]
	public void CancelledUnitUpgradeIsDroppedOnTheServer()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Built(eBuildingType.BLACKSMITH, 20));
			int gold = GameManager.Instance.GetGoldAmount();
			Blacksmith();
			Tap("Units/SCALLYWAG/upgradeButton");
			s.Settle();
			Tap("Building_Window_Group/Window/CloseButton");
			Radial(eBuildingType.BLACKSMITH, "cancelButton");
			Tap("OkDialog/OkButton");
			s.Settle();
			Assert.False(UnitManager.Instance.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
			Assert.Equal(gold - 150, GameManager.Instance.GetGoldAmount());
			Assert.Empty((JArray)Saved(s)["ongoing_upgrades"]);
			Reopen(s);
			Assert.False(UnitManager.Instance.IsUpgrading(UnitTypes.SCALLYWAG, UpgradeType.Level));
		}
	}

	// The card's details from its slot in the battle deck (its face's upgrade button), and their upgrade
	// button (CardDetailsPanel → CardManager.UpgradeCard → /cardsystem/upgrade/).
	private static void UpgradeCard(GameSession s)
	{
		Tap("BattleMenuButton");
		Tap("Slots/Slot1/ContentRoot/0001/Card/UpgradeButton");
		Tap("CardDetailsWindow/_upgradeButton");
		s.Settle();
	}

	// The squad in the first deck slot.
	private static (string, JToken) InDeck(string card)
	{
		return ("/cardsystem/player_deck/" + Pid, new JArray(new JObject { ["card"] = card, ["slot"] = 0 }));
	}

	// A card upgrade spends its copies and gold, and is kept.
	[Fact]
	public void UpgradingACardSpendsItsCopiesAndGoldAndIsKept()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Cards("SQUAD1", 3), InDeck("SQUAD1"));
			int gold = GameManager.Instance.GetGoldAmount();
			// The deck closes by the back key; the card's details by their close button.
			Tap("BattleMenuButton");
			Taps.Back();
			Host.Step();
			Assert.Null(Taps.Find("SquadSelectionScreen"));
			UpgradeCard(s);
			Assert.Equal(2, CardManager.GetCardLevel(eCardName.SQUAD1));
			Assert.Equal(1, CardManager.GetPlayerCardAmount(eCardName.SQUAD1));
			Assert.Equal(gold - 200, GameManager.Instance.GetGoldAmount());
			Tap("CardDetailsWindow/closeButton");
			Assert.Null(Taps.Find("CardDetailsWindow"));

			Reopen(s);
			Assert.Equal(2, CardManager.GetCardLevel(eCardName.SQUAD1));
			Assert.Equal(1, CardManager.GetPlayerCardAmount(eCardName.SQUAD1));
			Assert.Equal(gold - 200, GameManager.Instance.GetGoldAmount());

			// The squad selection shows its info, the repair priced at this level and the next.
			Tap("BattleMenuButton");
			string cost = Language.Get("ATTRIBUTE_REPAIR_COST", "Text");
			EngineCollection.StepUntil(() => Object.FindObjectsOfType<DetailsInfo>().Any(i => i._infoName.text == cost));
			DetailsInfo repair = Object.FindObjectsOfType<DetailsInfo>().Single(i => i._infoName.text == cost);
			Assert.StartsWith("+", repair._infoBonus[0].text);
		}
	}

	// Without the copies the next level asks for, or without its gold, the card stays as it is.
	[Fact]
	public void CardUpgradeIsRefusedWithoutTheCopiesOrTheGold()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Cards("SQUAD1", 1), InDeck("SQUAD1"));
			UpgradeCard(s);
			Assert.Equal(1, CardManager.GetCardLevel(eCardName.SQUAD1));
			// The details close by the back key.
			Taps.Back();
			Host.Step();
			Assert.Null(Taps.Find("CardDetailsWindow"));

			Setup(s, Cards("SQUAD1", 2), Record(new JObject { ["gold"] = 150 }));
			UpgradeCard(s);
			Assert.Equal(1, CardManager.GetCardLevel(eCardName.SQUAD1));
			Assert.Equal(3, CardManager.GetPlayerCardAmount(eCardName.SQUAD1));
			Assert.Equal(150, GameManager.Instance.GetGoldAmount());
		}
	}
}
