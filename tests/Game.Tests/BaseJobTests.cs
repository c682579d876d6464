using System.Linq;
using UnityEngine;
using Xunit;

// The player's jobs in his own stronghold: building, upgrading, finishing or cancelling an upgrade
// and collecting, through the game's own handlers against the server stand-in.
[Collection("Engine")]
public class BaseJobTests
{
	private static GameManager Game { get { return GameManager.Instance; } }

	// A veteran in his stronghold once its buildings stand, with the stronghold's main camera.
	private static GameSession Veteran()
	{
		GameSession s = new GameSession(veteran: true);
		Spawned(s);
		return s;
	}

	private static void Spawned(GameSession s)
	{
		EngineCollection.StepUntil(() => global::Building.AllInstances.Count(b => b != null) >= BuildingManager.Instance.dataList.Count);
		s.Settle();
		if (Camera.main == null)
		{
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
		}
	}

	// The player leaves the app (it goes to the background, saving) and starts it again.
	private static void Reopen(GameSession s)
	{
		Host.Pause(true);
		s.Settle();
		s.Restart();
		Spawned(s);
	}

	// Taps the build button of a type in the building menu, then the HUD's place button.
	private static Building Build(GameSession s, eBuildingType type)
	{
		BuildBuildingButton button = new GameObject("BuildBuildingButton").AddComponent<BuildBuildingButton>();
		button.buildingType = type;
		UICamera.Click(button.gameObject);
		EngineCollection.StepUntil(() => BuildingManager.Instance.IsBuildingBeingMoved());
		Building building = BuildingManager.Instance.MovedBuildings.FirstOrDefault();
		Place(s);
		return building;
	}

	// Taps the HUD's place button (back on screen once the building menu is closed).
	private static void Place(GameSession s)
	{
		GUIManager.Instance.ShowHUD();
		GameObject place = HUDPanel.instance.placeBuildingButton.gameObject;
		if (place.GetComponent<PlaceBuilding>() == null)
			place.AddComponent<PlaceBuilding>();
		UICamera.Click(place);
		s.Settle();
	}

	private static Building Find(eBuildingType type)
	{
		return global::Building.AllInstances.First(b => b != null && b.buildingType == type);
	}

	// A panel of the game's, made from its prefab as the GUI makes it.
	private static T Panel<T>() where T : MonoBehaviour
	{
		return ((GameObject)Object.Instantiate(Resources.Load("GUI/Panels/" + typeof(T).Name))).GetComponent<T>();
	}

	[Fact]
	public void PlacingABuildingPaysItStartsItsConstructionAndTheServerKeepsIt()
	{
		using (GameSession s = Veteran())
		{
			int gold = Game.GetGoldAmount();
			Building building = Build(s, eBuildingType.RUM_STORAGE);

			Assert.NotNull(building);
			Assert.True(building.Placed);
			Assert.True(building.Upgrading);
			Assert.Equal(gold - 100, Game.GetGoldAmount());
			Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());
			string id = building.Data.Id;
			Assert.Contains(BuildingManager.Instance.dataList, d => d.Id == id);

			Reopen(s);
			Assert.Contains(BuildingManager.Instance.dataList, d => d.Id == id && d.Type == eBuildingType.RUM_STORAGE && d.Upgrading);
			Assert.Equal(gold - 100, Game.GetGoldAmount());
		}
	}

	[Fact]
	public void PlacingIsRefusedWithoutEnoughGoldAndWithoutAFreeCarpenter()
	{
		using (GameSession s = Veteran())
		{
			// 50 gold left: the rum storage (100 gold) stays where it is held, unpaid.
			Game.RemoveGold(Game.GetGoldAmount() - 50);
			Building storage = Build(s, eBuildingType.RUM_STORAGE);
			Assert.False(storage.Placed);
			Assert.False(storage.Upgrading);
			Assert.True(BuildingManager.Instance.IsBuildingBeingMoved(storage));
			Assert.Equal(50, Game.GetGoldAmount());

			// With the gold it is placed, and the only carpenter goes to work on it.
			Game.AddGold(100, true);
			Place(s);
			Assert.True(storage.Upgrading);
			Assert.Equal(50, Game.GetGoldAmount());
			Assert.Equal(0, BuildingManager.Instance.GetAvailableCarpenters());

			// The next building waits for a carpenter: the busy dialog, nothing held.
			BuildBuildingButton button = new GameObject("BuildBuildingButton").AddComponent<BuildBuildingButton>();
			button.buildingType = eBuildingType.RIFLE_TOWER;
			UICamera.Click(button.gameObject);
			EngineCollection.StepUntil(() => GUIManager.Instance.NotEnoughCarpentersDialogOpen);
			Assert.True(GUIManager.Instance.NotEnoughCarpentersDialogOpen);
			Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());
		}
	}

	[Fact]
	public void UpgradingTheMansionPaysItsPriceAndTheServerKeepsTheUpgrade()
	{
		using (GameSession s = Veteran())
		{
			Building mansion = Find(eBuildingType.MANSION);
			int gold = Game.GetGoldAmount();
			UpgradeBuildingButton button = new GameObject("UpgradeBuildingButton").AddComponent<UpgradeBuildingButton>();
			button.buildingType = eBuildingType.MANSION;
			button.level = mansion.Level;
			UICamera.Click(button.gameObject);
			EngineCollection.StepUntil(() => mansion.Upgrading);
			s.Settle();

			Assert.True(mansion.Upgrading);
			Assert.Equal(gold - 1000, Game.GetGoldAmount());

			Reopen(s);
			Assert.True(BuildingManager.Instance.dataList.Find(d => d.Type == eBuildingType.MANSION).Upgrading);
			Assert.True(Find(eBuildingType.MANSION).Upgrading);
			Assert.Equal(gold - 1000, Game.GetGoldAmount());
		}
	}

	[Fact]
	public void FinishingAnUpgradeNowCostsSkullsAndRaisesTheLevel()
	{
		using (GameSession s = Veteran())
		{
			Building mansion = Find(eBuildingType.MANSION);
			BuildingManager.Instance.PayBuilding(eBuildingType.MANSION, 2);
			mansion.BeginUpgrading();
			// The rum is spent too: rum left outside the storages would move into the grown mansion
			// with a save of its own, racing the save of its new level.
			Game.RemoveRum(Game.GetRumAmount());
			s.Settle();
			int skulls = Game.Skulls;
			int cost = NetworkManager.Instance.TimeToSkulls((mansion.ConstructionReady - NetworkManager.Now).TotalMinutes, true);
			Assert.True(cost > 0);

			BuildingInfoPanel panel = Panel<BuildingInfoPanel>();
			panel.ParentBuilding = mansion;
			panel.FinishUpgrade(null);
			s.Settle();

			Assert.False(mansion.Upgrading);
			Assert.Equal(2, mansion.Level);
			Assert.Equal(skulls - cost, Game.Skulls);

			Reopen(s);
			Assert.Equal(2, BuildingManager.Instance.GetBuildingLevel(eBuildingType.MANSION));
			Assert.Equal(skulls - cost, Game.Skulls);
		}
	}

	[Fact]
	public void CollectingRumFromTheDistilleryFillsTheStoragesAndTheServerKeepsIt()
	{
		using (GameSession s = Veteran())
		{
			Building distillery = Find(eBuildingType.DISTILLERY);
			Game.RemoveRum(100);
			int rum = Game.GetRumAmount();
			// What the distillery has made meanwhile.
			distillery.Data.ItemAmount = 40f;
			EngineCollection.StepUntil(() => Object.FindObjectOfType<CollectResource>() != null);
			UICamera.Click(Object.FindObjectOfType<CollectResource>().gameObject);
			s.Settle();

			Assert.Equal(rum + 40, Game.GetRumAmount());
			Assert.True(distillery.Data.ItemAmount < 1f);

			Reopen(s);
			Assert.Equal(rum + 40, Game.GetRumAmount());
			Assert.True(BuildingManager.Instance.dataList.Find(d => d.Type == eBuildingType.DISTILLERY).ItemAmount < 1f);
		}
	}

	[Fact]
	public void CancellingAnUpgradeRefundsHalfItsPrice()
	{
		using (GameSession s = Veteran())
		{
			Building mansion = Find(eBuildingType.MANSION);
			int gold = Game.GetGoldAmount();
			BuildingManager.Instance.PayBuilding(eBuildingType.MANSION, 2);
			mansion.BeginUpgrading();
			s.Settle();

			// The panel's cancel button asks first; the player confirms.
			BuildingInfoPanel panel = Panel<BuildingInfoPanel>();
			panel.ParentBuilding = mansion;
			UICamera.Click(panel.cancelButton);
			OkDialog dialog = Object.FindObjectOfType<OkDialog>();
			Assert.NotNull(dialog);
			dialog.OkClicked();
			s.Settle();

			Assert.False(mansion.Upgrading);
			Assert.Equal(1, mansion.Level);
			Assert.Equal(gold - 1000 + 500, Game.GetGoldAmount());

			Reopen(s);
			Assert.False(Find(eBuildingType.MANSION).Upgrading);
			Assert.Equal(gold - 500, Game.GetGoldAmount());
		}
	}
}
