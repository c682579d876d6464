// Stands in for the prefabs of the game's screens for building in the stronghold: the radial menu, the
// construction menu, the building window with its info tab, the dialogs building asks through.
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	static partial void RegisterBase()
	{
		Host.RegisterPrefab("GUI/Panels/RadialMenu", BuildRadialMenu);
		Host.RegisterPrefab("GUI/Panels/BuildingMenu", BuildBuildingMenu);
		Host.RegisterPrefab("GUI/Panels/Store/ShopItem", go => FillFields(go.AddComponent<ShopItem>()));
		Host.RegisterPrefab("GUI/Panels/Store/ShopBuildingItem", BuildShopBuildingItem);
		Host.RegisterPrefab("GUI/Panels/New/BuildingWindow", BuildBuildingWindow);
		// The window's content: the bar of the player's gold, rum and skulls.
		Host.RegisterPrefab("GUI/Panels/New/BuildingWindowBar", go => FillFields(Child(go, "BuildingPurchaseBar").AddComponent<CommonPurchaseBar>()));
		Host.RegisterPrefab("GUI/Panels/New/BuildingInfoPanel", BuildBuildingInfoPanel);
		// An unlock of the next level in the info panel: its icon, dragging the list it is in.
		Host.RegisterPrefab("GUI/Buttons/UnlockItem", go =>
		{
			go.AddComponent<UIDragScrollView>();
			go.AddComponent<UnlockItem>();
			Child(go, "Icon").AddComponent<UISprite>();
		});
		// The dialogs building asks through: confirming (cancelling an upgrade), buying land, making
		// up gold or rum with skulls, getting skulls; their buttons call the dialog's handlers.
		Host.RegisterPrefab("GUI/Panels/OkDialog", go => Dialog<OkDialog>(go, "OkButton", "OkClicked", "cancelButton", "CloseClicked"));
		Host.RegisterPrefab("GUI/Panels/YesNoDialog", go => Dialog<YesNoDialog>(go, "YesButton", "YesClicked", "NoButton", "NoClicked"));
		Host.RegisterPrefab("GUI/Panels/UseSkullsDialog", go => Dialog<UseSkullsDialog>(go, "ApplyButton", "ApplyClicked", "CloseButton", "CloseClicked"));
		Host.RegisterPrefab("GUI/Panels/BuySkullsDialog", go => Dialog<BuySkullsDialog>(go, "ApplyButton", "ApplyClicked", "CloseButton", "CloseClicked"));
		// Every building's window shows its info panel.
		BuildingTabs[eBuildingType.NONE] = new[] { "GUI/Panels/New/BuildingInfoPanel" };
		// The busy carpenters' dialog: its button closes it.
		Host.RegisterPrefab("GUI/Panels/CarpenterDialog", go =>
		{
			go.AddComponent<UIPanel>();
			Child(go, "OkButton").AddComponent<UIButton>().onClick.Add(new EventDelegate(GUIManager.Instance, "HideNotEnoughCarpenterDialog"));
		});
	}

	// The building window opened over a building, with its resource bar.
	static partial void SetUpBase(GUIManager manager)
	{
		manager.baseWindow = ((GameObject)Resources.Load("GUI/Panels/New/BuildingWindow")).GetComponent<UIPanel>();
		NewPanelContainer bar = new NewPanelContainer { ID = PanelContainer.ContainerID.BUILDING_INFO_WINDOW, resource = (GameObject)Resources.Load("GUI/Panels/New/BuildingWindowBar") };
		manager.newPanels = manager.newPanels.Concat(new[] { bar }).ToArray();
	}

	// The HUD's build button opens the construction menu; its place and destroy buttons act on the
	// buildings being moved.
	static partial void BuildHudBase(HUDPanel hud)
	{
		Button<OpenInGamePanel>(hud.ConstructionButton).panel = PanelContainer.ContainerID.CONSTRUCTION_MENU;
		Highlightable(hud.ConstructionButton, eHLElement.BUILD_MENU_BUTTON);
		foreach (UIButton place in new[] { hud.placeBuildingButton, hud.placeBuildingButtonMoving })
			place.gameObject.AddComponent<PlaceBuilding>();
		Highlightable(hud.placeBuildingButton.gameObject, eHLElement.PLACE_BUILDING_BUTTON);
		foreach (UIButton destroy in new[] { hud.destroyBuildingButton, hud.destroyBuildingButtonMoving })
			destroy.gameObject.AddComponent<DestroyBuilding>();
		// The buttons show while buildings are moved.
		foreach (UIButton button in new[] { hud.placeBuildingButton, hud.placeBuildingButtonMoving, hud.destroyBuildingButton, hud.destroyBuildingButtonMoving })
			button.gameObject.SetActive(false);
	}

	// The menu around a tapped building animates in and out. Its upgrade button opens the building's
	// window on the next level, its finish button pays skulls, its info buttons open the window (the
	// info button on its first tab, the second one on the building's own screen), move and destroy
	// act on the building it was opened for, the special shop's button opens the event shop.
	static void BuildRadialMenu(GameObject go)
	{
		go.AddComponent<UIPanel>();
		go.AddComponent<TweenGUIAnimation>();
		RadialMenu menu = go.AddComponent<RadialMenu>();
		FillFields(menu);
		Button<StartUpgrade>(menu.upgradeButton);
		Highlightable(menu.upgradeButton, eHLElement.UPGRADE_BUILDING_BUTTON);
		Button<FinishConstruction>(menu.finishButton);
		Highlightable(menu.finishButton, eHLElement.INSTANT_FINISH);
		foreach (GameObject info in new[] { menu.infoButton, menu.info2Button, menu.veteranHallButton })
		{
			Button<OpenBuildingInfo>(info);
			Child(info, "Icon").AddComponent<UISprite>();
		}
		menu.infoButton.GetComponent<OpenBuildingInfo>().tab = 1;
		Highlightable(menu.infoButton, eHLElement.RADIAL_INFO_BUTTON);
		Highlightable(menu.info2Button, eHLElement.QUICK_HIRE_UNIT_BUTTON);
		menu.cancelButton.AddComponent<UIButton>();
		Button<MoveSelectedBuilding>(menu.moveButton);
		Button<DestroySelectedBuilding>(menu.destroyButton);
		Button<OpenInGamePanel>(menu.specialShopButton).panel = PanelContainer.ContainerID.SPECIAL_SHOP;
	}

	// The construction menu (with its close button): a tab a category (with its lock, "!" indicator
	// and highlight), the building list with the chosen building's details and build button, the
	// store's list; both lists are made of shop item cards.
	static void BuildBuildingMenu(GameObject go)
	{
		go.AddComponent<UIPanel>();
		BuildingMenu menu = go.AddComponent<BuildingMenu>();
		menu._shopItemPrefab = (GameObject)Resources.Load("GUI/Panels/Store/ShopItem");
		menu._shopBuildingItemPrefab = (GameObject)Resources.Load("GUI/Panels/Store/ShopBuildingItem");
		menu.productionMenu = Child(go, "productionMenu").AddComponent<ProductionMenu>();
		menu.productionMenuObj = menu.productionMenu.gameObject;
		FillFields(menu.productionMenu);
		menu.productionMenu.BuildButton = Button<BuildBuildingButton>(Child(menu.productionMenuObj, "BuildButton"));
		Highlightable(menu.productionMenu.BuildButton.gameObject, eHLElement.BUILD_BUILDING_BUTTON);
		// The details show once a category, the build button once a building is chosen.
		menu.productionMenuObj.SetActive(false);
		menu.productionMenu.BuildButton.gameObject.SetActive(false);
		menu._attack = Category(menu, "_attack", eBuildingShopCategory.ATTACK);
		menu._defense = Category(menu, "_defense", eBuildingShopCategory.DEFENSE);
		// The production tab lists the attack and production buildings together (the category the
		// game reports for both).
		menu._production = Category(menu, "_production", eBuildingShopCategory.BUILDINGS);
		menu._currency = Category(menu, "_currency", eBuildingShopCategory.CURRENCY);
		menu._immunity = Category(menu, "_immunity", eBuildingShopCategory.IMMUNITY);
		menu._skulls = Category(menu, "_skulls", eBuildingShopCategory.SKULLS);
		menu._videoAds = Category(menu, "_videoAds", eBuildingShopCategory.VIDEO_ADS);
		menu._backButton = Category(menu, "_backButton", eBuildingShopCategory.NONE);
		Button<CloseButton>(Child(go, "CloseButton"));
		FillFields(menu);
	}

	static BuildMenuCategory Category(BuildingMenu menu, string name, eBuildingShopCategory category)
	{
		GameObject go = Child(menu.gameObject, name);
		BuildMenuCategory tab = Button<BuildMenuCategory>(go);
		FillFields(tab);
		tab._parentPanel = menu;
		tab._category = category;
		Highlightable(go, eHLElement.BUILDING_CATEGORY_BUTTON).buildingShopCategory = category;
		return tab;
	}

	// A card of the store (its labels, icons and containers) or of a building: tapping a building's
	// card shows the building's details (the tutorials find the card by its background).
	static void BuildShopBuildingItem(GameObject go)
	{
		ShopItem item = go.AddComponent<ShopItem>();
		FillFields(item);
		GameObject background = Child(go, "selectionBackGround");
		Button<SelectItem>(background).shopItem = item;
		Highlightable(background, eHLElement.STORE_ITEM_BUTTON);
	}

	// The window of a building: its three tabs (each shows a prefab of the building's), its titles,
	// the character by it, its close button and its purchase bar (which a tab may hide, four levels up
	// from its content).
	static void BuildBuildingWindow(GameObject go)
	{
		go.AddComponent<UIPanel>();
		go.AddComponent<BuildingPanel>();
		FillFields(Child(go, "Building_Window_Group/CommonPurchaseBar(Clone)").AddComponent<CommonPurchaseBar>());
		GameObject window = Child(go, "Building_Window_Group/Window");
		GameObject tabs = Child(window, "Tabs");
		tabs.AddComponent<UITabGroup>();
		for (int i = 1; i <= 3; i++)
			Button<UITab>(Child(tabs, "Tab" + i));
		Child(window, "Title Label").AddComponent<UILabel>();
		Child(go, "Building_Window_Group/BaseBackgroundScreen/Top/Label_Title").AddComponent<UILabel>();
		Child(go, "Character/CharacterSprite").AddComponent<UITexture>();
		Button<CloseButton>(Child(window, "CloseButton"));
	}

	// A building's info tab: its description and level, four stat rows, the next level's price,
	// time and unlocks with the upgrade button, finishing for skulls and cancelling while it upgrades.
	static void BuildBuildingInfoPanel(GameObject go)
	{
		BuildingInfoPanel panel = go.AddComponent<BuildingInfoPanel>();
		// The upgrade's group shows while the building stands, the finish and cancel group while it upgrades.
		panel.UpgradeElements = Child(go, "Contents/UpgradePanel/content/Upgrade");
		panel.InstantUpgradeElements = Child(go, "Contents/UpgradePanel/content/InstantUpgrade");
		panel.InstantUpgradeBtn = Child(panel.InstantUpgradeElements, "InstantUpgradeBtn").AddComponent<UIButton>();
		Highlightable(panel.InstantUpgradeBtn.gameObject, eHLElement.INSTANT_FINISH);
		panel.cancelButton = Child(panel.InstantUpgradeElements, "cancelButton");
		panel.cancelButton.AddComponent<UIButton>();
		FillFields(panel);
		foreach (string label in new[] { "Info/Content/Info Text", "Info/Content/Level_Label", "UpgradePanel/content/Statistics", "UpgradePanel/content/Upgrade/UpgradeTime", "UnLockPanel/content/Statistics" })
			Child(go, "Contents/" + label).AddComponent<UILabel>();
		Child(go, "Contents/UnLockPanel/content/Panel/Drag/Panel/Grid").AddComponent<UIGrid>();
		GameObject upgrade = Child(go, "Contents/UpgradePanel/content/Upgrade/Button");
		Button<UpgradeButton>(upgrade);
		Highlightable(upgrade, eHLElement.UPGRADE_BUILDING_BUTTON);
		Child(upgrade, "Icon").AddComponent<UISprite>();
		for (int i = 0; i < BuildingInfoPanel.BAR_AMOUNT; i++)
		{
			GameObject bar = Child(go, "Contents/UpgradePanel/content/Healthbar_" + i);
			foreach (string label in new[] { "Label", "LabelAmount", "LabelCurrent" })
				Child(bar, label).AddComponent<UILabel>();
			Child(bar, "Image").AddComponent<UISprite>();
			bar.AddComponent<BuildingInfoHitpoints>();
		}
	}

	// A dialog: its labels, and buttons (name, then the handler it calls) joined to its handlers; the
	// last closes it, as does the back key.
	static void Dialog<T>(GameObject go, params string[] buttons) where T : MonoBehaviour
	{
		go.AddComponent<UIPanel>();
		T dialog = go.AddComponent<T>();
		FillFields(dialog);
		for (int i = 0; i < buttons.Length; i += 2)
			Child(go, buttons[i]).AddComponent<UIButton>().onClick.Add(new EventDelegate(dialog, buttons[i + 1]));
		Back(Child(go, buttons[buttons.Length - 2]), AndroidBackType.DIALOG);
	}

	// A widget a tutorial can point at: the element it is.
	static TutorialElementDescriptor Highlightable(GameObject go, eHLElement element)
	{
		TutorialElement tutorial = go.AddComponent<TutorialElement>();
		tutorial.descriptor = new TutorialElementDescriptor();
		tutorial.descriptor.element = element;
		return tutorial.descriptor;
	}

	// A button and the script that answers its taps; a window's close button answers the back key too.
	static T Button<T>(GameObject go) where T : Component
	{
		go.AddComponent<UIButton>();
		if (typeof(T) == typeof(CloseButton))
			Back(go, AndroidBackType.WINDOW);
		return go.AddComponent<T>();
	}
}
