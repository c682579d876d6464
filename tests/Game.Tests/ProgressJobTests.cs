using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using UnityEngine;

// Missions, rewards, chests, leagues and top lists as the player runs them, against the server stand-in.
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

	// What the server stand-in keeps of this player (a copy of its sections).
	private static JObject Saved(GameSession s)
	{
		Flush(s);
		object store = typeof(GameServer.Server).GetField("store", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s.Server);
		lock (store)
			return (JObject)((JObject)store.GetType().GetMethod("Player", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(store, new object[] { GameManager.Instance.PlayerId })).DeepClone();
	}

	// A mission row as the missions panel's prefab carries it, with the widgets it reads.
	private static DailyMissionItem MissionRow()
	{
		// The player's missions come once his buildings stand.
		EngineCollection.StepUntil(() => MissionManager.Instance.CurrentActiveTimedQuest != null);
		GameObject go = new GameObject("DailyMissionItem");
		DailyMissionItem item = go.AddComponent<DailyMissionItem>();
		item.questCategory = MissionManager.QuestCategory.TIMED;
		item.m_barImage = new GameObject("bar").AddComponent<UISprite>();
		item.m_barBackgroundImage = new GameObject("barbg").AddComponent<UISprite>();
		item._skullReward = new GameObject("skulls").AddComponent<UIWidget>();
		item._xpReward = new GameObject("xp").AddComponent<UIWidget>();
		item._claim = new GameObject("claim");
		item._progressLabel = new GameObject("progress").AddComponent<UILabel>();
		item._emptyContainer = new GameObject("empty").AddComponent<UIWidget>();
		item._missionContainer = new GameObject("mission").AddComponent<UIWidget>();
		EngineCollection.StepUntil(() => item.GetMission() != null);
		return item;
	}

	// Reaches the row's mission's goal through the stat the game counts for it.
	private static void Reach(BaseQuest quest)
	{
		if (quest.QuestType == MissionManager.QuestTypes.TRAIN_UNITS)
			MissionManager.Instance.UnitCreated(UnitTypes.SCALLYWAG, (int)quest.Rarity._requirement);
		else
			MissionManager.Instance.IncStat(quest.QuestType == MissionManager.QuestTypes.COLLECT_GOLD ? MissionManager.StatsTypes.GOLD_COLLECTED : MissionManager.StatsTypes.RUM_COLLECTED, (int)quest.Rarity._requirement);
	}

	[Fact]
	public void DailyMissionIsClaimedOnceItsStatIsReachedAndPaysOnce()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			DailyMissionItem row = MissionRow();
			BaseQuest quest = row.GetMission();
			Assert.False(quest.Completed());
			Reach(quest);
			Assert.True(quest.Completed());
			int skulls = GameManager.Instance.Skulls;
			int xp = GameManager.Instance.XP;

			row.ClaimMissionClicked();
			Assert.Equal(skulls + quest.Rarity._reward, GameManager.Instance.Skulls);
			Assert.Equal(xp + quest.Rarity._xpReward, GameManager.Instance.XP);
			// The row then shows that today's mission is done: nothing more to claim.
			EngineCollection.StepUntil(() => row.GetMission() == null);
			row.ClaimMissionClicked();
			Assert.Equal(skulls + quest.Rarity._reward, GameManager.Instance.Skulls);
			Assert.Equal(1f, row._emptyContainer.alpha);
			Assert.Contains(Saved(s)["daily_missions"].Values(), m => (string)m["type"] == quest.QuestType.ToString() && (bool)m["collected"]);

			// Collected today stays collected: no new mission until tomorrow, the reward is kept.
			Flush(s);
			s.Restart();
			s.Settle();
			EngineCollection.StepUntil(() => MissionManager.Instance.CurrentTimedQuestsLoaded);
			Assert.Null(MissionManager.Instance.CurrentActiveTimedQuest);
			Assert.Equal(skulls + quest.Rarity._reward, GameManager.Instance.Skulls);
			Assert.Equal(xp + quest.Rarity._xpReward, GameManager.Instance.XP);
		}
	}

	[Fact]
	public void SwappingTheDailyMissionCostsSkullsAndIsRefusedWithoutThem()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			DailyMissionItem row = MissionRow();
			BaseQuest quest = row.GetMission();
			int price = MissionManager.Instance.SWAP_SKULL_COST;
			Assert.Equal(10, price);

			// Not enough skulls: the shop's offer opens and the mission stays.
			int skulls = GameManager.Instance.Skulls;
			GameManager.Instance.Skulls = price - 1;
			row.SkipDailyMissionWithSkullsClicked();
			UnityEngine.Object.FindObjectOfType<UseSkullsDialog>().ApplyClicked();
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<BuySkullsDialog>());
			Assert.Same(quest, MissionManager.Instance.CurrentActiveTimedQuest);
			Assert.Equal(price - 1, GameManager.Instance.Skulls);

			GameManager.Instance.Skulls = skulls;
			row.SkipDailyMissionWithSkullsClicked();
			UnityEngine.Object.FindObjectsOfType<UseSkullsDialog>().First(d => !d.WasApplyClicked).ApplyClicked();
			BaseQuest next = MissionManager.Instance.CurrentActiveTimedQuest;
			Assert.NotEqual(quest.QuestType, next.QuestType);
			Assert.True(quest.Skipped);
			Assert.Equal(skulls - price, GameManager.Instance.Skulls);
			EngineCollection.StepUntil(() => row.GetMission() == next);

			Flush(s);
			s.Restart();
			s.Settle();
			EngineCollection.StepUntil(() => MissionManager.Instance.CurrentTimedQuestsLoaded);
			Assert.Equal(next.QuestType, MissionManager.Instance.CurrentActiveTimedQuest.QuestType);
			Assert.Equal(skulls - price, GameManager.Instance.Skulls);
		}
	}

	[Fact]
	public void MansionsMissionMarkerOpensTheMissionsPanel()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			EngineCollection.StepUntil(() => Building.GetBuilding(eBuildingType.MANSION) != null);
			GameObject marker = new GameObject("MissionIndicator");
			marker.AddComponent<MissionIndicator>().Building = Building.GetBuilding(eBuildingType.MANSION);
			Assert.NotNull(marker.GetComponent<MissionIndicator>().Building);
			UICamera.Notify(marker, "OnClick", null);
			Assert.Equal(PanelContainer.ContainerID.MISSIONS_PANEL, GUIManager.Instance.CurrentInGamePanelID);
		}
	}

	// The daily reward screen as its prefab holds it: card backs that flash when tapped, the card and currency faces.
	private static void DailyRewardScreenPrefab()
	{
		Host.RegisterPrefab("GUI/Panels/JalrotiaDailyRewardScreen", go =>
		{
			go.AddComponent<UIPanel>();
			JalrotiaDailyRewardScreen screen = go.AddComponent<JalrotiaDailyRewardScreen>();
			screen.gridObj = Child(go, "grid").AddComponent<UIGrid>();
			screen.cardBack = Child(go, "cardBack");
			screen.cardBack.AddComponent<BoxCollider>();
			screen.cardBack.AddComponent<FlashHighlight>();
			screen.cardBack.AddComponent<CardBack>();
			screen.cardBase = Child(go, "cardBase");
			screen.cardBase.AddComponent<CardUIBase>();
			screen.currencyCard = Child(go, "currencyCard");
			screen.currencyCard.AddComponent<CurrencyCard>();
			screen.infoTxt = Child(go, "info").AddComponent<UILabel>();
			screen.timeInfoTxt = Child(go, "time").AddComponent<UILabel>();
			screen.continueBtn = Child(go, "continue");
		});
	}

	private static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	// The radial menu of a building, with the card game's icon.
	private static GameObject CardGameIcon()
	{
		EngineCollection.StepUntil(() => Building.GetBuilding(eBuildingType.MANSION) != null);
		GameObject go = new GameObject("RadialMenu");
		go.SetActive(false);
		go.AddComponent<TweenGUIAnimation>();
		RadialMenu menu = go.AddComponent<RadialMenu>();
		menu.SelectedBuilding = Building.GetBuilding(eBuildingType.MANSION);
		menu.barIcon = Child(go, "barIcon");
		go.SetActive(true);
		return menu.barIcon;
	}

	[Fact]
	public void DailyCardGameGivesOneRewardPerDrawAndNoneWithoutDraws()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			DailyRewardScreenPrefab();
			Assert.True(GameManager.Instance.HasDraws());
			UICamera.Click(CardGameIcon());
			JalrotiaDailyRewardScreen screen = UnityEngine.Object.FindObjectOfType<JalrotiaDailyRewardScreen>();
			Assert.NotNull(screen);
			s.Settle();
			Assert.StartsWith("1 ", screen.infoTxt.text);
			GameObject[] cards = screen.gridObj.GetComponentsInChildren<CardBack>().Select(c => c.gameObject).ToArray();
			Assert.Equal(screen.CARD_NUM, cards.Length);

			UICamera.Click(cards[0]);
			EngineCollection.StepUntil(() => cards[0].GetComponentInChildren<CurrencyCard>() != null || cards[0].GetComponentInChildren<CardUIBase>() != null);
			Assert.True(cards[0].GetComponentInChildren<CurrencyCard>() != null || cards[0].GetComponentInChildren<CardUIBase>() != null);
			Assert.True(screen.timeInfoTxt.gameObject.activeSelf);
			// No draw left: another card stays face down.
			UICamera.Click(cards[1]);
			for (int i = 0; i < 60; i++)
				Host.Step();
			Assert.Null(cards[1].GetComponentInChildren<CurrencyCard>());
			Assert.Null(cards[1].GetComponentInChildren<CardUIBase>());
			Assert.Equal(0, (int)Saved(s)["record"]["draws"]);

			// The draw is spent for today: the icon opens nothing after a restart.
			s.Restart();
			s.Settle();
			Assert.False(GameManager.Instance.HasDraws());
			DailyRewardScreenPrefab();
			UICamera.Click(CardGameIcon());
			Assert.Null(UnityEngine.Object.FindObjectOfType<JalrotiaDailyRewardScreen>());
		}
	}

	// Gives each unset widget, component and object field of the component a child carrying it, as a prefab's
	// children would (six for a list of them, one a league division); the game's own components get theirs in turn.
	private static void Fill(Component component, int depth = 0)
	{
		foreach (System.Reflection.FieldInfo field in component.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
		{
			Type t = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
			object current = field.GetValue(component);
			if ((current is UnityEngine.Object o && o != null) || (current is Array a && a.Length > 0) || !(t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Transform) && !typeof(Building).IsAssignableFrom(t))))
				continue;
			int count = field.FieldType.IsArray ? 6 : 1;
			Array values = Array.CreateInstance(t, count);
			for (int i = 0; i < count; i++)
			{
				GameObject child = Child(component.gameObject, field.Name + (field.FieldType.IsArray ? i.ToString() : ""));
				if (t == typeof(GameObject))
				{
					values.SetValue(child, i);
					continue;
				}
				Component value = child.AddComponent(t);
				if (typeof(UITweener).IsAssignableFrom(t))
					child.AddComponent<UISprite>();
				if (t.Assembly == typeof(GameManager).Assembly && !t.Name.StartsWith("UI") && depth < 2)
					Fill(value, depth + 1);
				values.SetValue(value, i);
			}
			field.SetValue(component, field.FieldType.IsArray ? values : values.GetValue(0));
		}
	}

	// The chest opening panel as its prefab holds it: two card places to reveal the rewards in turn.
	private static void ChestOpeningPanelPrefab()
	{
		Host.RegisterPrefab("GUI/Panels/ChestOpeningPanel", go =>
		{
			go.AddComponent<UIPanel>();
			RewardPanel panel = go.AddComponent<RewardPanel>();
			panel._cards = new ChestOpeningCard[2];
			for (int i = 0; i < 2; i++)
			{
				panel._cards[i] = Child(go, "card" + i).AddComponent<ChestOpeningCard>();
				Fill(panel._cards[i]);
			}
			Fill(panel);
		});
	}

	[Fact]
	public void ChestGivesItsCardsWhichTheServerKeeps()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			ChestOpeningPanelPrefab();
			int squad1 = CardManager.GetCurrentCardAmount(eCardName.SQUAD1);
			ChestManager.PurchaseChest("WOODEN_CHEST");
			s.Settle();
			RewardPanel panel = UnityEngine.Object.FindObjectOfType<RewardPanel>();
			Assert.NotNull(panel);
			Assert.Equal("1", panel._chestCardAmount.text);
			Assert.Equal(squad1 + 2, CardManager.GetCurrentCardAmount(eCardName.SQUAD1));
			Assert.Equal(squad1 + 2, (int)Saved(s)["cards"]["SQUAD1"]["amount"]);

			s.Restart();
			s.Settle();
			Assert.Equal(squad1 + 2, CardManager.GetCurrentCardAmount(eCardName.SQUAD1));
			Assert.Equal(1, CardManager.GetCurrentCardAmount(eCardName.SQUAD2));
		}
	}

	[Fact]
	public void CardStoreOpensFromTheHudAndBuysNothingWhileBillingIsUnpaid()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			// The stronghold's HUD is not shown by the start yet (the loading screen's end does it in the game).
			GUIManager.Instance.ShowHUD();
			GameObject button = HUDPanel.instance.cardStoreButton;
			Assert.True(UICamera.Click(button));
			Assert.Equal(PanelContainer.ContainerID.CARD_STORE, GUIManager.Instance.CurrentInGamePanelID);
			CardStorePanel store = UnityEngine.Object.FindObjectOfType<CardStorePanel>();
			Host.Step();
			// The pack on offer is the store's product bringing a chest.
			Assert.True(store.buyButton.activeSelf);
			Assert.Equal("HUD_Icon_Blueprint_H" + CardStorePanel.packNumber, store.packSprite.spriteName);
			int skulls = GameManager.Instance.Skulls;

			UICamera.Click(store.buyButton);
			s.Settle();
			for (int i = 0; i < 60; i++)
				Host.Step();
			Assert.Null(UnityEngine.Object.FindObjectOfType<RewardPanel>());
			Assert.Equal(skulls, GameManager.Instance.Skulls);
			Assert.Equal(0, CardManager.GetCurrentCardAmount(eCardName.SQUAD1));
			Assert.Null(Saved(s)["cards"]?["SQUAD1"]);
		}
	}

	// The league window as its prefab holds it: the last league's result, the player's group and the division top lists.
	private static void LeagueMenuPrefab()
	{
		Host.RegisterPrefab("GUI/Panels/LeagueMenu", go =>
		{
			go.AddComponent<UIPanel>();
			ShowLeaguePanel panel = go.AddComponent<ShowLeaguePanel>();
			panel.endResult = Child(go, "endResult").AddComponent<BrawlEndResult>();
			panel.endResult.panel = panel;
			Fill(panel.endResult);
			panel.myGroup = Child(go, "myGroup").AddComponent<ShowMyLeagueGroup>();
			panel.myGroup._leaguePlayerDisplayPrefab = Child(go, "row");
			Fill(panel.myGroup._leaguePlayerDisplayPrefab.AddComponent<LeaguePlayerDisplay>());
			Fill(panel.myGroup);
			panel.topList = Child(go, "topList").AddComponent<ShowLeagueTopListPanel>();
			panel.topList._leaguePlayerDisplayPrefab = panel.myGroup._leaguePlayerDisplayPrefab;
			ShowLeagueToplist[] tiers = new ShowLeagueToplist[6];
			for (int i = 0; i < 6; i++)
			{
				tiers[i] = Child(panel.topList.gameObject, "Tier" + (i + 1) + "Button").AddComponent<ShowLeagueToplist>();
				Fill(tiers[i]);
			}
			panel.topList._division1Button = tiers[0];
			panel.topList._division2Button = tiers[1];
			panel.topList._division3Button = tiers[2];
			panel.topList._division4Button = tiers[3];
			panel.topList._division5Button = tiers[4];
			panel.topList._division6Button = tiers[5];
			Fill(panel.topList);
		});
	}

	// The brawl building's marker: a building of the mermaid's type (not placed) and the indicator on it.
	private static GameObject BrawlMarker()
	{
		GameObject building = new GameObject("BRAWL_MERMAID");
		building.SetActive(false);
		GameObject marker = new GameObject("BrawlIndicator");
		BrawlIndicator indicator = marker.AddComponent<BrawlIndicator>();
		indicator.Building = building.AddComponent<Building>();
		indicator.Building.buildingType = eBuildingType.BRAWL_MERMAID;
		return marker;
	}

	private static LeaguePlayerDisplay[] Rows(Component list)
	{
		return list.GetComponentsInChildren<LeaguePlayerDisplay>().Where(r => r.gameObject.name.Contains("Clone")).ToArray();
	}

	[Fact]
	public void LeagueWindowShowsThePlayersGroupAndTheDivisionTopList()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			// A player is put into the lowest league when first loaded.
			Assert.Equal(0, GameManager.Instance.LeagueLevel);
			Assert.Equal(0, (int)Saved(s)["record"]["brawl_lvl"]);
			LeagueMenuPrefab();
			UICamera.Click(BrawlMarker());
			Assert.Equal(PanelContainer.ContainerID.LEAGUE_MENU, GUIManager.Instance.CurrentInGamePanelID);
			ShowLeaguePanel panel = UnityEngine.Object.FindObjectOfType<ShowLeaguePanel>();
			s.Settle();
			Assert.True(panel.myGroup.gameObject.activeSelf);
			Assert.False(panel.endResult.gameObject.activeSelf);
			LeaguePlayerDisplay me = Rows(panel.myGroup).Single(r => r.gameObject.activeSelf);
			Assert.Equal("1", me._rankNumber.text);
			Assert.Equal("0", me._brawlPoints.text);
			Assert.Equal("lists_bg_stripe_me", me._background.spriteName);

			panel.ShowTopList();
			UICamera.Click(panel.topList._division1Button.gameObject);
			s.Settle();
			Assert.True(panel.topList._division1Button._activeButton.activeSelf);
			Assert.Single(Rows(panel.topList), r => r.gameObject.activeSelf);
		}
	}

	// Changes the server's record of the player, as kept in memory, while it answers no call.
	private static void OnServerRecord(GameSession s, Action<JObject> change, string playerId = null)
	{
		object store = typeof(GameServer.Server).GetField("store", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s.Server);
		lock (store)
			change((JObject)store.GetType().GetMethod("Record", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(store, new object[] { playerId ?? GameManager.Instance.PlayerId }));
	}

	[Fact]
	public void LeagueWeeksEndPaysThePlacesSkullsOnce()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			Flush(s);
			int skulls = GameManager.Instance.Skulls;
			// The player won points in a league week that has now passed.
			OnServerRecord(s, record =>
			{
				record["brawl_pts"] = 30;
				record["brawl_week"] = "2000-01-03T00:00:00.000Z";
			});
			s.Restart();
			s.Settle();
			Assert.Equal(50, GameManager.Instance.LeaguePendingSkulls);
			Assert.Equal(1, GameManager.Instance.LeagueLevel);

			LeagueMenuPrefab();
			UICamera.Click(BrawlMarker());
			ShowLeaguePanel panel = UnityEngine.Object.FindObjectOfType<ShowLeaguePanel>();
			Host.Step();
			Assert.True(panel.endResult.gameObject.activeSelf);
			Assert.Equal("+50", panel.endResult.rewardAmount.text);
			Assert.Equal("BRAWL_RESULTS_PROMOTE", panel.endResult.message.text);
			panel.endResult.Collect();
			s.Settle();
			Assert.Equal(skulls + 50, GameManager.Instance.Skulls);
			Assert.True(panel.myGroup.gameObject.activeSelf);

			Flush(s);
			s.Restart();
			s.Settle();
			Assert.Equal(0, GameManager.Instance.LeaguePendingSkulls);
			Assert.Equal(skulls + 50, GameManager.Instance.Skulls);
		}
	}

	// The top lists window and its rows as their prefabs hold them.
	private static void TopListPrefabs()
	{
		Host.RegisterPrefab("GUI/Panels/Toplists", go =>
		{
			go.AddComponent<UIPanel>();
			Fill(go.AddComponent<TopLists>());
		});
		Host.RegisterPrefab("GUI/Buttons/Toplist_Item", go =>
		{
			TopListItem item = go.AddComponent<TopListItem>();
			Fill(item);
			item.BGGrey.AddComponent<UISprite>();
		});
		Host.RegisterPrefab("GUI/Buttons/Toplist_UpArrow", go =>
		{
			ToplistBrowse up = go.AddComponent<ToplistBrowse>();
			up.browseUp = true;
			Fill(up);
		});
		Host.RegisterPrefab("GUI/Buttons/Toplist_DownArrow", go => Fill(go.AddComponent<ToplistBrowse>()));
		// The GUI preloads the window: load it again.
		ResourceManager.Clear();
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
				OnServerRecord(s, r => { r["notoriety"] = value; r["name"] = "Rival" + value; r["faction"] = "HUMANS"; }, ids[i]);
			}
		}
		return ids;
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
			string[] rivals = Rivals(s, 300, 100);
			OnServerRecord(s, r => r["notoriety"] = 200);
			TopListPrefabs();
			// The HUD's button opens the window.
			GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.TOPLISTS);
			TopLists lists = UnityEngine.Object.FindObjectOfType<TopLists>();
			Assert.NotNull(lists);
			UICamera.Click(lists.individualButton);
			s.Settle();
			TopListItem[] rows = ListRows(lists);
			Assert.Equal(new[] { "Rival300", GameManager.Instance.PlayerName == "" ? "CHAT_EMPTY_STRING" : GameManager.Instance.PlayerName, "Rival100" }, rows.Select(r => r.ClanNameLabel.text).ToArray());
			Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r.ClanPositionLabel.text).ToArray());
			Assert.True(rows[1].BGMe.activeSelf);
			Assert.False(rows[0].BGMe.activeSelf);

			// A row's "more" shows that player's profile.
			UICamera.Click(rows[0].MoreButton);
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
			OnServerRecord(s, r => r["faction"] = "ALIENS", rivals[1]);
			OnServerRecord(s, r => r["notoriety"] = 200);
			TopListPrefabs();
			GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.TOPLISTS);
			TopLists lists = UnityEngine.Object.FindObjectOfType<TopLists>();
			UICamera.Click(lists.groupButton);
			s.Settle();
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
			OnServerRecord(s, r => r["notoriety"] = 500);
			TopListPrefabs();
			GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.TOPLISTS);
			TopLists lists = UnityEngine.Object.FindObjectOfType<TopLists>();
			UICamera.Click(lists.individualButton);
			s.Settle();
			Assert.Equal(Enumerable.Range(1, 100).Concat(Enumerable.Range(103, 5)).Select(r => r.ToString()), ListRows(lists).Select(r => r.ClanPositionLabel.text));
			ToplistBrowse[] arrows = lists.grid.GetComponentsInChildren<ToplistBrowse>();
			Assert.Equal(2, arrows.Length);

			UICamera.Click(arrows.Last().gameObject);
			s.Settle();
			Assert.Equal(Enumerable.Range(1, 100).Concat(Enumerable.Range(108, 4)).Select(r => r.ToString()), ListRows(lists).Select(r => r.ClanPositionLabel.text));
			Assert.Equal("Rival0", ListRows(lists).Last().ClanNameLabel.text);

			UICamera.Click(lists.grid.GetComponentsInChildren<ToplistBrowse>().First().gameObject);
			s.Settle();
			Assert.Equal(Enumerable.Range(1, 107).Select(r => r.ToString()), ListRows(lists).Select(r => r.ClanPositionLabel.text));
			Assert.True(ListRows(lists)[104].BGMe.activeSelf);
		}
	}

	// Sets the server's game parameters (what its operators set, e.g. to run a seasonal event).
	private static void ServerParameters(GameSession s, JObject values)
	{
		JObject parameters = (JObject)typeof(GameServer.Server).GetField("parameters", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s.Server);
		lock (parameters)
			((JObject)parameters["game_parameters"]).Merge(values);
	}

	// A tappable animal of the stronghold, as its prefab holds it: a collider and a body that shows when awake.
	private static T Animal<T>() where T : TappableAnimal
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		go.AddComponent<BoxCollider>();
		Child(go, "body").AddComponent<MeshRenderer>();
		T animal = go.AddComponent<T>();
		go.SetActive(true);
		Host.Step();
		return animal;
	}

	// Moves the clock past the animal's sleep (not so far that the game counts the player idle) and runs frames until it shows.
	private static void WakeUp(TappableAnimal animal, Renderer body)
	{
		Host.Advance(30f);
		EngineCollection.StepUntil(() => body.enabled);
	}

	[Fact]
	public void CatchingTheSeasonalEventsAnimalPaysTheEventCurrencyWhenAwake()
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
			Assert.True(GameManager.Instance.isEventRunning);
			Assert.Equal(eEventType.EASTER, GameManager.Instance.currentEvent);
			int currency = GameManager.Instance.SpecialCurrency;

			EventAI bunny = Animal<EventAI>();
			Renderer body = bunny.GetComponentInChildren<Renderer>();
			// Asleep (hidden): a tap catches nothing.
			bunny.OnPress();
			Assert.Equal(currency, GameManager.Instance.SpecialCurrency);

			WakeUp(bunny, body);
			Assert.True(body.enabled);
			bunny.OnPress();
			Assert.Equal(currency + 5, GameManager.Instance.SpecialCurrency);
			Assert.Equal(5, GameManager.Instance.EventCurrencyCollected);
			// Caught, it hides again until its next wake.
			Assert.False(body.enabled);

			Flush(s);
			Assert.Equal(currency + 5, (int)Saved(s)["record"]["special_event_valentine"]);
			s.Restart();
			s.Settle();
			Assert.Equal(currency + 5, GameManager.Instance.SpecialCurrency);
		}
	}

	[Fact]
	public void PoppingARatCountsForMissionsOnlyWhenItIsAwake()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			RatAI rat = Animal<RatAI>();
			rat.StatType = MissionManager.StatsTypes.RATS_POPPED;
			Renderer body = rat.GetComponentInChildren<Renderer>();
			int popped = MissionManager.Instance.GetStat(MissionManager.StatsTypes.RATS_POPPED);
			rat.OnPress();
			Assert.Equal(popped, MissionManager.Instance.GetStat(MissionManager.StatsTypes.RATS_POPPED));

			WakeUp(rat, body);
			rat.OnPress();
			Assert.Equal(popped + 1, MissionManager.Instance.GetStat(MissionManager.StatsTypes.RATS_POPPED));
			rat.OnPress();
			Assert.Equal(popped + 1, MissionManager.Instance.GetStat(MissionManager.StatsTypes.RATS_POPPED));
		}
	}
}
