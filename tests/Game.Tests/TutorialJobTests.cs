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

	[Fact]
	public void NewPlayerGoesByTapsThroughTheAgeGateTheNamingAndTheStoragesToTheFirstCamp()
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
			Pointed("HUD/ConstructionButton");
			Pointed("BuildingMenu/_production");
			EngineCollection.StepUntil(() => UnityEngine.Object.FindObjectsOfType<ShopItem>().Any(i => i._buildingType == eBuildingType.GOLD_STORAGE));
			Pointed(UnityEngine.Object.FindObjectsOfType<ShopItem>().First(i => i._buildingType == eBuildingType.GOLD_STORAGE).transform.Find("selectionBackGround").gameObject, Taps.Tap);
			Pointed("productionMenu/BuildButton");
			EngineCollection.StepUntil(() => HUDPanel.instance.placeBuildingButton.gameObject.activeInHierarchy);
			Taps.Tap("HUD/placeBuildingButton");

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
			Dismiss("HUMAN_TUTORIAL_10");
			Dismiss("HUMAN_OPEN_HANGAR");
			Pointed(Building.GetBuilding(eBuildingType.BASIC_BARRACKS).gameObject, Taps.Touch);
			Pointed("RadialMenu/info2Button");
			Pointed("ProductItem 0/purchaseButton");
			Dismiss("HUMAN_TUTORIAL_11");
			Assert.False(CardManager.GetPlayerCard(eCardName.SQUAD1).IsDamaged());
			Pointed("Stronghold_Layer/BattleMenuButton");
			Dismiss("HUMAN_ASSEMBLE_SQUAD");
			Pointed("Slots/Slot2");
			Taps.Tap("0001/CardBase/UseButton");
			Pointed("goButtons/Go");
			Pointed("Missions/MissionUnit[1]");
			Pointed("CampaignMissionSelection/Missions/CAMPAIGN1_MISSION1");
			Taps.Tap("CampaignMissionSelection/AttackButton");
			EngineCollection.StepUntil(() => TutorialsManager.Instance.InEvilPirateCamp());
			Assert.True(TutorialsManager.Instance.InEvilPirateCamp());
			s.Settle();

			// Coming back, the age, the faction, the name and the storages are kept; the first attack
			// starts over in the stronghold.
			s.Restart();
			Assert.True(GameManager.Instance.IsValidAge());
			Assert.Equal(Faction.HUMANS, GameManager.Instance.Faction);
			Assert.Equal("Blackbeard", GameManager.Instance.PlayerName);
			Assert.True(TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_Storages));
			Assert.Equal(1, BuildingManager.Instance.GetBuildingLevel(eBuildingType.GOLD_STORAGE));
			Assert.Equal(2, BuildingManager.Instance.GetBuildingLevel(eBuildingType.DISTILLERY));
			Dismiss("HUMAN_TUTORIAL_10");
			Assert.Equal(TutorialsManager.Tutorial.FTUE_FirstAttack, TutorialsManager.Instance.GetCurrentRunningTutorial());
		}
	}
}
