/*
 * Runs the game's NGUI interface as one persistent MonoBehaviour: it loads panel prefabs through
 * ResourceManager and parents them under uiAnchor (windows and dialogs) or indicatorPanel (bars,
 * markers and floating icons). At most one in-game window is tracked at a time in
 * currentInGameWindow and currentInGameWindowID, with a one-deep previous slot. ShowInGamePanel
 * and ShowNewInGamePanel close whatever is tracked before opening, the two HideCurrentInGamePanel
 * methods close it, and LateUpdate resets the ID once the window object is gone and freezes the
 * RTS camera while a window is up. A separate previousPanel ID lets profile, chat, gift and
 * donation windows reopen the window they replaced through RestorePreviousWindow. Level loads
 * choose music and a HUD layer, and the loading-screen coroutine applies that layer once loading
 * has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Transform = UnityEngine.Transform;

/// <summary>
/// Exposed through the static Instance; every other instance destroys itself in Awake, so the
/// inspector references and tracked state live on the first copy only.
/// </summary>
public class GUIManager : MonoBehaviour
{
	/// <summary>
	/// Set by LevelLoaded and read by GetCurrentLevelType, which reports LevelType.NONE while this
	/// is null, for example after ClearData.
	/// </summary>
	private LevelData _currentLevelData;

	/// <summary>
	/// When assigned, Awake marks its GameObject with ToolKit.DontDestroyOnLoad so the UI camera
	/// survives scene changes together with this manager.
	/// </summary>
	public UnityEngine.Camera uiCamera;

	/// <summary>
	/// Reference to the UIRoot component on the GUI/Camera object.
	/// </summary>
	public UIRoot uiRoot;

	/// <summary>
	/// Reference to the Anchor object the GUI panels get attached to.
	/// </summary>
	public GameObject uiAnchor;

	/// <summary>
	/// Contains all the prefabs to the ingame GUI panels.
	/// </summary>
	public PanelContainer[] panels;

	/// <summary>
	/// Contains all the prefabs to the ingame dialog GUI panels.
	/// </summary>
	public PanelContainer[] ingamepanels;

	/// <summary>
	/// Searched by ShowNewInGamePanel. Every entry whose ID matches the requested one has its
	/// resource instantiated into the shared base window, so two entries with the same ID give two
	/// children.
	/// </summary>
	public NewPanelContainer[] newPanels;

	/// <summary>
	/// Base window prefab the new in-game panels get built into.
	/// </summary>
	public UIPanel baseWindow;

	/// <summary>
	/// While this is null, ShowLoadingScreen and HideLoadingScreen both return without doing
	/// anything.
	/// </summary>
	public LoadingScreen loadingScreen;

	/// <summary>
	/// Real-time stamp taken when the loading screen is shown. The hide coroutine subtracts it for
	/// its timing log: shown at 10.0 s and finished hiding at 15.0 s logs 5.0 s visible.
	/// </summary>
	private float loadingScreenShowTime;
	/// <summary>
	/// Real-time stamp from LevelLoaded. With the screen shown at 10.0 s and the level loaded at
	/// 13.5 s, the hide coroutine logs a scene load time of 3.5 s.
	/// </summary>
	private float sceneLoadedTime;

	/// <summary>
	/// Parent for 2D tutorial arrows whose target is not on the "NGUI" layer, so the arrow still
	/// renders in the UI.
	/// </summary>
	public UIPanel foregroundPanel;

	/// <summary>
	/// Singleton implementation.
	/// </summary>
	public static GUIManager m_Instance;
	/// <summary>
	/// Found among the HUD's children by ShowHUD; PlayHudAnimation does nothing until ShowHUD has
	/// filled it.
	/// </summary>
	private HudAnimations currentActiveAnimation;

	/// <summary>
	/// Common parent for health bars, ring bars, collect messages and indicator icons. Most Add
	/// methods log a warning and return null while it is unset, and ClearData destroys all of its
	/// children.
	/// </summary>
	public UIPanel indicatorPanel;

	/// <summary>
	/// ID of the window to reopen through RestorePreviousWindow after a profile, chat, gift or
	/// donation window closes. NonSerialized keeps Unity from saving it, and NONE means nothing is
	/// to be restored.
	/// </summary>
	[NonSerialized] public PanelContainer.ContainerID previousPanel = PanelContainer.ContainerID.NONE;
	/// <summary>
	/// Compared with null before previousPanel is recorded: the current window ID is remembered
	/// only while this is null. ClearData resets it.
	/// </summary>
	private UIPanel previousPanelObj;

	/// <summary>
	/// The single tracked in-game window. Destroyed Unity objects compare equal to null, so
	/// LateUpdate can tell when the window has gone and reset the ID.
	/// </summary>
	private UIPanel currentInGameWindow;
	/// <summary>
	/// CloseMap destroys this window's GameObject when it is set; ClearData drops the reference.
	/// </summary>
	private UIPanel mapWindow;

	/// <summary>
	/// NONE means no in-game window is open. Opening methods set it, LateUpdate clears it once the
	/// window object is destroyed, and BackButtonPress and the camera freeze read it.
	/// </summary>
	private PanelContainer.ContainerID currentInGameWindowID = PanelContainer.ContainerID.NONE;


	/// <summary>
	/// stores the current in game window id, when another window ID gets opened
	/// then the code loads the next panel on top of the current, logic then doesHide the currentInGameWindow
	/// </summary>
	private UIPanel previousInGameWindow;
	/// <summary>
	/// Paired with previousInGameWindow and filled by ShowTutorialPlayerNaming.
	/// HideCurrentInGamePanel moves both back into the current slot only when the object is
	/// non-null and this ID is not NONE.
	/// </summary>
	private PanelContainer.ContainerID previousInGameWindowID = PanelContainer.ContainerID.NONE;

	/// <summary>
	/// Created on the first ShowReminderMessage call and reused by later calls, which move it and
	/// replace the text.
	/// </summary>
	public UIPanel ReminderMessagePanel;
	/// <summary>
	/// The ReminderMessage component on ReminderMessagePanel; ShowReminderMessage returns it and
	/// HideReminderMessage hides through it.
	/// </summary>
	public ReminderMessage ReminderMessage;
	/// <summary>
	/// Shared by all three important-message methods. EnsureMessagePanelIsMade creates a new panel
	/// whenever this or MessageScript is null.
	/// </summary>
	private UIPanel MessagePanel;
	private ImportantMessage MessageScript;
	/// <summary>
	/// Copy of baseWindow that ShowNewInGamePanel keeps reusing. It is instantiated again only
	/// after the previous copy has been destroyed or ClearData has dropped it.
	/// </summary>
	private UIPanel BuildingPanel;
	/// <summary>
	/// Created by the first ShowSkipButton call and afterwards re-parented and reset in place;
	/// HideSkipButton only deactivates it.
	/// </summary>
	private UIPanel SkipPanel;

	/// <summary>
	/// Public flag that ClearData resets to false.
	/// </summary>
	public bool beginAttack;

	/// <summary>
	/// Static hook called with the closing window's ID when this class destroys a window directly.
	/// The close paths in HideCurrentInGamePanel that play an animation, tween the window away or
	/// wait on the chat window do not invoke it.
	/// </summary>
	public static Action<PanelContainer.ContainerID> onWindowClose;

	public bool UseRadialMenuUpgrade;

	/// <summary>
	/// Keyed by the highlighted object's GetInstanceID, so each target holds at most one highlight;
	/// 2D, tween-pump and 3D highlights all share this map.
	/// </summary>
	private Dictionary<int, GameObject> tutorialHighlights = new Dictionary<int, GameObject>();
	/// <summary>
	/// Same key scheme as tutorialHighlights, but for hint objects; AddTutorialHint skips a target
	/// that already has an entry.
	/// </summary>
	private Dictionary<int, GameObject> tutorialHints = new Dictionary<int, GameObject>();
	/// <summary>
	/// HUD layer that LevelLoaded or ShowBattleHud picks while the HUD cannot show it yet. The hide
	/// coroutine shows the HUD with this layer after loading; NONE means the HUD is left alone.
	/// </summary>
	private HUDPanel.Layer showHudLayerAfterLoading = HUDPanel.Layer.NONE;

	/// <summary>
	/// While true, ShowHUD, HideHUD, ShowIndicators and HideIndicators log a warning and return;
	/// SetHudVisible does not check it.
	/// </summary>
	private bool _hudLocked;

	/// <summary>
	/// True from Awake until the first loading-screen hide finishes. It decides whether that hide
	/// logs total startup time or per-scene load time.
	/// </summary>
	public bool _firstRun { get; private set; }

	/// <summary>
	/// Make sure there's only one instance and maintain this as a singleton class.
	/// </summary>
	/// <returns></returns>
	private bool CreateSingleton()
	{
		// A second manager, for example one arriving with a newly loaded scene, destroys its own
		// GameObject and reports false, so its Awake stops before preloading or subscribing to
		// events.
		if (m_Instance != null)
		{
			Destroy(this.gameObject);
			return false;
		}

		// Called before m_Instance is set, so the surviving manager persists across scene loads
		// from its very first frame.
		ToolKit.DontDestroyOnLoad(gameObject);
		m_Instance = this;

		return true;
	}

	/// <summary>
	/// Clears the Data instantly when Login starts instead of waiting for the next frame for OnDestry to be called
	/// </summary>
	public void ClearData()
	{
		// Drops references at once rather than waiting for OnDestroy on the next frame.
		// currentInGameWindowID is not reset here; LateUpdate sets it to NONE once
		// currentInGameWindow is null.
		_currentLevelData = null;
		currentActiveAnimation = null;
		previousPanelObj = null;
		currentInGameWindow = null;
		mapWindow = null;
		previousInGameWindow = null;
		previousInGameWindowID = PanelContainer.ContainerID.NONE;
		tutorialHighlights.Clear();
		tutorialHints.Clear();
		ReminderMessagePanel = null;
		ReminderMessage = null;
		MessagePanel = null;
		MessageScript = null;
		BuildingPanel = null;
		SkipPanel = null;
		beginAttack = false;

		//	Clear Indicator panel
		for (int i = 0; i < indicatorPanel.transform.childCount; i++)
		{
			// Unity's Destroy is deferred to the end of the frame, so childCount stays the same
			// during this loop and each child is visited exactly once.
			Destroy(indicatorPanel.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Singleton hook.
	/// </summary>
	public static GUIManager Instance
	{
		get { return m_Instance; }
	}

	/// <summary>
	/// Order matters here: the singleton check comes first, then preloading, then persisting the UI
	/// roots, subscribing to level loads, and showing the loading screen.
	/// </summary>
	private void Awake()
	{
		if (!CreateSingleton())
			return;

		Language.CurrentLanguage();

		// Set before ShowLoadingScreen below, so the first hide after startup logs total startup
		// time instead of scene timings.
		_firstRun = true;

		// Cleared before the ShowLoadingScreen call at the end of Awake, which would otherwise
		// return early on this flag.
		loadingSreenIsOn = false;

		// Warms ResourceManager with the prefabs that GetPanelResourceName and the Add and Show
		// methods later load by the same paths, for example "GUI/Panels/Store" for DOLLAR_SHOP.
		ResourceManager.Preload("GUI/Panels/Store");
		ResourceManager.Preload("GUI/Panels/BuildingMenu");
		ResourceManager.Preload("GUI/Panels/RadialMenu");
		ResourceManager.Preload("GUI/Panels/ChatWindow");
		ResourceManager.Preload("GUI/Panels/DailyCardGameNew");
		ResourceManager.Preload("GUI/Panels/Panel - Conquered");
		ResourceManager.Preload("GUI/Panels/WelcomeScreen");
		ResourceManager.Preload("GUI/Panels/MessagingSystem");
		ResourceManager.Preload("GUI/Panels/CreateNewMessage");
		ResourceManager.Preload("GUI/Panels/ImportantMessage");
		ResourceManager.Preload("GUI/Panels/Level_Up");
		ResourceManager.Preload("GUI/Panels/CollectMessage");
		ResourceManager.Preload("GUI/Panels/YesNoDialog");
		ResourceManager.Preload("GUI/Panels/MapMenu");
		ResourceManager.Preload("GUI/Panels/Toplists");
		ResourceManager.Preload("GUI/Panels/SettingsWindow");
		ResourceManager.Preload("GUI/Panels/BattleLog");
		ResourceManager.Preload("GUI/Panels/BattleUI");
		ResourceManager.Preload("GUI/Panels/BattleAhoi");
		ResourceManager.Preload("GUI/Tutorial/Tutorial_Facebook");
		ResourceManager.Preload("GUI/Panels/UseSkullsDialog");
		ResourceManager.Preload("GUI/Panels/OffersWindow");
		ResourceManager.Preload("GUI/Panels/IntroScreen");
		ResourceManager.Preload("GUI/Panels/Tutorial_Complete");
		ResourceManager.Preload("GUI/Panels/ShowMeHowMenu");
		ResourceManager.Preload("GUI/Bars/RingBar");
		ResourceManager.Preload("GUI/Panels/Panel - Raid");
		ResourceManager.Preload("GUI/Panels/MissionIndicator");
		ResourceManager.Preload("GUI/Panels/BrawlIndicator");
		ResourceManager.Preload("GUI/Bars/HealthBar");
		ResourceManager.Preload("GUI/Panels/Collectible");

		// Falls back to any UIRoot in the scene when the inspector field is empty.
		if (uiRoot == null)
		{
			uiRoot = FindObjectOfType<UIRoot>();
		}

		// The UI root, anchor and camera are persisted next to this object so that panels parented
		// under uiAnchor survive scene changes.
		if (uiRoot != null)
		{
			ToolKit.DontDestroyOnLoad (uiRoot.gameObject);
		}
		if(uiAnchor)
		{
			ToolKit.DontDestroyOnLoad (uiAnchor);
		}
		if (uiCamera)
		{
			ToolKit.DontDestroyOnLoad (uiCamera.gameObject);
		}

		// Every level load runs LevelLoaded from here on; OnDestroy removes the handler again, but
		// only for the registered instance.
		GameManager.OnLevelLoaded += LevelLoaded;

		// The loading screen is up from startup until HideLoadingScreen's coroutine finishes.
		ShowLoadingScreen();

		// Assign the indicator panel
		if (indicatorPanel == null)
		{
			// Looked up by GameObject name only when the inspector left indicatorPanel empty; if
			// nothing is found, the indicator-based Add methods return null with a warning.
			GameObject tempPanel = GameObject.Find("IndicatorPanel");
			if (tempPanel)
			{
				indicatorPanel = tempPanel.GetComponent<UIPanel>();
			}
		}
	}

	private void OnDestroy()
	{
		// Only the live singleton clears the static and unsubscribes. A duplicate destroyed in
		// CreateSingleton never subscribed, so it must not clear the instance that did.
		if (m_Instance == this)
		{
			m_Instance = null;

			GameManager.OnLevelLoaded -= LevelLoaded;
		}
	}

	/// <summary>
	/// Freezes the HUD and indicator visibility: the show and hide methods bail out until UnlockHUD
	/// is called.
	/// </summary>
	public void LockHUD()
	{
		_hudLocked = true;
	}

	public void UnlockHUD()
	{
		_hudLocked = false;
	}

	/// <summary>
	/// Makes sure the HUD is shown, if it's not shown already it'll be shown
	/// </summary>
	public void ShowHUD()
	{
		// A locked HUD stays as it is; the warning marks the ignored call.
		if (_hudLocked)
		{
			Debug.LogWarning("Trying to show HUD when it's locked shut");
			return;
		}

		// The HUD prefab comes from the first entry of panels and is attached to uiAnchor with the
		// anchor's layer. The following check re-reads HUDPanel.instance, so the HUD is activated
		// only if that static is set by then.
		if (HUDPanel.instance == null)
		{
			var go = Instantiate(panels[0].panel.cachedGameObject) as GameObject;
			var uiPanel = go.GetComponent<UIPanel>();
			uiPanel.cachedTransform.parent = this.uiAnchor.transform;
			uiPanel.cachedTransform.localPosition = Vector3.zero;
			uiPanel.cachedTransform.localScale = Vector3.one;
			uiPanel.cachedGameObject.layer = this.uiAnchor.layer;
		}

		if (HUDPanel.instance)
		{
			// Cached on each call so PlayHudAnimation targets the HUD that is live now.
			currentActiveAnimation = HUDPanel.instance.GetComponentInChildren<HudAnimations>();
			if (!NGUITools.GetActive(HUDPanel.instance.gameObject))
			{
				NGUITools.SetActive(HUDPanel.instance.gameObject, true);
			}
		}
	}

	/// <summary>
	/// Checks if the HUD is visible if so the HUD gets hidden just basic version of hiding the main HUD
	/// </summary>
	public void HideHUD()
	{
		// Mirrors ShowHUD's lock check; when the HUD is locked open, this call changes nothing.
		if (_hudLocked)
		{
			Debug.LogWarning("Trying to hide HUD when it's locked open");
			return;
		}

		// Deactivates only an existing, active HUD; a missing HUD is not an error here.
		if (HUDPanel.instance && NGUITools.GetActive(HUDPanel.instance.gameObject))
		{
			NGUITools.SetActive(HUDPanel.instance.gameObject, false);
		}
	}

	public void HideIndicators()
	{
		if (_hudLocked)
		{
			Debug.LogWarning("Trying to hide Indicators when it's locked open");
			return;
		}
		// Logged every time the indicators are hidden, including when they are already hidden.
		UnityEngine.Debug.Log ("Hide Indicators");

		if (indicatorPanel && indicatorPanel != null && NGUITools.GetActive(indicatorPanel.gameObject))
		{
			NGUITools.SetActive(indicatorPanel.gameObject, false);
		}
	}

	/// <summary>
	/// Checks if the Indicators is visible if not make it visible
	/// just basic version of showing the Indicators
	/// </summary>
	public void ShowIndicators()
	{
		// Even with the HUD unlocked, the indicators are not re-enabled while the game is quitting
		// or restarting.
		if (_hudLocked)
		{
			Debug.LogWarning("Trying to show HUD when it's locked shut");
			return;
		}

		if (GameManager.ApplicationIsQuitting || GameManager.ApplicationIsRestarting)
		{
			return;
		}

		if (indicatorPanel && indicatorPanel != null)
		{
			if (!NGUITools.GetActive(indicatorPanel.gameObject))
			{
				NGUITools.SetActive(indicatorPanel.gameObject, true);
			}
		}
	}

	/// <summary>
	/// The rate-me screen appears only when a TutorialsManager exists, the FTUE_End tutorial is
	/// complete and RateMeData allows it; any failed check returns quietly.
	/// </summary>
	public void ShowRateMeScreen()
	{
		if (TutorialsManager.Instance == null)
		{
			return;
		}

		if (!TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_End))
		{
			return;
		}

		if (!RateMeData.CanShowRateMe())
		{
			return;
		}

		// Loaded fresh on every call and not tracked afterwards; ResetLocal is applied after
		// parenting so the screen sits at the anchor's origin.
		GameObject resource = ResourceManager.Load("GUI/Panels/RateMeScreen") as GameObject;
		if (resource != null)
		{
			GameObject panel = Instantiate(resource) as GameObject;
			if (panel)
			{
				Transform xform = panel.GetComponent<Transform>();
				xform.parent = uiAnchor.transform;
				xform.ResetLocal();
			}
		}
	}

	/// <summary>
	/// The default offset (0, -210) is in uiAnchor's local space. Only the first call creates the
	/// panel, so disableCollision takes effect only then; later calls move and re-text the existing
	/// panel.
	/// </summary>
	public ReminderMessage ShowReminderMessage(string message, float x = 0f, float y = -210f, bool disableCollision = false)
	{
		if (ReminderMessagePanel == null)
		{
			GameObject resource = ResourceManager.Load("GUI/Panels/ReminderMessage") as GameObject;
			if (resource != null)
			{
				GameObject go = Instantiate(resource) as GameObject;
				if (go)
				{
					ReminderMessagePanel = go.GetComponent<UIPanel>();
					ReminderMessagePanel.cachedTransform.parent = uiAnchor.transform;
					ReminderMessagePanel.cachedTransform.localPosition = new Vector3(x, y, 0f);
					ReminderMessagePanel.cachedTransform.localScale = Vector3.one;
					ReminderMessage = ReminderMessagePanel.GetComponent<ReminderMessage>();
					if (disableCollision)
					{
						BoxCollider col = go.GetComponent<BoxCollider>();
						if(col != null)
						{
							col.enabled = false;
						}
					}
				}
			}
		}
		// Runs on every call, so a reused reminder moves to the new x, y and is re-initialised
		// before its text is replaced.
		if (ReminderMessage)
		{
			ReminderMessage.gameObject.transform.localPosition = new Vector3(x, y, 0f);
			ReminderMessage.ReInit(ReminderMessagePanel);
			ReminderMessage.SetMessageText(message);
		}

		return ReminderMessage;
	}

	/// <summary>
	/// Hides through the component without destroying it, so the next ShowReminderMessage reuses
	/// the same panel.
	/// </summary>
	public void HideReminderMessage()
	{
		if (ReminderMessage)
		{
			ReminderMessage.Hide();
		}
	}
	/// <summary>
	/// Unity reports the Android back button as KeyCode.Escape, so this is also triggered by Escape
	/// on desktop.
	/// </summary>
	void Update()
	{
		// get android back-key
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// The press is handled before the log, so what the log shows has already happened.
			BackButtonPress();
			Debug.Log("Android Back-button pressed");
		}
	}
	/// <summary>
	/// Runs at most one close action per press, in this priority: pop-up, dialog, tab and window
	/// delegates, then the radial menu, yes/no dialog and map menu, and last the screen delegate.
	/// </summary>
	internal void BackButtonPress()
	{
		if(CloseButton_PopUp != null)
		{
			CloseButton_PopUp();
		}
		else if(CloseButton_Dialog != null)
		{
			CloseButton_Dialog();
		}
		else if(CloseButton_Tab != null)
		{
			CloseButton_Tab();
		}
		else if(CloseButton_Window != null)
		{
			CloseButton_Window();
		}
		else if (CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
		{
			CloseRadialMenu();
		}
		else if(CurrentInGamePanelID == PanelContainer.ContainerID.YESNO)
		{
			CloseUnlockDialog();
		}
		else if (CurrentInGamePanelID == PanelContainer.ContainerID.MAP_MENU)
		{
			Instance.HideCurrentInGamePanel();
		}
		else if (CloseButton_Screen != null)
		{
			CloseButton_Screen();
		}
	}
	/// <summary>
	/// Static back-button targets assigned elsewhere; each is skipped while null, and a higher one
	/// hides all lower ones.
	/// </summary>
	internal static Action CloseButton_PopUp;
	internal static Action CloseButton_Window;
	internal static Action CloseButton_Dialog;
	internal static Action CloseButton_Tab;
	internal static Action CloseButton_Screen;
	/// <summary>
	/// Recreates the panel if either the UIPanel or the ImportantMessage reference has been lost,
	/// for example after ClearData or a scene change; otherwise it does nothing.
	/// </summary>
	public void EnsureMessagePanelIsMade()
	{
		if (MessagePanel == null || MessageScript == null)
		{
			GameObject resource = ResourceManager.Load("GUI/Panels/ImportantMessage") as GameObject;
			if (resource != null)
			{
				GameObject go = Instantiate(resource) as GameObject;
				resource = null;
				if (go)
				{
					MessagePanel = go.GetComponent<UIPanel>();
					if (MessagePanel)
					{
						MessagePanel.cachedTransform.parent = uiAnchor.transform;
						MessagePanel.cachedTransform.localPosition = Vector3.zero;
						MessagePanel.cachedTransform.localScale = Vector3.one;
					}
					MessageScript = go.GetComponent<ImportantMessage>();
				}
			}
		}
	}

	/// <summary>
	/// Reuses the one shared message panel: ReInit re-arms it, then the text and button callback
	/// are replaced. Returns null when the prefab or its component is missing.
	/// </summary>
	public ImportantMessage ShowImportantMessage(string message, UIEventListener.VoidDelegate callback)
	{
		EnsureMessagePanelIsMade();
		if (MessageScript)
		{
			MessageScript.ReInit(MessagePanel);
			MessageScript.SetMessageText(message);
			MessageScript.SetButtonCallback(callback);
		}
		return MessageScript;
	}

	/// <summary>
	/// Does exactly what the callback form of ShowImportantMessage does, on the same shared panel.
	/// </summary>
	public ImportantMessage ShowJoinAllianceMessage(string message, UIEventListener.VoidDelegate callback)
	{
		EnsureMessagePanelIsMade();
		if (MessageScript)
		{
			MessageScript.ReInit(MessagePanel);
			MessageScript.SetMessageText(message);
			MessageScript.SetButtonCallback(callback);
		}
		return MessageScript;
	}

	/// <summary>
	/// Calls with only a message, such as the gift and donation failures below, resolve to this
	/// overload with NONE for both the show-me-how type and the building type.
	/// </summary>
	public ImportantMessage ShowImportantMessage(string message, ShowMeHowManager.ShowMeHow showMeHowType = ShowMeHowManager.ShowMeHow.NONE, eBuildingType buildingType = eBuildingType.NONE)
	{
		EnsureMessagePanelIsMade();
		if (MessageScript)
		{
			MessageScript.ReInit(MessagePanel);
			MessageScript.SetMessageText(message);
			MessageScript.SetShowMeHow(showMeHowType, buildingType);
		}
		return MessageScript;
	}

	/// <summary>
	/// Returns null when the prefab cannot be loaded or has no SkipButton; otherwise it restarts
	/// and returns the button from the new or the reused panel.
	/// </summary>
	public SkipButton ShowSkipButton()
	{
		if (SkipPanel == null)
		{
			GameObject resource = null;
			resource = ResourceManager.Load("GUI/Panels/SkipButton") as GameObject;
			if (resource != null)
			{
				GameObject go = Instantiate(resource, resource.transform.position, resource.transform.rotation) as GameObject;
				resource = null;
				if (go)
				{
					SkipPanel = go.GetComponent<UIPanel>();
					SkipPanel.transform.parent = uiAnchor.transform;
					SkipPanel.transform.localPosition = Vector3.zero;
					SkipPanel.transform.localScale = Vector3.one;
					SkipButton button = SkipPanel.gameObject.GetComponent<SkipButton>();
					if (button)
					{
						button.Restart();
						return button;
					}
				}
			}
		}

		else
		{
			SkipPanel.transform.parent = uiAnchor.transform;
			SkipPanel.transform.localPosition = Vector3.zero;
			SkipPanel.transform.localScale = Vector3.one;
			SkipButton button = SkipPanel.gameObject.GetComponent<SkipButton>();
			if (button)
			{
				button.Restart();
				return button;
			}
		}
		return null;
	}

	/// <summary>
	/// Deactivates the panel but keeps SkipPanel, so the next ShowSkipButton reuses it.
	/// </summary>
	public void HideSkipButton()
	{
		if (SkipPanel)
		{
			NGUITools.SetActive(SkipPanel.cachedGameObject, false);
		}
	}

	/// <summary>
	/// Converts NGUI's last event position with CalcPosition into the anchor's centred, scaled
	/// coordinates.
	/// </summary>
	public Vector2 CalcLastTouchPosition()
	{
		Vector2 position = UICamera.lastEventPosition;
		return CalcPosition(position);
	}

	/// <summary>
	/// Moves the origin from the bottom-left screen corner to the screen centre, then scales both
	/// axes by 1536 divided by the screen height. Example on 1024x768: (100, 600) becomes (-412,
	/// 216), then with factor 2 the result is (-824, 432).
	/// </summary>
	public Vector2 CalcPosition(Vector2 point)
	{
		float screenHeight = Screen.height;
		float screenWidth = Screen.width;
		float UIHeight = 1536f;
		float screenScaleFactor = UIHeight / screenHeight;
		if (point.y < screenHeight * 0.5f)
		{
			point.y = -(screenHeight * 0.5f - point.y);
		}
		else if (point.y > screenHeight * 0.5f)
		{
			point.y = point.y - screenHeight * 0.5f;
		}
		if (point.x < screenWidth * 0.5f)
		{
			point.x = -(screenWidth * 0.5f - point.x);
		}
		else if (point.x > screenWidth * 0.5f)
		{
			point.x = point.x - screenWidth * 0.5f;
		}
		point.y = point.y * screenScaleFactor;
		point.x = point.x * screenScaleFactor;

		return point;
	}

	/// <summary>
	/// Places the collect message where the last touch happened, in white.
	/// </summary>
	public void ShowCollectMessageAtLastTouchPosition(int amount, string icon, string title = "", bool normal = true)
	{
		ShowCollectMessage2D(amount, icon, CalcLastTouchPosition(), Color.white, title, normal);
	}

	/// <summary>
	/// Takes a position already in anchor coordinates, such as CalcLastTouchPosition's, and gives
	/// it z = 0 before handing it to the message.
	/// </summary>
	public void ShowCollectMessage2D(int amount, string icon, Vector2 position, Color color, string title = "", bool normal = true)
	{
		CollectMessage message = ShowCollectMessage(amount, icon, color, title, normal);
		if (message)
		{
			Vector3 point = new Vector3(position.x, position.y, 0f);
			message.SetScreenPosition(point);
		}
	}

	/// <summary>
	/// Anchors the message to a world position instead of a screen point; it returns null when
	/// ShowCollectMessage creates nothing.
	/// </summary>
	public CollectMessage ShowCollectMessage3D(int amount, string icon, Vector3 worldPosition, Color color, string title = "", bool normal = true)
	{
		CollectMessage message = ShowCollectMessage(amount, icon, color, title, normal);
		if (message)
		{
			message.SetWorldPosition(worldPosition);
		}
		return message;
	}

	/// <summary>
	/// With normal false, nothing is created and null is returned, so SetCollectedIcon below is
	/// only ever passed true. The message is parented under indicatorPanel, and the colour is
	/// applied only when it has a text label.
	/// </summary>
	private CollectMessage ShowCollectMessage(int amount, string icon, Color color, string title, bool normal)
	{
		if (!normal)
		{
			return null;
		}
		var resource = ResourceManager.Load("GUI/Panels/CollectMessage");
		if (resource == null)
		{
			return null;
		}
		var go = Instantiate(resource) as GameObject;
		go.transform.parent = indicatorPanel.cachedTransform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		var message = go.GetComponent<CollectMessage>();
		if(message)
		{
			message.SetTitle (title);
			message.SetCollectedIcon (icon, normal);
			message.SetCollectedAmount(amount);
			if (message.textLabel)
			{
				message.textLabel.color = color;
			}
		}
		return message;
	}

	/// <summary>
	/// Based on the ID of the panel get the right panel to load
	/// </summary>
	/// <param name="ID"></param>
	/// <returns></returns>
	public string GetPanelResourceName(PanelContainer.ContainerID ID)
	{
		// Maps IDs to prefab paths. Unlisted IDs return the empty string, which makes
		// ShowInGamePanel look in the ingamepanels array instead. RANDOM_PVP_BATTLE and
		// RANDOM_RANKED_BATTLE share one prefab.
		var resource = string.Empty;
		switch (ID)
		{
			case PanelContainer.ContainerID.DOLLAR_SHOP:
				resource = "GUI/Panels/Store";
				break;

			case PanelContainer.ContainerID.CONSTRUCTION_MENU:
				resource = "GUI/Panels/BuildingMenu";
				break;

			case PanelContainer.ContainerID.RADIAL_MENU:
				resource = "GUI/Panels/RadialMenu";
				break;

			case PanelContainer.ContainerID.CHAT_WINDOW:
				resource = "GUI/Panels/ChatWindow";
				break;

			case PanelContainer.ContainerID.CARD_GAME:
				resource = "GUI/Panels/JalrotiaDailyRewardScreen";
				break;

			case PanelContainer.ContainerID.COLONY_CONQUERED:
				resource = "GUI/Panels/Panel - Conquered";
				break;

			case PanelContainer.ContainerID.ATTACK_NOTICE:
				resource = "GUI/Panels/WelcomeScreen";
				break;

			case PanelContainer.ContainerID.BROADCAST_MESSAGE:
				resource = "GUI/Panels/MessagingSystem";
				break;

			case PanelContainer.ContainerID.CREATE_BROADCAST_MESSAGE:
				resource = "GUI/Panels/CreateNewMessage";
				break;

			case PanelContainer.ContainerID.IMPORTANT_MESSAGE:
				resource = "GUI/Panels/ImportantMessage";
				break;

			case PanelContainer.ContainerID.LEVEL_UP:
				resource = "GUI/Panels/Level_Up";
				break;

			case PanelContainer.ContainerID.COLLECT_MESSAGE:
				resource = "GUI/Panels/CollectMessage";
				break;

			case PanelContainer.ContainerID.YESNO:
				resource = "GUI/Panels/YesNoDialog";
				break;

			case PanelContainer.ContainerID.TOPLISTS:
				resource = "GUI/Panels/Toplists";
				break;

			case PanelContainer.ContainerID.SETTINGS:
				resource = "GUI/Panels/SettingsWindow";
				break;

			case PanelContainer.ContainerID.BATTLELOG:
				resource = "GUI/Panels/BattleLog";
				break;

			case PanelContainer.ContainerID.RANDOM_PVP_BATTLE:
				resource = "GUI/Panels/BattleUI";
				break;

			case PanelContainer.ContainerID.RANDOM_RANKED_BATTLE:
				resource = "GUI/Panels/BattleUI";
				break;

			case PanelContainer.ContainerID.BATTLE_MENU:
				resource = "GUI/Panels/BattleAhoi";
				break;

			case PanelContainer.ContainerID.LEAGUE_MENU:
				resource = "GUI/Panels/LeagueMenu";
				break;

			case PanelContainer.ContainerID.FACEBOOKLOGIN:
				resource = "GUI/Tutorial/Tutorial_Facebook";
				break;

			case PanelContainer.ContainerID.MISSIONS_PANEL:
				resource = "GUI/Panels/MissionsPanel";
				break;

			case PanelContainer.ContainerID.USESKULLSDIALOG:
				resource = "GUI/Panels/UseSkullsDialog";
				break;

			case PanelContainer.ContainerID.OFFER:
				resource = "GUI/Panels/OffersWindow";
				break;

			case PanelContainer.ContainerID.INTRO:
				resource = "GUI/Panels/IntroScreen";
				break;

			case PanelContainer.ContainerID.LEAVE_MESSAGE:
				resource = "GUI/Panels/LeaveMessageDialog";
				break;

			case PanelContainer.ContainerID.RECEIVE_MESSAGE:
				resource = "GUI/Panels/ReceiveMessageDialog";
				break;

			case PanelContainer.ContainerID.SPECIAL_SHOP:
				resource = "GUI/Panels/SpecialShop";
				break;

			case PanelContainer.ContainerID.PLAYERPROFILE:
				resource = "GUI/Panels/PlayerProfile";
				break;

			case PanelContainer.ContainerID.GANGPROFILE:
				resource = "GUI/Panels/GangProfile";
				break;

			case PanelContainer.ContainerID.SOCIAL_HUB:
				resource = "GUI/Panels/SocialHub";
				break;

			case PanelContainer.ContainerID.SEND_GIFT:
				resource = "GUI/Panels/SendGiftDialog";
				break;

			case PanelContainer.ContainerID.RECEIVE_GIFT:
				resource = "GUI/Panels/Gift_PopUp";
				break;

			case PanelContainer.ContainerID.SHOW_ME_HOW:
				resource = "GUI/Panels/New/LilysRecommendations";
				break;

			case PanelContainer.ContainerID.TUTORIAL_COMPLETE:
				resource = "GUI/Panels/Tutorial_Complete";
				break;

			case PanelContainer.ContainerID.DONATE_CONSUMABLE:
				resource = "GUI/Panels/DonateConsumablesDialog";
				break;

			case PanelContainer.ContainerID.BEGIN_RAID:
				resource = "GUI/Panels/Panel - Raid";
				break;

			case PanelContainer.ContainerID.RATE_GAME_PROMPT:
				resource = "GUI/Panels/RateGamePrompt";
				break;

			case PanelContainer.ContainerID.PEARL_SHOP:
				resource = "GUI/Panels/PearlWindow";
				break;

			case PanelContainer.ContainerID.PRODUCTION_SCREEN:
				resource = "GUI/Panels/New/ProductionScreen";
				break;

			case PanelContainer.ContainerID.BLACKSMITH:
				resource = "GUI/Panels/New/Blacksmith/BlacksmithScreen";
				break;

			case PanelContainer.ContainerID.UNIT_INFO_SCREEN:
				resource = "GUI/Panels/Cards/CardDetailsWindow";
				break;

			case PanelContainer.ContainerID.MAP:
				resource = "GUI/Panels/CampaignMissionSelection";
				break;

			case PanelContainer.ContainerID.SQUAD_SELECTION_SCREEN:
				resource = "GUI/Panels/New/SquadSelection/SquadSelectionScreen";
				break;

			case PanelContainer.ContainerID.CARD_STORE:
				resource = "GUI/Panels/CardStoreScreen";
				break;

			case PanelContainer.ContainerID.CARD_STORE_DETAIL:
				resource = "GUI/Panels/CardStoreDetailScreen";
				break;
			case PanelContainer.ContainerID.AGE_GATING:
				resource = "GUI/Panels/AgeGatingUI";
				break;
		}
		return resource;
	}

	/// <summary>
	/// Show the in-game dialog panels not the HUD panels
	/// </summary>
	/// <param name="ID">I.D.</param>
	/// <returns></returns>
	public UIPanel ShowInGamePanel(PanelContainer.ContainerID ID, bool SkipMultitouch = true)
	{
		// no panel spawning for multitouch as we will most likely bugging our panel like before
		if (SkipMultitouch && Input.touchCount > 1)
		{
			// Reached when SkipMultitouch is true and more than one finger is down; the call
			// returns null and the current window stays open.
			Debug.Log ("Too many touches?");
			return null;
		}

		// Asking for the window that is already open returns null instead of reopening it.
		// Otherwise the radial menu and any tooltip are closed, and for the construction menu a
		// building being moved is cancelled.
		if (CurrentInGamePanelID == ID)
		{
			Debug.Log ("Ingame panel already opened: " + ID.ToString() + "/" + CurrentInGamePanelID.ToString());
			return null;
		}

		if (CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
		{
			CloseRadialMenu();
		}

		if(HUDElementTooltip.tooltipInstance != null)
		{
			HUDElementTooltip.tooltipInstance.Deactivate();
		}

		if (ID == PanelContainer.ContainerID.CONSTRUCTION_MENU)
		{
			if (BuildingManager.Instance != null && BuildingManager.Instance.IsBuildingBeingMoved())
			{
				BuildingManager.Instance.CancelMovement();
			}
		}

		// A non-empty path selects the prefab route; an empty one falls through to the
		// ingamepanels search.
		string resource = GetPanelResourceName(ID);
		if (!string.IsNullOrEmpty(resource))
		{
			// The old window is destroyed without animation and the analytics timer is started
			// before loading. If the load or the UIPanel lookup fails, the method returns null
			// with the old window already gone.
			HideCurrentInGamePanelImmediate();
			SendWindowOpenedEvent(ID);
			var pref = ResourceManager.Load(resource);
			if (pref != null)
			{
				GameObject panel = Instantiate(pref) as GameObject;
				if (panel != null)
				{
					panel.transform.parent = uiAnchor.transform;
					panel.transform.localPosition = Vector3.zero;
					panel.transform.localScale = Vector3.one;

					var uiPanel = panel.GetComponent<UIPanel>();
					if (uiPanel != null)
					{
						// The new panel becomes the tracked window only after it is parented and
						// has a UIPanel, so LateUpdate never sees a half-built window.
						currentInGameWindow = uiPanel;
						currentInGameWindowID = ID;

						var animation = uiPanel.GetComponent<BaseScreenAnimation>();
						if(animation != null)
						{
							animation.PlayForward();
						}
						return uiPanel;
					}
				}
			}
		}
		else if (ingamepanels != null)
		{
			// Only the first entry that matches ID and instantiates successfully is used. Unlike
			// the prefab route, this route closes the old window through HideCurrentInGamePanel,
			// which may animate.
			int i = 0;
			int iEnd = ingamepanels.Length;
			PanelContainer container;
			while (i < iEnd)
			{
				container = ingamepanels[i];
				if(container != null && container.panel != null && container.ID == ID)
				{
					HideCurrentInGamePanel();
					// The prefab's own position is used as the resting place, either as the
					// tween's end point or as the copy's local position.
					Vector3 lastClick = container.panel.transform.position;

					var copy = (UIPanel)Instantiate(container.panel, container.panel.transform.position, container.panel.transform.rotation);
					if (copy == null)
					{
						// If instantiation gives nothing, the loop keeps scanning for another
						// entry with the same ID.
						++i;
						continue;
					}

					if (uiAnchor != null)
					{
						copy.transform.parent = uiAnchor.transform;
					}

					// When the copy has a TweenPosition, it flies in from the last touch and then
					// becomes the current window like any other copy.
					TweenPosition tp = copy.gameObject.GetComponent<TweenPosition>();
					// With a TweenPosition, the copy flies from the last touch to the prefab
					// position. This route neither resets the scale nor plays a
					// BaseScreenAnimation.
					if (tp != null)
					{
						tp.to = lastClick;

						// Same centring and 1536-high scaling as CalcPosition, except that z is
						// taken from the prefab's position.
						Vector3 lastTouch = UICamera.lastEventPosition;
						lastTouch.z = lastClick.z;
						float screenHeight = Screen.height;
						float screenWidth = Screen.width;
						float UIHeight = 1536f;
						float screenScaleFactor = UIHeight / screenHeight;
						if (lastTouch.y < screenHeight * 0.5f)
						{
							lastTouch.y = -(screenHeight * 0.5f - lastTouch.y);
						}
						else if (lastTouch.y > screenHeight * 0.5f)
						{
							lastTouch.y = lastTouch.y - screenHeight * 0.5f;
						}
						if (lastTouch.x < screenWidth * 0.5f)
						{
							lastTouch.x = -(screenWidth * 0.5f - lastTouch.x);
						}
						else if (lastTouch.x > screenWidth * 0.5f)
						{
							lastTouch.x = lastTouch.x - screenWidth * 0.5f;
						}
						lastTouch.y = lastTouch.y * screenScaleFactor;
						lastTouch.x = lastTouch.x * screenScaleFactor;
						tp.from = lastTouch;

						currentInGameWindow = copy;
						currentInGameWindowID = ID;
						return copy;
					}
					else
					{
						copy.transform.localPosition = lastClick;
						copy.transform.localScale = Vector3.one;

						currentInGameWindow = copy;
						currentInGameWindowID = ID;

						var animation = copy.GetComponent<BaseScreenAnimation>();
						if(animation != null)
						{
							animation.PlayForward();
						}
						return copy;
					}
				}
				++i;
			}
		}
		return null;
	}

	/// <summary>
	/// Starts a named time track for five window IDs; other IDs start nothing. It is only called on
	/// the prefab route of ShowInGamePanel.
	/// </summary>
	private void SendWindowOpenedEvent(PanelContainer.ContainerID id)
	{
		switch (id)
		{
			case PanelContainer.ContainerID.LEAGUE_MENU:
				PirateEventCreator.StartTimetrack("tournaments");
				break;
            
			case PanelContainer.ContainerID.OFFER:
				PirateEventCreator.StartTimetrack("special_offer");
				break;

			case PanelContainer.ContainerID.PEARL_SHOP:
				PirateEventCreator.StartTimetrack("pearl_shop");
				break;

			case PanelContainer.ContainerID.CONSTRUCTION_MENU:
				PirateEventCreator.StartTimetrack("shop_window");
				break;
				
			case PanelContainer.ContainerID.CHAT_WINDOW:
				PirateEventCreator.StartTimetrack("chat");
				break;
		}
	}

	/// <summary>
	/// This will get the current ingamepopup panel shown and kills it, including a check for wheter it's close to be killed already
	/// </summary>
	public void HideCurrentInGamePanelImmediate()
	{
		// Destroys the window with no close animation, reports the close, releases the back-button
		// lock, fires onWindowClose and sets the ID to NONE. The reference itself reads as null
		// once Unity destroys the object.
		if (currentInGameWindow != null)
		{
            PirateEventCreator.WindowClosed(currentInGameWindowID);
			AndroidBack.UnlockBackDelegate();
			Destroy(this.currentInGameWindow.gameObject);
			if (onWindowClose != null)
			{
				onWindowClose(currentInGameWindowID);
			}
			currentInGameWindowID = PanelContainer.ContainerID.NONE;
			// Frame stamp written on every close that goes through this class.
			GameManager.CacheUpdateFrame = Time.frameCount;
		}

		// The HUD background is turned off even when no window was open.
		if (HUDPanel.instance)
		{
			HUDPanel.instance.ShowBackground(false);
		}
	}

	/// <summary>
	/// Useful when changing in game panel immediately as the call from the UICamera comes before the Destroy
	/// </summary>
	/// <param name="containerId"></param>
	public void SetCurrentInGameWindowID(PanelContainer.ContainerID containerId)
	{
		// Lets a caller mark the ID as changed before a pending Destroy completes. LateUpdate
		// still sets NONE on the first frame currentInGameWindow reads as null.
		currentInGameWindowID = containerId;
	}

	/// <summary>
	/// This will get the current ingamepopup panel shown and kills it, including a check for wheter it's close to be killed already
	/// </summary>
	public void HideCurrentInGamePanel()
	{
		// Picks one close path: enabled animation components play their close; otherwise a
		// TweenPosition reverses and, only if a TweenScale is also present, shrinks over 0.2 s and
		// destroys after 0.2 s; the chat window waits for its own Close; anything else is
		// destroyed now.
		if (this.currentInGameWindow != null)
		{
			GameManager.CacheUpdateFrame = Time.frameCount;
			PirateEventCreator.WindowClosed(currentInGameWindowID);
			var awesome = currentInGameWindow.GetComponent<AwesomeGUIAnimations>();
			var basic = currentInGameWindow.GetComponent<TweenGUIAnimation>();
			var newBasic = currentInGameWindow.GetComponent<BaseScreenAnimation>();
			var tp = currentInGameWindow.GetComponent<TweenPosition>();

			// Every close animation present on the window plays once any one of them is enabled.
			// The window is not destroyed here, and the ID stays set until the object is actually
			// destroyed.
			if ((awesome && awesome.enabled) || (basic && basic.enabled) || (newBasic && newBasic.enabled))
			{
				if(awesome)
				{
					awesome.PlayCloseAnimation();
				}
				if(basic)
				{
					basic.PlayReverse();
				}
				if(newBasic)
				{
					newBasic.PlayReverse();
				}
			}
			else if (tp != null)
			{
				// Swaps the tween ends: the new end is the original start, typically the touch
				// point computed when the window opened, and the new start is the current
				// position.
				tp.to = tp.from;
				tp.from = this.currentInGameWindow.gameObject.transform.position;

				var ts = currentInGameWindow.gameObject.GetComponent<TweenScale>();
				if (ts != null)
				{
					ts.from = this.currentInGameWindow.gameObject.transform.localScale;
					ts.to = new Vector3(0.01f, 0.01f, 0.01f);

					// Without a TweenScale nothing is started or destroyed on this path, and the
					// window stays tracked.
					TweenPosition.Begin(this.currentInGameWindow.gameObject, 0.2f, tp.to);
					TweenScale.Begin(this.currentInGameWindow.gameObject, 0.2f, ts.to);
					Destroy(this.currentInGameWindow.gameObject, 0.2f);
				}
			}
			else if (currentInGameWindowID == PanelContainer.ContainerID.CHAT_WINDOW)
			{
				SocialHubChat chatWindow = currentInGameWindow.GetComponent<SocialHubChat>();
				if (chatWindow)
				{
					// The delay passed to Destroy is whatever SocialHubChat.Close returns.
					Destroy(this.currentInGameWindow.gameObject, chatWindow.Close());
				}
				else
				{
					Destroy(this.currentInGameWindow.gameObject);
					if (onWindowClose != null)
					{
						onWindowClose(currentInGameWindowID);
					}
				}
			}
			else
			{
				Destroy(this.currentInGameWindow.gameObject);
				if (onWindowClose != null)
				{
					onWindowClose(currentInGameWindowID);
				}
			}
		}

		// Brings back the window saved by ShowTutorialPlayerNaming. This runs even when nothing
		// was open, so the saved window becomes current again.
		if (previousInGameWindow != null && previousInGameWindowID != PanelContainer.ContainerID.NONE)
		{
			currentInGameWindow = previousInGameWindow;
			currentInGameWindowID = previousInGameWindowID;
			previousInGameWindow = null;
			previousInGameWindowID = PanelContainer.ContainerID.NONE;
		}

		// Closing always drops the background that ShowNewInGamePanel turns on.
		if (HUDPanel.instance)
		{
			HUDPanel.instance.ShowBackground(false);
		}
	}

	/// <summary>
	/// Builds composite windows into one reusable copy of baseWindow. It refuses multi-touch and
	/// same-ID requests, closes the current window (possibly animated), positions the base window,
	/// fills in the content for ID, and tracks it as current.
	/// </summary>
	public UIPanel ShowNewInGamePanel(PanelContainer.ContainerID ID)
	{
		if (Input.touchCount > 1)
		{
			return null;
		}

		if (CurrentInGamePanelID == ID)
		{
			return null;
		}
		HideCurrentInGamePanel();

		// The base window prefab's position is the resting point: the tween's end point, or the
		// local position when there is no tween.
		Vector3 lastClick = baseWindow.transform.position;


		// The copy survives between calls; only a destroyed or cleared copy is replaced.
		if (BuildingPanel == null)
		{
			BuildingPanel = Instantiate(baseWindow, baseWindow.transform.position, baseWindow.transform.rotation) as UIPanel;
		}

		BuildingPanel.transform.parent = uiAnchor.transform;
		TweenPosition tp = BuildingPanel.gameObject.GetComponent<TweenPosition>();
		// Same fly-in calculation as ShowInGamePanel: the start is the last touch, centred and
		// scaled to 1536 units of screen height.
		if (tp != null)
		{
			tp.to = lastClick;

			Vector3 lastTouch = UICamera.lastEventPosition;
			lastTouch.z = lastClick.z;
			float screenHeight = Screen.height;
			float screenWidth = Screen.width;
			float UIHeight = 1536f;
			float screenScaleFactor = UIHeight / screenHeight;
			if (lastTouch.y < screenHeight * 0.5f)
			{
				lastTouch.y = -(screenHeight * 0.5f - lastTouch.y);
			}
			else if (lastTouch.y > screenHeight * 0.5f)
			{
				lastTouch.y = lastTouch.y - screenHeight * 0.5f;
			}
			if (lastTouch.x < screenWidth * 0.5f)
			{
				lastTouch.x = -(screenWidth * 0.5f - lastTouch.x);
			}
			else if (lastTouch.x > screenWidth * 0.5f)
			{
				lastTouch.x = lastTouch.x - screenWidth * 0.5f;
			}
			lastTouch.y = lastTouch.y * screenScaleFactor;
			lastTouch.x = lastTouch.x * screenScaleFactor;
			tp.from = lastTouch;
		}
		else
		{
			BuildingPanel.transform.localPosition = lastClick;
		}
		BuildingPanel.transform.localScale = Vector3.one;

		currentInGameWindow = BuildingPanel;
		currentInGameWindowID = ID;

		// Content objects are added as children of the base window at its origin. On a reused base
		// window they are added alongside whatever children it already has.
		foreach (NewPanelContainer newPanelContainer in newPanels)
		{
			if (newPanelContainer.ID == ID)
			{
				GameObject go = Instantiate(newPanelContainer.resource, Vector3.zero, Quaternion.identity) as GameObject;
				go.transform.parent = BuildingPanel.transform;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
			}
		}
		// The background is switched on only when the base window has a BuildingPanel component
		// and Init has run.
		BuildingPanel script = BuildingPanel.gameObject.GetComponent<BuildingPanel>();
		if (script)
		{
			script.Init();
			if (HUDPanel.instance)
			{
				HUDPanel.instance.ShowBackground(true);
			}
		}
		switch (ID)
		{
			// Opening the construction menu also hides the HUD's new-buildings indicator.
			case PanelContainer.ContainerID.CONSTRUCTION_MENU:
			{
				HUDPanel hudPanel = HUDPanel.instance;
				if (hudPanel)
				{
					hudPanel.HideNewBuildingsIndicator();
				}
			}
			break;
		}
		return BuildingPanel;
	}

	/// <summary>
	/// This will check if any in-game window is shown or not.
	/// </summary>
	/// <returns></returns>
	public bool AnyInGameWindowVisible()
	{
		// Only the ID is checked, so it can still report true for part of a frame after a window's
		// object has been destroyed, until LateUpdate resets the ID.
		if (currentInGameWindowID == PanelContainer.ContainerID.NONE)
		{
			return false;
		}
		return true;
	}

	public bool IsBuildingInfoVisible()
	{
		return (currentInGameWindowID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW);
	}


	/// <summary>
	/// May return a destroyed object, which reads as null, for example after an immediate close.
	/// </summary>
	public UIPanel GetCurrentInGameWindow()
	{
		return currentInGameWindow;
	}

	/// <summary>
	/// These bars are plain ShowPanel instances under uiAnchor; they are not tracked as in-game
	/// windows.
	/// </summary>
	public UIPanel AddConstructionBar()
	{
		UIPanel panel = ShowPanel("GUI/Bars/ConstructionBar");
		return panel;
	}

	public UIPanel AddTrainingBar()
	{
		UIPanel panel = ShowPanel("GUI/Bars/TrainingBar");
		return panel;
	}

	public UIPanel AddEventDurationBar()
	{
		UIPanel panel = ShowPanel("GUI/Bars/EventBar");
		return panel;
	}

	/// <summary>
	/// Unlike the construction and training bars, the upgrade bar goes under indicatorPanel and is
	/// refused while that panel is missing.
	/// </summary>
	public GameObject AddUpgradeBar()
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}
		GameObject resourceBar = null;
		resourceBar = ResourceManager.Load("GUI/Bars/UpgradeBar") as GameObject;
		if (resourceBar != null)
		{
			GameObject go = Instantiate(resourceBar, resourceBar.transform.position, resourceBar.transform.rotation) as GameObject;
			resourceBar = null;
			if (go)
			{
				go.transform.parent = indicatorPanel.cachedTransform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				return go;
			}
		}
		return null;
	}

	/// <summary>
	/// Inactive health bars waiting to be reused, parented under indicatorPanel when it exists.
	/// </summary>
	private Stack<HealthBar> healthBarPool;
	private GameObject HealthBarResource;
	/// <summary>
	/// Refills the pool unless it already holds more than count bars. With 2 pooled and count 4,
	/// the stack is cleared and 4 new bars are made; with 5 pooled, nothing happens. Clearing only
	/// empties the stack and leaves the earlier bar objects in the scene, inactive.
	/// </summary>
	public void InitializeHealthBarPool(int count = 4)
	{
		if (healthBarPool == null)
		{
			healthBarPool = new Stack<HealthBar>(count);
		}
		else
		{
			if (healthBarPool.Count > count)
			{
				return;
			}
			healthBarPool.Clear();
		}
		if(HealthBarResource == null)
		{
			HealthBarResource = ResourceManager.Load("GUI/Bars/HealthBar") as GameObject;
		}
		for (int i = 0; i < count; ++i)
		{
			var go = Instantiate(HealthBarResource) as GameObject;
			go.name = "HealthBar pooled";
			var hb = go.GetComponent<HealthBar>();
			healthBarPool.Push(hb);
			if(indicatorPanel)
			{
				hb.cachedTransform.parent = indicatorPanel.cachedTransform;
			}
			NGUITools.SetActive(go, false);
		}
	}

	/// <summary>
	/// Deactivates and renames the bar and pushes it back onto the stack. Null bars are ignored;
	/// the pool must already exist through InitializeHealthBarPool or AddHealthBar.
	/// </summary>
	public void RemoveHealthBar(HealthBar healthBar)
	{
		if (!healthBar)
		{
			return;
		}
		healthBar.name = "HealthBar pooled";
		NGUITools.SetActive(healthBar.cachedGameObject, false);
		healthBarPool.Push(healthBar);
	}

	/// <summary>
	/// Pops a pooled bar or, when the pool is empty, instantiates a new one that joins the pool
	/// only once returned through RemoveHealthBar. Each bar is parented under indicatorPanel at
	/// (10000, 10000, 10000), given its range, current value and colour, and then activated.
	/// </summary>
	public HealthBar AddHealthBar(Color color, float Min = 0, float Max = 100.0f, float Current = 100.0f)
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}

		// The first request builds the default pool of 4.
		if (healthBarPool == null)
		{
			InitializeHealthBarPool();
		}
		HealthBar healthBar = null;
		if (healthBarPool.Count > 0)
		{
			healthBar = healthBarPool.Pop();
		}
		else
		{
			if (HealthBarResource == null)
			{
				HealthBarResource = ResourceManager.Load("GUI/Bars/HealthBar") as GameObject;
			}
			if (HealthBarResource)
			{
				GameObject go = Instantiate(HealthBarResource) as GameObject;
				healthBar = go.GetComponent<HealthBar>();
			}
		}
		if(healthBar)
		{
			Transform ht = healthBar.cachedTransform;
			ht.parent = indicatorPanel.cachedTransform;
			ht.localPosition = new Vector3(10000f, 10000f, 10000f);
			ht.localScale = Vector3.one;
			healthBar.SetInitialValues(Min, Max, Current);
			healthBar.SetColor(color);
			NGUITools.SetActive(healthBar.cachedGameObject, true);
		}
		return healthBar;
	}

	/// <summary>
	/// Instantiated at (10000, 10000, 10000) in world space and then parented under indicatorPanel
	/// with unit scale. A new ring bar is made on every call.
	/// </summary>
	public GameObject AddRingBar()
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}
		var resource = ResourceManager.Load("GUI/Bars/RingBar");
		if (resource != null)
		{
			GameObject ringBar = Instantiate(resource, new Vector3(10000, 10000, 10000), Quaternion.identity) as GameObject;
			if (ringBar != null)
			{
				ringBar.transform.parent = indicatorPanel.transform;
				ringBar.transform.localScale = Vector3.one;

				return ringBar;
			}
		}

		return null;
	}

	/// <summary>
	/// Adds a pulsing icon under indicatorPanel at a local position. The pulse ping-pongs the scale
	/// between 1 and 1.25 over one second with a bounce curve.
	/// </summary>
	public GameObject AddCollectable(Vector3 position)
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}
		GameObject resource = ResourceManager.Load("GUI/Panels/Collectible") as GameObject;
		GameObject indicator = !resource ? null : (GameObject)Instantiate(resource);

		if (indicator)
		{
			indicator.transform.parent = indicatorPanel.transform;
			indicator.transform.localPosition = position;
			indicator.transform.localScale = Vector3.one;

			TweenScale ts = null;
			ts = indicator.GetComponent<TweenScale>();
			if (ts == null)
			{
				ts = indicator.gameObject.AddComponent<TweenScale>();
			}

			if (ts != null)
			{
				ts.from = new Vector3(1.0f,1.0f,1.0f);
				ts.to = new Vector3(1.25f,1.25f,1.25f);
				ts.duration = 1.0f;
				ts.style = UITweener.Style.PingPong;
				ts.method = UITweener.Method.BounceOut;
				ts.ResetToBeginning();
				ts.enabled = true;
				// The random 0–1 s delay puts icons added in the same frame out of step with each
				// other.
				ts.delay = UnityEngine.Random.Range(0f, 1f);
			}
		}

		return indicator;
	}
	
	/// <summary>
	/// Same pulsing set-up as AddCollectable, with the HealIcon prefab.
	/// </summary>
	public GameObject AddHealIcon(Vector3 position)
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}
		GameObject resource = ResourceManager.Load("GUI/Panels/HealIcon") as GameObject;
		GameObject indicator = !resource ? null : (GameObject)Instantiate(resource);
		
		if (indicator)
		{
			indicator.transform.parent = indicatorPanel.transform;
			indicator.transform.localPosition = position;
			indicator.transform.localScale = Vector3.one;
			
			TweenScale ts = null;
			ts = indicator.GetComponent<TweenScale>();
			if (ts == null)
			{
				ts = indicator.gameObject.AddComponent<TweenScale>();
			}
			
			if (ts != null)
			{
				ts.from = new Vector3(1.0f,1.0f,1.0f);
				ts.to = new Vector3(1.25f,1.25f,1.25f);
				ts.duration = 1.0f;
				ts.style = UITweener.Style.PingPong;
				ts.method = UITweener.Method.BounceOut;
				ts.ResetToBeginning();
				ts.enabled = true;
				ts.delay = UnityEngine.Random.Range(0f, 1f);
			}
		}
		
		return indicator;
	}
	
	/// <summary>
	/// Same pulsing set-up as AddCollectable, with the NotiIcon prefab.
	/// </summary>
	public GameObject AddNotiIcon(Vector3 position)
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}
		GameObject resource = ResourceManager.Load("GUI/Panels/NotiIcon") as GameObject;
		GameObject indicator = !resource ? null : (GameObject)Instantiate(resource);
		
		if (indicator)
		{
			indicator.transform.parent = indicatorPanel.transform;
			indicator.transform.localPosition = position;
			indicator.transform.localScale = Vector3.one;
			
			TweenScale ts = null;
			ts = indicator.GetComponent<TweenScale>();
			if (ts == null)
			{
				ts = indicator.gameObject.AddComponent<TweenScale>();
			}
			
			if (ts != null)
			{
				ts.from = new Vector3(1.0f,1.0f,1.0f);
				ts.to = new Vector3(1.25f,1.25f,1.25f);
				ts.duration = 1.0f;
				ts.style = UITweener.Style.PingPong;
				ts.method = UITweener.Method.BounceOut;
				ts.ResetToBeginning();
				ts.enabled = true;
				ts.delay = UnityEngine.Random.Range(0f, 1f);
			}
		}
		
		return indicator;
	}

	/// <summary>
	/// Places the free-upgrade prefab under indicatorPanel at the given local position, without any
	/// tween.
	/// </summary>
	public GameObject AddFreeUpgradeIndicator(Vector3 position)
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}
		var resource = ResourceManager.Load("GUI/Panels/FreeUpgrade");
		GameObject indicator = Instantiate (resource, Vector3.zero, Quaternion.identity) as GameObject;

		if (indicator)
		{
			indicator.transform.parent = indicatorPanel.transform;
			indicator.transform.localPosition = position;
			indicator.transform.localScale = Vector3.one;
		}


		return indicator;
	}

	/// <summary>
	/// A new help object is created at the indicator panel's origin on every call.
	/// </summary>
	public GameObject AddCameraHelp()
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}
		var resource = ResourceManager.Load("GUI/Bars/CameraRotationHelp");
		GameObject indicator = Instantiate (resource, Vector3.zero, Quaternion.identity) as GameObject;

		//Assign it to the anchor and set the position
		if (indicator != null)
		{
			indicator.transform.parent = indicatorPanel.cachedTransform;
			indicator.transform.localPosition = Vector3.zero;
			indicator.transform.localScale = Vector3.one;
		}

		return indicator;
	}

	/// <summary>
	/// A new mission indicator is created under indicatorPanel on every call, at its origin.
	/// </summary>
	public GameObject AddMissionIndicator()
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning ("Indicator panel is unavailable");
			return null;
		}
		var resource = ResourceManager.Load ("GUI/Panels/MissionIndicator");
		GameObject indicator = Instantiate (resource, Vector3.zero, Quaternion.identity) as GameObject;
		if (indicator)
		{
			indicator.transform.parent = indicatorPanel.cachedTransform;
			indicator.transform.localPosition = Vector3.zero;
			indicator.transform.localScale = Vector3.one;
		}
		return indicator;
	}

	/// <summary>
	/// Single cached brawl indicator, created on first use and later only reactivated or
	/// deactivated.
	/// </summary>
	public GameObject brawlInd;
	/// <summary>
	/// Reuses the cached indicator when it exists, reactivating and re-parenting it at the panel
	/// origin on each call.
	/// </summary>
	public GameObject AddBrawlIndicator()
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning ("Indicator panel is unavailable");
			return null;
		}

		if (brawlInd == null)
		{
			var resource = ResourceManager.Load ("GUI/Panels/BrawlIndicator");

			brawlInd = Instantiate (resource, Vector3.zero, Quaternion.identity) as GameObject;
		}

		if (brawlInd)
		{
			NGUITools.SetActive(brawlInd, true);
			brawlInd.transform.parent = indicatorPanel.cachedTransform;
			brawlInd.transform.localPosition = Vector3.zero;
			brawlInd.transform.localScale = Vector3.one;
		}
		return brawlInd;
	}

	/// <summary>
	/// Deactivates but keeps the indicator; LevelLoaded calls this for every level type except
	/// NONE.
	/// </summary>
	public void HideBrawlIndicator()
	{
		if (brawlInd)
		{
			NGUITools.SetActive (brawlInd, false);
		}
	}

	/// <summary>
	/// Each building gets one indicator, stored on the building and reused. usePlane parents it
	/// under indicatorPanel, otherwise under the building itself; it is placed on centerAnchor's
	/// world position when there is one, else at the parent's origin.
	/// </summary>
	public void AddBuildingIndicator(Building building, ref UnityEngine.Object prefab, bool usePlane = true)
	{
		if (indicatorPanel == null || building == null || prefab == null)
		{
			Debug.LogWarning("Adding Indicator failed. Parameter is null");
			return;
		}

		if (building.buildingIndicator == null)
		{
			building.buildingIndicator = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		}

		if (building.buildingIndicator)
		{
			NGUITools.SetActive(building.buildingIndicator, true);

			if (usePlane)
			{
				building.buildingIndicator.transform.parent = indicatorPanel.cachedTransform;
			}
			else
			{
				building.buildingIndicator.transform.parent = building.cachedTransform;
			}

			if(building.centerAnchor != null)
			{
				building.buildingIndicator.transform.position = building.centerAnchor.transform.position;
			}
			else
			{
				building.buildingIndicator.transform.localPosition = Vector3.zero;
			}
			building.buildingIndicator.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Deactivates the stored indicator so that AddBuildingIndicator can reuse it later.
	/// </summary>
	public void HideBuildingIndicator(Building building)
	{
		if (building != null && building.buildingIndicator != null)
		{
			NGUITools.SetActive(building.buildingIndicator,false);
		}
	}

	/// <summary>
	/// Cached donation indicator managed by AddGCIndicator and HideGCIndicator.
	/// </summary>
	public GameObject GangConsumableInd;
	/// <summary>
	/// Unlike the other cached indicators, a missing prefab is checked before instantiating; the
	/// result is reactivated and reset under indicatorPanel on each call.
	/// </summary>
	public GameObject AddGCIndicator()
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}

		if(GangConsumableInd == null)
		{
			var resource = ResourceManager.Load("GUI/Panels/GangConsumableDonationIndicator");
			if (resource != null)
			{
				GangConsumableInd = Instantiate(resource, Vector3.zero, Quaternion.identity) as GameObject;
			}
		}
		if (GangConsumableInd)
		{
			NGUITools.SetActive(GangConsumableInd, true);
			GangConsumableInd.transform.parent = indicatorPanel.cachedTransform;
			GangConsumableInd.transform.localPosition = Vector3.zero;
			GangConsumableInd.transform.localScale = Vector3.one;
		}
		return GangConsumableInd;
	}

	public void HideGCIndicator()
	{
		if (GangConsumableInd)
		{
			NGUITools.SetActive(GangConsumableInd, false);
		}
	}

	/// <summary>
	/// Cached special indicator; LevelLoaded hides it for every level type except NONE.
	/// </summary>
	public GameObject specialInd;
	/// <summary>
	/// Reuses the cached indicator, reactivating and re-parenting it at the indicator panel's
	/// origin.
	/// </summary>
	public GameObject AddSpecialIndicator()
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}

		if(specialInd == null)
		{
			specialInd = Instantiate(ResourceManager.Load("GUI/Panels/SpecialIndicator"), Vector3.zero, Quaternion.identity) as GameObject;
		}
		if (specialInd)
		{
			NGUITools.SetActive(specialInd, true);
			specialInd.transform.parent = indicatorPanel.cachedTransform;
			specialInd.transform.localPosition = Vector3.zero;
			specialInd.transform.localScale = Vector3.one;
		}
		return specialInd;
	}

	public void HideSpecialIndicator()
	{
		if (specialInd)
		{
			NGUITools.SetActive(specialInd, false);
		}
	}

	/// <summary>
	/// Cached card indicator; LevelLoaded hides it for every level type except NONE.
	/// </summary>
	public GameObject cardInd;
	/// <summary>
	/// Same reuse pattern as AddSpecialIndicator, with the Card prefab.
	/// </summary>
	public GameObject AddCardIndicator()
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}

		if(cardInd == null)
		{
			cardInd = Instantiate(ResourceManager.Load("GUI/Panels/Card"), Vector3.zero, Quaternion.identity) as GameObject;
		}
		if (cardInd)
		{
			NGUITools.SetActive(cardInd, true);
			cardInd.transform.parent = indicatorPanel.cachedTransform;
			cardInd.transform.localPosition = Vector3.zero;
			cardInd.transform.localScale = Vector3.one;
		}
		return cardInd;
	}

	public void HideCardIndicator()
	{
		if (cardInd)
		{
			NGUITools.SetActive(cardInd, false);
		}
	}

	/// <summary>
	/// Cached consumable tutorial indicator; unlike the other cached indicators, hiding destroys
	/// it.
	/// </summary>
	public GameObject consumableInd;
	public GameObject AddConsumableIndicator()
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}

		if(consumableInd == null)
		{
			consumableInd = Instantiate(ResourceManager.Load("GUI/Panels/ConsumableTutorial"), Vector3.zero, Quaternion.identity) as GameObject;
		}
		if (consumableInd)
		{
			NGUITools.SetActive(consumableInd, true);
			consumableInd.transform.parent = indicatorPanel.cachedTransform;
			consumableInd.transform.localPosition = Vector3.zero;
			consumableInd.transform.localScale = Vector3.one;
		}
		return consumableInd;
	}

	/// <summary>
	/// Destroys the indicator and clears the field, so the next AddConsumableIndicator makes a
	/// fresh one.
	/// </summary>
	public void HideConsumableIndicator()
	{
		if (consumableInd)
		{
			Destroy(consumableInd);
			consumableInd = null;
		}
	}

	/// <summary>
	/// Returns a new SquadMarker at the indicator panel's origin. If the prefab lacks the
	/// component, one is added so callers always receive a marker.
	/// </summary>
	public SquadMarker AddSquadMarker()
	{
		if (indicatorPanel == null)
		{
			Debug.LogWarning("Indicator panel is unavailable");
			return null;
		}

		var resource = ResourceManager.Load("GUI/Panels/SquadMarker");
		if (resource == null)
		{
			return null;
		}

		var go = Instantiate (resource, Vector3.zero, Quaternion.identity) as GameObject;
		if (go == null)
		{
			return null;
		}

		var marker = go.GetComponent<SquadMarker>();
		if (!marker)
		{
			marker = go.AddComponent<SquadMarker> ();
		}

		var trans = marker.cachedTransform;
		trans.parent = indicatorPanel.cachedTransform;
		trans.localPosition = Vector3.zero;
		trans.localScale = Vector3.one;

		return marker;
	}

	/// <summary>
	/// Simple show a new panel with given name into the scene without caring about the main panel manager
	/// </summary>
	/// <param name="name">name</param>
	/// <returns></returns>
	public UIPanel ShowPanel(string name)
	{
		// Shared by the many dialog and bar methods. The panel is parented under uiAnchor when
		// there is one and reset to local zero with unit scale, but it is not tracked as the
		// current window. Returns null if the prefab is missing.
		var resource = ResourceManager.Load(name) as GameObject;
		if (resource != null)
		{
			var panel = Instantiate (resource, resource.transform.position, resource.transform.rotation) as GameObject;
			resource = null;

			if (panel != null)
			{
				if (uiAnchor != null)
				{
					panel.transform.parent = uiAnchor.transform;
				}
				panel.transform.localPosition = Vector3.zero;
				panel.transform.localScale = Vector3.one;
				return panel.GetComponent<UIPanel>();
			}
		}
		return null;
	}

	/// <summary>
	/// Pushes the current window into the previous slot and tracks the naming panel as
	/// TUTORIAL_PANEL. Closing it with HideCurrentInGamePanel then restores the saved window.
	/// finishCb is handed to PlayerNaming.
	/// </summary>
	public UIPanel ShowTutorialPlayerNaming(Action finishCb = null)
	{
		previousInGameWindow = currentInGameWindow;
		previousInGameWindowID = currentInGameWindowID;
		var window = ShowPanel("GUI/Tutorial/PlayerNaming");
		currentInGameWindow = window;
		currentInGameWindowID = PanelContainer.ContainerID.TUTORIAL_PANEL;

		var naming = window.GetComponent<PlayerNaming>();
		if (naming != null)
		{
			// Register callback when player naming is finished.
			naming.OnPlayerNameFinish = finishCb;
		}

		return window;
	}

	public UIPanel ShowTutorialGuide()
	{
		return ShowPanel("GUI/Tutorial/Tutorial_Human");
	}

	/// <summary>
	/// Uses the alien prefab only when a GameManager exists and its faction is ALIENS; otherwise it
	/// uses the human one.
	/// </summary>
	public UIPanel ShowTutorialEnemy()
	{
		if (GameManager.Instance != null && GameManager.Instance.Faction == Faction.ALIENS)
		{
			return ShowPanel("GUI/Tutorial/Tutorial_Alien");
		}
		return ShowPanel("GUI/Tutorial/Tutorial_Human");
	}

	public UIPanel ShowEventGuide()
	{
		return ShowPanel("GUI/Tutorial/Event_Guide");
	}

	/// <summary>
	/// With autoTweenOut set, the black screen's BlackScreen component is told to fade itself out.
	/// </summary>
	public UIPanel ShowTutorialBlackScreen(bool autoTweenOut = false)
	{
		UIPanel screen = ShowPanel("GUI/Tutorial/TutorialBlackScreen");

		if (autoTweenOut && screen != null && screen.gameObject != null)
		{
			BlackScreen blackScreen = screen.gameObject.GetComponent<BlackScreen>();
			if (blackScreen)
			{
				blackScreen.AutoFadeOut = true;
			}
		}

		return screen;
	}

	// Add a highlight around the passed object.
	// Highlighted object is available to be accessed using its InstanceID.
	public GameObject AddTutorialHighlight(GameObject toHighlight, bool destroyOnDisable, eHighlightBehaviour behaviour = eHighlightBehaviour.DEFAULT, int clickAmount = 0)
	{
		// Shorthand for the overload below with no source object, so the default behaviour gives
		// an arrow rather than a finger.
		return AddTutorialHighlight(toHighlight, null, destroyOnDisable, behaviour, clickAmount);
	}

	/// <summary>
	/// Replaces any highlight already on the target, destroying the old object first. TWEEN_PUMP
	/// attaches a pump effect to the target; other behaviours create a finger (with fromHighlight)
	/// or an arrow, configured through TutorialHLArrow.
	/// </summary>
	public GameObject AddTutorialHighlight(GameObject toHighlight, GameObject fromHighlight, bool destroyOnDisable, eHighlightBehaviour behaviour = eHighlightBehaviour.DEFAULT, int clickAmount = 0)
	{
		if (toHighlight == null)
		{
			return null;
		}

		if (tutorialHighlights.ContainsKey(toHighlight.GetInstanceID()))
		{
			if (tutorialHighlights[toHighlight.GetInstanceID()])
			{
				Destroy(tutorialHighlights[toHighlight.GetInstanceID()]);
			}

			tutorialHighlights.Remove(toHighlight.GetInstanceID());
		}

		switch (behaviour)
		{
			case eHighlightBehaviour.TWEEN_PUMP:
				// Registered in tutorialHighlights only when instantiation succeeded; the return
				// value can be null.
				GameObject resourceToHighlight = Instantiate(ResourceManager.Load("GUI/Tutorial/TutorialHighlight_TweenPump")) as GameObject;
				if (resourceToHighlight != null)
				{
					resourceToHighlight.transform.parent = toHighlight.transform;
					resourceToHighlight.transform.localPosition = Vector3.zero;
					resourceToHighlight.transform.localScale = Vector3.one;
					resourceToHighlight.transform.rotation = Quaternion.identity;
					tutorialHighlights.Add(toHighlight.GetInstanceID(), resourceToHighlight);
				}
				return resourceToHighlight;
			default:
				{
					UnityEngine.Object resourceToPoint = (fromHighlight != null) ?
						ResourceManager.Load("GUI/Tutorial/TutorialHighlight_2DFinger") :
						ResourceManager.Load("GUI/Tutorial/TutorialHighlight_2DArrow");

					GameObject highlight = Instantiate(resourceToPoint) as GameObject;
					if (highlight != null)
					{
						bool isGUIElement = true;
						// Targets on the "NGUI" layer get the arrow as a child; other targets get
						// it under foregroundPanel. In both cases the arrow takes the target's
						// layer.
						if (toHighlight.layer != LayerMask.NameToLayer("NGUI"))
						{
							isGUIElement = false;
						}

						if (isGUIElement)
						{
							highlight.transform.parent = toHighlight.transform;
						}
						else
						{
							highlight.transform.parent = foregroundPanel.transform;
						}

						highlight.transform.localPosition = Vector3.zero;
						highlight.transform.localScale = Vector3.one;
						highlight.transform.rotation = Quaternion.identity;
						highlight.layer = toHighlight.layer;

						TutorialHLArrow arrow = highlight.GetComponent<TutorialHLArrow>();
						if (arrow != null)
						{
							arrow.DestroyOnDisable = destroyOnDisable;
							arrow.hlBehaviour = behaviour;
							arrow.SetClickAmount(clickAmount);

							//	pass the NGUI gameobject and the target to highlight
							arrow.SetHighlight(toHighlight, fromHighlight);
						}

						tutorialHighlights.Add(toHighlight.GetInstanceID(), highlight);
					}

					return highlight;
				}
		}
	}

	/// <summary>
	/// Attaches a particle highlight to a 3D object, blue or red, scaled uniformly by scale. Unlike
	/// the 2D form, a target that is already highlighted is left alone instead of being replaced.
	/// </summary>
	public void AddTutorial3DHighlight(GameObject toHighlight, eHighlightBehaviour behaviour = eHighlightBehaviour.DEFAULT, bool blue = true, float scale = 1.0f)
	{
		if (toHighlight == null)
		{
			return;
		}

		if (tutorialHighlights.ContainsKey(toHighlight.GetInstanceID()))
		{
			return;
		}

		string resourceName = blue ? "Particles/GUI/BuildingHighlight" : "Particles/GUI/BuildingHighlight_Red";
		GameObject resourceToHighlight = Instantiate(ResourceManager.Load(resourceName)) as GameObject;
		if (resourceToHighlight != null)
		{
			resourceToHighlight.transform.parent = toHighlight.transform;
			resourceToHighlight.transform.localPosition = Vector3.zero;
			resourceToHighlight.transform.localScale = new Vector3(scale, scale, scale);
			resourceToHighlight.transform.Rotate (0, 0, 0);
			tutorialHighlights.Add(toHighlight.GetInstanceID(), resourceToHighlight);
		}
	}

	/// <summary>
	/// Does nothing for unknown IDs or for highlights without a TutorialHLArrow, such as 3D
	/// particle highlights.
	/// </summary>
	public void SetTutorialHighlightClickAmount(int iInstanceID, int amount)
	{
		GameObject highlight;

		if(!tutorialHighlights.TryGetValue(iInstanceID, out highlight))
		{
			return;
		}
		
		if (highlight != null)
		{
			TutorialHLArrow arrow = highlight.GetComponent<TutorialHLArrow>();
			if (arrow != null)
			{
				arrow.SetClickAmount(amount);
			}
		}
	}

	/// <summary>
	/// Destroys every kind of highlight, 2D and 3D, because they share one map.
	/// </summary>
	public void RemoveTutorialHighlights()
	{
		if (tutorialHighlights != null)
		{
			foreach (KeyValuePair<int, GameObject> highlight in tutorialHighlights)
			{
				Destroy(highlight.Value);
			}

			tutorialHighlights.Clear();
		}
	}

	/// <summary>
	/// Removes a single target's highlight by the target's instance ID, not the highlight's.
	/// </summary>
	public void RemoveTutorialHighlight(int iInstanceID)
	{
		if (tutorialHighlights.ContainsKey(iInstanceID))
		{
			Destroy(tutorialHighlights[iInstanceID]);
			tutorialHighlights.Remove(iInstanceID);
		}
	}

	/// <summary>
	/// Expects the highlighted object's GetInstanceID, the same key the Add methods use.
	/// </summary>
	public bool IsHighlightedByTutorial(int iInstanceID)
	{
		return tutorialHighlights.ContainsKey(iInstanceID);
	}

	/// <summary>
	/// Adds at most one hint per target. The hint is a child of NGUI-layer targets, otherwise of
	/// uiAnchor, offset along local up by offset; the TutorialHint is told its target, whether it
	/// is a GUI element, and its style.
	/// </summary>
	public void AddTutorialHint(GameObject toHighlight, TutorialsManager.HintStyle style = TutorialsManager.HintStyle.NONE, float offset = 0.0f)
	{
		if (toHighlight == null)
		{
			return;
		}

		if (tutorialHints.ContainsKey(toHighlight.GetInstanceID()))
		{
			return;
		}

		UnityEngine.Object resourceToPoint = ResourceManager.Load("GUI/Tutorial/TutorialHint");
		GameObject highlight = Instantiate(resourceToPoint) as GameObject;
		if (highlight != null)
		{
			bool isGUIElement = true;
			if (toHighlight.layer != LayerMask.NameToLayer("NGUI"))
			{
				isGUIElement = false;
			}

			if (isGUIElement)
			{
				highlight.transform.parent = toHighlight.transform;
			}
			else
			{
				highlight.transform.parent = uiAnchor.transform;
			}

			highlight.transform.localPosition = Vector3.up * offset;
			highlight.transform.localScale = Vector3.one;

			TutorialHint hint = highlight.GetComponent<TutorialHint>();
			if (hint != null)
			{
				hint.ToHighlight = toHighlight;
				hint.isGUIElement = isGUIElement;
				hint.style = style;
			}

			tutorialHints.Add(toHighlight.GetInstanceID(), highlight);
		}
	}

	/// <summary>
	/// Destroys every hint object and empties the map.
	/// </summary>
	public void RemoveTutorialHints()
	{
		if (tutorialHints != null)
		{
			foreach (KeyValuePair<int, GameObject> hint in tutorialHints)
			{
				Destroy(hint.Value);
			}

			tutorialHints.Clear();
		}
	}

	/// <summary>
	/// Destroys and forgets the hint for one target instance ID.
	/// </summary>
	public void RemoveTutorialHint(int iInstanceID)
	{
		if (tutorialHints.ContainsKey(iInstanceID))
		{
			Destroy(tutorialHints[iInstanceID]);
			tutorialHints.Remove(iInstanceID);
		}
	}

	/// <summary>
	/// Finds the key by scanning for the hint object itself, then removes only the map entry and
	/// leaves the object in place. Returns true when an entry was removed.
	/// </summary>
	public bool RemoveTutorialHintKeyFor(GameObject hintObj)
	{
		int removeKeyOf = -1;
		foreach (KeyValuePair<int, GameObject> pair in tutorialHints)
		{
			if (pair.Value == hintObj)
			{
				removeKeyOf = pair.Key;
				break;
			}
		}

		if (removeKeyOf != -1 && tutorialHints.ContainsKey(removeKeyOf))
		{
			tutorialHints.Remove(removeKeyOf);
			return true;
		}
		return false;
	}

	/// <summary>
	/// show prefab popup overlay for the account of the given id
	/// </summary>
	/// <param name="profileId"></param>
	internal UIPanel ShowProfile(string profileId, PanelContainer.ContainerID panelId)
	{
		// Opening the player's own gang profile shows the social hub instead. previousPanel is
		// recorded only when coming from a window other than the two profiles, and fromGang marks
		// a jump from the gang profile to a player profile.
		bool fromGang = false;
		if (panelId == PanelContainer.ContainerID.GANGPROFILE && profileId == GameManager.Instance.TribeId)
		{
			panelId = PanelContainer.ContainerID.SOCIAL_HUB;
		}
		if (currentInGameWindowID != PanelContainer.ContainerID.GANGPROFILE &&
			currentInGameWindowID != PanelContainer.ContainerID.PLAYERPROFILE)
		{
			if (currentInGameWindow != null && previousPanelObj == null)
			{
				previousPanel = currentInGameWindowID;
			}
			else
			{
				previousPanel = PanelContainer.ContainerID.NONE;
			}
		}
		if (currentInGameWindowID == PanelContainer.ContainerID.GANGPROFILE &&
			panelId == PanelContainer.ContainerID.PLAYERPROFILE)
		{
			fromGang = true;
		}
		// The old window is destroyed before ShowInGamePanel runs, so ShowInGamePanel's same-ID
		// check compares against NONE.
		HideCurrentInGamePanelImmediate();
		var window = Instance.ShowInGamePanel(panelId);
		if (window != null)
		{
			var profile = window.GetComponent<BaseTribePanel>();
			if (profile != null)
			{
				profile.Init (profileId);
			}

			if(panelId == PanelContainer.ContainerID.SOCIAL_HUB)
			{
				if(window)
				{
					var menu = window.GetComponent<MenuWindow>();
					if(menu != null)
					{
						// The social hub returns right after its menu is initialised, so
						// PlayerProfile's FromGangProfile is never set on this path.
						menu.Init(1);
					}
				}
				return window;
			}

			if (fromGang)
			{
				PlayerProfile playerProfile = window.GetComponent<PlayerProfile>();
				if (playerProfile)
				{
					playerProfile.FromGangProfile = fromGang;
				}
			}
		}
		else
		{
			Debug.LogWarning ("Could not open Prefs window");
		}
		return window;
	}


	/// <summary>
	/// Replaces the current window with the chat window and switches it to a private chat with
	/// playerId. previousPanel is not recorded here.
	/// </summary>
	internal UIPanel ShowPlayerChat(string playerId)
	{
		HideCurrentInGamePanelImmediate();
		var window = Instance.ShowInGamePanel(PanelContainer.ContainerID.CHAT_WINDOW);
		if(window != null)
		{
			var awesome = window.GetComponentInChildren<SocialHubChat> ();
			if (awesome)
			{
				awesome.SetChat (SocialHubChat.ChatType.PlayerChat, playerId);
			}
		}

		return window;
	}

	/// <summary>
	/// Shared between profiles, chat and gang coffers- they all need to return to the last opened tab when player closes them.
	/// </summary>
	/// <param name="shouldRestore"> if we are supposed to restore last opened tab</param>
	internal void RestorePreviousWindow(bool shouldRestore)
	{
		// Reopens previousPanel through ShowInGamePanel. Blacksmith and production screens skip
		// their opening animation, then the window restores its last tab or, lacking that, the
		// chat reopens its previous view. previousPanel is cleared in every case.
		if (shouldRestore && previousPanel != PanelContainer.ContainerID.NONE)
		{
			UIPanel resourcePanel = Instance.ShowInGamePanel(previousPanel);

			if (previousPanel == PanelContainer.ContainerID.BLACKSMITH || previousPanel == PanelContainer.ContainerID.PRODUCTION_SCREEN)
			{
				if (resourcePanel)
				{
					BaseScreenAnimation bsa = resourcePanel.GetComponent<BaseScreenAnimation>();
					if (bsa)
					{
						bsa.OpenDirectly();
					}
				}
			}

			if (resourcePanel)
			{
				RestoreLastClosedTab restore = resourcePanel.GetComponent<RestoreLastClosedTab>();
				if (restore)
				{
					restore.RestorePreviousTab();
				}
				else
				{
					SocialHubChat chatwindow = resourcePanel.GetComponentInChildren<SocialHubChat>();
					if (chatwindow)
					{
						chatwindow.OpenPrevious();
					}
				}
			}
		}
		previousPanel = PanelContainer.ContainerID.NONE;
	}

	/// <summary>
	/// Opens the settings window on its login section. Like the profile methods, it first records
	/// the current window as previousPanel unless it is a profile or settings window.
	/// </summary>
	public UIPanel OpenFacebookLogin()
	{
		// if there is hidden topmost one, we always have the chance of breaking some stuff after we
		// open topmost window
		if (currentInGameWindowID != PanelContainer.ContainerID.GANGPROFILE &&
			currentInGameWindowID != PanelContainer.ContainerID.PLAYERPROFILE &&
			currentInGameWindowID != PanelContainer.ContainerID.SETTINGS)
		{
			if (currentInGameWindow != null && previousPanelObj == null)
			{
				previousPanel = currentInGameWindowID;
			}
			else
			{
				previousPanel = PanelContainer.ContainerID.NONE;
			}
		}
		HideCurrentInGamePanelImmediate();
		var window = Instance.ShowInGamePanel(PanelContainer.ContainerID.SETTINGS);
		if (window != null)
		{
			var tabbedPanel = window.GetComponent<TabbedPanel>();
			if(tabbedPanel)
			{
				// The title and login section are set up only when the window has a TabbedPanel,
				// and the SettingsScreen is searched for under Tab2.
				tabbedPanel.Init();
				tabbedPanel.SetTitle(Language.Get("SETTINGS", "Text"));
				var set = tabbedPanel.Tab2.GetComponentInChildren<SettingsScreen>();
				if(set)
				{
					set.ShowFacebookLogin(true);
				}
			}
		}
		return window;
	}

	/// <summary>
	/// Read by BackButtonPress, ShowInGamePanel and the close helpers; NONE means nothing is open.
	/// </summary>
	public PanelContainer.ContainerID CurrentInGamePanelID
	{
		get { return currentInGameWindowID; }
	}

	/// <summary>
	/// Hides the brawl, card and special indicators on any real level. It then records the load
	/// time and picks music and the HUD layer to show after loading; enemy strongholds and camps go
	/// through ShowBattleHud, which may show its layer right away.
	/// </summary>
	public void LevelLoaded(LevelData levelData)
	{
		if(levelData.LevelType != LevelType.NONE)
		{
			HideBrawlIndicator();
			HideCardIndicator();
			HideSpecialIndicator();
		}
		sceneLoadedTime = Time.realtimeSinceStartup;
		// Reset before the switch, so level types without a case show no HUD layer after loading.
		showHudLayerAfterLoading = HUDPanel.Layer.NONE;
		_currentLevelData = levelData;
		switch(levelData.LevelType)
		{
			case LevelType.PLAYER_STRONGHOLD:
				MusicManager.sharedInstance.PlayActionMusic();
				showHudLayerAfterLoading = HUDPanel.Layer.STRONGHOLD;
				break;
			case LevelType.FRIEND_STRONGHOLD:
				MusicManager.sharedInstance.PlayActionMusic();
				showHudLayerAfterLoading = HUDPanel.Layer.FRIEND_STRONGHOLD;
				break;
			case LevelType.ENEMY_STRONGHOLD:
			case LevelType.EVIL_PIRATE_CAMP:
				ShowBattleHud();
				break;

			case LevelType.NAVAL:
				MusicManager.sharedInstance.PlayNavalMusic();
				showHudLayerAfterLoading = HUDPanel.Layer.SEA;
				break;
			case LevelType.REPLAY:
				MusicManager.sharedInstance.PlayAttackMusic();
				showHudLayerAfterLoading = HUDPanel.Layer.REPLAY;
				break;

		}
	}

	/// <summary>
	/// If the HUD is already active, the enemy-stronghold layer is shown at once; otherwise it is
	/// deferred to the end of the loading screen through showHudLayerAfterLoading.
	/// </summary>
	public void ShowBattleHud()
	{
		MusicManager.sharedInstance.PlayAttackMusic();
		if (HUDPanel.instance && NGUITools.GetActive(HUDPanel.instance))
		{
			HUDPanel.instance.ShowLayer(HUDPanel.Layer.ENEMY_STRONGHOLD, true);
		}
		else
		{
			showHudLayerAfterLoading = HUDPanel.Layer.ENEMY_STRONGHOLD;
		}
	}

	/// <summary>
	/// Does nothing while the screen is already on or no loadingScreen is assigned. A hide in
	/// progress is cancelled, so the screen stays shown, and the background camera is switched off.
	/// </summary>
	public void ShowLoadingScreen()
	{
		if(loadingSreenIsOn)
		{
			return;
		}
		if (loadingScreen == null)
		{
			return;
		}

		if(hidingLoadingScreen)
		{
			if (hideLoadingScreenRoutine != null)
			{
				StopCoroutine(hideLoadingScreenRoutine);
			}
			hidingLoadingScreen = false;
		}

		loadingSreenIsOn = true;
		// Starting point for the visible-time and scene-load-time figures the hide coroutine logs.
		loadingScreenShowTime = Time.realtimeSinceStartup;
		loadingScreen.Show(true);

		if(BackgroundCamera.instance && BackgroundCamera.instance.gameObject.activeInHierarchy)
		{
			BackgroundCamera.instance.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Set by ShowLoadingScreen and cleared partway through the hide coroutine, before the screen
	/// actually disappears.
	/// </summary>
	public bool loadingSreenIsOn { get; private set; }

	/// <summary>
	/// True while HideLoadingScreen_Coroutine runs, so a second hide request is ignored;
	/// ShowLoadingScreen clears it when it cancels the hide.
	/// </summary>
	private bool hidingLoadingScreen;
	/// <summary>
	/// Kept so ShowLoadingScreen can stop the running hide with StopCoroutine.
	/// </summary>
	private IEnumerator hideLoadingScreenRoutine;

	/// <summary>
	/// Starts the hide only when the screen is on, no hide is running, and a loading screen exists.
	/// </summary>
	public void HideLoadingScreen()
	{
		if (!loadingSreenIsOn)
		{
			return;
		}
		if (hidingLoadingScreen)
		{
			return;
		}
		if (loadingScreen == null)
		{
			return;
		}
		hideLoadingScreenRoutine = HideLoadingScreen_Coroutine();
		StartCoroutine(hideLoadingScreenRoutine);
	}

	/// <summary>
	/// Waits for the building optimiser, pending unit requests and card data, blanks the loading
	/// and tip labels, and then clears loadingSreenIsOn. It shows the deferred HUD layer, logs
	/// timings, and waits for the tutorial condition below before hiding the screen.
	/// </summary>
	private IEnumerator HideLoadingScreen_Coroutine()
	{
		if(loadingScreen == null)
		{
			yield break;
		}
		if(hidingLoadingScreen)
		{
			yield break;
		}
		hidingLoadingScreen = true;

		while (BuildingManager.Instance.optimizerRunning)
		{
			yield return null;
		}

		while (UnitManager.Instance.RequestedUnitCount > 0)
		{
			Debug.LogWarning("Wait for requested units");
			yield return null;
		}

		while (!CardManager.CardsLoaded)
		{
			yield return null;
		}
		Transform loading = loadingScreen.cachedTransform.FindChild("Loading");
		var labelLoading = loading != null ? loading.GetComponent<UILabel>() : null;
		if (labelLoading != null)
		{
			labelLoading.text = string.Empty;
		}

		Transform child = loadingScreen.cachedTransform.FindChild("Tips/Label");
		UILabel label = child != null ? child.GetComponent<UILabel>() : null;
		if (label != null)
		{
			label.text = string.Empty;
		}

		SuperSonicBehavior.Init();

		// Wait a minimum of 2 frames to display loading screen
		yield return null;
		// Two frames pass before the flag drops and a third before the HUD is shown.
		yield return null;

		// A ShowLoadingScreen call from here on is no longer short-circuited; it stops this
		// coroutine, and the screen stays visible.
		loadingSreenIsOn = false;

		yield return null;
		// Shows the HUD first, which creates it if needed, and then the layer chosen during
		// loading. ShowHUD returns early while the HUD is locked.
		if (showHudLayerAfterLoading != HUDPanel.Layer.NONE)
		{
			this.ShowHUD();
			HUDPanel.instance.ShowLayer(showHudLayerAfterLoading, true);
		}

		// The first completed hide reports time since Loader.StartupTime; later hides report
		// per-scene figures instead.
		if(_firstRun)
		{
			_firstRun = false;
			var loadTime = Time.realtimeSinceStartup - Loader.StartupTime;
			Debug.Log("Game start took " + loadTime + " seconds");

			PirateEventCreator.FirstTimeExperience(4); // "Loading Tutorial Island finished"
		}
		else
		{
			float loadingScreenVisible = Time.realtimeSinceStartup - loadingScreenShowTime;
			float sceneLoadTime = sceneLoadedTime - loadingScreenShowTime;

			Debug.Log("Scene loading took " + sceneLoadTime + " seconds. Loading screen visible for " + loadingScreenVisible + " seconds.");

			if(TutorialsManager.Instance && TutorialsManager.Instance.AnyMainTutorialsLeftToDo() && TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.FTUE_FirstAttack && GameManager.Instance.IsInPvE())
			{
				PirateEventCreator.FirstTimeExperience(35); // "Loading First PvE Map done"
			}
		}

		if (HUDPanel.instance)
		{
			// Asks the HUD to refresh now that loading is over.
			HUDPanel.instance.forceRefresh = true;
		}

		yield return null;
		yield return null;

		// Keeps the screen up while faction selection is neither complete nor running and no
		// age-gating window is open. Once the tutorial is complete, the loop exits at once.
		while (!TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_SelectFaction)
			&& TutorialsManager.Instance.GetCurrentRunningTutorial() != TutorialsManager.Tutorial.FTUE_SelectFaction && CurrentInGamePanelID != PanelContainer.ContainerID.AGE_GATING)
		{
			yield return null;
		}

		// The flag is cleared only after the screen is hidden, so a second hide cannot start
		// during the waits above.
		loadingScreen.Show(false);
		hidingLoadingScreen = false;
	}

	private void LateUpdate()
	{
		// Destroyed windows read as null, so this is where a window closed by Destroy finally
		// loses its ID.
		if(currentInGameWindow == null)
		{
			currentInGameWindowID = PanelContainer.ContainerID.NONE;
		}
		if (RtsCamera.instance != null)
		{
			// The chat window freezes the camera according to its FreezeCamera flag, defaulting to
			// true when it has no SocialHubChat.
			if(currentInGameWindowID == PanelContainer.ContainerID.CHAT_WINDOW)
			{
				bool temp = true;
				if(currentInGameWindow)
				{
					SocialHubChat chat = currentInGameWindow.GetComponent<SocialHubChat>();
					if(chat)
					{
						temp = chat.FreezeCamera;
					}
				}
				// Only sets the freeze when nothing else has frozen the camera this frame, so
				// another freeze is never cleared from here.
				if (!RtsCamera.instance.FreezeForThisFrame)
				{
					RtsCamera.instance.FreezeForThisFrame = temp;
				}
			}
			else
			{
				if (!RtsCamera.instance.FreezeForThisFrame)
				{
					// Any open window except the radial menu holds the camera still.
					RtsCamera.instance.FreezeForThisFrame = AnyInGameWindowVisible() && !(currentInGameWindowID == PanelContainer.ContainerID.RADIAL_MENU);
				}
			}
		}

		TutorialElement.UpdateTutorialElements();
	}

	/// <summary>
	/// Plays the back sound and lets the RadialMenu close itself; a radial window without that
	/// component is closed through HideCurrentInGamePanel.
	/// </summary>
	internal void CloseRadialMenu()
	{
		if (CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
		{
			AudioManager.sharedInstance.PlaySound("menu_back");
			if (currentInGameWindow != null)
			{
				RadialMenu menu = currentInGameWindow.gameObject.GetComponent<RadialMenu>();
				if (menu)
				{
					menu.Close();
				}
				else
				{
					HideCurrentInGamePanel();
				}
			}
		}
	}

	/// <summary>
	/// Tells the dialog to close and then always closes the tracked window as well.
	/// </summary>
	internal void CloseUnlockDialog()
	{
		if (CurrentInGamePanelID == PanelContainer.ContainerID.YESNO)
		{
			if (currentInGameWindow != null)
			{
				var dialog = currentInGameWindow.gameObject.GetComponent<YesNoDialog>();
				if (dialog)
				{
					dialog.Close();
				}
				HideCurrentInGamePanel();
			}
		}
	}

	/// <summary>
	/// Does not check the HUD lock. Showing the HUD also asks GameManager to show any pending
	/// level-up.
	/// </summary>
	internal void SetHudVisible(bool p)
	{
		if (HUDPanel.instance)
		{
			NGUITools.SetActive(HUDPanel.instance.gameObject, p);
		}
		if (p)
		{
			GameManager.Instance.ShowPossibleLevelUp();
		}
	}

	internal void ShowPlayerInfo(string id)
	{
		ShowProfile(id, PanelContainer.ContainerID.PLAYERPROFILE);
	}

	/// <summary>
	/// Destroys the map window when it is set; the field is not cleared here.
	/// </summary>
	internal void CloseMap()
	{
		if(mapWindow)
		{
			Destroy(mapWindow.gameObject);
		}
	}

	/// <summary>
	/// Does nothing until ShowHUD has cached the HUD's animation component.
	/// </summary>
	internal void PlayHudAnimation(string animation)
	{
		if(currentActiveAnimation)
		{
			currentActiveAnimation.PlayAnimation(animation);
		}
	}

	/// <summary>
	/// Reports the flag that ShowPurchaseResults sets once its dialog has a PurchaseResultsDialog
	/// component.
	/// </summary>
	public bool PurchaseResultsDialogOpen
	{
		get { return _PurchaseResultsDialogOpen; }
	}
	private bool _PurchaseResultsDialogOpen;

	private UIPanel ShowPurchaseResultsDialog()
	{
		return ShowPanel("GUI/Panels/PurchaseResultsDialog");
	}

	// Purchase Cancelled Dialog
	public UIPanel ShowPurchaseCancelledDialog(Action buttonClicked = null)
	{
		// The click callback is added only when the dialog has a PurchaseDialogClose component and
		// a callback was given.
		UIPanel dialog = ShowPanel("GUI/Panels/PurchaseCancelledDialog");
		if (dialog)
		{
			PurchaseDialogClose purchaseDialog = dialog.GetComponent<PurchaseDialogClose>();
			if (purchaseDialog && buttonClicked != null)
			{
				purchaseDialog.OnClicked += buttonClicked;
			}
			return dialog;
		}
		return null;
	}

	// Purchase Connecting Dialog
	static internal UIPanel purchaseConnectingPanel;
	/// <summary>
	/// Keeps the latest connecting dialog in a static field that other code can reach; each call
	/// overwrites it.
	/// </summary>
	public UIPanel ShowPurchaseConnectingDialog()
	{
		purchaseConnectingPanel = ShowPanel("GUI/Panels/PurchaseConnectingDialog");
		return purchaseConnectingPanel;
	}

	// Purchase Results Dialog
	public UIPanel ShowPurchaseResults(bool bSuccess, Action<PurchaseResultsDialog> buttonClicked = null)
	{
		// Success or failure chooses the localised title and text from the "Store" table; the
		// button text is the same in both cases.
		UIPanel dialog = ShowPurchaseResultsDialog();
		if (dialog)
		{
			PurchaseResultsDialog purchaseDialog = dialog.GetComponent<PurchaseResultsDialog>();
			if (purchaseDialog)
			{
				purchaseDialog.status = bSuccess;

				if (bSuccess)
				{
					purchaseDialog.SetTitleText(Language.Get("PURCHASE_SUCCESS_TITLE", "Store"));
					purchaseDialog.SetText(Language.Get("PURCHASE_SUCCESS_MESSAGE", "Store"));
				}
				else
				{
					purchaseDialog.SetTitleText(Language.Get("PURCHASE_FAILED_TITLE", "Store"));
					purchaseDialog.SetText(Language.Get("PURCHASE_FAILED_MESSAGE", "Store"));
				}
				purchaseDialog.SetButtonText(Language.Get("PURCHASE_BUTTON", "Store"));

				if (buttonClicked != null)
				{
					purchaseDialog.OnClicked += buttonClicked;
				}

				_PurchaseResultsDialogOpen = true;
			}
		}
		return dialog;
	}

	// Name Change Success Dialog
	public UIPanel ShowNameChangeSuccess()
	{
		// A plain ShowPanel with no set-up; the returned panel can be null.
		UIPanel dialog = ShowPanel("GUI/Panels/NameChangeSuccess");
		return dialog;
	}

	/// <summary>
	/// Returns NONE until the first level has loaded, or after ClearData.
	/// </summary>
	public LevelType GetCurrentLevelType()
	{
		if(_currentLevelData != null)
		{
			return _currentLevelData.LevelType;
		}
		return LevelType.NONE;
	}

	/// <summary>
	/// _OkDialogOpen is the shared guard for the OK, OK/Cancel, country-confirm and friend-request
	/// dialogs: while it is true each of them returns null. It is internal so the dialogs can clear
	/// it.
	/// </summary>
	internal bool _OkDialogOpen, _DownloadDialogOpen;

	private UIPanel CreateOkDialog()
	{
		return ShowPanel("GUI/Panels/OkDialog");
	}

	/// <summary>
	/// Refused while another guarded dialog is open. maxLines is forwarded only when it differs
	/// from the default of 4, and the two callbacks are added only when non-null.
	/// </summary>
	public UIPanel ShowOkDialog(string titleText, string messageText, string buttonText, Action<OkDialog> OnOkClicked = null, Action<OkDialog> OnCloseClicked = null, int maxLines = 4)
	{
		if (_OkDialogOpen)
		{
			return null;
		}
		_OkDialogOpen = true;

		UIPanel dialog = CreateOkDialog();
		if (dialog)
		{
			OkDialog okDialog = dialog.GetComponent<OkDialog>();
			if (okDialog)
			{
				if (maxLines != 4)
				{
					okDialog.SetMaxLines(maxLines);
				}

				okDialog.SetTitleText(titleText);
				okDialog.SetText(messageText);
				okDialog.SetButtonText(buttonText);

				if (OnOkClicked != null)
					okDialog.OnOkClicked += OnOkClicked;

				if (OnCloseClicked != null)
					okDialog.OnCloseClicked += OnCloseClicked;
			}
		}
		return dialog;
	}

	/// <summary>
	/// OK dialog whose OK button then opens the given window.
	/// </summary>
	public UIPanel ShowOkDialog(string titleText, string messageText, string buttonText, Action<OkDialog> OnOkClicked, Action<OkDialog> OnCloseClicked, PanelContainer.ContainerID panelToOpen)
	{
		// Goes through the private set-up overload, so SetPanelToOpen runs only if the dialog was
		// created.
		return ShowOkDialog(titleText, messageText, buttonText, OnOkClicked, OnCloseClicked, okDialog => okDialog.SetPanelToOpen(panelToOpen));
	}

	/// <summary>
	/// OK dialog with one or two buttons.
	/// </summary>
	public UIPanel ShowOkDialog(string titleText, string messageText, string buttonText, Action<OkDialog> OnOkClicked, Action<OkDialog> OnCloseClicked, GUIDialog.DialogType dialogType)
	{
		// Picks a one- or two-button layout through SetDialogType once the dialog exists.
		return ShowOkDialog(titleText, messageText, buttonText, OnOkClicked, OnCloseClicked, okDialog => okDialog.SetDialogType(dialogType));
	}

	/// <summary>
	/// OK dialog shown in the given skin.
	/// </summary>
	public UIPanel ShowOkDialog(string titleText, string messageText, string buttonText, Action<OkDialog> OnOkClicked, Action<OkDialog> OnCloseClicked, GUIDialog.DialogSkin dialogSkin)
	{
		// Applies the skin through SetSkin once the dialog exists.
		return ShowOkDialog(titleText, messageText, buttonText, OnOkClicked, OnCloseClicked, okDialog => okDialog.SetSkin(dialogSkin));
	}

	/// <summary>
	/// Shared by the three overloads above. The base ShowOkDialog may return null while another
	/// dialog is open, in which case setUp is skipped.
	/// </summary>
	private UIPanel ShowOkDialog(string titleText, string messageText, string buttonText, Action<OkDialog> OnOkClicked, Action<OkDialog> OnCloseClicked, Action<OkDialog> setUp)
	{
		UIPanel dialog = ShowOkDialog(titleText, messageText, buttonText, OnOkClicked, OnCloseClicked);
		OkDialog okDialog = dialog ? dialog.GetComponent<OkDialog>() : null;
		if (okDialog)
			setUp(okDialog);
		return dialog;
	}

	private UIPanel CreateDownloadDialog()
	{
		return ShowPanel("GUI/Panels/DownloadDialog");
	}

	/// <summary>
	/// Only one download dialog at a time: the flag is set before creation and is not cleared in
	/// this class. Returns the DownloadDialog component, or null if the panel or component is
	/// missing.
	/// </summary>
	public DownloadDialog ShowDownloadDialog()
	{
		if (_DownloadDialogOpen)
		{
			return null;
		}
		_DownloadDialogOpen = true;

		UIPanel dialog = CreateDownloadDialog();
		if (!dialog)
			return null;

		DownloadDialog downloadDialog = dialog.GetComponent<DownloadDialog>();

		if (downloadDialog == null)
			return null;

		return downloadDialog;
	}

	private UIPanel CreateFactionSelectionDialog()
	{
		return ShowPanel("GUI/Panels/SelectFactionDialog");
	}

	/// <summary>
	/// Records the movie-start FTUE step and then shows the opening panel.
	/// </summary>
	public UIPanel ShowOpening()
	{
		PirateEventCreator.RecordFTUE("010_FTUE_MOVIE_START");

		return ShowPanel ("GUI/Panels/OpeningPanel");
	}

	/// <summary>
	/// Returns the faction selection panel, or null when it could not be created.
	/// </summary>
	public UIPanel ShowFactionSelectionDialog()
	{
		var dialog = CreateFactionSelectionDialog();

		if (!dialog)
			return null;

		return dialog;
	}

	private UIPanel CreateOkCancelDialog()
	{
		return ShowPanel("GUI/Panels/OkCancelDialog");
	}

	/// <summary>
	/// Uses the same _OkDialogOpen guard as ShowOkDialog, so only one of these dialogs is open at a
	/// time. The content and button texts use the OkCancelDialog setters.
	/// </summary>
	public UIPanel ShowOkCancelDialog(string titleText, string messageText, string OkButtonText, string CancelButtonText, Action<OkCancelDialog> OnOkClicked = null, Action<OkCancelDialog> OnCancelClicked = null, int maxLines = 4)
	{
		if (_OkDialogOpen)
		{
			return null;
		}
		_OkDialogOpen = true;

		UIPanel dialog = CreateOkCancelDialog();
		if (dialog)
		{
			OkCancelDialog okCancelDialog = dialog.GetComponent<OkCancelDialog>();
			if (okCancelDialog)
			{
				if (maxLines != 4)
				{
					okCancelDialog.SetMaxLines(maxLines);
				}

				okCancelDialog.SetTitleText(titleText);
				okCancelDialog.SetContentText(messageText);
				okCancelDialog.SetButtonTexts(OkButtonText, CancelButtonText);

				if (OnOkClicked != null)
					okCancelDialog.OnOkClicked += OnOkClicked;

				if (OnCancelClicked != null)
					okCancelDialog.OnCancelClicked += OnCancelClicked;
			}
		}
		return dialog;
	}

	private UIPanel CreateCountryConfirmDialog()
	{
		return ShowPanel("GUI/Panels/CountryConfirmDialog");
	}

	/// <summary>
	/// Same guard and set-up as ShowOkCancelDialog, with the country-confirm prefab and component.
	/// </summary>
	public UIPanel ShowCountryConfirmDialog(string titleText, string messageText, string OkButtonText, string CancelButtonText, Action<CountryConfirmDialog> OnOkClicked = null, Action<CountryConfirmDialog> OnCancelClicked = null, int maxLines = 4)
	{
		if (_OkDialogOpen)
		{
			return null;
		}
		_OkDialogOpen = true;

		UIPanel dialog = CreateCountryConfirmDialog();
		if (dialog)
		{
			CountryConfirmDialog okCancelDialog = dialog.GetComponent<CountryConfirmDialog>();
			if (okCancelDialog)
			{
				if (maxLines != 4)
				{
					okCancelDialog.SetMaxLines(maxLines);
				}

				okCancelDialog.SetTitleText(titleText);
				okCancelDialog.SetContentText(messageText);
				okCancelDialog.SetButtonTexts(OkButtonText, CancelButtonText);

				if (OnOkClicked != null)
					okCancelDialog.OnOkClicked += OnOkClicked;

				if (OnCancelClicked != null)
					okCancelDialog.OnCancelClicked += OnCancelClicked;
			}
		}
		return dialog;
	}

	private UIPanel CreateFriendRequestSendDialog()
	{
		return ShowPanel("GUI/Panels/FriendRequestSendDialog");
	}

	private UIPanel CreateFriendRequestReadDialog()
	{
		return ShowPanel("GUI/Panels/FriendRequestReadDialog");
	}

	/// <summary>
	/// An empty friendID is refused before the guard flag is set. enableEdit chooses the send
	/// prefab over the read prefab, and Init receives the edit flag, texts and ID.
	/// </summary>
	public UIPanel ShowFriendRequestDialog(bool enableEdit, string titleText, string messageText, string friendID, Action<string> OnOkClicked = null, Action OnCancelClicked = null)
	{
		if (_OkDialogOpen || string.IsNullOrEmpty(friendID))
		{
			return null;
		}
		_OkDialogOpen = true;

		UIPanel dialog = null;
		if (enableEdit)
		{
			dialog = CreateFriendRequestSendDialog();
		}
		else
		{
			dialog = CreateFriendRequestReadDialog();
		}
		if (dialog)
		{
			FriendRequestDialog okCancelDialog = dialog.GetComponent<FriendRequestDialog>();
			if (okCancelDialog)
			{
				okCancelDialog.Init(enableEdit, titleText, messageText, friendID);
				if (OnOkClicked != null)
					okCancelDialog.OnOkClicked += OnOkClicked;

				if (OnCancelClicked != null)
					okCancelDialog.OnCancelClicked += OnCancelClicked;
			}
		}
		return dialog;
	}

	public bool NotEnoughDialogOpen
	{
		get { return _NotEnoughDialogOpen; }
	}
	/// <summary>
	/// Set by the not-enough and insta-finish dialogs and cleared by their click handlers.
	/// </summary>
	bool _NotEnoughDialogOpen;

	/// <summary>
	/// The same prefab backs the resource, brew and upgrade dialogs below; each call makes a new
	/// instance.
	/// </summary>
	public UIPanel ShowUseSkullsDialog()
	{
		return ShowPanel("GUI/Panels/UseSkullsDialog");
	}

	public bool BuySkullsDialogOpen
	{
		get { return _BuySkullsDialogOpen; }
	}
	bool _BuySkullsDialogOpen;

	public UIPanel ShowBuySkullsDialog()
	{
		return ShowPanel("GUI/Panels/BuySkullsDialog");
	}

	public UIPanel ShowLeagueRewardsDialog()
	{
		return ShowPanel("GUI/Panels/LeagueRewardsDialog");
	}

	public bool NotEnoughCarpentersDialogOpen
	{
		get { return _NotEnoughCarpentersDialogOpen; }
	}
	bool _NotEnoughCarpentersDialogOpen;

	/// <summary>
	/// Remembers the created panel so HideNotEnoughCarpenterDialog can destroy it; a failed load
	/// leaves the field null.
	/// </summary>
	public UIPanel ShowNotEnoughCarpentersDialog()
	{
		_NotEnoughCarpentersDialogOpen = true;
		UIPanel panel = ShowPanel("GUI/Panels/CarpenterDialog");
		if (panel != null)
		{
			carpenterDialog = panel.gameObject;
		}
		else
		{
			carpenterDialog = null;
		}
		return panel;
	}

	GameObject carpenterDialog;
	/// <summary>
	/// Destroys both the remembered dialog and the one passed in, and clears the flag.
	/// </summary>
	public void HideNotEnoughCarpenterDialog(GameObject panel)
	{
		_NotEnoughCarpentersDialogOpen = false;

		if (carpenterDialog != null)
		{
			Destroy(carpenterDialog);
		}
		if (panel != null)
		{
			Destroy(panel);
		}
	}

	/// <summary>
	/// Builds one title line for each missing currency. For example, lacking 500 gold and 200 rum
	/// gives a two-line title and Init(500, 200). Returns null when PriceData reports nothing
	/// missing.
	/// </summary>
	public UIPanel ShowNotEnoughDialog(PriceData priceData)
	{
		List<Tuple<InGameCurrency, int>> currenciesNeeded = new List<Tuple<InGameCurrency, int>>(); ;
		if (!priceData.GetCurrencyAmountNeeded(ref currenciesNeeded))
		{
			return null;
		}

		var panel = ShowUseSkullsDialog();
		if (panel)
		{
			var useSkullsDialog = panel.GetComponent<UseSkullsDialog>();
			if (useSkullsDialog)
			{
				string title = string.Empty;
				int goldNeeded = 0;
				int rumNeeded = 0;
				for (int i = 0; i < currenciesNeeded.Count; i++)
				{
					var pair = currenciesNeeded[i];
					if (pair.First == InGameCurrency.RUM)
					{
						if (title.Length > 0)
							title += "\n";
						title += Language.Get("NOT_ENOUGH_PLASMA", "Store");
						rumNeeded = pair.Second;

						useSkullsDialog.SetInstruction(Language.Get("COVERT_COLD_FUSION", "Store"));
					}
					else if (pair.First == InGameCurrency.GOLD)
					{
						if (title.Length > 0)
							title += "\n";
						title += Language.Get("NOT_ENOUGH_TITANIUM", "Store");
						goldNeeded = pair.Second;

						useSkullsDialog.SetInstruction(Language.Get("COVERT_COLD_FUSION", "Store"));
					}
				}

				useSkullsDialog.Init(goldNeeded, rumNeeded);
				useSkullsDialog.SetTitleText(title);
				useSkullsDialog.OnClicked += NotEnoughDialogClicked;

				_NotEnoughDialogOpen = true;
			}
		}
		return panel;
	}

	/// <summary>
	/// Zero for both amounts leaves the title empty; both amounts positive use the combined
	/// resources title.
	/// </summary>
	public UIPanel ShowNotEnoughResourcesDialog(int goldNeeded = 0, int rumNeeded = 0)
	{
		var panel = ShowUseSkullsDialog();
		if (panel)
		{
			var useSkullsDialog = panel.GetComponent<UseSkullsDialog>();
			if (useSkullsDialog)
			{
				string title = string.Empty;

				if (goldNeeded > 0 && rumNeeded > 0)
				{
					title = Language.Get("NOT_ENOUGH_RESOURCES", "Store");
				}
				else if (goldNeeded > 0)
				{
					title = Language.Get("NOT_ENOUGH_TITANIUM", "Store");
				}
				else if (rumNeeded > 0)
				{
					title = Language.Get("NOT_ENOUGH_PLASMA", "Store");
				}

				useSkullsDialog.SetTitleText(title);
				useSkullsDialog.Init(goldNeeded, rumNeeded);
				useSkullsDialog.OnClicked += NotEnoughDialogClicked;

				_NotEnoughDialogOpen = true;
			}
		}
		return panel;
	}

	/// <summary>
	/// Opens the buy-skulls dialog with the shortfall and reuses the not-enough flag.
	/// </summary>
	public UIPanel ShowNotEnoughSkullsDialog(int skullsNeeded)
	{
		var panel = ShowBuySkullsDialog();
		if (panel)
		{
			var buySkullsDialog = panel.GetComponent<BuySkullsDialog>();
			if (buySkullsDialog)
			{
				buySkullsDialog.SkullsNeeded = skullsNeeded;
				buySkullsDialog.OnClicked += BuySkullsDialogClicked;

				_NotEnoughDialogOpen = true;
			}
		}
		return panel;
	}

	/// <summary>
	/// Apply opens the construction menu on the skulls category when online, or shows the offline
	/// dialog otherwise. Both flags are then cleared.
	/// </summary>
	private void BuySkullsDialogClicked(BuySkullsDialog dialog)
	{
		if (dialog.WasApplyClicked)
		{
			if(NetworkManager.Instance.HasInternetConnection())
			{
				this.ShowInGamePanel(PanelContainer.ContainerID.CONSTRUCTION_MENU);
				// Reads the window that ShowInGamePanel just opened and sets its expected shop
				// category.
				Instance.currentInGameWindow.GetComponent<BuildingMenu>()._expectedCategory = eBuildingShopCategory.SKULLS;
			}
			else
			{
				ShowOnlineDialog(false);
			}
		}
		Destroy(dialog);
		_BuySkullsDialogOpen = false;
		_NotEnoughDialogOpen = false;
	}

	/// <summary>
	/// Offers an instant finish of the brewing queue; the remaining minutes are passed to Init.
	/// </summary>
	public UIPanel ShowFinishConsumableBrew()
	{
		var panel = ShowUseSkullsDialog();
		if (panel)
		{
			var useSkullsDialog = panel.GetComponent<UseSkullsDialog>();
			if (useSkullsDialog)
			{
				useSkullsDialog.SetText(Language.Get("UI_BREWING_IN_PROGRESS", "Text"));
				useSkullsDialog.SetInstruction(Language.Get("UI_INSTA_FINISH_BREWING", "Text"));
				useSkullsDialog.Init(0, 0, UnitManager.Instance.GetBrewQueueTimeLeft().TotalMinutes);
				useSkullsDialog.OnClicked += InstaFinishConsumableClicked;

				_NotEnoughDialogOpen = true;
			}
		}
		return panel;
	}

	/// <summary>
	/// Same as ShowFinishConsumableBrew, but for consumable upgrade time.
	/// </summary>
	public UIPanel ShowFinishConsumableUpgrade()
	{
		var panel = ShowUseSkullsDialog();
		if (panel)
		{
			var useSkullsDialog = panel.GetComponent<UseSkullsDialog>();
			if (useSkullsDialog)
			{
				useSkullsDialog.SetText(Language.Get("UI_UPGRADE_IN_PROGRESS", "Text"));
				useSkullsDialog.SetInstruction(Language.Get("UI_INSTA_FINISH_UPGRADE", "Text"));
				useSkullsDialog.Init(0, 0, UnitManager.Instance.GetConsumableUpgradeTimeLeft().TotalMinutes);
				useSkullsDialog.OnClicked += InstaFinishConsumableClicked;

				_NotEnoughDialogOpen = true;
			}
		}
		return panel;
	}

	/// <summary>
	/// Offers an instant finish for a unit upgrade, using UnitManager's remaining upgrade time.
	/// </summary>
	public UIPanel ShowFinishUnitUpgrade()
	{
		var panel = ShowUseSkullsDialog();
		if (panel)
		{
			var useSkullsDialog = panel.GetComponent<UseSkullsDialog>();
			if (useSkullsDialog)
			{
					useSkullsDialog.SetText(Language.Get("UI_UPGRADE_IN_PROGRESS", "Text"));
					useSkullsDialog.SetInstruction(Language.Get("UI_INSTA_FINISH_UPGRADE2", "Text"));
					useSkullsDialog.Init(0, 0, UnitManager.Instance.GetUpgradeTimeLeft().TotalMinutes);
				// UnitManager adds its own handler that finishes the upgrade; this one closes the flag.
				useSkullsDialog.OnClicked += dialog => _NotEnoughDialogOpen = false;

				_NotEnoughDialogOpen = true;
			}
		}
		return panel;
	}

	/// <summary>
	/// Apply with too few skulls opens the buy-skulls dialog. Otherwise running brews are finished
	/// first, and upgrades only when nothing is brewing. The flag is cleared for any click.
	/// </summary>
	private void InstaFinishConsumableClicked(UseSkullsDialog dialog)
	{
		if (dialog.WasApplyClicked)
		{
			if (dialog.SkullsNeeded > GameManager.Instance.Skulls)
			{
				ShowNotEnoughSkullsDialog(dialog.SkullsNeeded);
			}
			else
			{
				if(UnitManager.Instance.IsAnyConsumableBeingBrewed())
				{
					UnitManager.Instance.InstantFinishConsumableBrews();
				}
				else
				{
					UnitManager.Instance.InstantFinishConsumableUpgrades();
				}
			}
		}
		_NotEnoughDialogOpen = false;
	}

	/// <summary>
	/// Apply converts skulls into the missing gold and rum when enough skulls are owned, otherwise
	/// opens the buy-skulls dialog. The flag is cleared for any click.
	/// </summary>
	private void NotEnoughDialogClicked(UseSkullsDialog dialog)
	{
		if (dialog.WasApplyClicked)
		{
			if (dialog.GoldNeeded > 0 || dialog.RumNeeded > 0)
			{
				if (GameManager.Instance.Skulls >= dialog.SkullsNeeded)
				{
					if (dialog.GoldNeeded > 0)
					{
						PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.Gold, dialog.SkullsNeeded, false, string.Empty);
						// SkullsNeeded is divided by 100 and multiplied back, so 37 skulls produce
						// the text "37 %".
						float fTitY = (float)dialog.SkullsNeeded / 100.0f;
						PirateEventCreator.ExchangeSkulls(InGameCurrency.GOLD, dialog.GoldNeeded, dialog.SkullsNeeded,
							string.Format("{0:0} %", fTitY * 100));
						GameManager.Instance.AddGold(dialog.GoldNeeded, true);
					}

					if (dialog.RumNeeded > 0)
					{
						PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.Rum, dialog.SkullsNeeded, false, string.Empty);
						float fTitY = (float)dialog.SkullsNeeded / 100.0f;
						PirateEventCreator.ExchangeSkulls(InGameCurrency.RUM, dialog.RumNeeded, dialog.SkullsNeeded,
							string.Format("{0:0} %", fTitY * 100));
						GameManager.Instance.AddRum(dialog.RumNeeded, true);
					}

					if (dialog.GoldNeeded > 0 || dialog.RumNeeded > 0)
					{
						// Skulls are subtracted once, even when both gold and rum were bought.
						GameManager.Instance.Skulls -= dialog.SkullsNeeded;
					}
				}
				else
				{
					ShowNotEnoughSkullsDialog(dialog.SkullsNeeded);
				}
			}
		}
		_NotEnoughDialogOpen = false;
	}

	/// <summary>
	/// A standard OK dialog with localised no-target texts; it returns null when another guarded
	/// dialog is open.
	/// </summary>
	public UIPanel ShowNoPlayersAvailableDialog()
	{
		return Instance.ShowOkDialog(Language.Get("NO_TARGET_TITLE", "Text"), Language.Get("NO_TARGET_MESSAGE", "Text"), Language.Get("UI_CONFIRM", "Text"));
	}

	/// <summary>
	/// lightHouse chooses between the two offline message keys; the title and button are the same.
	/// </summary>
	internal void ShowOnlineDialog(bool lightHouse)
	{
		if (lightHouse)
		{
			Instance.ShowOkDialog(Language.Get("ERROR_ONLINE_TITLE", "Errors"), Language.Get("ERROR_ONLINE_MESSAGE", "Errors"),
				Language.Get("ERROR_ONLINE_BUTTON", "Errors"));
		}
		else
		{
			Instance.ShowOkDialog(Language.Get("ERROR_ONLINE_TITLE", "Errors"), Language.Get("ERROR_ONLINE_MESSAGE2", "Errors"),
				Language.Get("ERROR_ONLINE_BUTTON", "Errors"));
		}
	}

	/// <summary>
	/// Asks the server whether the recipient can be gifted. Only a JSON "available" field equal to
	/// the string "1" opens the dialog; any other reply shows the once-per-day message.
	/// </summary>
	public void ShowSendGiftDialog(string playerId)
	{
		var urlRequest = String.Format("/cangift/{0}?recipient={1}", GameManager.Instance.PlayerId, playerId);
		NetworkManager.Instance.Request(new UrlRequest(urlRequest, null, (string obj) =>
			{
				var node = new JALROTIA_JSONObject(obj, -2, false, false);
				if(node 
						&& node.HasField("available") 
						&& node["available"].str == "1")
				{
					ActuallyOpenGiftDialog(playerId);
				}
				else
				{
					var msg = Language.Get("TREASURE_CHEST_ONE_PER_DAY", "Text");
					Instance.ShowImportantMessage(msg);
				}
			}));
	}

	/// <summary>
	/// Records previousPanel unless coming from a profile or gift window, replaces the current
	/// window with the gift dialog, and initialises it for playerId.
	/// </summary>
	private void ActuallyOpenGiftDialog(string playerId)
	{
		if (currentInGameWindowID != PanelContainer.ContainerID.GANGPROFILE &&
			currentInGameWindowID != PanelContainer.ContainerID.PLAYERPROFILE &&
			currentInGameWindowID != PanelContainer.ContainerID.SEND_GIFT)
		{
			if (currentInGameWindow != null && previousPanelObj == null)
			{
				previousPanel = currentInGameWindowID;
			}
			else
			{
				previousPanel = PanelContainer.ContainerID.NONE;
			}
		}
		HideCurrentInGamePanelImmediate();
		var window = Instance.ShowInGamePanel(PanelContainer.ContainerID.SEND_GIFT);
		if (!window)
		{
			return;
		}
		var dialog = window.GetComponentInChildren<SendGiftDialog>();
		if (dialog)
		{
			dialog.Init(playerId);
		}
	}

	/// <summary>
	/// Same previousPanel handling as gift sending, then shows the received barrel in the gift
	/// pop-up.
	/// </summary>
	public void ShowReceiveGiftDialog(GiftBarrel barrel)
	{
		// there we go again opening prew window of unsupported kind :((((
		if (currentInGameWindowID != PanelContainer.ContainerID.GANGPROFILE &&
			currentInGameWindowID != PanelContainer.ContainerID.PLAYERPROFILE &&
			currentInGameWindowID != PanelContainer.ContainerID.RECEIVE_GIFT)
		{
			if (currentInGameWindow != null && previousPanelObj == null)
			{
				previousPanel = currentInGameWindowID;
			}
			else
			{
				previousPanel = PanelContainer.ContainerID.NONE;
			}
		}
		HideCurrentInGamePanelImmediate();
		var window = Instance.ShowInGamePanel(PanelContainer.ContainerID.RECEIVE_GIFT);
		if (!window)
		{
			return;
		}
		var popup = window.GetComponentInChildren<GiftPopUp>();
		if (popup)
		{
			popup.Init(barrel);
		}
	}

	public void ShowConsumableDonation(string donationId, string senderId)
	{
		// new service added for this, lets check beforehand if this is still possible
		var urlID = "/gang_consumable/can_donate/" + donationId;
		// The reply must parse as the boolean true; a false or unparsable reply shows the request
		// error message.
		NetworkManager.Instance.Request(new UrlRequest(urlID, null, (obj) =>
			{
				bool canBeDonated = false;
				if(bool.TryParse(obj, out canBeDonated))
				{
					if(canBeDonated)
					{
						ShowConsumableDonationForReal(donationId, senderId);
						return;
					}
				}
				var msg = Language.Get("REQUEST_ERROR_4", "Text");
				GUIManager.Instance.ShowImportantMessage(msg);
			}));
	}

	/// <summary>
	/// Same previousPanel handling as the gift dialogs, then opens the donation window for the
	/// given donation and sender.
	/// </summary>
	public void ShowConsumableDonationForReal(string donationId, string senderId)
	{
		// there we go again opening prew window of unsupported kind :((((
		if (currentInGameWindowID != PanelContainer.ContainerID.GANGPROFILE &&
			currentInGameWindowID != PanelContainer.ContainerID.PLAYERPROFILE &&
			currentInGameWindowID != PanelContainer.ContainerID.DONATE_CONSUMABLE)
		{
			if (currentInGameWindow != null && previousPanelObj == null)
			{
				previousPanel = currentInGameWindowID;
			}
			else
			{
				previousPanel = PanelContainer.ContainerID.NONE;
			}
		}
		HideCurrentInGamePanelImmediate();
		var window = Instance.ShowInGamePanel(PanelContainer.ContainerID.DONATE_CONSUMABLE);
		if (!window)
		{
			return;
		}
		var dialog = window.GetComponentInChildren<DonateConsumable>();
		if (dialog)
		{
			dialog.Init(donationId, senderId);
		}
	}
}
