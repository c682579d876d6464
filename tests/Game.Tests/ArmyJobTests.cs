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

	// A finished building of the type, standing at a free place.
	private static (string, JToken) Built(eBuildingType type, float x)
	{
		JObject building = new JObject
		{
			["_id"] = System.Guid.NewGuid().ToString(), ["type"] = (int)type, ["building"] = type.ToString(), ["level"] = 1,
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
		EngineCollection.StepUntil(() => !GUIManager.Instance.loadingSreenIsOn && HUDPanel.instance != null && HUDPanel.instance.gameObject.activeInHierarchy);
		Taps.Touch(Find(type).gameObject);
		Tap("RadialMenu/" + button);
	}

	// The text of a label on the screen.
	private static string Label(string path)
	{
		EngineCollection.StepUntil(() => Taps.Find(path) != null);
		return Taps.Find(path).GetComponent<UILabel>().text;
	}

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
	private static (string, JToken) Leader(int active1)
	{
		JObject leader = new JObject
		{
			["leader"] = "LEADER_WALKER_LE_PLANC", ["lockstate"] = "BOUGHT", ["xp"] = 600, ["xplevel"] = 3, ["skillpoints"] = 3,
			["points_damage"] = 0, ["points_hitpoints"] = 0, ["points_movement"] = 0, ["points_active1"] = active1,
			["points_active2"] = 0, ["points_passive1"] = 0, ["points_passive2"] = 0, ["resets"] = 0
		};
		return ("/leaders/" + Pid, new JObject { ["version"] = 3, ["playerid"] = Pid, ["selected_leader"] = "LEADER_WALKER_LE_PLANC", ["leaders"] = new JArray(leader) });
	}

	// The HUD's leader button (shown while he has points to spend) opens the leaders' lounge on its talents.
	private static void Lounge()
	{
		EngineCollection.StepUntil(() => !GUIManager.Instance.loadingSreenIsOn);
		Tap("LeaderXP/leader_levelUp");
	}

	// Talents chosen and applied in the lounge (a talent's button → LeaderTalents.SkillSelected, apply →
	// LeaderManager.SaveLeaderData → /leaders/), cancelled choices spending nothing.
	[Fact]
	public void AppliedLeaderTalentsAreSavedWithTheLeader()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Setup(s, Built(eBuildingType.LEADERS_LOUNGE, -40), Leader(0));
			Lounge();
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
			Assert.Equal(3, (int)Saved(s)["leaders"]["leaders"][0]["points_active1"]);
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
}
