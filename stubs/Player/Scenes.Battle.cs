// Stands in for the prefabs of the game's screens for battles: the battle menu, the visit and battle
// layers of the HUD, the campaign map and its camps, the battle log, the raid camp's expeditions.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	// The campaign missions of the server stand-in's dataset: each has a button on the map and a camp.
	static readonly string[] CampaignMissionIds = { "CAMPAIGN1_MISSION1", "CAMPAIGN1_MISSION2", "CAMPAIGN2_MISSION1" };

	static partial void RegisterBattle()
	{
		Host.RegisterPrefab("GUI/Panels/Panel - HUD - EnemyStronghold", BuildBattleLayer);
		// A card of the battle HUD's bar: a squad's card lands its squad, a consumable's gets the
		// consumable's button as its child.
		Host.RegisterPrefab("GUI/Buttons/BattleCard", go =>
		{
			go.AddComponent<BoxCollider>();
			go.AddComponent<BattleCardButton>();
			go.AddComponent<SquadBuilderButton>();
		});
		foreach (PowerupType type in Enum.GetValues(typeof(PowerupType)))
		{
			PowerupType powerup = type;
			Host.RegisterPrefab("GUI/Buttons/Consumables/" + type, go => ConsumableButton(go, powerup, ""));
			Host.RegisterPrefab("GUI/Buttons/Consumables/" + type + "_Alien", go => ConsumableButton(go, powerup, "Alien"));
		}
		Host.RegisterPrefab("GUI/Panels/BattleAhoi", BuildBattleMenu);
		Host.RegisterPrefab("GUI/Panels/CampaignMissionSelection", BuildCampaignMap);
		foreach (string mission in CampaignMissionIds)
			Host.RegisterPrefab("Level/BuildingPlacements/" + mission, BuildCamp);
		Host.RegisterPrefab("GUI/Panels/BattleLog", go =>
		{
			go.AddComponent<UIPanel>();
			Button<CloseButton>(Child(BattleLogPage(go), "CloseButton"));
		});
		Host.RegisterPrefab("GUI/Buttons/BattleLogItem", BuildBattleLogRow);
		Host.RegisterPrefab("GUI/Panels/RaidCamp", BuildRaidCamp);
		BuildingTabs[eBuildingType.RAID_CAMP] = BuildingTabs[eBuildingType.RAID_CAMP_ALIEN] = new[] { "GUI/Panels/New/BuildingInfoPanel", "GUI/Panels/RaidCamp" };
		Host.RegisterPrefab("GUI/Buttons/RaidCampMissionItem", go =>
		{
			RaidCampMissionItem item = go.AddComponent<RaidCampMissionItem>();
			FillFields(item);
			// The running expedition's bar: its progress, time left and finish button.
			item.queueBar.AddComponent<UISlider>();
			Child(item.queueBar, "Time").AddComponent<UILabel>();
			Child(item.queueBar, "FinishButton").AddComponent<ConstructionBarFinish>();
			FillFields(Button<StartRaidCampMission>(Child(go, "StartButton")));
		});
		Host.RegisterPrefab("GUI/Panels/Panel - Conquered", BuildConqueredPanel);
	}

	// A raid's result panel: its loot and damage sections animate in; the stars and percentage sit
	// under the loot, damaged cards fill the damage section's grid.
	static void BuildConqueredPanel(GameObject go)
	{
		go.AddComponent<UIPanel>();
		PanelConquered panel = go.AddComponent<PanelConquered>();
		FillFields(panel);
		panel.NoDamageLabel.AddComponent<UILabel>();
		Child(panel.Stage2, "Loot").AddComponent<PanelAnimation>();
		Child(panel.Stage2, "DamageInfo").AddComponent<PanelAnimation>();
		Child(panel.Stage2, "DamageInfo/content/ScrollView/Grid").AddComponent<UIGrid>();
		foreach (string star in new[] { "One", "Two", "Three" })
			Child(panel.Stage2, "Loot/JALROTIA_Stars/VictoryRoot/" + star).AddComponent<UISprite>();
		Child(panel.Stage2, "Loot/JALROTIA_Stars/VictoryRoot/PercentLabel").AddComponent<UILabel>();
		// Its button takes the player home; so does the reward section's, shown while chests wait.
		panel.button.AddComponent<ReturnHome>();
		panel.Reward.transform.parent = panel.Stage2.transform;
		Child(panel.Reward, "RewardButton").AddComponent<ReturnHome>();
	}

	// The button of a consumable on the battle HUD's bar: the game's placeable item named after it
	// (a faction's own first, e.g. GrenadeBombAlien), else the plain placeable item.
	static void ConsumableButton(GameObject go, PowerupType type, string faction)
	{
		Type item = typeof(PlaceableItem).Assembly.GetType(type + faction) ?? typeof(PlaceableItem).Assembly.GetType(type.ToString());
		PlaceableItem button = (PlaceableItem)go.AddComponent(item != null && typeof(PlaceableItem).IsAssignableFrom(item) ? item : typeof(PlaceableItem));
		button.powerupType = type;
		FillFields(button);
	}

	// The HUD's layer in an enemy's stronghold: the raid's progress, time, stars and loot, the
	// grid of squad buttons, the card bar and the retreat button.
	static void BuildBattleLayer(GameObject go)
	{
		go.AddComponent<BattleHudAnimation>();
		EnemyStronghold layer = go.AddComponent<EnemyStronghold>();
		// Each loot counter sits in a box of its own, which the HUD hides when the raid has no such loot.
		layer.lootGold = Child(go, "LootGold");
		layer.lootGoldLabel = Child(go, "LootGold/Label").AddComponent<UILabel>();
		layer.lootGoldProgressBar = Child(go, "LootGold/Bar").AddComponent<UIProgressBar>();
		layer.lootGoldBar = Child(go, "LootGold/Bar/Fill").AddComponent<UISprite>();
		layer.lootRumLabel = Child(go, "LootRum/Label").AddComponent<UILabel>();
		layer.lootRumProgressBar = Child(go, "LootRum/Bar").AddComponent<UIProgressBar>();
		layer.lootRumBar = Child(go, "LootRum/Bar/Fill").AddComponent<UISprite>();
		layer.lootBrawlLabel = Child(go, "LootBrawl/Label").AddComponent<UILabel>();
		layer.lootBrawlBar = Child(go, "LootBrawl/Bar").AddComponent<UISprite>();
		FillFields(layer);
		for (int i = 0; i < layer.raidStars.Length; i++)
			layer.raidStars[i] = Child(go, "Stars/Star" + (i + 1));
		GameObject bar = Child(go, "BattleControl");
		bar.AddComponent<SquadBuilder>();
		BattleControl control = bar.AddComponent<BattleControl>();
		control.squadButtonResource = (GameObject)Resources.Load("GUI/Buttons/BattleCard");
		control.itemButtonResources = new List<BattleControl.ConsumableButtonPrefab>();
		foreach (PowerupType type in Enum.GetValues(typeof(PowerupType)))
		{
			control.itemButtonResources.Add(new BattleControl.ConsumableButtonPrefab
			{
				type = type,
				prefab = (GameObject)Resources.Load("GUI/Buttons/Consumables/" + type),
				alienPrefab = (GameObject)Resources.Load("GUI/Buttons/Consumables/" + type + "_Alien"),
			});
		}
		FillFields(control);
		Child(go, "RetreatButton").AddComponent<FinishRaid>();
	}

	// The HUD's battle buttons on the stronghold layer (the battle menu, whose first step is the
	// squad selection, and the battle log window); the visit layer's next and attack buttons with
	// the loot and troops of the visit, and its home button; the replay layer's speed and home buttons.
	static partial void BuildHudBattle(HUDPanel hud)
	{
		GameObject stronghold = hud.layers[(int)HUDPanel.Layer.STRONGHOLD].layerObject;
		GameObject battle = HudButton(stronghold, "BattleMenuButton", eHUDElement.BATTLE_MENU);
		battle.AddComponent<OpenInGamePanel>().panel = PanelContainer.ContainerID.SQUAD_SELECTION_SCREEN;
		Highlightable(battle, eHLElement.BATTLE_MENU_BUTTON);
		GameObject log = HudButton(stronghold, "BattleLogButton", eHUDElement.BATTLE_LOG);
		log.AddComponent<OpenInGamePanel>().panel = PanelContainer.ContainerID.BATTLELOG;
		Highlightable(log, eHLElement.BATTLE_LOG_BUTTON);

		GameObject visit = hud.layers[(int)HUDPanel.Layer.FRIEND_STRONGHOLD].layerObject;
		BeginAttack attack = Button<BeginAttack>(Child(visit, "AttackButton"));
		NextButton next = Button<NextButton>(Child(visit, "NextButton"));
		next._attackButton = attack.GetComponent<UIButton>();
		next._attackScript = attack;
		// The visit's own widgets (the other player's name, gang, loot and troops) sit on its layer.
		foreach (System.Reflection.FieldInfo field in typeof(HUDPanel).GetFields())
		{
			Component widget = field.GetValue(hud) as Component;
			GameObject part = widget != null ? widget.gameObject : field.GetValue(hud) as GameObject;
			if (field.Name.StartsWith("_pb") && part != null && part.transform.parent == hud.transform)
				part.transform.parent = visit.transform;
		}
		// A troop's entry is a prefab of its own, not a child of the HUD.
		UnityEngine.Object.DestroyImmediate(hud._troopDisplayPrefab);
		UnityEngine.Object.DestroyImmediate(hud._consumableDisplayPrefab);
		hud._troopDisplayPrefab = (GameObject)Resources.Load("GUI/Panels/CombatTroopDisplay");
		hud._consumableDisplayPrefab = hud._troopDisplayPrefab;
		hud._troops.transform.parent = visit.transform;
		Child(visit, "HomeButton").AddComponent<ReturnHome>();

		GameObject replay = hud.layers[(int)HUDPanel.Layer.REPLAY].layerObject;
		FillFields(Child(replay, "SpeedButton").AddComponent<ReplaySpeedButton>());
		Child(replay, "HomeButton").AddComponent<ReturnHome>();
	}

	// A button of the HUD that the game shows and hides by its element type.
	static GameObject HudButton(GameObject layer, string name, eHUDElement element)
	{
		GameObject go = Child(layer, name);
		go.AddComponent<UIButton>();
		go.AddComponent<HUDElement>().ElementType = element;
		return go;
	}

	// The battle menu: a button a campaign (made from its template, with its name, stars and lock)
	// that opens the campaign's map, and the attack-a-player button that searches a target, under
	// its lock until the tutorials are done.
	static void BuildBattleMenu(GameObject go)
	{
		go.AddComponent<UIPanel>();
		BattleAhoiMenu menu = go.AddComponent<BattleAhoiMenu>();
		GameObject unit = Child(go, "MissionUnit");
		unit.SetActive(false);
		FillFields(unit.AddComponent<OpenMap>());
		unit.AddComponent<UIButton>();
		Highlightable(unit, eHLElement.MAP_BUTTON);
		menu.MissionUnit = unit;
		menu.MissionGrid = Child(go, "Missions").AddComponent<UIGrid>();
		menu.MapButtons = new List<GameObject>();
		GameObject attack = Button<NextButton>(Child(go, "AttackPlayerButton")).gameObject;
		Highlightable(attack, eHLElement.ATTACK_PLAYER);
		menu._pvpButtonLocked = Child(attack, "Locked");
		Button<CloseButton>(Child(go, "CloseButton"));
	}

	// The campaign map: a button a mission, which selects it, and the attack button, which loads
	// the selected mission's camp.
	static void BuildCampaignMap(GameObject go)
	{
		go.AddComponent<UIPanel>();
		foreach (string mission in CampaignMissionIds)
		{
			CampaignMissionButton button = Child(go, "Missions/" + mission).AddComponent<CampaignMissionButton>();
			button.missionId = mission;
			button.selectedHighlight = Child(button.gameObject, "Selected");
			button.selectedHighlight.SetActive(false);
		}
		Highlightable(Child(go, "Missions/" + CampaignMissionIds[0]), eHLElement.FIRST_EVIL_PIRATE_CAMP);
		GameObject attack = Button<AttackCampaignMission>(Child(go, "AttackButton")).gameObject;
		Highlightable(attack, eHLElement.MAP_MENU_ATTACK_BUTTON);
		// While the attack is pointed at, the missions take taps too (the camp is chosen first).
		attack.GetComponent<TutorialElement>().onlyClickHighLightObj = go;
		Button<CloseButton>(Child(go, "CloseButton"));
	}

	// A camp's placements: the loaders of its buildings, a mansion and a gold storage with its loot.
	static void BuildCamp(GameObject go)
	{
		string[] buildings = { "MANSION", "GOLD_STORAGE" };
		for (int i = 0; i < buildings.Length; i++)
		{
			GameObject slot = Child(go, buildings[i]);
			slot.transform.position = new Vector3(-10f + 20f * i, 0f, 0f);
			PrefabLoaderBuildings loader = slot.AddComponent<PrefabLoaderBuildings>();
			loader.PrefabLocation = "Slots/" + buildings[i];
			loader.level = 1;
		}
	}

	// The battle log's page (the BATTLELOG window's, the social hub's battle log tab, the top lists'
	// battle log): the log fills the grid under "List/Grid" with a row a raid on the player.
	static GameObject BattleLogPage(GameObject go)
	{
		go.AddComponent<BattleLog>();
		Child(go, "List/Grid").AddComponent<UIGrid>();
		return go;
	}

	// A row of the battle log: the attacker's name, level, loot, survivors, result and stars, and
	// the buttons for the replay, a revenge attack and the attacker's profile.
	static void BuildBattleLogRow(GameObject row)
	{
		row.AddComponent<BoxCollider>();
		foreach (string path in new[] { "Loot/GoldAmount", "Loot/RumAmount", "Level", "Name", "Result/Percentage", "Result/Notoriety", "ResultText" })
			Child(row, path).AddComponent<UILabel>();
		foreach (string star in new[] { "One", "Two", "Three" })
			Child(row, "Result/Stars/" + star).AddComponent<UISprite>();
		Child(row, "Survivors/Grid").AddComponent<UIGrid>();
		Child(row, "ReplayButton").AddComponent<LoadReplay>();
		Child(row, "AttackButton").AddComponent<LoadFriendStronghold>();
		Child(row, "ProfileButton").AddComponent<ShowPlayerProfile>();
		Child(row, "BG").AddComponent<UISprite>();
	}

	// The raid camp's expeditions: a row a raid mission, with its start (or cancel) button.
	static void BuildRaidCamp(GameObject go)
	{
		go.AddComponent<UIPanel>();
		RaidCamp camp = go.AddComponent<RaidCamp>();
		camp.grid = Child(go, "List/Grid");
		camp.uiGrid = camp.grid.AddComponent<UIGrid>();
		camp.RaidMissionItemObj = (GameObject)Resources.Load("GUI/Buttons/RaidCampMissionItem");
	}
}
