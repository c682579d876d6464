using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The player's jobs in his own stronghold, tapped as a player does: building from the construction
// menu, upgrading, finishing or cancelling an upgrade from the radial menu and the building's window,
// moving or removing a building, unlocking land and collecting, against the server stand-in.
[Collection("Engine")]
public class BaseJobTests
{
	private static GameManager Game { get { return GameManager.Instance; } }

	// A veteran in his stronghold.
	private static GameSession Veteran()
	{
		GameSession s = new GameSession(veteran: true);
		Spawned(s);
		return s;
	}

	// Its buildings stand and the loading screen has given way to the HUD, which takes taps.
	internal static void Spawned(GameSession s)
	{
		EngineCollection.StepUntil(() => global::Building.AllInstances.Count(b => b != null) >= BuildingManager.Instance.dataList.Count
			&& !GUIManager.Instance.loadingSreenIsOn && HUDPanel.instance.gameObject.activeInHierarchy);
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

	// The server stand-in's copy of the player takes these values, as a save from another device would.
	private static void SaveRecord(GameSession s, JObject values)
	{
		Post(s, "/players/" + Game.PlayerId, new Dictionary<string, string> { ["id"] = Game.PlayerId, ["data"] = values.ToString() });
	}

	// The server stand-in's copy of one of the player's buildings takes these values.
	private static void SaveBuilding(GameSession s, eBuildingType type, JObject values)
	{
		string id = Find(type).Data.Id;
		JObject stored = (JObject)Players(s)[Game.PlayerId]["buildings"][id];
		stored.Merge(values);
		Post(s, "/buildings/" + id, new Dictionary<string, string> { ["id"] = id, ["plrId"] = Game.PlayerId, ["data"] = stored.ToString() });
	}

	// A call to the server stand-in once the game has sent all it had to.
	private static void Post(GameSession s, string path, Dictionary<string, string> form)
	{
		s.Settle();
		using (HttpClient http = new HttpClient())
			http.PostAsync(s.Server.Url + path, new FormUrlEncodedContent(form)).Result.EnsureSuccessStatusCode();
	}

	// The game starts again (on what the server stand-in keeps).
	private static void Restart(GameSession s)
	{
		s.Restart();
		Spawned(s);
	}

	// Opens the construction menu from the HUD (once the stronghold is up), the building's category, its
	// card, and taps the build button; the new building is placed (unless asked not to), or held where
	// it stands when refused.
	internal static Building Build(GameSession s, eBuildingType type, bool place = true)
	{
		Spawned(s);
		Taps.Tap(HUDPanel.instance.ConstructionButton);
		eBuildingShopCategory category = BuildingManager.Instance.GetBuildingShopCategoryFor(type);
		Taps.Tap(Object.FindObjectsOfType<BuildMenuCategory>().First(c => c._category == category).gameObject);
		EngineCollection.StepUntil(() => Object.FindObjectsOfType<ShopItem>().Any(i => i._buildingType == type));
		Taps.Tap(Object.FindObjectsOfType<ShopItem>().First(i => i._buildingType == type).transform.Find("selectionBackGround").gameObject);
		Taps.Tap("productionMenu/BuildButton");
		EngineCollection.StepUntil(() => BuildingManager.Instance.IsBuildingBeingMoved() || GUIManager.Instance.NotEnoughCarpentersDialogOpen);
		Building building = BuildingManager.Instance.MovedBuildings.FirstOrDefault();
		if (building != null && place)
			Place(s);
		return building;
	}

	// Taps the HUD's place button, shown while buildings are held where they can stand: they are
	// placed, or the player is asked to make their price up.
	private static void Place(GameSession s)
	{
		EngineCollection.StepUntil(() => HUDPanel.instance.placeBuildingButton.gameObject.activeInHierarchy);
		Taps.Tap(HUDPanel.instance.placeBuildingButton.gameObject);
		EngineCollection.StepUntil(() => !BuildingManager.Instance.IsBuildingBeingMoved() || GUIManager.Instance.NotEnoughDialogOpen);
		s.Settle();
	}

	private static Building Find(eBuildingType type)
	{
		return global::Building.AllInstances.First(b => b != null && b.buildingType == type);
	}

	// Touches a building and taps a button of the radial menu that opens around it.
	private static void Radial(Building building, string button)
	{
		EngineCollection.StepUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE);
		Taps.Touch(building.gameObject);
		Taps.Tap("RadialMenu/" + button);
	}

	// Upgrades the mansion as a player does: the radial menu's upgrade button opens its window on the
	// next level, whose upgrade button asks once, then upgrades.
	private static Building UpgradeMansion(GameSession s)
	{
		Building mansion = Find(eBuildingType.MANSION);
		Radial(mansion, "upgradeButton");
		InfoTab("Upgrade/Button");
		Assert.False(mansion.Upgrading);
		InfoTab("Upgrade/Button");
		EngineCollection.StepUntil(() => mansion.Upgrading);
		s.Settle();
		return mansion;
	}

	// Picks the barracks up from its radial menu and drags it to a free spot, where it is held.
	private static Building DragBarracks()
	{
		Building barracks = Find(eBuildingType.BASIC_BARRACKS);
		Radial(barracks, "moveButton");
		Taps.Drag(barracks.gameObject, new Vector3(10f, 1f, 20f));
		return barracks;
	}

	// Taps a button of the building's info tab once the window shows the building.
	private static void InfoTab(string button)
	{
		Taps.Tap("Tabs/Tab1");
		EngineCollection.StepUntil(() => BuildingInfoPanel.instance != null && BuildingInfoPanel.instance.ParentBuilding != null);
		Taps.Tap("BuildingInfoPanel/Contents/UpgradePanel/content/" + button);
	}

	// The collect button over a building, once it shows.
	private static GameObject CollectButton(Building building)
	{
		EngineCollection.StepUntil(() => Object.FindObjectsOfType<CollectResource>().Any(c => c.OwnerBuilding == building));
		return Object.FindObjectsOfType<CollectResource>().First(c => c.OwnerBuilding == building).gameObject;
	}

	// The raid camp, once the game has started again with 40 gold brought back by its raiders and
	// shows its collect button.
	private static Building RaidCampHolding40(GameSession s)
	{
		SaveBuilding(s, eBuildingType.RAID_CAMP, new JObject { ["item_amount"] = 40 });
		Restart(s);
		Building camp = Find(eBuildingType.RAID_CAMP);
		CollectButton(camp);
		return camp;
	}

	// The players as the server keeps them.
	private static JObject Players(GameSession s)
	{
		return (JObject)JObject.Parse(System.IO.File.ReadAllText(s.Server.DataFile))["players"];
	}

	[Fact]
	public void PlacingABuildingPaysItStartsItsConstructionAndTheServerKeepsIt()
	{
		using (GameSession s = Veteran())
		{
			int gold = Game.GetGoldAmount();
			Building building = Build(s, eBuildingType.RUM_STORAGE);

			Assert.True(building.Placed);
			Assert.True(building.Upgrading);
			Assert.Equal(gold - 100, Game.GetGoldAmount());
			Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());

			// Kept, under construction or, its ten seconds past, built.
			string id = building.Data.Id;
			Reopen(s);
			Assert.Contains(BuildingManager.Instance.dataList, d => d.Id == id && d.Type == eBuildingType.RUM_STORAGE && (d.Upgrading || d.Level == 1));
			Assert.Equal(gold - 100, Game.GetGoldAmount());
		}
	}

	[Fact]
	public void PlacingWithoutEnoughGoldOffersSkullsAndWithoutAFreeCarpenterWaits()
	{
		using (GameSession s = Veteran())
		{
			// 50 gold: placing the rum storage (100 gold) offers to make the 50 up with skulls; the
			// offer closed, it stays where it is held, unpaid.
			SaveRecord(s, new JObject { ["gold"] = 50 });
			Restart(s);
			int skulls = Game.Skulls;
			Building storage = Build(s, eBuildingType.RUM_STORAGE);
			Taps.Tap("UseSkullsDialog/CloseButton");
			EngineCollection.StepUntil(() => Object.FindObjectOfType<UseSkullsDialog>() == null);
			Assert.False(storage.Placed);
			Assert.True(BuildingManager.Instance.IsBuildingBeingMoved(storage));
			Assert.Equal(50, Game.GetGoldAmount());

			// Taken up, the skulls buy the gold missing: it is placed and the only carpenter goes
			// to work on it.
			Place(s);
			Taps.Tap("UseSkullsDialog/ApplyButton");
			EngineCollection.StepUntil(() => storage.Placed);
			s.Settle();
			Assert.True(storage.Upgrading);
			Assert.Equal(0, Game.GetGoldAmount());
			Assert.Equal(skulls - NetworkManager.Instance.GoldToSkulls(50), Game.Skulls);
			Assert.Equal(0, BuildingManager.Instance.GetAvailableCarpenters());

			// The next building waits for a carpenter: the busy dialog, nothing held, until closed.
			Assert.Null(Build(s, eBuildingType.RIFLE_TOWER));
			Taps.Tap("CarpenterDialog/OkButton");
			Assert.False(GUIManager.Instance.NotEnoughCarpentersDialogOpen);
			s.Settle();
			Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());
			Assert.DoesNotContain(BuildingManager.Instance.dataList, d => d.Type == eBuildingType.RIFLE_TOWER);
		}
	}

	[Fact]
	public void UpgradingTheMansionPaysItsPriceAndTheServerKeepsTheUpgrade()
	{
		using (GameSession s = Veteran())
		{
			// The barracks' upgrade button opens its window on the upgrade, as every building's does.
			Building barracks = Find(eBuildingType.BASIC_BARRACKS);
			Radial(barracks, "upgradeButton");
			EngineCollection.StepUntil(() => BuildingInfoPanel.instance != null && BuildingInfoPanel.instance.ParentBuilding == barracks);
			Assert.Same(barracks, BuildingInfoPanel.instance.ParentBuilding);
			Assert.True(Taps.Find("BuildingInfoPanel/Contents/UpgradePanel/content/Upgrade/Button").activeInHierarchy);
			Taps.Tap("Building_Window_Group/Window/CloseButton");

			int gold = Game.GetGoldAmount();
			UpgradeMansion(s);

			Assert.Equal(gold - 1000, Game.GetGoldAmount());

			Reopen(s);
			Assert.True(Find(eBuildingType.MANSION).Upgrading);
			Assert.Equal(gold - 1000, Game.GetGoldAmount());
		}
	}

	[Fact]
	public void FinishingAnUpgradeNowCostsSkullsAndRaisesTheLevel()
	{
		using (GameSession s = Veteran())
		{
			Building mansion = UpgradeMansion(s);
			int skulls = Game.Skulls;
			int cost = NetworkManager.Instance.TimeToSkulls((mansion.ConstructionReady - NetworkManager.Now).TotalMinutes, true);
			Assert.True(cost > 0);

			// The radial menu's finish button pays the skulls.
			Radial(mansion, "finishButton");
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
	public void FinishingIsRefusedWithoutEnoughSkulls()
	{
		using (GameSession s = Veteran())
		{
			SaveRecord(s, new JObject { ["skulls"] = 0 });
			Restart(s);
			Building mansion = UpgradeMansion(s);

			// The window's finish button offers the skulls missing; the player closes the offer.
			Radial(mansion, "infoButton");
			InfoTab("InstantUpgrade/InstantUpgradeBtn");
			Taps.Tap("BuySkullsDialog/CloseButton");
			s.Settle();

			Assert.False(GUIManager.Instance.NotEnoughDialogOpen);
			Assert.True(mansion.Upgrading);
			Assert.Equal(1, mansion.Level);
			Assert.Equal(0, Game.Skulls);
		}
	}

	[Fact]
	public void CancellingAnUpgradeRefundsHalfItsPrice()
	{
		using (GameSession s = Veteran())
		{
			int gold = Game.GetGoldAmount();
			Building mansion = UpgradeMansion(s);

			// The window's cancel button asks first; the player confirms.
			Radial(mansion, "infoButton");
			InfoTab("InstantUpgrade/cancelButton");
			Taps.Tap("OkDialog/OkButton");
			s.Settle();

			Assert.False(mansion.Upgrading);
			Assert.Equal(1, mansion.Level);
			Assert.Equal(gold - 1000 + 500, Game.GetGoldAmount());

			Reopen(s);
			Assert.False(Find(eBuildingType.MANSION).Upgrading);
			Assert.Equal(gold - 500, Game.GetGoldAmount());
		}
	}

	// Taps the HUD's destroy button, shown while buildings are held.
	private static void TapDestroy(GameSession s)
	{
		EngineCollection.StepUntil(() => HUDPanel.instance.destroyBuildingButton.gameObject.activeInHierarchy);
		Taps.Tap(HUDPanel.instance.destroyBuildingButton.gameObject);
		s.Settle();
	}

	[Fact]
	public void MovingABuildingKeepsItsNewSpotAndTheDestroyButtonPutsItBack()
	{
		using (GameSession s = Veteran())
		{
			// Dragged to a free spot, the barracks is placed there.
			Building barracks = DragBarracks();
			string id = barracks.Data.Id;
			Place(s);
			Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());
			Vector3 spot = barracks.cachedTransform.position;
			Assert.InRange(spot.x, 9f, 11f);
			Assert.InRange(spot.z, 19f, 21f);
			JObject kept = (JObject)Players(s)[Game.PlayerId]["buildings"][id]["position"];
			Assert.Equal(spot.x, (float)kept["x"]);
			Assert.Equal(spot.z, (float)kept["z"]);

			// Picked up and dragged again, the HUD's destroy button puts it back where it stood and
			// the HUD leaves the move.
			int gold = Game.GetGoldAmount();
			Radial(barracks, "moveButton");
			Taps.Drag(barracks.gameObject, new Vector3(-10f, 1f, 20f));
			TapDestroy(s);
			Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());
			Assert.False(HUDPanel.instance.destroyBuildingButton.gameObject.activeInHierarchy);
			Assert.Equal(spot, barracks.cachedTransform.position);
			Assert.Equal(gold, Game.GetGoldAmount());
			Assert.Equal(spot.x, (float)Players(s)[Game.PlayerId]["buildings"][id]["position"]["x"]);

			// A new building, held before it was ever placed, is given up: unpaid, not kept.
			Building storage = Build(s, eBuildingType.RUM_STORAGE, place: false);
			TapDestroy(s);
			Assert.DoesNotContain(storage, global::Building.AllInstances);
			Assert.Null(Players(s)[Game.PlayerId]["buildings"][storage.Data.Id]);
			Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());
			Assert.Equal(gold, Game.GetGoldAmount());

			Reopen(s);
			Assert.Contains(BuildingManager.Instance.dataList, d => d.Id == id);
			Assert.DoesNotContain(BuildingManager.Instance.dataList, d => d.Type == eBuildingType.RUM_STORAGE);
		}
	}

	[Fact]
	public void DestroyingATowerFromTheRadialMenuRefundsHalfItsPriceAndTakesItOffTheServer()
	{
		using (GameSession s = Veteran())
		{
			Building tower = Build(s, eBuildingType.RIFLE_TOWER);
			Radial(tower, "finishButton");
			s.Settle();
			string id = tower.Data.Id;
			int gold = Game.GetGoldAmount();
			int price;
			BuildingManager.Instance.GetPriceForLevel(eBuildingType.RIFLE_TOWER, 1).TryGetPrice(InGameCurrency.GOLD, out price);

			Radial(tower, "destroyButton");
			s.Settle();

			Assert.Equal(gold + price / 2, Game.GetGoldAmount());
			Assert.DoesNotContain(BuildingManager.Instance.dataList, d => d.Id == id);
			Assert.Null(Players(s)[Game.PlayerId]["buildings"][id]);
		}
	}

	[Fact]
	public void OpeningTheBuildingMenuPutsAHeldBuildingBack()
	{
		using (GameSession s = Veteran())
		{
			Vector3 spot = Find(eBuildingType.BASIC_BARRACKS).cachedTransform.position;
			Building barracks = DragBarracks();
			Taps.Tap(HUDPanel.instance.ConstructionButton);
			s.Settle();

			Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());
			Assert.Equal(spot, barracks.cachedTransform.position);
			Assert.Equal(spot.x, (float)Players(s)[Game.PlayerId]["buildings"][barracks.Data.Id]["position"]["x"]);
		}
	}

	[Fact]
	public void UnlockingLandCostsTheNextUnlockPriceAndTheServerKeepsIt()
	{
		using (GameSession s = Veteran())
		{
			GridBlocker north = GridBlocker.GetBlocker("NORTH");
			int gold = Game.GetGoldAmount();
			Taps.Touch(north.gameObject);
			Assert.Equal("500", Object.FindObjectOfType<YesNoDialog>().priceLabel.text);
			Taps.Tap("YesNoDialog/YesButton");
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
	public void UnlockingLandIsRefusedWithoutEnoughGold()
	{
		using (GameSession s = Veteran())
		{
			SaveRecord(s, new JObject { ["gold"] = 100 });
			Restart(s);
			GridBlocker north = GridBlocker.GetBlocker("NORTH");
			Taps.Touch(north.gameObject);
			Taps.Tap("YesNoDialog/YesButton");
			// The player closes the offer to make up the gold with skulls.
			EngineCollection.StepUntil(() => GUIManager.Instance.NotEnoughDialogOpen);
			Taps.Tap("UseSkullsDialog/CloseButton");
			EngineCollection.StepUntil(() => !GUIManager.Instance.NotEnoughDialogOpen);
			s.Settle();

			Assert.True(north.blocked);
			Assert.False(BlockerManager.Instance.IsBlockerUnlocked("NORTH"));
			Assert.Equal(100, Game.GetGoldAmount());
			Assert.DoesNotContain("NORTH", Players(s)[Game.PlayerId]["grids"].Values<string>());
		}
	}

	[Fact]
	public void CollectingRumFromTheDistilleryFillsTheStoragesAndTheServerKeepsIt()
	{
		using (GameSession s = Veteran())
		{
			// What the distillery has made meanwhile.
			SaveBuilding(s, eBuildingType.DISTILLERY, new JObject { ["item_amount"] = 40 });
			Restart(s);
			Building distillery = Find(eBuildingType.DISTILLERY);
			int rum = Game.GetRumAmount();
			GameObject collect = CollectButton(distillery);
			int held = (int)distillery.Data.ItemAmount;
			Taps.Tap(collect);
			s.Settle();

			Assert.True(held >= 40);
			Assert.Equal(rum + held, Game.GetRumAmount());
			Assert.True(distillery.Data.ItemAmount < 1f);

			Reopen(s);
			Assert.Equal(rum + held, Game.GetRumAmount());
		}
	}

	[Fact]
	public void CollectingGoldFromTheRaidCampFillsTheStoragesAndTheServerKeepsIt()
	{
		using (GameSession s = Veteran())
		{
			// Touched, the camp hands its gold over; its next production tick saves it.
			Building camp = RaidCampHolding40(s);
			int gold = Game.GetGoldAmount();
			Taps.Touch(camp.gameObject);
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
	public void CollectedGoldStopsAtTheStoragesRoom()
	{
		using (GameSession s = Veteran())
		{
			// Room for 10 more: of 40 collected, 10 are kept and the rest is lost.
			SaveBuilding(s, eBuildingType.MANSION, new JObject { ["goldamount"] = BuildingManager.Instance.GoldStorageSpace - 10 });
			Building camp = RaidCampHolding40(s);
			int gold = Game.GetGoldAmount();
			Taps.Touch(camp.gameObject);
			Assert.Equal(gold + 10, Game.GetGoldAmount());
			Assert.True(camp.Data.ItemAmount < 1f);

			// Full storages take nothing: the camp keeps its gold.
			Taps.Tap(CollectButton(RaidCampHolding40(s)));
			Assert.Equal(gold + 10, Game.GetGoldAmount());
			Assert.True(Find(eBuildingType.RAID_CAMP).Data.ItemAmount >= 40f);
		}
	}
}
