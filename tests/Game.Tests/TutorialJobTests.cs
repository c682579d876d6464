using System;
using System.Linq;
using UnityEngine;
using Xunit;

// A new player's tutorial as the player goes through it by taps, kept on the server stand-in.
[Collection("Engine")]
public class TutorialJobTests
{
	// Waits for the guide to speak the line, lets it come to rest and taps it away.
	static void Dismiss(string line)
	{
		EngineCollection.StepUntil(() => TutorialsManager.Instance.GuideScreen != null
			&& TutorialsManager.Instance.GuideScreen.tutorialTextLbl.text == Language.Get(line, "Tutorial"));
		Host.Step();
		Taps.Tap("Tutorial_Human");
	}

	// Waits for the tutorial to point at the widget or the building and taps or touches it.
	static void Pointed(GameObject target, Action<GameObject> tap)
	{
		EngineCollection.StepUntil(() => GUIManager.Instance.IsHighlightedByTutorial(target.GetInstanceID()));
		tap(target);
	}

	static void Pointed(string path)
	{
		EngineCollection.StepUntil(() => Taps.Find(path) != null);
		Pointed(Taps.Find(path), Taps.Tap);
	}

	// The construction button, the building's tab and card, its build button; then placed.
	static void Build(string tab, eBuildingType type)
	{
		Pointed("HUD/ConstructionButton");
		Pointed("BuildingMenu/" + tab);
		EngineCollection.StepUntil(() => UnityEngine.Object.FindObjectsOfType<ShopItem>().Any(i => i._buildingType == type));
		Pointed(UnityEngine.Object.FindObjectsOfType<ShopItem>().First(i => i._buildingType == type).transform.Find("selectionBackGround").gameObject, Taps.Tap);
		Pointed("productionMenu/BuildButton");
		EngineCollection.StepUntil(() => HUDPanel.instance.placeBuildingButton.gameObject.activeInHierarchy);
		Taps.Tap("HUD/placeBuildingButton");
	}

	[Fact]
	public void NewPlayerGoesByTapsThroughTheWholeTutorialAndItsRewardIsKept()
	{
		using (GameSession s = new GameSession())
		{
			// The tutorial waits at the age gate: Continue takes no tap until an age is typed and
			// the box ticked.
			EngineCollection.StepUntil(() => Taps.Find("AgeGatingUI/ContinueBtn") != null);
			Assert.Throws<InvalidOperationException>(() => Taps.Tap("AgeGatingUI/ContinueBtn"));
			Taps.Type("AgeGatingUI/labelInput", "30");
			Host.Step();
			Assert.Throws<InvalidOperationException>(() => Taps.Tap("AgeGatingUI/ContinueBtn"));
			Taps.Tap("AgeGatingUI/CheckBox");
			Host.Step();
			Taps.Tap("AgeGatingUI/ContinueBtn");

			// With the gate gone the HUD is back; the guide greets the new captain and tells the story,
			// a tap each; then the naming opens.
			Dismiss("HUMAN_TUTORIAL_01");
			Assert.True(HUDPanel.instance.gameObject.activeInHierarchy);
			Dismiss("HUMAN_TUTORIAL_02");
			EngineCollection.StepUntil(() => UnityEngine.Object.FindObjectOfType<PlayerNaming>() != null);
			Assert.True(TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_SelectFaction));
			Assert.Equal(TutorialsManager.Tutorial.FTUE_Narrative, TutorialsManager.Instance.GetCurrentRunningTutorial());
			s.Settle();

			// The name typed is confirmed and the guide greets the captain.
			Taps.Type("PlayerNaming/InputScript", "Blackbeard");
			Taps.Tap("_inTutorial/OkButton");
			Dismiss("HUMAN_TUTORIAL_03");
			Assert.Equal("Blackbeard", GameManager.Instance.PlayerName);

			// The guide points the way to a gold storage: the construction button, the production
			// tab, the storage's card and its build button; placed, it is built.
			Dismiss("HUMAN_TUTORIAL_04");
			Build("_production", eBuildingType.GOLD_STORAGE);

			// Then the distillery: its upgrade from the radial menu and its window (asked, then
			// started), finished at once from the radial menu.
			Dismiss("HUMAN_TUTORIAL_06");
			Assert.Equal(1, BuildingManager.Instance.GetBuildingLevel(eBuildingType.GOLD_STORAGE));
			Pointed(Building.GetBuilding(eBuildingType.DISTILLERY).gameObject, Taps.Touch);
			Pointed("RadialMenu/upgradeButton");
			Pointed("Upgrade/Button");
			Taps.Tap("Upgrade/Button");
			Pointed(Building.GetBuilding(eBuildingType.DISTILLERY).gameObject, Taps.Touch);
			Pointed("RadialMenu/finishButton");
			EngineCollection.StepUntil(() => TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_Storages));
			Assert.Equal(2, BuildingManager.Instance.GetBuildingLevel(eBuildingType.DISTILLERY));

			// The first attack: the guide sends the captain to repair his squad at the barracks, then to
			// the battle deck, where the squad goes into a slot, and on the map to the first camp.
			Action toTheFirstCamp = () =>
			{
				Dismiss("HUMAN_TUTORIAL_10");
				Dismiss("HUMAN_OPEN_HANGAR");
				Pointed(Building.GetBuilding(eBuildingType.BASIC_BARRACKS).gameObject, Taps.Touch);
				Pointed("RadialMenu/info2Button");
				Pointed("ProductItem 0/purchaseButton");
				Dismiss("HUMAN_TUTORIAL_11");
				Assert.False(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());
				Pointed("Stronghold_Layer/BattleMenuButton");
				Dismiss("HUMAN_ASSEMBLE_SQUAD");
				Pointed("Slots/Slot1");
				// The slot shows the squad's cards anew.
				Host.Step();
				Taps.Tap("0001/CardBase/UseButton");
				Pointed("goButtons/Go");
				Pointed("Missions/MissionUnit[1]");
				Pointed("CampaignMissionSelection/Missions/CAMPAIGN1_MISSION1");
				Taps.Tap("CampaignMissionSelection/AttackButton");
				EngineCollection.StepUntil(() => TutorialsManager.Instance.InEvilPirateCamp());
				Assert.True(TutorialsManager.Instance.InEvilPirateCamp());
				s.Settle();
			};
			toTheFirstCamp();
			// Left there untouched, the idle dialog's OK restarts the game: the first attack starts over
			// and leads to the camp again.
			GameSession.RestartWhenIdle();
			toTheFirstCamp();

			// In the camp the guide points from the squad's card to the enemy's mansion: the card
			// dragged onto it lands the squad, which takes the mansion, then the rest of the camp.
			Building mansion = null;
			EngineCollection.StepUntil(() => (mansion = Building.GetBuilding(eBuildingType.MANSION_ALIEN)) != null
				&& GUIManager.Instance.IsHighlightedByTutorial(mansion.gameObject.GetInstanceID()));
			Taps.Drag(Taps.Find("BattleControl/unitGrid/BattleCard"), mansion.gameObject);
			Assert.Equal(1, SquadManager.Instance.GetSquadCount());
			EngineCollection.StepUntil(() =>
			{
				Host.Advance(0.1f);
				return PanelConquered.Instance != null;
			});
			Assert.True(mansion.Destroyed);
			EngineCollection.StepUntil(() => Taps.Find("Reward/RewardButton") != null);
			Taps.Tap("Reward/RewardButton");

			// Home again, the guide has a blacksmith built, then hands out the tutorial's chest, a tap
			// a reward (the skulls paid), and points at "show me how": its panel opened and closed ends
			// the tutorial.
			Dismiss("HUMAN_TUTORIAL_13");
			Build("_production", eBuildingType.BLACKSMITH);
			Dismiss("HUMAN_TUTORIAL_16");
			EngineCollection.StepUntil(() => Taps.Find("ChestOpeningPanel") != null);
			for (int card = 0; card < 10 && Taps.Find("ChestOpeningPanel") != null; card++)
			{
				RewardPanel chest = UnityEngine.Object.FindObjectOfType<RewardPanel>();
				EngineCollection.StepUntil(() => chest == null || chest._button.enabled);
				if (chest != null)
					Taps.Tap("ChestOpeningPanel/_button");
				Host.Step();
			}
			EngineCollection.StepUntil(() => TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_Reward));
			Assert.Equal(110, GameManager.Instance.Skulls);
			Pointed("Stronghold_Layer/ShowMeHowButton");
			Dismiss("HUMAN_TUTORIAL_19");
			Pointed("LilysRecommendations/CloseButton");
			EngineCollection.StepUntil(() => TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_End));
			s.Settle();

			// The tavern's tutorial follows: after the guide's line its pointer locks the screen to the
			// construction button. Four minutes without a touch bring the idle dialog, whose OK still takes
			// its tap and restarts the game.
			Dismiss("HUMAN_CONSTRUCT_TAVERN");
			EngineCollection.StepUntil(() => UICamera.HasHightLightObj != null);
			Assert.NotNull(UICamera.HasHightLightObj);
			GameSession.RestartWhenIdle();

			// Back, the guide starts the tavern's tutorial over; the tavern built completes it once.
			System.Collections.Generic.List<string> sent = s.Calls();
			Dismiss("HUMAN_CONSTRUCT_TAVERN");
			Build("_production", eBuildingType.TAVERN);
			EngineCollection.StepUntil(() => TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.ConstructingTavern));
			s.Settle();
			lock (sent)
				Assert.Single(sent, line => line.StartsWith("POST /tutorialprogress"));

			// Coming back, the name, the storages, the tutorial and its rewards are kept.
			s.Restart();
			Assert.Equal("Blackbeard", GameManager.Instance.PlayerName);
			Assert.Equal(2, BuildingManager.Instance.GetBuildingLevel(eBuildingType.DISTILLERY));
			Assert.True(TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_End));
			Assert.False(TutorialProgress.AnyUncollectedRewards());
		}
	}
}
