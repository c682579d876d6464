// Stands in for the prefabs of the game's screens for missions, the daily card game, chests, the league, top lists, seasonal events, the level-up window and the rate prompt.
using System;
using UnityEngine;

public static partial class Scenes
{
	static partial void RegisterProgress()
	{
		Host.RegisterPrefab("GUI/Panels/MissionsPanel", BuildMissionsPanel);
		Host.RegisterPrefab("GUI/Buttons/MissionItem", go => BuildMissionRow(go, MissionManager.QuestCategory.GENERAL));
		Host.RegisterPrefab("GUI/Panels/JalrotiaDailyRewardScreen", BuildDailyRewardScreen);
		Host.RegisterPrefab("GUI/Panels/ChestOpeningPanel", BuildChestOpeningPanel);
		Host.RegisterPrefab("GUI/Panels/Cards/CardDetailsWindow", go =>
		{
			go.AddComponent<UIPanel>();
			CardDetailsPanel details = go.AddComponent<CardDetailsPanel>();
			FillFields(details, 1);
			Child(go, "Alpha");
			Child(go, "BGPanel");
			// Its close button, which the back key taps too.
			Back(details.closeButton.gameObject, AndroidBackType.WINDOW);
			details.closeButton.onClick.Add(new EventDelegate(details.CloseClicked));
		});
		Host.RegisterPrefab("GUI/Panels/LeagueMenu", BuildLeagueMenu);
		Host.RegisterPrefab("GUI/Buttons/LeaguePlayerDisplay", go => FillFields(go.AddComponent<LeaguePlayerDisplay>(), 1));
		Host.RegisterPrefab("GUI/Panels/LeagueRewardsDialog", BuildLeagueRewardsDialog);
		Host.RegisterPrefab("GUI/Panels/Toplists", go =>
		{
			// Its battle log: the page its button shows, and the button's selected look.
			TopLists lists = Window<TopLists>(go, 1);
			BattleLogPage(lists.BattleLogPanel).SetActive(false);
			Child(lists.BattleLogButton, "Button_selected").SetActive(false);
		});
		Host.RegisterPrefab("GUI/Panels/CardStoreScreen", go => Window<CardStorePanel>(go));
		Host.RegisterPrefab("GUI/Buttons/Toplist_Item", go =>
		{
			TopListItem item = go.AddComponent<TopListItem>();
			FillFields(item);
			item.BGGrey.AddComponent<UISprite>();
			item.MoreButton.AddComponent<UIButton>();
			Button<LoadFriendStronghold>(item.AttackButton);
		});
		Host.RegisterPrefab("GUI/Buttons/Toplist_UpArrow", go => BuildTopListArrow(go, true));
		Host.RegisterPrefab("GUI/Buttons/Toplist_DownArrow", go => BuildTopListArrow(go, false));
		// A destroyed building's loot: a chest of one of three sizes that opens when tapped, or the
		// seasonal event's treasure.
		Host.RegisterPrefab("Collectables/Pickup", go =>
		{
			go.AddComponent<BoxCollider>();
			TreasurePickup pickup = go.AddComponent<TreasurePickup>();
			FillFields(pickup);
			foreach (GameObject chest in new[] { pickup.m_TreasureChestSmall, pickup.m_TreasureChestMedium, pickup.m_TreasureChestBig })
				chest.AddComponent<Animator>();
		});
		Host.RegisterPrefab("Collectables/EasterPickup", go =>
		{
			go.AddComponent<BoxCollider>();
			FillFields(go.AddComponent<EventPickup>());
		});
		Host.RegisterPrefab("GUI/Panels/Level_Up", BuildLevelUpWindow);
		// The rate prompt: its question's buttons turn to the answer's page; its close button.
		Host.RegisterPrefab("GUI/Panels/RateGamePrompt", go =>
		{
			RateGamePrompt prompt = Window<RateGamePrompt>(go);
			OnTap(Child(prompt._initialPrompt, "YesButton"), prompt.ShowPositiveFeedback);
			OnTap(Child(prompt._initialPrompt, "NoButton"), prompt.ShowNegativeFeedback);
		});
	}

	// The HUD's missions button (its badge tells of a mission to claim) and its top lists button.
	static partial void BuildHudProgress(HUDPanel hud)
	{
		GameObject missions = Child(hud.gameObject, "MissionsButton");
		Button<OpenInGamePanel>(missions).panel = PanelContainer.ContainerID.MISSIONS_PANEL;
		hud.NewMissionIndicator.transform.parent = missions.transform;
		hud.NewMissionIndicatorLabel = Child(hud.NewMissionIndicator, "Label").AddComponent<UILabel>();
		Button<OpenInGamePanel>(hud.topList).panel = PanelContainer.ContainerID.TOPLISTS;
		hud.topListIcon.transform.parent = hud.topList.transform;
	}

	// The stronghold's rat, which counts for missions when popped, the seasonal event's animal, and the
	// league's mermaid, a building of the scene that stays where it stands.
	static partial void BuildStrongholdProgress()
	{
		Animal<RatAI>("Rat").StatType = MissionManager.StatsTypes.RATS_POPPED;
		Animal<EventAI>("EventAnimal");
		GameObject mermaid = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(BuildingLoader.GetPrefabPath(eBuildingType.BRAWL_MERMAID)));
		mermaid.transform.position = new Vector3(30f, 1f, 30f);
		mermaid.GetComponent<Building>().canMove = false;
	}

	// A window: its script, the parts its fields name, and its close button.
	static T Window<T>(GameObject go, int depth = 0) where T : Component
	{
		go.AddComponent<UIPanel>();
		T window = go.AddComponent<T>();
		FillFields(window, depth);
		Button<CloseButton>(Child(go, "CloseButton"));
		return window;
	}

	static T Animal<T>(string name) where T : TappableAnimal
	{
		GameObject go = Inactive(name);
		go.AddComponent<BoxCollider>();
		Child(go, "Body").AddComponent<MeshRenderer>();
		T animal = go.AddComponent<T>();
		go.SetActive(true);
		return animal;
	}

	// The missions panel: today's daily mission above the list of general missions.
	static void BuildMissionsPanel(GameObject go)
	{
		go.AddComponent<UIPanel>();
		RecommendationUI missions = go.AddComponent<RecommendationUI>();
		missions.questItemPrefab = (GameObject)Resources.Load("GUI/Buttons/MissionItem");
		FillFields(missions);
		BuildMissionRow(Child(go, "DailyMission"), MissionManager.QuestCategory.TIMED);
		Button<CloseButton>(Child(go, "CloseButton"));
	}

	// A mission row: claim when done, swap for skulls, or be shown how.
	static void BuildMissionRow(GameObject go, MissionManager.QuestCategory category)
	{
		DailyMissionItem row = go.AddComponent<DailyMissionItem>();
		row.questCategory = category;
		FillFields(row);
		OnTap(row._claim, row.ClaimMissionClicked);
		OnTap(row._skipWithSkulls, category == MissionManager.QuestCategory.TIMED ? (EventDelegate.Callback)row.SkipDailyMissionWithSkullsClicked : row.SkipGeneralMissionWithSkullsClicked);
		OnTap(row._showMe, row.ShowMeHowClicked);
	}

	// The daily card game: face-down cards that flash when turned, and the faces they turn to.
	static void BuildDailyRewardScreen(GameObject go)
	{
		JalrotiaDailyRewardScreen screen = Window<JalrotiaDailyRewardScreen>(go);
		screen.cardBack.AddComponent<BoxCollider>();
		FillFields(screen.cardBack.AddComponent<FlashHighlight>());
		FillFields(screen.cardBack.AddComponent<CardBack>());
		screen.cardBase.AddComponent<UIWidget>();
		FillFields(screen.cardBase.AddComponent<CardUIBase>());
		FillFields(screen.currencyCard.AddComponent<CurrencyCard>());
		foreach (GameObject face in new[] { screen.cardBack, screen.cardBase, screen.currencyCard })
			face.SetActive(false);
	}

	// The opened chest: two card places that take turns showing the rewards, the claim button that
	// steps on.
	static void BuildChestOpeningPanel(GameObject go)
	{
		go.AddComponent<UIPanel>();
		RewardPanel panel = go.AddComponent<RewardPanel>();
		panel._cards = new ChestOpeningCard[2];
		for (int i = 0; i < panel._cards.Length; i++)
		{
			GameObject place = Child(go, "Card" + (i + 1));
			place.AddComponent<TweenScale>().enabled = false;
			ChestOpenAnimation animation = place.AddComponent<ChestOpenAnimation>();
			FillFields(animation);
			animation.glowObject_1.AddComponent<UISprite>();
			animation.glowObject_2.AddComponent<UISprite>();
			ChestOpeningCard card = panel._cards[i] = place.AddComponent<ChestOpeningCard>();
			card._chestAnimation = animation;
			FillFields(card);
			card._upgradeReady.AddComponent<UILabel>();
			place.SetActive(false);
		}
		FillFields(panel, 1);
		foreach (TweenAlpha tween in new[] { panel._rewardGlow, panel._topBinary, panel._bottomBinary, panel._claimButton })
			tween.gameObject.AddComponent<UISprite>();
		foreach (PanelOffsetAnimation slide in new[] { panel._leftRectPanel, panel._rightRectPanel })
			slide.gameObject.AddComponent<UIPanel>();
	}

	// The level-up window: its reward labels and icons, the parts its opening animation reveals
	// (feathers, wings, logos, the close button's look, the blur cameras and the textures showing
	// them), which it looks up by name, and its close button.
	static void BuildLevelUpWindow(GameObject go)
	{
		LevelUpWindow window = Window<LevelUpWindow>(go);
		foreach (GameObject icon in new[] { window.m_GoldImage, window.m_SkullImage, window.m_RumImage })
			icon.AddComponent<UISprite>();
		foreach (string part in new[] { "feather_right", "feather_left", "feather_center", "BigLogo", "Logo", "Wing_right", "Wing_left", "CloseButton/Button_Group/button_image" })
			Child(go, part).AddComponent<UISprite>();
		Child(go, "CloseButton/Button_Group/Label").AddComponent<UILabel>();
		Child(go, "Camera_Blur_1").AddComponent<Camera>();
		Child(go, "Camera_Blur_2").AddComponent<Camera>();
		foreach (string show in new[] { "Show1", "Show2", "Show3" })
			Child(go, show).AddComponent<UITexture>();
	}

	// The league window: last league's result, the player's group and the divisions' top lists,
	// with the buttons between them.
	static void BuildLeagueMenu(GameObject go)
	{
		go.AddComponent<UIPanel>();
		ShowLeaguePanel panel = go.AddComponent<ShowLeaguePanel>();
		panel.topList = Child(go, "TopList").AddComponent<ShowLeagueTopListPanel>();
		ShowLeagueToplist[] divisions = new ShowLeagueToplist[6];
		for (int i = 0; i < divisions.Length; i++)
		{
			divisions[i] = Child(panel.topList.gameObject, "Tier" + (i + 1) + "Button").AddComponent<ShowLeagueToplist>();
			FillFields(divisions[i]);
		}
		panel.topList._division1Button = divisions[0];
		panel.topList._division2Button = divisions[1];
		panel.topList._division3Button = divisions[2];
		panel.topList._division4Button = divisions[3];
		panel.topList._division5Button = divisions[4];
		panel.topList._division6Button = divisions[5];
		GameObject row = (GameObject)Resources.Load("GUI/Buttons/LeaguePlayerDisplay");
		panel.topList._leaguePlayerDisplayPrefab = row;
		FillFields(panel.topList, 1);
		panel.myGroup = Child(go, "MyGroup").AddComponent<ShowMyLeagueGroup>();
		panel.myGroup._leaguePlayerDisplayPrefab = row;
		FillFields(panel.myGroup, 1);
		FillFields(panel, 1);
		panel.endResult.panel = panel;
		OnTap(Child(go, "GroupButton"), panel.ShowBrawl);
		OnTap(Child(go, "DivisionsButton"), panel.ShowTopList);
		OnTap(Child(panel.endResult.gameObject, "CollectButton"), panel.endResult.Collect);
		OnTap(panel.myGroup.rewardsButton, panel.myGroup.RewardsButtonClick);
		Button<CloseButton>(Child(go, "CloseButton"));
	}

	// The league's rewards by place: a row a place, the last for the places after, and its close button.
	static void BuildLeagueRewardsDialog(GameObject go)
	{
		go.AddComponent<UIPanel>();
		LeagueSkullRewardsDialog dialog = go.AddComponent<LeagueSkullRewardsDialog>();
		dialog.grid = Child(go, "Grid").AddComponent<UIGrid>();
		dialog.containers = new LeagueSkullRewardsDialog.Container[5];
		for (int i = 0; i < dialog.containers.Length; i++)
		{
			GameObject row = Child(dialog.grid.gameObject, "Row" + (i + 1));
			dialog.containers[i] = new LeagueSkullRewardsDialog.Container { gameObject = row, rank = Child(row, "Rank").AddComponent<UILabel>(), skulls = Child(row, "Skulls").AddComponent<UILabel>() };
		}
		OnTap(Back(Child(go, "CloseButton"), AndroidBackType.DIALOG), dialog.CloseClicked);
	}

	static void BuildTopListArrow(GameObject go, bool up)
	{
		ToplistBrowse arrow = go.AddComponent<ToplistBrowse>();
		arrow.browseUp = up;
		arrow.loadingRudder = Child(go, "LoadingRudder").AddComponent<DisplayRudder>();
		FillFields(arrow);
	}

	// A widget whose tap calls the method, as a prefab's button wired to it in its click list does.
	static void OnTap(GameObject go, EventDelegate.Callback call)
	{
		go.AddComponent<UIButton>().onClick.Add(new EventDelegate(call));
	}
}
