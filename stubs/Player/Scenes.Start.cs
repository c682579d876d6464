// Stands in for the prefabs of the game's screens for the HUD's own buttons, the tutorial's guide,
// age gate, progress, reward window and "show me how" panel, the restart dialog, the settings window
// (its pop-ups and About tab), the offers window, and the special shop's building and window.
using System;
using UnityEngine;

public static partial class Scenes
{
	static partial void RegisterStart()
	{
		// The guide of the tutorials: a tap dismisses it once it stands idle. Its animator's states
		// are the ones TutorialGuide reads; the entrance ends in Idle at once, the exit is Dismiss.
		foreach (string guide in new[] { "GUI/Tutorial/Tutorial_Human", "GUI/Tutorial/Tutorial_Alien" })
		{
			Host.RegisterPrefab(guide, go =>
			{
				go.AddComponent<UIPanel>();
				go.AddComponent<BoxCollider>();
				TutorialGuide component = go.AddComponent<TutorialGuide>();
				FillFields(component);
				component.Idle = component.AnimInInitial = component.AnimIn = "Idle";
				component.AnimOut = "Dismiss";
				component.BubbleIn = "Bubble_In";
				component.BubbleOut = "Bubble_Out";
			});
		}
		// The age gate, over the hidden HUD: the age typed shows on its label, the box beside the
		// statement ticks, and Continue goes on.
		Host.RegisterPrefab("GUI/Panels/AgeGatingUI", go =>
		{
			go.AddComponent<UIPanel>();
			go.AddComponent<HideHUD>();
			AgeGatingUI gate = go.AddComponent<AgeGatingUI>();
			gate.CheckLabel = Child(go, "CheckBox/CheckLabel");
			gate.CheckLabel.SetActive(false);
			OnTap(gate.CheckLabel.transform.parent.gameObject, gate.OnClickCheckLabel);
			FillFields(gate);
			gate.labelInput.label = gate.AgeText;
			EventDelegate.Add(gate.labelInput.onChange, gate.OnAgeTextChange);
			gate.ContinueBtn.gameObject.AddComponent<BoxCollider>();
			EventDelegate.Add(gate.ContinueBtn.onClick, gate.OnClickContinue);
		});
		// The tutorial's end: its reward window (it closes itself once the reward is paid) and the
		// "show me how" panel, whose close button the tutorial points at last.
		NamedPrefabs["Tutorial_Complete"] = typeof(TutorialCompleteWindow);
		Host.RegisterPrefab("GUI/Panels/New/LilysRecommendations", go =>
		{
			go.AddComponent<UIPanel>();
			Highlightable(Button<CloseButton>(Child(go, "CloseButton")).gameObject, eHLElement.CLOSE_SHOW_ME_HOW);
		});
		Host.RegisterPrefab("GUI/Panels/RestartDialog", go => Dialog<RestartDialog>(go, "OkButton", "OkClicked"));
		Host.RegisterPrefab("GUI/Panels/SettingsWindow", BuildSettingsWindow);
		// The offers window lists the current offer's rewards, a row each.
		Host.RegisterPrefab("GUI/Panels/Offers/OfferItem", go => FillFields(go.AddComponent<OfferItem>()));
		Host.RegisterPrefab("GUI/Panels/OffersWindow", go =>
		{
			go.AddComponent<UIPanel>();
			OffersWindow window = go.AddComponent<OffersWindow>();
			window.rewardPrefab = (GameObject)Resources.Load("GUI/Panels/Offers/OfferItem");
			FillFields(window);
			Button<CloseButton>(Child(go, "CloseButton"));
		});
		// The event's shop building: its sparkles are a particle system under their source.
		Action<GameObject> specialShop = PrefabOf("Buildings/SPECIAL_SHOP");
		Host.RegisterPrefab("Buildings/SPECIAL_SHOP", go =>
		{
			specialShop(go);
			Child(go.GetComponent<BuildingSpecialShop>().sparkleSource, "Sparkles").AddComponent<ParticleSystem>();
		});
		// The event shop opens on its store tab, which lists the event's offers as shop items.
		Host.RegisterPrefab("GUI/Panels/SpecialShop", go =>
		{
			go.AddComponent<UIPanel>();
			SpecialShopWindow window = go.AddComponent<SpecialShopWindow>();
			window.TabGroup = Child(go, "TabGroup").AddComponent<UITabGroup>();
			window.Tab2 = Child(go, "TabGroup/Tab2").AddComponent<UITab>();
			GameObject store = Child(window.Tab2.gameObject, "Store");
			SpecialStoreTab tab = store.AddComponent<SpecialStoreTab>();
			tab._shopItemPrefab = (GameObject)Resources.Load("GUI/Panels/Store/ShopItem");
			FillFields(tab);
			window.Tab2.Content = store;
			FillFields(window);
			Button<CloseButton>(Child(go, "CloseButton"));
		});
		Host.RegisterPrefab("GUI/Buttons/LanguageButton", go =>
		{
			go.AddComponent<UIToggle>();
			Child(go, "Label").AddComponent<UILabel>();
		});
	}

	// The panel over the UI on which the tutorials' pointers stand.
	static partial void SetUpStart(GUIManager manager)
	{
		manager.foregroundPanel = Child(manager.uiAnchor, "ForegroundPanel").AddComponent<UIPanel>();
	}

	// The HUD's own buttons in the stronghold: the shop, the settings, the offers (shown while
	// there are some), the video ad and "show me how"; the shield's bar, a tap on which goes online
	// for battles; and the tutorial's progress.
	static partial void BuildHudStart(HUDPanel hud)
	{
		GameObject stronghold = hud.layers[(int)HUDPanel.Layer.STRONGHOLD].layerObject;
		GameObject showMeHow = HudButton(stronghold, "ShowMeHowButton", eHUDElement.SHOW_ME_HOW);
		showMeHow.AddComponent<OpenInGamePanel>().panel = PanelContainer.ContainerID.SHOW_ME_HOW;
		Highlightable(showMeHow, eHLElement.SHOW_ME_HOW);
		FillFields(Child(hud.gameObject, "TutorialProgress").AddComponent<TutorialProgress>());
		HudButton(stronghold, "ShopButton", eHUDElement.BLACK_MARKET).AddComponent<OpenInGamePanel>().panel = PanelContainer.ContainerID.CONSTRUCTION_MENU;
		HudButton(stronghold, "SettingsButton", eHUDElement.SETTINGS).AddComponent<OpenInGamePanel>().panel = PanelContainer.ContainerID.SETTINGS;
		hud.OffersButton.transform.parent = stronghold.transform;
		HudButton(stronghold, hud.OffersButton.name, eHUDElement.SPECIAL_OFFERS).AddComponent<OpenInGamePanel>().panel = PanelContainer.ContainerID.OFFER;
		hud.adButton.transform.parent = stronghold.transform;
		hud.adButton.AddComponent<HUDElement>().ElementType = eHUDElement.INCENT_VIDEO;
		OnTap(hud.adButton, hud.OnClickVideo);
		Button<GoOnline>(hud.immunity).gameObject.AddComponent<HUDElement>().ElementType = eHUDElement.IMMUNITY;
	}

	/// <summary>Stands in for the handler script of the HUD's shield bar, which is not among the
	/// game's sources: a tap goes online for battles.</summary>
	public sealed class GoOnline : MonoBehaviour
	{
		void OnClick()
		{
			GameManager.Instance.ActivateOnline();
		}
	}

	// The settings window is a tabbed panel: the settings (the default tab), whose Facebook log-in
	// layer holds its buttons, and the About screen. The settings' pop-ups (graphics, languages,
	// credits, account linking) sit under "Settings_Group/Window/Panel", where the settings look
	// them up.
	static void BuildSettingsWindow(GameObject go)
	{
		go.AddComponent<UIPanel>();
		TabbedPanel tabs = go.AddComponent<TabbedPanel>();
		tabs.TabGroup = Child(go, "TabGroup").AddComponent<UITabGroup>();
		GameObject settingsTab = Child(go, "TabGroup/Tab2/Settings");
		GameObject aboutTab = Child(go, "TabGroup/Tab3/About");
		aboutTab.SetActive(false);
		foreach (GameObject content in new[] { settingsTab, aboutTab })
		{
			UITab tab = content.transform.parent.gameObject.AddComponent<UITab>();
			tab.TabGroup = tabs.TabGroup;
			tab.Content = content;
		}
		Button<CloseButton>(Child(go, "CloseButton"));

		SettingsScreen settings = settingsTab.AddComponent<SettingsScreen>();
		FillFields(settings);
		settings.facebookLoginButton.transform.parent = settings.facebookLayer.transform;
		settings.facebookDeclineButton.transform.parent = settings.facebookLayer.transform;
		// The tutorials' skip is not shown to players.
		settings.skipTutorialsButton.SetActive(false);

		GameObject popups = Child(go, "Settings_Group/Window/Panel");
		GraphicsSettingsPanel graphics = Popup<GraphicsSettingsPanel>(popups, "Graphics");
		FillFields(graphics, 1);
		// The buttons the graphics choices switch on and off take taps through their colliders.
		graphics.applyButton.gameObject.AddComponent<BoxCollider>();
		graphics.dynamicShadowsButton.gameObject.AddComponent<BoxCollider>();
		LanguagePanel languages = Popup<LanguagePanel>(popups, "Languages");
		languages.languageButtonPrefab = (GameObject)Resources.Load("GUI/Buttons/LanguageButton");
		FillFields(languages);
		FillFields(Popup<CreditsPanel>(popups, "Credits"));
		LinkingPanel linking = Popup<LinkingPanel>(popups, "Linking");
		FillFields(linking);
		FillFields(linking.gameObject.AddComponent<SocialMediaScreen>());

		FillFields(aboutTab.AddComponent<AboutScreen>(), 1);
	}

	static T Popup<T>(GameObject parent, string name) where T : Component
	{
		GameObject popup = Child(parent, name);
		popup.SetActive(false);
		return popup.AddComponent<T>();
	}
}
