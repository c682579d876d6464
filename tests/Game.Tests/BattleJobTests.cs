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
		foreach (TutorialsManager.Tutorial tutorial in Enum.GetValues(typeof(TutorialsManager.Tutorial)))
		{
			string name = tutorial.ToString();
			Type type = typeof(TutorialsManager).Assembly.GetType(name.Contains("FTUE") ? name : "Tutorial" + name);
			if (type != null && !TutorialsManager.Instance.IsTutorialComplete(tutorial))
				TutorialsManager.Instance.CompleteTutorial((TutorialBase)Activator.CreateInstance(type));
		}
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

	// The battle HUD's card bar, as the HUD's battle layer carries it (its card prefab left out).
	private static BattleControl BattleHud()
	{
		GameObject bar = new GameObject("BattleControl");
		bar.SetActive(false);
		bar.AddComponent<SquadBuilder>();
		BattleControl control = bar.AddComponent<BattleControl>();
		control.unitGrid = new GameObject("Grid").AddComponent<UIGrid>();
		control.itemButtonResources = new System.Collections.Generic.List<BattleControl.ConsumableButtonPrefab>();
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
			Assert.Null(BuildingManager.Instance.dataList.Find(d => d.Type == eBuildingType.RAID_CAMP).ActiveRaidMission);
			Assert.Equal(gold + mission.Gold, GameManager.Instance.GetGoldAmount());
		}
	}

	// The other player's raid on this session's player: a visit, the attack button, and the retreat
	// button before any squad landed. Returns the attacker's id; the defender's device is used again.
	private static string RetreatedRaid(GameSession s, string defender, float seconds = 0)
	{
		string attacker = NewPlayer(s);
		// A squad card as a reward gives it, then the squad chosen on the squad screen.
		ChestManager.GiveCard("SQUAD1", 1);
		s.Settle();
		s.Restart();
		s.Settle();
		PlayerCard squad = CardManager.PlayersCards.Find(c => CardManager.GetCardData(c.Name).Type == eCardType.UNIT);
		CardManager.ClearBattleDeck();
		CardManager.AddCardToBattleDeck(squad.Name, 0);
		CardManager.SaveBattleDeck();
		Visit(s);
		BattleHud();

		// The visit HUD's attack button.
		GameObject attack = new GameObject("BeginAttack");
		BeginAttack begin = attack.AddComponent<BeginAttack>();
		Assert.Equal(defender, begin.target);
		UICamera.Click(attack);
		EngineCollection.StepUntil(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD && RaidManager.Instance.startRaidTimer);
		s.Settle();
		Assert.True(ReplayManager.Instance.IsRecording());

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

	// A row of the battle log as its prefab holds it: the labels, buttons and grids the log fills.
	private static void BattleLogItem(GameObject row)
	{
		row.AddComponent<BoxCollider>();
		foreach (string path in new[] { "Loot/GoldAmount", "Loot/RumAmount", "Level", "Name", "Result/Percentage", "Result/Notoriety", "ResultText" })
			Child(row, path).AddComponent<UILabel>();
		Child(row, "ReplayButton").AddComponent<LoadReplay>();
		Child(row, "Survivors/Grid").AddComponent<UIGrid>();
		Child(row, "AttackButton");
		Child(row, "ProfileButton").AddComponent<ShowPlayerProfile>();
		Child(row, "BG");
		foreach (string star in new[] { "One", "Two", "Three" })
			Child(row, "Result/Stars/" + star);
	}

	private static GameObject Child(GameObject root, string path)
	{
		Transform parent = root.transform;
		foreach (string name in path.Split('/'))
		{
			Transform child = parent.FindChild(name);
			if (child == null)
			{
				child = new GameObject(name).transform;
				child.parent = parent;
			}
			parent = child;
		}
		return parent.gameObject;
	}

	[Fact]
	public void BattleLogShowsTheRaidsOnThePlayer()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Server.OnlineSeconds = 0;
			string defender = GameManager.Instance.PlayerId;
			string defenderDevice = Device();
			string attacker = RetreatedRaid(s, defender, 15);
			string replay = (string)((JObject)JObject.Parse(System.IO.File.ReadAllText(s.Server.DataFile))["attacks"]).Properties().Single().Value["replayId"];
			Assert.False(string.IsNullOrEmpty(replay));
			UseDevice(defenderDevice);
			s.Restart();
			s.Settle();

			// The top lists' battle log page, opened with its button.
			Host.RegisterPrefab("GUI/Buttons/BattleLogItem", BattleLogItem);
			GameObject page = new GameObject("BattleLog");
			page.SetActive(false);
			Child(page, "List/Grid").AddComponent<UIGrid>();
			page.AddComponent<BattleLog>();
			page.SetActive(true);
			Transform grid = page.transform.FindChild("List/Grid");
			EngineCollection.StepUntil(() => grid.childCount > 0);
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

			// The replay button loads what was recorded of the raid.
			UICamera.Click(replayButton);
			EngineCollection.StepUntil(() => ReplayManager.Instance.IsAnyReplayLoaded());
			ReplayRecord record = ReplayManager.Instance.GetActiveRecording();
			Assert.Equal(attacker, record.m_AttackerId);
			Assert.Equal(defender, record.m_VictimId);
			Assert.True(record.GetEventCount() > 2);
		}
	}
}
