using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using UnityEngine;

// Missions, rewards, chests, leagues, top lists and the seasonal event as the player reaches them by
// taps, against the server stand-in.
[Collection("Engine")]
public class ProgressJobTests
{
	// Runs frames until the player's data saved a moment later (as the game puts off a save) has gone out and been answered.
	private static void Flush(GameSession s)
	{
		System.Reflection.FieldInfo queued = typeof(GameManager).GetField("_queuedPlayerInfo", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		EngineCollection.StepUntil(() => queued.GetValue(GameManager.Instance) == null);
		s.Settle();
	}

	// The server stand-in's store of players.
	private static object Store(GameSession s)
	{
		return typeof(GameServer.Server).GetField("store", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s.Server);
	}

	// Changes a section of what the server keeps of a player ("Player": all of it, "Record": the
	// player's record), while it answers no call.
	private static void OnServer(GameSession s, string section, Action<JObject> change, string playerId = null)
	{
		object store = Store(s);
		lock (store)
			change((JObject)store.GetType().GetMethod(section, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(store, new object[] { playerId ?? GameManager.Instance.PlayerId }));
	}

	// What the server stand-in keeps of this player (a copy of its sections).
	private static JObject Saved(GameSession s)
	{
		Flush(s);
		JObject copy = null;
		OnServer(s, "Player", p => copy = (JObject)p.DeepClone());
		return copy;
	}

	// Runs frames until the path names an object, and taps it.
	private static void TapWhenShown(string path)
	{
		EngineCollection.StepUntil(() => Taps.Find(path) != null);
		Taps.Tap(path);
	}

	// Runs frames for about a second.
	private static void Wait()
	{
		for (int i = 0; i < 60; i++)
			Host.Step();
	}

	private static BaseQuest DailyMission()
	{
		EngineCollection.StepUntil(() => MissionManager.Instance.CurrentActiveTimedQuest != null);
		return MissionManager.Instance.CurrentActiveTimedQuest;
	}

	// Runs frames until the missions panel shows today's mission, and taps a button of its row.
	private static void TapDailyMission(string button)
	{
		EngineCollection.StepUntil(() => UnityEngine.Object.FindObjectsOfType<DailyMissionItem>().Any(r => r.questCategory == MissionManager.QuestCategory.TIMED && r.GetMission() != null));
		Taps.Tap("MissionsPanel/DailyMission/" + button);
	}

	[Fact]
	public void ADailyMissionDoneIsClaimedFromTheMansionsMarkerAndPaysOnce()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			DailyMission();
			// Today's mission, to collect rum, was played to 2 short of its goal (on the server, as by
			// another session); the distillery holds 40.
			OnServer(s, "Player", p =>
			{
				JObject mission = ((JObject)p["daily_missions"]).Values().Cast<JObject>().Single(m => (bool)m["visible"]);
				mission["type"] = "COLLECT_RUM";
				mission["progress"] = (int)mission["rarity"]["requirement"] - 2;
				((JObject)p["buildings"]).Values().Single(b => (string)b["building"] == "DISTILLERY")["item_amount"] = 40;
			});
			s.Restart();
			s.Settle();
			string id = DailyMission().ID;
			// The rum collected brings it to its goal; saved, it stays the day's mission.
			EngineCollection.StepUntil(() => UnityEngine.Object.FindObjectsOfType<CollectResource>().Any(c => c.OwnerBuilding.buildingType == eBuildingType.DISTILLERY));
			Taps.Tap(UnityEngine.Object.FindObjectsOfType<CollectResource>().First(c => c.OwnerBuilding.buildingType == eBuildingType.DISTILLERY).gameObject);
			Assert.True(DailyMission().Completed());
			Assert.Equal(DailyMission().Progress, (int)Saved(s)["daily_missions"][id]["progress"]);
			s.Restart();
			s.Settle();
			BaseQuest quest = DailyMission();
			Assert.Equal(id, quest.ID);
			int skulls = GameManager.Instance.Skulls;
			int xp = GameManager.Instance.XP;

			// The mansion's marker tells of it and opens the missions.
			TapWhenShown("IndicatorPanel/MissionIndicator");
			Assert.Equal(PanelContainer.ContainerID.MISSIONS_PANEL, GUIManager.Instance.CurrentInGamePanelID);
			TapDailyMission("_claim");
			Assert.Equal(skulls + quest.Rarity._reward, GameManager.Instance.Skulls);
			Assert.Equal(xp + quest.Rarity._xpReward, GameManager.Instance.XP);
			// Nothing more to claim today: the row tells when the next mission comes, the marker goes.
			UIWidget empty = Taps.Find("DailyMission/_emptyContainer").GetComponent<UIWidget>();
			EngineCollection.StepUntil(() => empty.alpha == 1f && Taps.Find("IndicatorPanel/MissionIndicator") == null);
			Assert.Equal(1f, empty.alpha);
			Assert.Null(Taps.Find("IndicatorPanel/MissionIndicator"));
			Assert.Contains(Saved(s)["daily_missions"].Values(), m => (string)m["type"] == quest.QuestType.ToString() && (bool)m["collected"]);

			s.Restart();
			s.Settle();
			EngineCollection.StepUntil(() => MissionManager.Instance.CurrentTimedQuestsLoaded);
			Assert.Null(MissionManager.Instance.CurrentActiveTimedQuest);
			Assert.Equal(skulls + quest.Rarity._reward, GameManager.Instance.Skulls);
			Assert.Equal(xp + quest.Rarity._xpReward, GameManager.Instance.XP);
		}
	}

	// Runs frames until the missions panel shows a row of the mission.
	private static DailyMissionItem MissionRow(MissionManager.QuestTypes type)
	{
		Func<DailyMissionItem> row = () => UnityEngine.Object.FindObjectsOfType<DailyMissionItem>().FirstOrDefault(r => r.GetMission() != null && r.GetMission().QuestType == type);
		EngineCollection.StepUntil(() => row() != null);
		return row();
	}

	// The squad card in the battle deck (on the server, as a chest and the deck leave it); the gold
	// and rum spent on another device, to make room for the loot.
	private static void EmptyStoragesWithASquadInTheDeck(GameSession s, Action<JObject> change)
	{
		OnServer(s, "Player", p =>
		{
			foreach (JToken b in ((JObject)p["buildings"]).Values())
				b["goldamount"] = b["rumamount"] = 0;
			p["record"]["gold"] = p["record"]["rum"] = 0;
			p["cards"] = new JObject { ["SQUAD1"] = new JObject { ["card"] = "SQUAD1", ["level"] = 1, ["amount"] = 1, ["damage"] = new JArray() } };
			p["deck"] = new JArray(new JObject { ["card"] = "SQUAD1", ["slot"] = 0 });
			change(p);
		});
		s.Restart();
		s.Settle();
	}

	// The first camp from the battle menu's map; the squad lands and wins it.
	private static void WinFirstCamp(GameSession s)
	{
		TapWhenShown("Stronghold_Layer/BattleMenuButton");
		EngineCollection.StepUntil(() => SelectionSlots.instance != null && SelectionSlots.instance.slots.Any(slot => slot.cardName != eCardName.NONE));
		Taps.Tap("goButtons/Go");
		s.Settle();
		Taps.Tap("Missions/MissionUnit[1]");
		Taps.Tap("CampaignMissionSelection/Missions/CAMPAIGN1_MISSION1");
		Taps.Tap("CampaignMissionSelection/AttackButton");
		EngineCollection.StepUntil(() => RaidManager.Instance.startRaidTimer && Taps.Find("BattleControl/unitGrid/BattleCard") != null);
		Taps.Tap("BattleControl/unitGrid/BattleCard");
		Taps.Touch(SpawnZone.instance.gameObject);
		EngineCollection.StepUntil(() => { Host.Advance(0.1f); return PanelConquered.Instance != null; });
	}

	[Fact]
	public void AGeneralMissionCountsTheStarsOfACampWonAndIsClaimedFromTheMissions()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			EmptyStoragesWithASquadInTheDeck(s, p => { });
			int gold = GameManager.Instance.GetGoldAmount();
			int rum = GameManager.Instance.GetRumAmount();

			WinFirstCamp(s);
			Assert.Equal(3, RaidManager.Instance.GetStarAmount());
			// Its loot, the chests' gold with it, is in the storages, also after a restart.
			int lootGold = RaidManager.Instance.GetCollectedGold() + RaidManager.Instance.GetGoldFromChests();
			int lootRum = RaidManager.Instance.GetCollectedRum();
			Assert.True(lootGold > 0 && lootRum > 0);
			Assert.Equal(gold + lootGold, GameManager.Instance.GetGoldAmount());
			Assert.Equal(rum + lootRum, GameManager.Instance.GetRumAmount());

			s.Restart();
			BaseJobTests.Spawned(s);
			Assert.Equal(gold + lootGold, GameManager.Instance.GetGoldAmount());
			Assert.Equal(rum + lootRum, GameManager.Instance.GetRumAmount());
			int skulls = GameManager.Instance.Skulls;
			TapWhenShown("HUD/MissionsButton");
			DailyMissionItem row = MissionRow(MissionManager.QuestTypes.RAID_PVE);
			BaseQuest mission = row.GetMission();
			Assert.Equal(3, mission.Progress);
			Taps.Tap(row._claim);
			Assert.Equal(skulls + mission.Rarity._reward, GameManager.Instance.Skulls);
			Assert.Contains(Saved(s)["daily_missions"].Values(), m => (string)m["type"] == "RAID_PVE" && (bool)m["collected"]);
		}
	}

	[Fact]
	public void LevelReachedShowsTheLevelUpWindowWhoseCloseButtonPaysTheRewardsAndTheServerKeepsThem()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			// A point short of the second level, the distillery's upgrade is finished at once.
			OnServer(s, "Record", r => { r["xp"] = 99; r["xplevel"] = 1; });
			s.Restart();
			BaseJobTests.Spawned(s);
			Building distillery = Building.GetBuilding(eBuildingType.DISTILLERY);
			Taps.Touch(distillery.gameObject);
			TapWhenShown("RadialMenu/upgradeButton");
			EngineCollection.StepUntil(() => BuildingInfoPanel.instance != null && BuildingInfoPanel.instance.ParentBuilding != null);
			Taps.Tap("UpgradePanel/content/Upgrade/Button");
			Taps.Tap("UpgradePanel/content/Upgrade/Button");
			EngineCollection.StepUntil(() => distillery.Upgrading && GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE);
			for (int i = 0; i < 20 && Taps.Find("RadialMenu/finishButton") == null; i++)
			{
				Taps.Touch(distillery.gameObject);
				Wait();
			}
			Taps.Tap("RadialMenu/finishButton");
			Assert.Equal(2, GameManager.Instance.XPLevel);
			LevelUpWindow window = UnityEngine.Object.FindObjectOfType<LevelUpWindow>();
			Assert.Equal(new[] { "400", "400", "5" }, new[] { window.m_GoldLabel.text, window.m_RumLabel.text, window.m_SkullLabel.text });
			int gold = GameManager.Instance.GetGoldAmount();
			int rum = GameManager.Instance.GetRumAmount();
			int skulls = GameManager.Instance.Skulls;

			// Its close button pays them.
			TapWhenShown("Level_Up/CloseButton");
			EngineCollection.StepUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE);
			Assert.Equal(new[] { gold + 400, rum + 400, skulls + 5 }, new[] { GameManager.Instance.GetGoldAmount(), GameManager.Instance.GetRumAmount(), GameManager.Instance.Skulls });
			Assert.Equal(skulls + 5, (int)Saved(s)["record"]["skulls"]);
			s.Restart();
			BaseJobTests.Spawned(s);
			Assert.Equal(2, GameManager.Instance.XPLevel);
			Assert.Equal(new[] { gold + 400, rum + 400, skulls + 5 }, new[] { GameManager.Instance.GetGoldAmount(), GameManager.Instance.GetRumAmount(), GameManager.Instance.Skulls });
		}
	}

	// A level reached in a raid pays its rewards there; the window shown at home only tells of them.
	[Fact]
	public void LevelReachedInARaidIsPaidOnceAndTheWindowShownAtHomePaysNoMore()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			EmptyStoragesWithASquadInTheDeck(s, p => { p["record"]["xp"] = 99; p["record"]["xplevel"] = 1; });
			int skulls = GameManager.Instance.Skulls;
			WinFirstCamp(s);
			Assert.Equal(2, GameManager.Instance.XPLevel);
			Assert.Equal(skulls + 5, GameManager.Instance.Skulls);

			// The result panel's button, or its reward section's, takes the player home.
			Func<GameObject> homeButton = () => Taps.Find("Panel - Conquered/button") ?? Taps.Find("RewardButton");
			EngineCollection.StepUntil(() => homeButton() != null);
			Taps.Tap(homeButton());
			TapWhenShown("Level_Up/CloseButton");
			EngineCollection.StepUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE);
			Assert.Equal(skulls + 5, GameManager.Instance.Skulls);
			Assert.Equal(skulls + 5, (int)Saved(s)["record"]["skulls"]);
		}
	}

	// Opens the missions from the HUD and asks to swap today's mission for skulls.
	private static void SwapDailyMission()
	{
		TapWhenShown("HUD/MissionsButton");
		TapDailyMission("_skipWithSkulls");
		TapWhenShown("UseSkullsDialog/ApplyButton");
	}

	[Fact]
	public void SwappingTheDailyMissionCostsSkullsAndIsRefusedWithoutThem()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			BaseQuest quest = DailyMission();
			int price = MissionManager.Instance.SWAP_SKULL_COST;
			Assert.Equal(10, price);
			OnServer(s, "Record", r => r["skulls"] = price - 1);
			s.Restart();
			s.Settle();

			// Short of skulls: the skull shop's offer opens and the mission stays.
			SwapDailyMission();
			EngineCollection.StepUntil(() => Taps.Find("BuySkullsDialog") != null);
			Assert.NotNull(Taps.Find("BuySkullsDialog"));
			Assert.Equal(quest.QuestType, DailyMission().QuestType);
			Assert.Equal(price - 1, GameManager.Instance.Skulls);

			OnServer(s, "Record", r => r["skulls"] = 50);
			s.Restart();
			s.Settle();
			SwapDailyMission();
			BaseQuest next = DailyMission();
			Assert.NotEqual(quest.QuestType, next.QuestType);
			Assert.Equal(50 - price, GameManager.Instance.Skulls);

			Flush(s);
			s.Restart();
			s.Settle();
			Assert.Equal(next.QuestType, DailyMission().QuestType);
			Assert.Equal(50 - price, GameManager.Instance.Skulls);
		}
	}

	// Gives the player a tavern on the server, as the tutorial builds one, and starts again.
	private static void WithTavern(GameSession s, int draws = 1)
	{
		OnServer(s, "Player", p =>
		{
			JObject tavern = (JObject)((JObject)p["buildings"]).Values().First().DeepClone();
			tavern["_id"] = "5f00000000000000000000aa";
			tavern["type"] = (int)eBuildingType.TAVERN;
			tavern["building"] = "TAVERN";
			tavern["position"] = new JObject { ["x"] = 10.5, ["y"] = 1, ["z"] = 10.5 };
			p["buildings"]["5f00000000000000000000aa"] = tavern;
			p["record"]["draws"] = draws;
			p["record"]["last_draw_day"] = DateTime.UtcNow.Date.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
		});
		s.Restart();
		s.Settle();
	}

	// Touches the tavern once it stands, again while its menu has not opened (the town may still be
	// settling), as a player does.
	private static void TouchTavern()
	{
		EngineCollection.StepUntil(() => Building.GetBuilding(eBuildingType.TAVERN) != null);
		for (int i = 0; i < 20 && Taps.Find("RadialMenu/barIcon") == null; i++)
		{
			Taps.Touch(Building.GetBuilding(eBuildingType.TAVERN).gameObject);
			Wait();
		}
	}

	// Taps the tavern and its card game icon; answers the face-down cards once dealt.
	private static GameObject[] OpenCardGame(GameSession s)
	{
		TouchTavern();
		Taps.Tap("RadialMenu/barIcon");
		s.Settle();
		return Taps.FindAll("JalrotiaDailyRewardScreen/gridObj/cardBack").ToArray();
	}

	// The face a turned card shows: a card or a currency.
	private static Component Face(GameObject card)
	{
		return (Component)card.GetComponentInChildren<CardUIBase>() ?? card.GetComponentInChildren<CurrencyCard>();
	}

	[Fact]
	public void DailyCardGameTurnsOneCardADrawAndTheDrawIsSpent()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			WithTavern(s);
			GameObject[] cards = OpenCardGame(s);
			Assert.Equal(8, cards.Length);
			Assert.StartsWith("1 ", Taps.Find("JalrotiaDailyRewardScreen/infoTxt").GetComponent<UILabel>().text);

			Taps.Tap(cards[0]);
			EngineCollection.StepUntil(() => Face(cards[0]) != null);
			Assert.NotNull(Face(cards[0]));
			Assert.NotNull(Taps.Find("JalrotiaDailyRewardScreen/timeInfoTxt"));
			// No draw left: another card stays face down.
			Taps.Tap(cards[1]);
			Wait();
			Assert.Null(Face(cards[1]));
			Assert.Equal(0, (int)Saved(s)["record"]["draws"]);

			// The draw is spent for today: the icon opens nothing after a restart.
			s.Restart();
			s.Settle();
			Assert.False(GameManager.Instance.HasDraws());
			TouchTavern();
			TapWhenShown("RadialMenu/barIcon");
			Wait();
			Assert.Null(Taps.Find("JalrotiaDailyRewardScreen"));
		}
	}

	[Fact]
	public void CardsTurnedInTheCardGameAreKeptByTheServer()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			WithTavern(s, draws: 40);
			// Most draws pay gold, rum or skulls: the day's cards are turned, the game opened again
			// after a restart, until a card shows.
			int turned = 0;
			while (turned == 0 && GameManager.Instance.HasDraws())
			{
				GameObject[] cards = OpenCardGame(s);
				foreach (GameObject card in cards)
				{
					Taps.Tap(card);
					EngineCollection.StepUntil(() => Face(card) != null);
				}
				turned = cards.Count(c => c.GetComponentInChildren<CardUIBase>() != null);
				s.Restart();
				s.Settle();
			}
			Assert.NotEqual(0, turned);
			Assert.Equal(turned, Enum.GetValues(typeof(eCardName)).Cast<eCardName>().Sum(c => CardManager.GetCurrentCardAmount(c)));
			Assert.Equal(turned, Saved(s)["cards"].Values().Sum(c => (int)c["amount"]));
		}
	}

	[Fact]
	public void CardStoreOpensFromTheHudAndBuysNothingWhileBillingIsUnpaid()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			TapWhenShown("HUD/cardStoreButton");
			Assert.Equal(PanelContainer.ContainerID.CARD_STORE, GUIManager.Instance.CurrentInGamePanelID);
			CardStorePanel store = UnityEngine.Object.FindObjectOfType<CardStorePanel>();
			Host.Step();
			// The pack on offer is the store's product bringing a chest.
			Assert.True(store.buyButton.activeSelf);
			Assert.Equal("HUD_Icon_Blueprint_H" + CardStorePanel.packNumber, store.packSprite.spriteName);
			int skulls = GameManager.Instance.Skulls;

			Taps.Tap(store.buyButton);
			s.Settle();
			Wait();
			Assert.Null(Taps.Find("ChestOpeningPanel"));
			Assert.Equal(skulls, GameManager.Instance.Skulls);
			Assert.Equal(0, CardManager.GetCurrentCardAmount(eCardName.SQUAD1));
			Assert.Null(Saved(s)["cards"]?["SQUAD1"]);
		}
	}

	// Other players of the server, each with the notoriety given (made as a device makes its player).
	private static string[] Rivals(GameSession s, params int[] notoriety)
	{
		string[] ids = new string[notoriety.Length];
		using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
		{
			for (int i = 0; i < notoriety.Length; i++)
			{
				System.Net.Http.FormUrlEncodedContent form = new System.Net.Http.FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("data", "{\"version\":\"1\"}") });
				string reply = http.PostAsync(s.Server.Url + "/players", form).Result.Content.ReadAsStringAsync().Result;
				ids[i] = (string)JObject.Parse(reply)["playerid"];
				int value = notoriety[i];
				OnServer(s, "Record", r => { r["notoriety"] = value; r["name"] = "Rival" + value; r["faction"] = "HUMANS"; }, ids[i]);
			}
		}
		return ids;
	}

	// Opens the top lists from the HUD and taps one of its lists.
	private static TopLists TopList(GameSession s, string button)
	{
		TapWhenShown("HUD/topList");
		TapWhenShown("Toplists/" + button);
		s.Settle();
		return UnityEngine.Object.FindObjectOfType<TopLists>();
	}

	private static TopListItem[] ListRows(TopLists lists)
	{
		return lists.grid.GetComponentsInChildren<TopListItem>();
	}

	[Fact]
	public void IndividualTopListRanksTheServersPlayersByNotoriety()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			Rivals(s, 300, 100);
			OnServer(s, "Record", r => r["notoriety"] = 200);
			TopLists lists = TopList(s, "individualButton");
			TopListItem[] rows = ListRows(lists);
			Assert.Equal(new[] { "Rival300", GameManager.Instance.PlayerName == "" ? "CHAT_EMPTY_STRING" : GameManager.Instance.PlayerName, "Rival100" }, rows.Select(r => r.ClanNameLabel.text).ToArray());
			Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r.ClanPositionLabel.text).ToArray());
			Assert.True(rows[1].BGMe.activeSelf);
			Assert.False(rows[0].BGMe.activeSelf);

			// A row's "more" shows that player's profile.
			Taps.Tap(rows[0].MoreButton);
			Assert.Equal(PanelContainer.ContainerID.PLAYERPROFILE, GUIManager.Instance.CurrentInGamePanelID);
		}
	}

	[Fact]
	public void GroupRaceListSumsEachFactionsNotoriety()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			string[] rivals = Rivals(s, 300, 100);
			OnServer(s, "Record", r => r["faction"] = "ALIENS", rivals[1]);
			OnServer(s, "Record", r => r["notoriety"] = 200);
			TopLists lists = TopList(s, "groupButton");
			Assert.True(lists.worldMapUI.gameObject.activeSelf);
			Assert.Equal("500", lists.worldMapUI.humansLabel.text);
			Assert.Equal("100", lists.worldMapUI.aliensLabel.text);
		}
	}

	[Fact]
	public void BrowsingTheTopListPagesThroughTheRanksBelowAndAboveThePlayer()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			// 104 players above the player (rank 105) and 6 below: the list shows the top 100 and ranks 103 to 107.
			Rivals(s, Enumerable.Range(0, 110).Select(i => i < 104 ? 1000 + i : i - 104).ToArray());
			OnServer(s, "Record", r => r["notoriety"] = 500);
			TopLists lists = TopList(s, "individualButton");
			Assert.Equal(Enumerable.Range(1, 100).Concat(Enumerable.Range(103, 5)).Select(r => r.ToString()), ListRows(lists).Select(r => r.ClanPositionLabel.text));
			Assert.Equal(2, Taps.FindAll("Toplists/grid/Toplist_UpArrow").Count + Taps.FindAll("Toplists/grid/Toplist_DownArrow").Count);

			Taps.Tap("Toplists/grid/Toplist_DownArrow");
			s.Settle();
			Assert.Equal(Enumerable.Range(1, 100).Concat(Enumerable.Range(108, 4)).Select(r => r.ToString()), ListRows(lists).Select(r => r.ClanPositionLabel.text));
			Assert.Equal("Rival0", ListRows(lists).Last().ClanNameLabel.text);

			Taps.Tap("Toplists/grid/Toplist_UpArrow");
			s.Settle();
			Assert.Equal(Enumerable.Range(1, 107).Select(r => r.ToString()), ListRows(lists).Select(r => r.ClanPositionLabel.text));
			Assert.True(ListRows(lists)[104].BGMe.activeSelf);
		}
	}

	// Taps the league's marker over the mermaid; answers the league window once its lists came.
	private static ShowLeaguePanel OpenLeague(GameSession s)
	{
		TapWhenShown("IndicatorPanel/BrawlIndicator");
		s.Settle();
		return UnityEngine.Object.FindObjectOfType<ShowLeaguePanel>();
	}

	// The rows a league list shows: name, rank and points.
	private static string[] Rows(Component list)
	{
		return list.GetComponentsInChildren<LeaguePlayerDisplay>().Where(r => r.gameObject.activeInHierarchy)
			.Select(r => r._playerName.text + " " + r._rankNumber.text + " " + r._brawlPoints.text).ToArray();
	}

	// Puts another player into a league group with points, in the league week given.
	private static void InLeague(GameSession s, string playerId, int level, int points, string week)
	{
		OnServer(s, "Record", r => { r["brawl_lvl"] = level; r["brawl_nr"] = 0; r["brawl_pts"] = points; r["brawl_week"] = week; }, playerId);
	}

	[Fact]
	public void LeagueWindowOpensFromTheMermaidWithThePlayersGroupAndEachDivisionsList()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			string week = (string)Saved(s)["record"]["brawl_week"];
			string[] rivals = Rivals(s, 1, 2);
			InLeague(s, rivals[0], 0, 40, week);
			InLeague(s, rivals[1], 1, 70, week);

			ShowLeaguePanel league = OpenLeague(s);
			Assert.Equal(PanelContainer.ContainerID.LEAGUE_MENU, GUIManager.Instance.CurrentInGamePanelID);
			Assert.Equal(new[] { "Rival1 1 40", GameManager.Instance.PlayerName + " 2 0" }, Rows(league.myGroup));
			LeaguePlayerDisplay[] group = league.myGroup.GetComponentsInChildren<LeaguePlayerDisplay>();
			// The rival may be fought, the player's own row stands out.
			Assert.True(group[0]._fightPlayer.gameObject.activeSelf);
			Assert.False(group[1]._fightPlayer.gameObject.activeSelf);
			Assert.Equal("lists_bg_stripe_me", group[1]._background.spriteName);
			// The places' skulls: the first place's heads the list, the last row pays every place after.
			Taps.Tap("MyGroup/rewardsButton");
			LeagueSkullRewardsDialog.Container[] places = UnityEngine.Object.FindObjectOfType<LeagueSkullRewardsDialog>().containers;
			Assert.Equal("1 +50", places[0].rank.text + " " + places[0].skulls.text);
			Assert.True(places[places.Length - 1].gameObject.activeSelf);
			Assert.Equal("+10", places[places.Length - 1].skulls.text);
			Taps.Tap("LeagueRewardsDialog/CloseButton");

			Taps.Tap("LeagueMenu/DivisionsButton");
			s.Settle();
			Assert.True(league.topList._division1Button._activeButton.activeSelf);
			Assert.Equal(new[] { "Rival1 1 40", GameManager.Instance.PlayerName + " 2 0" }, Rows(league.topList));
			Taps.Tap("TopList/Tier2Button");
			s.Settle();
			Assert.True(league.topList._division2Button._activeButton.activeSelf);
			Assert.False(league.topList._division1Button._activeButton.activeSelf);
			Assert.Equal(new[] { "Rival2 1 70" }, Rows(league.topList));
			Taps.Tap("LeagueMenu/CloseButton");
			EngineCollection.StepUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE);
			Assert.Equal(PanelContainer.ContainerID.NONE, GUIManager.Instance.CurrentInGamePanelID);
		}
	}

	[Fact]
	public void LeagueWeeksEndShowsTheWinnersRankAndPaysItsSkullsOnce()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			string rival = Rivals(s, 1)[0];
			// Last week the player won the group, ahead of the rival.
			OnServer(s, "Record", r => { r["brawl_pts"] = 30; r["brawl_week"] = "2000-01-03T00:00:00.000Z"; });
			InLeague(s, rival, 0, 10, "2000-01-03T00:00:00.000Z");
			s.Restart();
			s.Settle();
			int skulls = GameManager.Instance.Skulls;

			ShowLeaguePanel league = OpenLeague(s);
			Assert.True(league.endResult.gameObject.activeSelf);
			// The result page shows the place counting from 1: the winner's is 1.
			Assert.Equal(0, GameManager.Instance.LeaguePreviousPosition);
			Assert.Equal("+50", league.endResult.rewardAmount.text);
			Assert.Equal("BRAWL_RESULTS_PROMOTE", league.endResult.message.text);
			Taps.Tap("endResult/CollectButton");
			s.Settle();
			Assert.Equal(skulls + 50, GameManager.Instance.Skulls);
			Assert.True(league.myGroup.gameObject.activeSelf);
			Assert.Null(Taps.Find("IndicatorPanel/BrawlIndicator"));

			s.Restart();
			s.Settle();
			Assert.Equal(skulls + 50, GameManager.Instance.Skulls);
			Assert.True(OpenLeague(s).myGroup.gameObject.activeSelf);
		}
	}

	[Fact]
	public void ChestOfTheMansionsNewLevelShowsItsCardsOneByOneAndTheServerKeepsThem()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			DailyMission();
			// The mansion's upgrade ended while the player was away; today's mission is to raise it to
			// level 2.
			OnServer(s, "Player", p =>
			{
				JObject mansion = ((JObject)p["buildings"]).PropertyValues().Cast<JObject>().First(b => (int)b["type"] == (int)eBuildingType.MANSION);
				mansion["upgrading"] = true;
				mansion["construction_started"] = "1.1.2020 0.00.00";
				JObject mission = ((JObject)p["daily_missions"]).Values().Cast<JObject>().Single(m => (bool)m["visible"]);
				mission.Merge(new JObject { ["type"] = "UPGRADE_BUILDING", ["building"] = "MANSION", ["rarity"] = new JObject { ["requirement"] = 2 } });
			});
			s.Restart();
			EngineCollection.StepUntil(() => Taps.Find("ChestOpeningPanel") != null);
			int xp = GameManager.Instance.XP;

			// Its two cards, the rarer first; the last tap closes the chest.
			RewardPanel chest = UnityEngine.Object.FindObjectOfType<RewardPanel>();
			EngineCollection.StepUntil(() => chest._cards.Any(c => c.gameObject.activeSelf));
			Taps.Tap("ChestOpeningPanel/_button");
			EngineCollection.StepUntil(() => chest._button.enabled);
			Taps.Tap("ChestOpeningPanel/_button");
			EngineCollection.StepUntil(() => Taps.Find("ChestOpeningPanel") == null);
			Assert.Equal(2, CardManager.GetCurrentCardAmount(eCardName.SQUAD1));
			Assert.Equal(1, CardManager.GetCurrentCardAmount(eCardName.SQUAD2));
			// The upgrade's experience comes once the chest is closed; the missions show today's done.
			Assert.True(GameManager.Instance.XP > xp);
			TapWhenShown("HUD/MissionsButton");
			Assert.True(MissionRow(MissionManager.QuestTypes.UPGRADE_BUILDING).GetMission().Completed());

			s.Restart();
			s.Settle();
			Assert.Equal(2, BuildingManager.Instance.GetBuildingLevel(eBuildingType.MANSION));
			Assert.Equal(2, CardManager.GetCurrentCardAmount(eCardName.SQUAD1));
			Assert.Equal(1, CardManager.GetCurrentCardAmount(eCardName.SQUAD2));
			Assert.Null(Taps.Find("ChestOpeningPanel"));
		}
	}

	// Runs frames until the animal is awake and in sight (not behind a building), and touches it.
	private static void TouchWhenInSight(TappableAnimal animal)
	{
		Collider body = animal.GetComponent<Collider>();
		EngineCollection.StepUntil(() =>
		{
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(body.bounds.center));
			return body.enabled && Physics.Raycast(ray, out hit) && hit.collider == body;
		});
		Taps.Touch(animal.gameObject);
	}

	[Fact]
	public void PoppingTheRatCountsForMissionsPaysItsPearlsAndSendsItAway()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			// No event runs: the event's animal is not about.
			Assert.Null(UnityEngine.Object.FindObjectOfType<EventAI>());
			RatAI rat = UnityEngine.Object.FindObjectOfType<RatAI>();
			int popped = MissionManager.Instance.GetStat(MissionManager.StatsTypes.RATS_POPPED);
			int pearls = GameManager.Instance.SpecialCurrency;

			TouchWhenInSight(rat);
			Assert.Equal(popped + 1, MissionManager.Instance.GetStat(MissionManager.StatsTypes.RATS_POPPED));
			Assert.False(rat.GetComponent<Collider>().enabled);
			// The server's PEARL_REWARD_RAT, 1, kept on the server.
			Assert.Equal(pearls + 1, GameManager.Instance.SpecialCurrency);
			Assert.Equal(pearls + 1, (int)Saved(s)["record"]["special_event_valentine"]);
		}
	}

	// The server's shipped game parameters take these values, as a new release of them would.
	private static void ServerParameters(GameSession s, JObject values)
	{
		JObject parameters = (JObject)typeof(GameServer.Server).GetField("parameters", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s.Server);
		lock (parameters)
			((JObject)parameters["game_parameters"]).Merge(values);
	}

	[Fact]
	public void CatchingTheEventsAnimalPaysTheEventCurrencyAndTheServerKeepsIt()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			ServerParameters(s, new JObject
			{
				["SPECIAL_EVENT_RUNNING_ALTERNATE"] = true,
				["SPECIAL_EVENT_TYPE_ALTERNATE"] = "EASTER",
				["SPECIAL_EVENT_NEXT_START_DATE_ALTERNATE"] = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
				["SPECIAL_EVENT_NEXT_END_DATE_ALTERNATE"] = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
				["BUNNY_REWARD_CATCH"] = 5,
				["BUNNY_MIN_RESPAWN_TIME"] = 5,
				["BUNNY_MAX_RESPAWN_TIME"] = 6,
			});
			s.Restart();
			s.Settle();
			EventAI animal = UnityEngine.Object.FindObjectOfType<EventAI>();
			int currency = GameManager.Instance.SpecialCurrency;

			TouchWhenInSight(animal);
			Assert.Equal(currency + 5, GameManager.Instance.SpecialCurrency);
			Assert.False(animal.GetComponent<Collider>().enabled);

			Assert.Equal(currency + 5, (int)Saved(s)["record"]["special_event_valentine"]);
			s.Restart();
			s.Settle();
			Assert.Equal(currency + 5, GameManager.Instance.SpecialCurrency);
		}
	}
}
