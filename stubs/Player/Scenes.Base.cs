// Stands in for the prefabs of the game's screens for building in the stronghold: the radial menu, the building window and menu, bars.
using System;
using UnityEngine;

public static partial class Scenes
{
	static partial void RegisterBase()
	{
		Host.RegisterPrefab("GUI/Panels/RadialMenu", BuildRadialMenu);
	}

	// The touch manager casts a finger into the scene's default layer, where the buildings and the
	// blocked land stand.
	static partial void BuildStrongholdBase()
	{
		TouchManager.Instance.Mask = 1 << LayerMask.NameToLayer("Default");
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
		Button(menu.upgradeButton).gameObject.AddComponent<StartUpgrade>();
		Button(menu.finishButton).gameObject.AddComponent<FinishConstruction>();
		Button(menu.infoButton).gameObject.AddComponent<OpenBuildingInfo>().tab = 1;
		foreach (GameObject info in new[] { menu.infoButton, menu.info2Button, menu.veteranHallButton })
		{
			Button(info);
			if (info.GetComponent<OpenBuildingInfo>() == null)
				info.AddComponent<OpenBuildingInfo>();
			Child(info, "Icon").AddComponent<UISprite>();
		}
		Button(menu.cancelButton);
		Button(menu.moveButton).gameObject.AddComponent<MoveSelectedBuilding>();
		Button(menu.destroyButton).gameObject.AddComponent<DestroySelectedBuilding>();
		Button(menu.specialShopButton).gameObject.AddComponent<OpenSpecialShop>();
	}

	// A widget that takes taps.
	static UIButton Button(GameObject go)
	{
		UIButton button = go.GetComponent<UIButton>();
		return button != null ? button : go.AddComponent<UIButton>();
	}
}
