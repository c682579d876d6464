using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Battles, raids and replays as the player runs them, against the server stand-in, which keeps the
// other players it can offer as targets.
[Collection("Engine")]
public class BattleJobTests
{
	// Starts the game as a further player on a new device against the session's server, with its
	// tutorials done as a veteran's are; returns the new player's id.
	private static string NewPlayer(GameSession s)
	{
		UseDevice("device-" + Guid.NewGuid().ToString("N"));
		s.Restart();
		GameSession.CompleteTutorials();
		s.Restart();
		return GameManager.Instance.PlayerId;
	}

	private static string Device()
	{
		return Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
	}

	private static void UseDevice(string device)
	{
		Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", device);
	}

	// What the server keeps of a player (its record).
	private static JObject Record(GameSession s, string pid)
	{
		return (JObject)((JObject)JObject.Parse(System.IO.File.ReadAllText(s.Server.DataFile))["players"])[pid]["record"];
	}

	// A building as the server keeps it.
	private static JObject Saved(GameSession s, string buildingId)
	{
		JObject players = (JObject)JObject.Parse(System.IO.File.ReadAllText(s.Server.DataFile))["players"];
		return players.Properties().Select(p => (JObject)p.Value["buildings"]?[buildingId]).First(b => b != null);
	}

	// The player's building of a type as it stands in the stronghold, once placed.
	private static Building PlacedBuilding(eBuildingType type)
	{
		string id = BuildingManager.Instance.dataList.Find(d => d.Type == type).Id;
		EngineCollection.StepUntil(() => Building.GetBuildingByID(id) != null);
		return Building.GetBuildingByID(id);
	}

	// The HUD's "next" button of a visit, as its prefab carries it.
	private static GameObject NextButton()
	{
		GameObject go = new GameObject("NextButton");
		go.AddComponent<UIButton>();
		go.AddComponent<NextButton>();
		return go;
	}

	// Taps "next" and waits until another player's base stands for the visit.
	private static void Visit(GameSession s)
	{
		Assert.True(UICamera.Click(NextButton()), "input refused: disabled " + UICamera.inputDisabled + ", highlight " + UICamera.HasHightLightObj);
		EngineCollection.StepUntil(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD && BuildingManager.Instance.FriendBuildingsReceived);
		s.Settle();
	}

	// The battle HUD's card bar, as the HUD's battle layer carries it: its card prefab (a squad
	// card; a consumable card gets the grenade's button as its child).
	private static BattleControl BattleHud()
	{
		Host.RegisterPrefab("GUI/Buttons/BattleCard", go =>
		{
			go.AddComponent<BoxCollider>();
			go.AddComponent<BattleCardButton>();
			go.AddComponent<SquadBuilderButton>();
		});
		Host.RegisterPrefab("GUI/Buttons/GrenadeBomb", go => go.AddComponent<GrenadeBomb>());
		GameObject bar = new GameObject("BattleControl");
		bar.SetActive(false);
		bar.AddComponent<SquadBuilder>();
		BattleControl control = bar.AddComponent<BattleControl>();
		control.unitGrid = new GameObject("Grid").AddComponent<UIGrid>();
		control.squadButtonResource = (GameObject)Resources.Load("GUI/Buttons/BattleCard");
		GameObject grenade = (GameObject)Resources.Load("GUI/Buttons/GrenadeBomb");
		control.itemButtonResources = new System.Collections.Generic.List<BattleControl.ConsumableButtonPrefab>
		{
			new BattleControl.ConsumableButtonPrefab { type = PowerupType.GrenadeBomb, prefab = grenade, alienPrefab = grenade },
		};
		bar.SetActive(true);
		return control;
	}

	[Fact]
	public void ShieldBoughtInTheShopKeepsThePlayerOutOfSearchesUntilHeGoesOnline()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Server.OnlineSeconds = 0;
			string defender = GameManager.Instance.PlayerId;
			string defenderDevice = Device();
			GameManager.Instance.Skulls = 100;
			s.Settle();

			// The black market's one-day shield card, bought with its button.
			GameObject card = new GameObject("ShieldCard");
			ShopItem item = card.AddComponent<ShopItem>();
			item.category = StoreCategory.SHIELD;
			item.currency = StoreCurrency.PEARLS;
			item.yield = 1;
			item.price = 10;
			GameObject frame = new GameObject("Frame");
			frame.transform.parent = card.transform;
			GameObject button = new GameObject("Buy");
			button.transform.parent = frame.transform;
			button.AddComponent<BuyPremiumButton>();
			UICamera.Click(button);
			s.Settle();

			Assert.Equal(90, GameManager.Instance.Skulls);
			Assert.True(GameManager.Instance.ShieldEnd > NetworkManager.Now.AddHours(23));
			Assert.True(GameManager.Instance.IsImmunityOnCooldown(1));
			Assert.False(GameManager.Instance.IsImmunityOnCooldown(2));

			// On cooldown the same shield can't be bought again.
			UICamera.Click(button);
			s.Settle();
			Assert.Equal(90, GameManager.Instance.Skulls);

			s.Restart();
			s.Settle();
			Assert.Equal(90, GameManager.Instance.Skulls);
			Assert.True(GameManager.Instance.ShieldEnd > NetworkManager.Now.AddHours(23));
			Assert.True(GameManager.Instance.IsImmunityOnCooldown(1));

			// Another player's search finds no one: the only other base is shielded.
			string attacker = NewPlayer(s);
			UICamera.Click(NextButton());
			s.Settle();
			for (int i = 0; i < 10; i++)
				Host.Step();
			Assert.Equal(attacker, GameManager.Instance.CurrentLevel.PlayerId);

			// Going online for battles ends the shield, on the server too.
			UseDevice(defenderDevice);
			s.Restart();
			s.Settle();
			Assert.Equal(defender, GameManager.Instance.PlayerId);
			GameManager.Instance.ActivateOnline();
			s.Settle();
			Assert.False(GameManager.Instance.ShieldEnd > NetworkManager.Now);
			Assert.Null(Record(s, defender)["shield"]);
			s.Restart();
			s.Settle();
			Assert.False(GameManager.Instance.ShieldEnd > NetworkManager.Now);
			Assert.True(GameManager.Instance.IsImmunityOnCooldown(1));
		}
	}

	[Fact]
	public void NextButtonFindsAnotherPlayerAndVisitsHisBase()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Server.OnlineSeconds = 0;
			string defender = GameManager.Instance.PlayerId;
			string defenderMansion = BuildingManager.Instance.dataList.Find(d => d.Type == eBuildingType.MANSION).Id;
			string attacker = NewPlayer(s);
			int rum = GameManager.Instance.GetRumAmount();

			Visit(s);

			Assert.Equal(LevelType.FRIEND_STRONGHOLD, GameManager.Instance.CurrentLevel.LevelType);
			Assert.Equal(defender, GameManager.Instance.CurrentLevel.PlayerId);
			Assert.Contains(Building.AllInstances, b => b.Data != null && b.Data.Id == defenderMansion);
			Assert.Equal(attacker, GameManager.Instance.PlayerId);
			Assert.Equal(rum, GameManager.Instance.GetRumAmount());
		}
	}

	[Fact]
	public void RaidCampExpeditionIsKeptOnTheServerCanBeCancelledAndPaysItsGold()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			// The raid camp window's list, one item a mission as the window fills it.
			Building camp = PlacedBuilding(eBuildingType.RAID_CAMP);
			MissionManager.RaidCampMission mission = MissionManager.Instance.RaidCampMissions.Find(m => m.LevelRequirement <= camp.Level);
			RaidCamp window = new GameObject("RaidCamp").AddComponent<RaidCamp>();
			window.grid = new GameObject("Grid");
			window.ParentBuilding = camp;
			GameObject start = null;
			foreach (MissionManager.RaidCampMission m in MissionManager.Instance.RaidCampMissions)
			{
				RaidCampMissionItem item = new GameObject(m.Id).AddComponent<RaidCampMissionItem>();
				item.missionId = m.Id;
				item.parentPanel = window;
				item.transform.parent = window.grid.transform;
				GameObject button = new GameObject("Start");
				button.transform.parent = item.transform;
				item.buttonScript = button.AddComponent<StartRaidCampMission>();
				if (m == mission)
					start = button;
			}
			int rum = GameManager.Instance.GetRumAmount();

			UICamera.Click(start);
			s.Settle();
			Assert.Equal(mission.Id, camp.Data.ActiveRaidMission.id);
			Assert.Equal(rum - mission.Price, GameManager.Instance.GetRumAmount());
			Assert.Equal(mission.Id, (string)Saved(s, camp.Data.Id)["raidmission"]["id"]);

			// The same button cancels the running raid.
			Assert.True(start.GetComponent<StartRaidCampMission>().InProgress);
			UICamera.Click(start);
			s.Settle();
			Assert.Null(camp.Data.ActiveRaidMission);
			Assert.False(start.GetComponent<StartRaidCampMission>().InProgress);
			Assert.Null(Saved(s, camp.Data.Id)["raidmission"]);

			UICamera.Click(start);
			s.Settle();
			s.Restart();
			s.Settle();
			BuildingData kept = BuildingManager.Instance.dataList.Find(d => d.Type == eBuildingType.RAID_CAMP);
			Assert.Equal(mission.Id, kept.ActiveRaidMission.id);
			Assert.True(kept.GetRaidTimeLeft() > TimeSpan.FromHours(mission.Duration - 1));

			// A raid finished at once (for skulls) pays its gold to the stronghold.
			camp = PlacedBuilding(eBuildingType.RAID_CAMP);
			int cost = NetworkManager.Instance.TimeToSkulls(camp.Data.GetRaidTimeLeft().TotalMinutes, false);
			GameManager.Instance.Skulls = cost + 10;
			int gold = GameManager.Instance.GetGoldAmount();
			camp.Data.InstantFinishRaidMission();
			EngineCollection.StepUntil(() => camp.Data.ActiveRaidMission == null);
			s.Settle();
			Assert.Null(camp.Data.ActiveRaidMission);
			Assert.InRange(GameManager.Instance.Skulls, 10, 10 + mission.Skullmax);
			Assert.Equal(gold + mission.Gold, GameManager.Instance.GetGoldAmount());
			s.Restart();
			s.Settle();
			// The gold stands in the storages once they stand again.
			PlacedBuilding(eBuildingType.RAID_CAMP);
			Assert.Null(BuildingManager.Instance.dataList.Find(d => d.Type == eBuildingType.RAID_CAMP).ActiveRaidMission);
			Assert.Equal(gold + mission.Gold, GameManager.Instance.GetGoldAmount());
		}
	}

	// The other player's raid on this session's player: a visit with the cards given (as a reward
	// gives them, then chosen on the squad screen) and the attack button. Returns the card bar.
	private static BattleControl StartedRaid(GameSession s, string defender, params string[] cards)
	{
		foreach (string card in cards)
			ChestManager.GiveCard(card, 1);
		s.Settle();
		s.Restart();
		s.Settle();
		CardManager.ClearBattleDeck();
		for (int i = 0; i < cards.Length; i++)
			CardManager.AddCardToBattleDeck((eCardName)Enum.Parse(typeof(eCardName), cards[i]), i);
		CardManager.SaveBattleDeck();
		Visit(s);
		BattleControl hud = BattleHud();

		// The visit HUD's attack button.
		GameObject attack = new GameObject("BeginAttack");
		BeginAttack begin = attack.AddComponent<BeginAttack>();
		Assert.Equal(defender, begin.target);
		UICamera.Click(attack);
		EngineCollection.StepUntil(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD && RaidManager.Instance.startRaidTimer);
		s.Settle();
		Assert.True(ReplayManager.Instance.IsRecording());
		return hud;
	}

	// The other player's raid on this session's player, retreated before any squad landed (after
	// the given time). Returns the attacker's id; the defender's device is used again.
	private static string RetreatedRaid(GameSession s, string defender, float seconds = 0)
	{
		string attacker = NewPlayer(s);
		StartedRaid(s, defender, "SQUAD1");

		// The battle HUD's retreat button, no squad landed (after the given time): the raid ends at once, lost.
		Host.Advance(seconds);
		Host.Step();
		GameObject retreat = new GameObject("Retreat");
		retreat.AddComponent<FinishRaid>();
		Assert.True(UICamera.Click(retreat));
		EngineCollection.StepUntil(() => PanelConquered.Instance != null);
		s.Settle();
		return attacker;
	}

	[Fact]
	public void AttackEndedByRetreatIsKeptForBothPlayers()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Server.OnlineSeconds = 0;
			string defender = GameManager.Instance.PlayerId;
			string attacker = RetreatedRaid(s, defender);

			Assert.Equal(PanelContainer.ContainerID.COLONY_CONQUERED, GUIManager.Instance.CurrentInGamePanelID);
			Assert.False(ReplayManager.Instance.IsRecording());
			JObject kept = (JObject)((JObject)JObject.Parse(System.IO.File.ReadAllText(s.Server.DataFile))["attacks"]).Properties().Single().Value;
			Assert.Equal(attacker, (string)kept["attacker"]);
			Assert.Equal(defender, (string)kept["defender"]);
			Assert.Equal(0, (int)kept["stars"]);
			Assert.Equal(1, (int)Record(s, attacker)["failed_attacks_in_row"]);
			Assert.Null(Record(s, defender)["shield"]);
		}
	}

	// A finger put down on a point of the battlefield and lifted.
	private static void Tap(Vector3 point)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint(point);
		Host.SetTouches(new Touch { phase = TouchPhase.Began, position = screen });
		Host.Step();
		Host.SetTouches(new Touch { phase = TouchPhase.Ended, position = screen });
		Host.Step();
		Host.SetTouches();
	}

	// Runs the battle's frames, a tenth of a second of game time apart, until done.
	private static void Fight(Func<bool> done)
	{
		EngineCollection.StepUntil(() =>
		{
			Host.Advance(0.1f);
			return done();
		});
	}

	[Fact]
	public void LandedSquadDestroysABuildingAndTheRaidIsKept()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Server.OnlineSeconds = 0;
			string defender = GameManager.Instance.PlayerId;
			// The defender's rifle tower, finished at once with skulls.
			Assert.True(BaseJobTests.Build(s, eBuildingType.RIFLE_TOWER).InstantFinishUpgrade());
			s.Settle();
			string attacker = NewPlayer(s);
			BattleControl hud = StartedRaid(s, defender, "SQUAD1");
			Building[] targets = Building.AllInstances.Where(b => b != null && b.enemyBuilding).ToArray();

			// The squad's card, then a tap on the beach: the squad lands there.
			BattleCardButton card = hud.unitGrid.GetComponentInChildren<BattleCardButton>();
			Assert.True(UICamera.Click(card.gameObject));
			Tap(SpawnZone.instance.transform.position);
			Assert.Equal(1, SquadManager.Instance.GetSquadCount());
			Assert.True(card.Spawned);
			Assert.All(BaseSoldierAI.PlayerInstances, u => Assert.True(SpawnZone.instance.IsPointInside(u.transform.position)));

			// The squad walks to the base and hits it until a building falls; the tower shoots back.
			Fight(() => targets.Any(b => b.Hitpoints < b.maxHitpoints));
			Assert.Contains(targets, b => b.Hitpoints < b.maxHitpoints && !b.Destroyed);
			Fight(() => targets.Any(b => b.Destroyed));
			Fight(() => BaseSoldierAI.PlayerInstances.Any(u => u.m_iHitpoints < u.maxHitpoints));
			Assert.Contains(BaseSoldierAI.PlayerInstances, u => u.m_iHitpoints < u.maxHitpoints);
			int percent = RaidManager.Instance.RaidProgressPercent;
			Assert.True(percent > 0);

			// The retreat button: the squad goes back to the ships and the raid ends.
			GameObject retreat = new GameObject("Retreat");
			retreat.AddComponent<FinishRaid>();
			Assert.True(UICamera.Click(retreat));
			Fight(() => PanelConquered.Instance != null);
			s.Settle();

			JObject kept = (JObject)((JObject)JObject.Parse(System.IO.File.ReadAllText(s.Server.DataFile))["attacks"]).Properties().Single().Value;
			Assert.Equal(attacker, (string)kept["attacker"]);
			Assert.Equal(percent, (int)kept["percent"]);
		}
	}

	[Fact]
	public void GrenadeThrownInBattleIsSpentAndDamagesOnlyWhatIsInItsRange()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Server.OnlineSeconds = 0;
			string defender = GameManager.Instance.PlayerId;
			string attacker = NewPlayer(s);
			BattleControl hud = StartedRaid(s, defender, "POWERUP1");
			BattleCardButton card = hud.unitGrid.GetComponentInChildren<BattleCardButton>();
			Assert.Equal(2, card.GetConsumableCount());
			Building[] buildings = Building.AllInstances.Where(b => b != null && b.enemyBuilding).ToArray();
			Building target = buildings.First(b => BuildingManager.IsMansion(b.buildingType));
			Vector3 at = target.transform.position;
			float range = UnitManager.Instance.GetConsumableAOE(PowerupType.GrenadeBomb);
			Assert.Contains(buildings, b => ToolKit.SqrDistance2D(b.transform.position, at) > range * range);

			// The grenade's card arms it; a tap on the mansion throws it there: what stands in its
			// range loses the grenade's damage, the rest nothing.
			Assert.True(UICamera.Click(card.gameObject));
			Tap(at);
			Fight(() => target.Hitpoints < target.maxHitpoints);
			int damage = UnitManager.Instance.GetConsumableEffect(PowerupType.GrenadeBomb);
			foreach (Building b in buildings)
				Assert.Equal(ToolKit.SqrDistance2D(b.transform.position, at) <= range * range ? b.maxHitpoints - damage : b.maxHitpoints, b.Hitpoints);
			Assert.Equal(1, card.GetConsumableCount());

			// With nothing else to send the raid ends, and the thrown grenade is kept on the card.
			Fight(() => PanelConquered.Instance != null);
			s.Settle();
			JObject cards = (JObject)((JObject)JObject.Parse(System.IO.File.ReadAllText(s.Server.DataFile))["players"])[attacker]["cards"];
			Assert.Equal("GrenadeBomb", (string)cards["POWERUP1"]["damage"][0]["powerup"]);
			Assert.Equal(1, (int)cards["POWERUP1"]["damage"][0]["amount"]);
			s.Restart();
			s.Settle();
			Assert.Equal(1, CardManager.GetPlayerCard(eCardName.POWERUP1).GetDamagedAmount());
		}
	}

	// A row of the battle log as its prefab holds it: the labels, buttons and grids the log fills.
	private static void BattleLogItem(GameObject row)
	{
		row.AddComponent<BoxCollider>();
		foreach (string path in new[] { "Loot/GoldAmount", "Loot/RumAmount", "Level", "Name", "Result/Percentage", "Result/Notoriety", "ResultText" })
			Scenes.Child(row, path).AddComponent<UILabel>();
		Scenes.Child(row, "ReplayButton").AddComponent<LoadReplay>();
		Scenes.Child(row, "Survivors/Grid").AddComponent<UIGrid>();
		Scenes.Child(row, "AttackButton");
		Scenes.Child(row, "ProfileButton").AddComponent<ShowPlayerProfile>();
		Scenes.Child(row, "BG");
		foreach (string star in new[] { "One", "Two", "Three" })
			Scenes.Child(row, "Result/Stars/" + star);
	}

	// The top lists' battle log page, opened with its button; returns its grid of rows once filled.
	private static Transform BattleLogRows()
	{
		Host.RegisterPrefab("GUI/Buttons/BattleLogItem", BattleLogItem);
		GameObject page = new GameObject("BattleLog");
		page.SetActive(false);
		Scenes.Child(page, "List/Grid").AddComponent<UIGrid>();
		page.AddComponent<BattleLog>();
		page.SetActive(true);
		Transform grid = page.transform.FindChild("List/Grid");
		EngineCollection.StepUntil(() => grid.childCount > 0);
		return grid;
	}

	// The types of the buildings that stand in the level.
	private static string[] Buildings()
	{
		return Building.AllInstances.Select(b => b.buildingType.ToString()).OrderBy(t => t).ToArray();
	}

	[Fact]
	public void BattleLogShowsTheRaidsOnThePlayerAndPlaysTheirReplay()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Server.OnlineSeconds = 0;
			string defender = GameManager.Instance.PlayerId;
			string defenderDevice = Device();
			string attacker = RetreatedRaid(s, defender, 15);
			string scene = Application.loadedLevelName;
			string replay = (string)((JObject)JObject.Parse(System.IO.File.ReadAllText(s.Server.DataFile))["attacks"]).Properties().Single().Value["replayId"];
			Assert.False(string.IsNullOrEmpty(replay));
			JObject kept = (JObject)((JObject)JObject.Parse(System.IO.File.ReadAllText(s.Server.DataFile))["replays"]).Properties().Single().Value;
			Assert.Equal(scene, (string)kept["SceneName"]);
			string[] recorded = kept["Events"].Where(e => (string)e["O"] == "SB").Select(e => (string)e["B"]).OrderBy(t => t).ToArray();
			UseDevice(defenderDevice);
			s.Restart();
			s.Settle();

			Transform grid = BattleLogRows();
			s.Settle();

			Assert.Equal(1, grid.childCount);
			Transform row = grid.GetChild(0);
			Assert.Equal(attacker, row.FindChild("ProfileButton").GetComponent<ShowPlayerProfile>().playerId);
			Assert.Equal(Language.Get("UI_YOU_WON", Language.Sections.Text), row.FindChild("ResultText").GetComponent<UILabel>().text);
			Assert.Equal("0", row.FindChild("Loot/GoldAmount").GetComponent<UILabel>().text);
			Assert.False(row.FindChild("Result/Stars/One").gameObject.activeSelf);
			GameObject replayButton = row.FindChild("ReplayButton").gameObject;
			Assert.True(replayButton.activeSelf);
			Assert.Equal(replay, replayButton.GetComponent<LoadReplay>().ReplayId);

			// The replay button loads what was recorded of the raid and plays it in its stronghold.
			UICamera.Click(replayButton);
			EngineCollection.StepUntil(() => ReplayManager.Instance.IsReplaying() && Application.loadedLevelName == scene);
			ReplayRecord record = ReplayManager.Instance.GetActiveRecording();
			Assert.Equal(attacker, record.m_AttackerId);
			Assert.Equal(defender, record.m_VictimId);
			Assert.Equal(LevelType.REPLAY, GameManager.Instance.CurrentLevel.LevelType);
			Assert.Equal(scene, ReplayManager.Instance.GetPlaybackSceneName());

			// The attacked base stands again as it was, to the raid's end.
			EngineCollection.StepUntil(() => Buildings().Length == recorded.Length);
			Assert.Equal(recorded, Buildings());
			Assert.True(ReplayManager.Instance.GetPlaybackTimeLeft() > 0);
			Host.Advance(20);
			EngineCollection.StepUntil(() => ReplayManager.Instance.GetPlaybackTimeLeft() == 0);
			Assert.Equal(LevelType.REPLAY, GameManager.Instance.CurrentLevel.LevelType);
			Assert.Equal(recorded, Buildings());
		}
	}

	[Fact]
	public void CampaignMissionPickedOnTheMapIsRaidedAndKeptAsAColony()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			string pid = GameManager.Instance.PlayerId;
			// The battle menu makes its campaign buttons from their prefab; the first campaign is open.
			GameObject unit = new GameObject("MissionUnit");
			OpenMap prefab = unit.AddComponent<OpenMap>();
			prefab.starsLabel = Scenes.Child(unit, "Stars").AddComponent<UILabel>();
			GameObject menu = new GameObject("BattleAhoi");
			menu.SetActive(false);
			BattleAhoiMenu battleMenu = menu.AddComponent<BattleAhoiMenu>();
			battleMenu._pvpButtonLocked = Scenes.Child(menu, "PvpLocked");
			battleMenu.MissionUnit = unit;
			battleMenu.MissionGrid = Scenes.Child(menu, "Grid").AddComponent<UIGrid>();
			battleMenu.MapButtons = new System.Collections.Generic.List<GameObject>();
			menu.SetActive(true);
			Host.Step();
			Assert.Equal("0/6", battleMenu.MapButtons[0].GetComponent<OpenMap>().starsLabel.text);

			// A locked campaign stays shut; the open one shows its missions on the map.
			Host.RegisterPrefab("GUI/Panels/CampaignMissionSelection", map =>
			{
				map.AddComponent<UIPanel>();
				Scenes.Child(map, "CAMPAIGN1_MISSION1").AddComponent<CampaignMissionButton>().missionId = "CAMPAIGN1_MISSION1";
			});
			UICamera.Click(battleMenu.MapButtons[1]);
			Assert.NotEqual(PanelContainer.ContainerID.MAP, GUIManager.Instance.CurrentInGamePanelID);
			UICamera.Click(battleMenu.MapButtons[0]);
			Assert.Equal(PanelContainer.ContainerID.MAP, GUIManager.Instance.CurrentInGamePanelID);
			UICamera.Click(UnityEngine.Object.FindObjectOfType<CampaignMissionButton>().gameObject);
			CampaignMission mission = RaidManager.Instance.GetCurrentCampaignMission();
			Assert.Equal("CAMPAIGN1_MISSION1", mission.Id);
			Assert.Equal(500, mission.LootAmounts.Get(InGameCurrency.GOLD));
			Assert.Equal("SQUAD2", ChestManager.GetChestByLevelID(mission.Id).Single().CardId);

			// The map's attack button loads the mission's camp: its placements prefab holds a loader a
			// building. The retreat button, no squad landed, ends the raid at once, lost.
			Host.RegisterPrefab("Level/BuildingPlacements/CAMPAIGN1_MISSION1", camp =>
			{
				PrefabLoaderBuildings loader = Scenes.Child(camp, "Mansion").AddComponent<PrefabLoaderBuildings>();
				loader.PrefabLocation = "Slots/MANSION";
				loader.level = 1;
			});
			GameManager.Instance.LoadLevel(GameManager.GetEnemyStrongholdScene(), LevelType.EVIL_PIRATE_CAMP, string.Empty, mission.Id);
			EngineCollection.StepUntil(() => Application.loadedLevelName == GameManager.GetEnemyStrongholdScene());
			BattleHud();
			EngineCollection.StepUntil(() => RaidManager.Instance.startRaidTimer);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<EnemyColony>());
			UICamera.Click(new GameObject("Retreat", typeof(FinishRaid)));
			EngineCollection.StepUntil(() => PanelConquered.Instance != null);
			s.Settle();

			JObject colony = (JObject)JObject.Parse(System.IO.File.ReadAllText(s.Server.DataFile))["players"][pid]["colonies"][mission.Id];
			Assert.Equal(1, (int)colony["tries"]);
			Assert.Equal(0, (int)colony["stars"]);
			s.Restart();
			s.Settle();
			Assert.True(GameManager.Instance.CampaignMissions.HasLevelBeenPlayed(mission.Id));
			Assert.False(GameManager.Instance.CampaignMissions.IsLevelConquered(mission.Id));
		}
	}
}
