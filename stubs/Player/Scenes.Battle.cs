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
		Host.RegisterPrefab("GUI/Panels/BattleLog", go => BattleLogPage(go));
		Host.RegisterPrefab("GUI/Buttons/BattleLogItem", BuildBattleLogRow);
		Host.RegisterPrefab("GUI/Panels/RaidCamp", BuildRaidCamp);
		BuildingTabs[eBuildingType.RAID_CAMP] = BuildingTabs[eBuildingType.RAID_CAMP_ALIEN] = new[] { "GUI/Panels/BuildingInfoPanel", "GUI/Panels/RaidCamp" };
		Host.RegisterPrefab("GUI/Buttons/RaidCampMissionItem", go =>
		{
			FillFields(go.AddComponent<RaidCampMissionItem>());
			GameObject start = Child(go, "StartButton");
			start.AddComponent<UIButton>();
			FillFields(start.AddComponent<StartRaidCampMission>());
		});
		// The raid's end panel: its button takes the player home.
		Host.RegisterPrefab("GUI/Panels/Panel - Conquered", go =>
		{
			BuildConqueredPanel(go);
			go.GetComponent<PanelConquered>().button.AddComponent<ReturnHome>();
		});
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
	// squad selection, and the battle log in the social hub); the visit layer's next and attack
	// buttons with the loot and troops of the visit; the replay layer's speed and home buttons.
	static partial void BuildHudBattle(HUDPanel hud)
	{
		GameObject stronghold = hud.layers[(int)HUDPanel.Layer.STRONGHOLD].layerObject;
		HudButton(stronghold, "BattleMenuButton", eHUDElement.BATTLE_MENU).AddComponent<OpenInGamePanel>().panel = PanelContainer.ContainerID.SQUAD_SELECTION_SCREEN;
		HudButton(stronghold, "BattleLogButton", eHUDElement.BATTLE_LOG).AddComponent<OpenBattleLog>();

		GameObject visit = hud.layers[(int)HUDPanel.Layer.FRIEND_STRONGHOLD].layerObject;
		GameObject attack = Child(visit, "AttackButton");
		UIButton attackButton = attack.AddComponent<UIButton>();
		NextButton next = Child(visit, "NextButton").AddComponent<NextButton>();
		next.gameObject.AddComponent<UIButton>();
		next._attackButton = attackButton;
		next._attackScript = attack.AddComponent<BeginAttack>();
		// The visit's own widgets (the other player's name, gang, loot and troops) sit on its layer.
		foreach (System.Reflection.FieldInfo field in typeof(HUDPanel).GetFields())
		{
			Component widget = field.GetValue(hud) as Component;
			GameObject part = widget != null ? widget.gameObject : field.GetValue(hud) as GameObject;
			if (field.Name.StartsWith("_pb") && part != null && part.transform.parent == hud.transform)
				part.transform.parent = visit.transform;
		}
		// A troop's entry is a prefab of its own, not a child of the HUD.
		hud._troopDisplayPrefab.transform.parent = null;
		hud._consumableDisplayPrefab.transform.parent = null;
		hud._troopDisplayPrefab = (GameObject)Resources.Load("GUI/Panels/CombatTroopDisplay");
		hud._consumableDisplayPrefab = hud._troopDisplayPrefab;
		hud._troops.transform.parent = visit.transform;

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
		menu.MissionUnit = unit;
		menu.MissionGrid = Child(go, "Missions").AddComponent<UIGrid>();
		menu.MapButtons = new List<GameObject>();
		GameObject attack = Child(go, "AttackPlayerButton");
		attack.AddComponent<UIButton>();
		attack.AddComponent<NextButton>();
		menu._pvpButtonLocked = Child(attack, "Locked");
		Child(go, "CloseButton").AddComponent<CloseButton>();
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
		Child(go, "AttackButton").AddComponent<UIButton>().gameObject.AddComponent<AttackCampaignMission>();
		Child(go, "CloseButton").AddComponent<CloseButton>();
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

	/// <summary>The battle log's page (the BATTLELOG panel, the social hub's and the top lists' battle
	/// log): the log fills the grid under "List/Grid" with a row a raid on the player.</summary>
	public static void BattleLogPage(GameObject go)
	{
		bool active = go.activeSelf;
		go.SetActive(false);
		if (go.GetComponent<UIPanel>() == null)
			go.AddComponent<UIPanel>();
		Child(go, "List/Grid").AddComponent<UIGrid>();
		go.AddComponent<BattleLog>();
		go.SetActive(active);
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
