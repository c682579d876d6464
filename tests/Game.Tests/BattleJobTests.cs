using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Battles, raids and replays as the player taps through them, against the server stand-in, which
// keeps the other players it can offer as targets.
[Collection("Engine")]
public class BattleJobTests
{
	// A veteran with the given cards in his battle deck, on a server that counts no one as online.
	private static GameSession Veteran(params string[] deck)
	{
		GameSession s = new GameSession(veteran: true);
		s.Server.OnlineSeconds = 0;
		if (deck.Length > 0)
			Deal(s, deck);
		else
			Home(s);
		return s;
	}

	// The server gives the player the cards and makes them his battle deck; the game starts again.
	private static void Deal(GameSession s, string[] deck)
	{
		string pid = GameManager.Instance.PlayerId;
		foreach (string card in deck)
			Post(s, "/cardsystem/card/" + pid, new JObject { ["card_id"] = card, ["amount"] = 1 });
		Post(s, "/cardsystem/player_deck/" + pid, new JArray(deck.Select((card, slot) => new JObject { ["card"] = card, ["slot"] = slot })));
		s.Restart();
		Home(s);
	}

	// Another player, on a device of his own, with his tutorials done and the given battle deck;
	// returns his id.
	private static string NewPlayer(GameSession s, params string[] deck)
	{
		UseDevice("device-" + Guid.NewGuid().ToString("N"));
		s.Restart();
		GameSession.CompleteTutorials();
		Deal(s, deck);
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

	private static void Post(GameSession s, string path, JToken data, string owner = null)
	{
		Dictionary<string, string> form = new Dictionary<string, string> { ["data"] = data.ToString() };
		if (owner != null)
			form["plrId"] = owner;
		using (HttpClient http = new HttpClient())
			http.PostAsync(s.Server.Url + path, new FormUrlEncodedContent(form)).Result.EnsureSuccessStatusCode();
	}

	// What the server keeps: the players, a player's record, the raids.
	private static JObject Stored(GameSession s, string section)
	{
		return (JObject)JObject.Parse(System.IO.File.ReadAllText(s.Server.DataFile))[section];
	}

	private static JObject Record(GameSession s, string pid)
	{
		return (JObject)Stored(s, "players")[pid]["record"];
	}

	private static JObject Raid(GameSession s)
	{
		return (JObject)Stored(s, "attacks").Properties().Single().Value;
	}

	// The player's stronghold with its buildings standing and the HUD on screen.
	private static void Home(GameSession s)
	{
		EngineCollection.StepUntil(() => Taps.Find("Stronghold_Layer/BattleMenuButton") != null
			&& Building.AllInstances.Count(b => b != null) >= BuildingManager.Instance.dataList.Count);
		s.Settle();
	}

	// The HUD's battle button opens the squad selection, whose go button opens the battle menu.
	private static void BattleMenu(GameSession s)
	{
		Taps.Tap("Stronghold_Layer/BattleMenuButton");
		EngineCollection.StepUntil(() => SelectionSlots.instance != null && SelectionSlots.instance.slots.Any(slot => slot.cardName != eCardName.NONE));
		Taps.Tap("goButtons/Go");
		s.Settle();
		Assert.Equal(PanelContainer.ContainerID.BATTLE_MENU, GUIManager.Instance.CurrentInGamePanelID);
	}

	// The battle menu's attack-a-player button finds another player and the visit of his base starts.
	private static void Visit(GameSession s)
	{
		BattleMenu(s);
		Taps.Tap("AttackPlayerButton");
		EngineCollection.StepUntil(() => Taps.Find("FriendStronghold_Layer/AttackButton") != null && BuildingManager.Instance.FriendBuildingsReceived);
		s.Settle();
	}

	// The other player's raid on this session's player, from a visit: the attack button starts it.
	private static void Attack(GameSession s)
	{
		Visit(s);
		Taps.Tap("FriendStronghold_Layer/AttackButton");
		EngineCollection.StepUntil(() => RaidManager.Instance.startRaidTimer && Taps.Find("BattleControl/unitGrid/BattleCard") != null);
		s.Settle();
	}

	// The battle HUD's retreat button: the raid ends and its result panel shows.
	private static void Retreat(GameSession s)
	{
		Taps.Tap("RetreatButton");
		Fight(() => PanelConquered.Instance != null);
		s.Settle();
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

	// The gold and rum the player's buildings hold on the server: stored, and uncollected at the raid camp
	// and the distillery.
	private static (double gold, double rum) Held(GameSession s, string pid)
	{
		JObject[] buildings = ((JObject)Stored(s, "players")[pid]["buildings"]).Properties().Select(p => (JObject)p.Value).ToArray();
		Func<string, string, double> held = (field, producer) => buildings.Sum(b => ((double?)b[field] ?? 0) + ((string)b["building"] == producer ? (double?)b["item_amount"] ?? 0 : 0));
		return (held("goldamount", "RAID_CAMP"), held("rumamount", "DISTILLERY"));
	}

	private static Building[] EnemyBuildings()
	{
		return Building.AllInstances.Where(b => b != null && b.enemyBuilding).ToArray();
	}

	[Fact]
	public void AttackPlayerFindsAnotherPlayerAndShowsWhatHisBuildingsHold()
	{
		using (GameSession s = Veteran())
		{
			string defender = GameManager.Instance.PlayerId;
			string attacker = NewPlayer(s, "SQUAD1");
			// The defender's mansion holds gold and rum (put there by the server).
			JObject mansion = (JObject)((JObject)Stored(s, "players")[defender]["buildings"]).Properties().Select(p => p.Value).First(b => (string)b["building"] == "MANSION");
			mansion["goldamount"] = 80;
			mansion["rumamount"] = 60;
			Post(s, "/buildings/" + mansion["_id"], mansion, defender);
			int rum = GameManager.Instance.GetRumAmount();

			Visit(s);

			Assert.Equal(LevelType.FRIEND_STRONGHOLD, GameManager.Instance.CurrentLevel.LevelType);
			Assert.Equal(defender, GameManager.Instance.CurrentLevel.PlayerId);
			Assert.Contains(Building.AllInstances, b => b != null && b.Data != null && b.Data.Id == (string)mansion["_id"]);
			Assert.Equal("80", HUDPanel.instance._pbLootGoldLabel.text);
			Assert.Equal("60", HUDPanel.instance._pbLootRumLabel.text);
			Assert.Equal(attacker, GameManager.Instance.PlayerId);
			Assert.Equal(rum, GameManager.Instance.GetRumAmount());

			// The visit's home button takes the player home.
			Taps.Tap("FriendStronghold_Layer/HomeButton");
			Home(s);
			Assert.Equal(LevelType.PLAYER_STRONGHOLD, GameManager.Instance.CurrentLevel.LevelType);
			Assert.Equal(attacker, GameManager.Instance.CurrentLevel.PlayerId);
		}
	}

	[Fact]
	public void NoOtherPlayerToAttackShowsItsDialogAndTheSearchCanBeTappedAgain()
	{
		using (GameSession s = Veteran("SQUAD1"))
		{
			BattleMenu(s);
			Taps.Tap("AttackPlayerButton");
			s.Settle();

			OkDialog dialog = UnityEngine.Object.FindObjectOfType<OkDialog>();
			Assert.Equal(Language.Get("NO_TARGET_MESSAGE", "Text"), dialog.textLabel.text);
			Taps.Tap("OkDialog/OkButton");
			Host.Step();
			Assert.Null(UnityEngine.Object.FindObjectOfType<OkDialog>());
			Assert.True(Taps.Find("AttackPlayerButton").GetComponent<UIButton>().isEnabled);
			Assert.Equal(LevelType.PLAYER_STRONGHOLD, GameManager.Instance.CurrentLevel.LevelType);
		}
	}

	[Fact]
	public void AttackEndedByRetreatIsKeptForBothPlayersAndTheAttackerGoesHome()
	{
		using (GameSession s = Veteran())
		{
			string defender = GameManager.Instance.PlayerId;
			string attacker = NewPlayer(s, "SQUAD1");
			Attack(s);
			Assert.True(ReplayManager.Instance.IsRecording());

			// No squad landed: the raid ends at once, lost.
			Retreat(s);

			Assert.Equal(PanelContainer.ContainerID.COLONY_CONQUERED, GUIManager.Instance.CurrentInGamePanelID);
			Assert.False(ReplayManager.Instance.IsRecording());
			JObject raid = Raid(s);
			Assert.Equal(attacker, (string)raid["attacker"]);
			Assert.Equal(defender, (string)raid["defender"]);
			Assert.Equal(0, (int)raid["stars"]);
			Assert.Equal(1, (int)Record(s, attacker)["failed_attacks_in_row"]);
			Assert.Null(Record(s, defender)["shield"]);

			// The result panel's button takes the attacker home.
			Taps.Tap("Panel - Conquered/button");
			Home(s);
			Assert.Null(UnityEngine.Object.FindObjectOfType<PanelConquered>());
			Assert.Equal(LevelType.PLAYER_STRONGHOLD, GameManager.Instance.CurrentLevel.LevelType);
			Assert.Equal(attacker, GameManager.Instance.CurrentLevel.PlayerId);
		}
	}

	[Fact]
	public void LandedSquadDestroysABuildingAndTheRaidIsKept()
	{
		using (GameSession s = Veteran())
		{
			string defender = GameManager.Instance.PlayerId;
			string attacker = NewPlayer(s, "SQUAD1");
			JObject mansion = (JObject)((JObject)Stored(s, "players")[defender]["buildings"]).Properties().Select(p => p.Value).First(b => (string)b["building"] == "MANSION");
			mansion["goldamount"] = 80;
			mansion["rumamount"] = 60;
			Post(s, "/buildings/" + mansion["_id"], mansion, defender);
			int gold = GameManager.Instance.GetGoldAmount();
			int rum = GameManager.Instance.GetRumAmount();
			int pearls = GameManager.Instance.SpecialCurrency;
			(double gold, double rum) held = Held(s, defender);
			Attack(s);
			Building[] targets = EnemyBuildings();

			// The squad's card, then a touch on the beach: the squad lands there.
			BattleCardButton card = Taps.Find("BattleControl/unitGrid/BattleCard").GetComponent<BattleCardButton>();
			Taps.Tap(card.gameObject);
			Taps.Touch(SpawnZone.instance.gameObject);
			Assert.Equal(1, SquadManager.Instance.GetSquadCount());
			Assert.True(card.Spawned);
			Assert.All(BaseSoldierAI.PlayerInstances, u => Assert.True(SpawnZone.instance.IsPointInside(u.transform.position)));

			// The squad walks to the base and hits it until a building falls.
			Fight(() => targets.Any(b => b.Hitpoints < b.maxHitpoints));
			Assert.Contains(targets, b => b.Hitpoints < b.maxHitpoints && !b.Destroyed);
			Fight(() => targets.Any(b => b.Destroyed));
			Assert.True(RaidManager.Instance.RaidProgressPercent > 0);

			// The fallen mansion wins the raid and leaves a treasure chest.
			Fight(() => RaidManager.Instance.IsMainbuildingDestroyed());
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<TreasurePickup>());
			int percent = RaidManager.Instance.RaidProgressPercent;

			// The retreat button calls the squad back to the ships and the raid ends.
			Retreat(s);
			Assert.Equal(attacker, (string)Raid(s)["attacker"]);
			Assert.Equal(percent, (int)Raid(s)["percent"]);
			Assert.True((int)Raid(s)["stars"] >= 1);

			// The loot and the chest's gold reach the attacker's storages, also after a restart.
			int loot = (int)Raid(s)["gold"] + RaidManager.Instance.GetGoldFromChests();
			Assert.True((int)Raid(s)["gold"] > 0 && RaidManager.Instance.GetGoldFromChests() > 0);
			Assert.Equal(gold + loot, GameManager.Instance.GetGoldAmount());
			Assert.Equal(rum + (int)Raid(s)["rum"], GameManager.Instance.GetRumAmount());
			// The chest pays its pearls (the server's PEARL_REWARD_CHEST, 5 a chest).
			Assert.True(RaidManager.Instance.GetCollectedPearls() > 0);
			Assert.Equal(pearls + RaidManager.Instance.GetCollectedPearls(), GameManager.Instance.SpecialCurrency);
			// What was carried off is gone from the defender's buildings.
			Assert.Equal((held.gold - (int)Raid(s)["gold"], held.rum - (int)Raid(s)["rum"]), Held(s, defender));
			s.Restart();
			Home(s);
			Assert.Equal(gold + loot, GameManager.Instance.GetGoldAmount());
			Assert.Equal(rum + (int)Raid(s)["rum"], GameManager.Instance.GetRumAmount());
		}
	}

	[Fact]
	public void GrenadeThrownInBattleIsSpentAndDamagesOnlyWhatIsInItsRange()
	{
		using (GameSession s = Veteran())
		{
			string attacker = NewPlayer(s, "SQUAD1", "POWERUP1");
			Attack(s);
			BattleCardButton card = UnityEngine.Object.FindObjectsOfType<BattleCardButton>().Single(c => c.itemButton != null);
			Assert.Equal(2, card.GetConsumableCount());
			Building[] buildings = EnemyBuildings();
			Building target = buildings.First(b => BuildingManager.IsMansion(b.buildingType));
			Vector3 at = target.transform.position;
			float range = UnitManager.Instance.GetConsumableAOE(PowerupType.GrenadeBomb);
			Assert.Contains(buildings, b => ToolKit.SqrDistance2D(b.transform.position, at) > range * range);

			// The grenade's card arms it; a touch on the mansion throws it there: what stands in its
			// range loses the grenade's damage, the rest nothing.
			Taps.Tap(card.gameObject);
			Taps.Touch(target.gameObject);
			Fight(() => target.Hitpoints < target.maxHitpoints);
			int damage = UnitManager.Instance.GetConsumableEffect(PowerupType.GrenadeBomb);
			foreach (Building b in buildings)
				Assert.Equal(ToolKit.SqrDistance2D(b.transform.position, at) <= range * range ? b.maxHitpoints - damage : b.maxHitpoints, b.Hitpoints);
			Assert.Equal(1, card.GetConsumableCount());

			// The raid over, the thrown grenade is kept on the card.
			Retreat(s);
			JObject cards = (JObject)Stored(s, "players")[attacker]["cards"];
			Assert.Equal("GrenadeBomb", (string)cards["POWERUP1"]["damage"][0]["powerup"]);
			Assert.Equal(1, (int)cards["POWERUP1"]["damage"][0]["amount"]);
			s.Restart();
			Home(s);
			Assert.Equal(1, CardManager.GetPlayerCard(eCardName.POWERUP1).GetDamagedAmount());
		}
	}

	// The types of the buildings that stand in the level.
	private static string[] Buildings()
	{
		return Building.AllInstances.Where(b => b != null).Select(b => b.buildingType.ToString()).OrderBy(t => t).ToArray();
	}

	[Fact]
	public void BattleLogShowsTheRaidsOnThePlayerAndPlaysTheirReplay()
	{
		using (GameSession s = Veteran())
		{
			string defender = GameManager.Instance.PlayerId;
			string defenderDevice = Device();
			string attacker = NewPlayer(s, "SQUAD1");
			Attack(s);
			string scene = Application.loadedLevelName;
			Host.Advance(15);
			Host.Step();
			Retreat(s);
			JObject replay = (JObject)Stored(s, "replays").Properties().Single().Value;
			Assert.Equal((string)replay["_id"], (string)Raid(s)["replayId"]);
			string[] recorded = replay["Events"].Where(e => (string)e["O"] == "SB").Select(e => (string)e["B"]).OrderBy(t => t).ToArray();
			UseDevice(defenderDevice);
			s.Restart();
			Home(s);

			// The HUD's battle log button opens the log: a row a raid on the player.
			Taps.Tap("Stronghold_Layer/BattleLogButton");
			EngineCollection.StepUntil(() => Taps.Find("BattleLog/List/Grid/BattleLogItem/ReplayButton") != null);
			Transform row = Taps.Find("BattleLog/List/Grid/BattleLogItem").transform;
			Assert.Equal(1, row.parent.childCount);
			Assert.Equal(attacker, row.FindChild("ProfileButton").GetComponent<ShowPlayerProfile>().playerId);
			Assert.Equal(Language.Get("UI_YOU_WON", Language.Sections.Text), row.FindChild("ResultText").GetComponent<UILabel>().text);
			Assert.Equal("0", row.FindChild("Loot/GoldAmount").GetComponent<UILabel>().text);
			Assert.False(row.FindChild("Result/Stars/One").gameObject.activeSelf);

			// The replay button plays what was recorded of the raid in its stronghold, the attacked
			// base standing again as it was, to the raid's end.
			Taps.Tap(row.FindChild("ReplayButton").gameObject);
			EngineCollection.StepUntil(() => ReplayManager.Instance.IsReplaying() && Application.loadedLevelName == scene);
			ReplayRecord record = ReplayManager.Instance.GetActiveRecording();
			Assert.Equal(attacker, record.m_AttackerId);
			Assert.Equal(defender, record.m_VictimId);
			Assert.Equal(LevelType.REPLAY, GameManager.Instance.CurrentLevel.LevelType);
			EngineCollection.StepUntil(() => Buildings().Length == recorded.Length);
			Assert.Equal(recorded, Buildings());
			Host.Advance(20);
			EngineCollection.StepUntil(() => ReplayManager.Instance.GetPlaybackTimeLeft() == 0);
			Assert.Equal(recorded, Buildings());

			// The replay's home button takes the player back.
			Taps.Tap("Replay_Layer/HomeButton");
			Home(s);
			Assert.Equal(LevelType.PLAYER_STRONGHOLD, GameManager.Instance.CurrentLevel.LevelType);
		}
	}

	[Fact]
	public void CampaignMissionPickedOnTheMapIsRaidedAndKeptAsAColony()
	{
		using (GameSession s = Veteran("SQUAD1"))
		{
			string pid = GameManager.Instance.PlayerId;
			BattleMenu(s);
			// A campaign button each; the first campaign is open, the second stays shut.
			Assert.Equal("0/6", Taps.Find("Missions/MissionUnit[1]").GetComponent<OpenMap>().starsLabel.text);
			Taps.Tap("Missions/MissionUnit[2]");
			Assert.Equal(PanelContainer.ContainerID.BATTLE_MENU, GUIManager.Instance.CurrentInGamePanelID);
			Taps.Tap("Missions/MissionUnit[1]");
			Assert.Equal(PanelContainer.ContainerID.MAP, GUIManager.Instance.CurrentInGamePanelID);
			// It shows the first campaign's camps only: the second's takes no tap.
			Assert.Throws<InvalidOperationException>(() => Taps.Tap("CampaignMissionSelection/Missions/CAMPAIGN2_MISSION1"));

			// A mission picked on the map; its attack button loads its camp.
			Taps.Tap("CampaignMissionSelection/Missions/CAMPAIGN1_MISSION1");
			Taps.Tap("CampaignMissionSelection/AttackButton");
			EngineCollection.StepUntil(() => RaidManager.Instance.startRaidTimer && Taps.Find("RetreatButton") != null);
			Assert.Equal(LevelType.EVIL_PIRATE_CAMP, GameManager.Instance.CurrentLevel.LevelType);
			Assert.Equal("CAMPAIGN1_MISSION1", RaidManager.LastCampaignId);
			Assert.Contains(EnemyBuildings(), b => BuildingManager.IsMansion(b.buildingType));

			// No squad landed: the retreat ends the raid at once, lost, and the try is kept.
			Retreat(s);
			JObject colony = (JObject)Stored(s, "players")[pid]["colonies"]["CAMPAIGN1_MISSION1"];
			Assert.Equal(1, (int)colony["tries"]);
			Assert.Equal(0, (int)colony["stars"]);
			s.Restart();
			Home(s);
			Assert.True(GameManager.Instance.CampaignMissions.HasLevelBeenPlayed("CAMPAIGN1_MISSION1"));
			Assert.False(GameManager.Instance.CampaignMissions.IsLevelConquered("CAMPAIGN1_MISSION1"));

			// Attacked again and left untouched: the raid's time runs out with the idle dialog's four
			// minutes, whose OK brings the stronghold back with the player's gold.
			int gold = GameManager.Instance.GetGoldAmount();
			BattleMenu(s);
			Taps.Tap("Missions/MissionUnit[1]");
			Taps.Tap("CampaignMissionSelection/Missions/CAMPAIGN1_MISSION1");
			Taps.Tap("CampaignMissionSelection/AttackButton");
			EngineCollection.StepUntil(() => RaidManager.Instance.startRaidTimer);
			GameSession.RestartWhenIdle();
			Home(s);
			Assert.Equal(LevelType.PLAYER_STRONGHOLD, GameManager.Instance.CurrentLevel.LevelType);
			Assert.Equal(gold, GameManager.Instance.GetGoldAmount());
		}
	}

	// The raid camp's expeditions: its info button, then the window's second tab.
	private static RaidCampMissionItem[] Expeditions(GameSession s)
	{
		// A touch that collects what the camp has raided comes first.
		EngineCollection.StepUntil(() =>
		{
			Taps.Touch(Building.GetBuilding(eBuildingType.RAID_CAMP).gameObject);
			return Taps.Find("RadialMenu/infoButton") != null;
		});
		Taps.Tap("RadialMenu/infoButton");
		Taps.Tap("Tabs/Tab2");
		EngineCollection.StepUntil(() => Taps.Find("RaidCamp/List/Grid/RaidCampMissionItem") != null);
		s.Settle();
		return UnityEngine.Object.FindObjectsOfType<RaidCampMissionItem>().OrderBy(i => MissionManager.Instance.RaidCampMissions.FindIndex(m => m.Id == i.missionId)).ToArray();
	}

	[Fact]
	public void RaidCampExpeditionIsKeptOnTheServerCanBeCancelledAndPaysItsGold()
	{
		using (GameSession s = Veteran())
		{
			Building camp = Building.GetBuilding(eBuildingType.RAID_CAMP);
			RaidCampMissionItem[] items = Expeditions(s);
			MissionManager.RaidCampMission mission = MissionManager.Instance.RaidCampMissions[0];
			Assert.Equal(mission.Id, items[0].missionId);
			// An expedition above the camp's level can't be started.
			Assert.False(items[1].itemEnabled);
			int rum = GameManager.Instance.GetRumAmount();

			Taps.Tap(items[0].buttonScript.gameObject);
			s.Settle();
			Assert.Equal(mission.Id, camp.Data.ActiveRaidMission.id);
			Assert.Equal(rum - mission.Price, GameManager.Instance.GetRumAmount());
			Assert.Equal(mission.Id, (string)Stored(s, "players")[GameManager.Instance.PlayerId]["buildings"][camp.Data.Id]["raidmission"]["id"]);

			// The same button cancels the running expedition.
			Taps.Tap(items[0].buttonScript.gameObject);
			s.Settle();
			Assert.Null(camp.Data.ActiveRaidMission);
			Assert.Null(Stored(s, "players")[GameManager.Instance.PlayerId]["buildings"][camp.Data.Id]["raidmission"]);

			// Started again, the short expedition lasts its hour, after a restart too.
			Taps.Tap(items[0].buttonScript.gameObject);
			s.Settle();
			s.Restart();
			Home(s);
			camp = Building.GetBuilding(eBuildingType.RAID_CAMP);
			Assert.Equal(mission.Id, camp.Data.ActiveRaidMission.id);
			Assert.InRange(camp.Data.GetRaidTimeLeft(), TimeSpan.FromMinutes(55), TimeSpan.FromHours(1));

			// Its bar's finish button ends it at once for skulls, and the gold it brings is kept.
			items = Expeditions(s);
			int skulls = GameManager.Instance.Skulls;
			int cost = NetworkManager.Instance.TimeToSkulls(camp.Data.GetRaidTimeLeft().TotalMinutes, false);
			int gold = GameManager.Instance.GetGoldAmount();
			Taps.Tap(items[0].queueBar.GetComponentInChildren<ConstructionBarFinish>().gameObject);
			EngineCollection.StepUntil(() => camp.Data.ActiveRaidMission == null);
			s.Settle();
			Assert.InRange(GameManager.Instance.Skulls, skulls - cost, skulls - cost + mission.Skullmax);
			Assert.Equal(gold + mission.Gold, GameManager.Instance.GetGoldAmount());
			s.Restart();
			Home(s);
			Assert.Null(Building.GetBuilding(eBuildingType.RAID_CAMP).Data.ActiveRaidMission);
			Assert.Equal(gold + mission.Gold, GameManager.Instance.GetGoldAmount());
		}
	}
}
