using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The player's jobs in his own stronghold: building, upgrading, finishing or cancelling an upgrade,
// moving or removing a building, unlocking land and collecting, through the game's own handlers
// against the server stand-in.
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

	internal static void Spawned(GameSession s)
	{
		EngineCollection.StepUntil(() => global::Building.AllInstances.Count(b => b != null) >= BuildingManager.Instance.dataList.Count);
		s.Settle();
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
	internal static Building Build(GameSession s, eBuildingType type)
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

	// Taps the collect button over a building holding the given amount.
	private static void Collect(Building building, float amount)
	{
		building.Data.ItemAmount = amount;
		EngineCollection.StepUntil(() => Object.FindObjectsOfType<CollectResource>().Any(c => c.OwnerBuilding == building));
		UICamera.Click(Object.FindObjectsOfType<CollectResource>().First(c => c.OwnerBuilding == building).gameObject);
	}

	// The players as the server keeps them.
	private static JObject Players(GameSession s)
	{
		return (JObject)JObject.Parse(System.IO.File.ReadAllText(s.Server.DataFile))["players"];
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

			// Kept, under construction or, its ten seconds past, built.
			Reopen(s);
			Assert.Contains(BuildingManager.Instance.dataList, d => d.Id == id && d.Type == eBuildingType.RUM_STORAGE && (d.Upgrading || d.Level == 1));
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
			Collect(distillery, 40f);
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

	[Fact]
	public void MovingABuildingKeepsItsNewSpotAndRemovingItTakesItOffTheServer()
	{
		using (GameSession s = Veteran())
		{
			// Held, the barracks is dragged to a free spot and placed there.
			Building barracks = Find(eBuildingType.BASIC_BARRACKS);
			string id = barracks.Data.Id;
			barracks.StartMove();
			barracks.MoveTo(new Vector3(10f, 5f, 20f));
			Place(s);
			Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());
			Assert.Equal(new Vector3(10.5f, 1f, 20.5f), barracks.cachedTransform.position);
			JObject kept = (JObject)Players(s)[Game.PlayerId]["buildings"][id]["position"];
			Assert.Equal(10.5f, (float)kept["x"]);
			Assert.Equal(20.5f, (float)kept["z"]);

			// Held again, the HUD's destroy button takes it down.
			barracks.StartMove();
			GameObject destroy = HUDPanel.instance.destroyBuildingButton.gameObject;
			if (destroy.GetComponent<DestroyBuilding>() == null)
				destroy.AddComponent<DestroyBuilding>();
			EngineCollection.StepUntil(() => destroy.activeInHierarchy);
			UICamera.Click(destroy);
			s.Settle();
			Assert.DoesNotContain(BuildingManager.Instance.dataList, d => d.Id == id);
			Assert.Null(Players(s)[Game.PlayerId]["buildings"][id]);

			Reopen(s);
			Assert.DoesNotContain(BuildingManager.Instance.dataList, d => d.Type == eBuildingType.BASIC_BARRACKS);
		}
	}

	[Fact]
	public void UnlockingLandCostsTheNextUnlockPriceAndTheServerKeepsIt()
	{
		using (GameSession s = Veteran())
		{
			GridBlocker north = GridBlocker.GetBlocker("NORTH");
			int gold = Game.GetGoldAmount();
			north.OnRelease();
			YesNoDialog dialog = Object.FindObjectOfType<YesNoDialog>();
			Assert.Equal("500", dialog.priceLabel.text);
			dialog.YesClicked();
			EngineCollection.StepUntil(() => !north.blocked);
			s.Settle();

			Assert.True(BlockerManager.Instance.IsBlockerUnlocked("NORTH"));
			Assert.Equal(gold - 500, Game.GetGoldAmount());

			Reopen(s);
			Assert.True(BlockerManager.Instance.IsBlockerUnlocked("NORTH"));
			Assert.False(GridBlocker.GetBlocker("NORTH").blocked);
			Assert.Equal(gold - 500, Game.GetGoldAmount());
		}
	}

	[Fact]
	public void CollectingGoldFromTheRaidCampFillsTheStoragesAndTheServerKeepsIt()
	{
		using (GameSession s = Veteran())
		{
			Building camp = Find(eBuildingType.RAID_CAMP);
			Game.RemoveGold(100);
			int gold = Game.GetGoldAmount();
			// What the raiders have brought back meanwhile.
			Collect(camp, 40f);
			// The camp's next production tick saves it.
			System.DateTime tick = camp.Data.ItemGenNextTime;
			EngineCollection.StepUntil(() => camp.Data.ItemGenNextTime > tick);
			s.Settle();

			Assert.Equal(gold + 40, Game.GetGoldAmount());
			Assert.True(camp.Data.ItemAmount < 1f);

			Reopen(s);
			Assert.Equal(gold + 40, Game.GetGoldAmount());
			Assert.True(BuildingManager.Instance.dataList.Find(d => d.Type == eBuildingType.RAID_CAMP).ItemAmount < 1f);
		}
	}

	[Fact]
	public void UnlockingLandIsRefusedWithoutEnoughGold()
	{
		using (GameSession s = Veteran())
		{
			Game.RemoveGold(Game.GetGoldAmount() - 100);
			GridBlocker north = GridBlocker.GetBlocker("NORTH");
			north.OnRelease();
			Object.FindObjectOfType<YesNoDialog>().YesClicked();
			// The player closes the offer to make up the gold with skulls.
			EngineCollection.StepUntil(() => GUIManager.Instance.NotEnoughDialogOpen);
			Object.FindObjectOfType<UseSkullsDialog>().CloseClicked();
			EngineCollection.StepUntil(() => !GUIManager.Instance.NotEnoughDialogOpen);
			s.Settle();

			Assert.True(north.blocked);
			Assert.False(BlockerManager.Instance.IsBlockerUnlocked("NORTH"));
			Assert.Equal(100, Game.GetGoldAmount());
			Assert.DoesNotContain("NORTH", Players(s)[Game.PlayerId]["grids"].Values<string>());
		}
	}

	[Fact]
	public void CollectedGoldStopsAtTheStoragesRoom()
	{
		using (GameSession s = Veteran())
		{
			Building camp = Find(eBuildingType.RAID_CAMP);
			BuildingManager manager = BuildingManager.Instance;
			// Room for 10 more: of 40 collected, 10 are kept and the rest is lost.
			Game.AddGold(manager.GoldStorageSpace - manager.GetGoldAmountInStorages() - 10, false);
			int gold = Game.GetGoldAmount();
			Collect(camp, 40f);
			Assert.Equal(gold + 10, Game.GetGoldAmount());
			Assert.True(camp.Data.ItemAmount < 1f);

			// Full storages take nothing: the camp keeps its gold.
			Collect(camp, 40f);
			Assert.Equal(gold + 10, Game.GetGoldAmount());
			Assert.True(camp.Data.ItemAmount >= 40f);
		}
	}

	[Fact]
	public void OpeningTheBuildingMenuPutsAHeldBuildingBack()
	{
		using (GameSession s = Veteran())
		{
			Building barracks = Find(eBuildingType.BASIC_BARRACKS);
			Vector3 spot = barracks.cachedTransform.position;
			barracks.StartMove();
			barracks.MoveTo(new Vector3(10f, 5f, 20f));
			GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.CONSTRUCTION_MENU);
			s.Settle();

			Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());
			Assert.Equal(spot, barracks.cachedTransform.position);
			Assert.Equal(spot.x, (float)Players(s)[Game.PlayerId]["buildings"][barracks.Data.Id]["position"]["x"]);
		}
	}
}
