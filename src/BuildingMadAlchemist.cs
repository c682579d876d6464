/*
 * Runs the panel for brewing and upgrading consumables. It has a left column of category buttons,
 * a right column listing the consumables of the chosen category or the gang consumable slots, and
 * a top strip that shows a header, a brew or upgrade progress bar, or a gang donation request
 * area. Start copies the building from the open BuildingPanel, and that setter runs Init, which
 * finds child widgets by path, builds the category buttons and hooks the click handlers.
 * SelectCategory rebuilds the right column. In the player stronghold a half-second polling loop
 * reads UnitManager state and _gangConsumablesActive to decide what the top strip shows.
 */
using DeltaDNA;
using ICSharpCode.SharpZipLib.Zip;
using P31RestKit.UrlRequest;
using P31RestKit.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingMadAlchemist : MonoBehaviour
{
	/// <summary>
	/// Entry for one category in PowerupMap: the instantiated left-column button, its category, and
	/// its ConsumableSelectionButton component, which is null when the prefab lacks one.
	/// </summary>
	private struct PowerupData
	{
		public GameObject obj;
		public PowerupCategory category;
		public ConsumableSelectionButton button;
	}

	public BuildingPanel Panel;

	private Building building;

	public GameObject GangTopObject;

	public GameObject RequestDonationButton;

	public UILabel RequestButtonLabel;

	public UISprite RequestButtonSprite;

	public GameObject NoGangObject;

	public GameObject JoinGangButton;

	public GameObject CreateGangButton;

	public DisplayRudder Rudder;

	private GameObject LeftGrid;

	private UIGrid LeftUIGrid;

	private GameObject RightGrid;

	private UIGrid RightUIGrid;

	private UILabel TopHeaderLbl;

	private GameObject ProgressGO;

	private UISprite ProgressFillSprite;

	private UILabel ProgressDurationLbl;

	private UILabel ProgressDescLbl;

	private UILabel ProgressDescLbl_2;

	private UILabel ProgressInstaCostLbl;

	private UISprite ProgressUpgradedIcon;

	private GameObject ProgressCancel;

	/// <summary>
	/// Holds the enum's default value until SelectCategory first runs; the value is stored even
	/// when the category has no map entry.
	/// </summary>
	private PowerupCategory _category;

	/// <summary>
	/// Set when the polling loop starts; Init checks it so it does not start a loop of its own once
	/// one is running.
	/// </summary>
	private bool UpdateCoroutineRunning;

	/// <summary>
	/// True while the Gang view is shown, set by LoadGangConsumables and cleared by any other
	/// category; the polling loop shows the gang request area instead of the progress bar while it
	/// is set.
	/// </summary>
	private bool _gangConsumablesActive;

	private Dictionary<PowerupCategory, PowerupData> PowerupMap = new Dictionary<PowerupCategory, PowerupData>(PowerupCategoryComparer.Instance);

	/// <summary>
	/// The objects now in the right grid, either upgrade panels or gang slots; SelectCategory
	/// destroys and clears all of them before adding new ones.
	/// </summary>
	private List<GameObject> PowerupList = new List<GameObject>();

	/// <summary>
	/// Cached so each half-second tick of the polling loop reuses one wait object.
	/// </summary>
	private WaitForSeconds UpdateWait = new WaitForSeconds(0.5f);

	/// <summary>
	/// Only assigning a different building runs Init; assigning the same reference again does
	/// nothing.
	/// </summary>
	public Building ParentBuilding
	{
		get
		{
			return building;
		}
		set
		{
			if (building != value)
			{
				building = value;
				Init();
			}
		}
	}

	/// <summary>
	/// Returns quietly when there is no GUIManager or no open in-game window. The building comes
	/// from that window's BuildingPanel, so Init runs through the ParentBuilding setter before the
	/// category is chosen. Offensive is selected unless Gang was already chosen.
	/// </summary>
	private void Start()
	{
		if (!(bool)(UnityEngine.Object)GUIManager.Instance)
		{
			return;
		}
		UIPanel currentInGameWindow = GUIManager.Instance.GetCurrentInGameWindow();
		if ((UnityEngine.Object)currentInGameWindow == (UnityEngine.Object)null)
		{
			return;
		}
		Panel = currentInGameWindow.GetComponent<BuildingPanel>();
		if ((bool)(UnityEngine.Object)Panel)
		{
			ParentBuilding = Panel.ParentBuilding;
		}
		if (_category != PowerupCategory.Gang)
		{
			SelectCategory(PowerupCategory.Offensive);
		}
		// Deactivating and then reactivating Background makes its components go through OnDisable
		// and OnEnable again.
		GameObject gameObject = base.transform.FindChild("Background").gameObject;
		if ((UnityEngine.Object)gameObject != (UnityEngine.Object)null)
		{
			gameObject.SetActive(value: false);
			gameObject.SetActive(value: true);
		}
		if ((bool)(UnityEngine.Object)Rudder)
		{
			Rudder.Init(Rudder.gameObject);
		}
	}

	public PowerupCategory currentCategory => _category;

	/// <summary>
	/// Each widget is looked up by a fixed child path; a missing one stays null, and later code
	/// checks it before use. The progress strip starts hidden until the polling loop reveals it. If
	/// either grid is missing, Init logs an error and stops before it builds categories, starts
	/// polling or hooks the buttons.
	/// </summary>
	private void Init()
	{
		Transform transform = base.transform.FindChild("Left/Contents/PanelLeft/Grid");
		if (transform != null)
		{
			LeftGrid = transform.gameObject;
		}
		transform = base.transform.FindChild("Right/Contents/PanelRight/Grid");
		if (transform != null)
		{
			RightGrid = transform.gameObject;
		}
		transform = base.transform.FindChild("Top/Label");
		if (transform != null)
		{
			TopHeaderLbl = transform.GetComponent<UILabel>();
			if (TopHeaderLbl)
			{
				TopHeaderLbl.text = Language.Get("BREW_OR_UPGRADE_CONSUMABLES", "Buildings");
			}
		}
		transform = base.transform.FindChild("Top/Progress");
		if (transform != null)
		{
			ProgressGO = transform.gameObject;
		}
		transform = base.transform.FindChild("Top/Progress/Filled_Bar");
		if (transform != null)
		{
			ProgressFillSprite = transform.GetComponent<UISprite>();
		}
		transform = base.transform.FindChild("Top/Progress/DurationLbl");
		if (transform != null)
		{
			ProgressDurationLbl = transform.GetComponent<UILabel>();
		}
		transform = base.transform.FindChild("Top/Progress/Desc_Label");
		if (transform != null)
		{
			ProgressDescLbl = transform.GetComponent<UILabel>();
		}
		transform = base.transform.FindChild("Top/Progress/Desc_Label_2");
		if (transform != null)
		{
			ProgressDescLbl_2 = transform.GetComponent<UILabel>();
		}
		transform = base.transform.FindChild("Top/Progress/InstaFinish/PriceLbl");
		if (transform != null)
		{
			ProgressInstaCostLbl = transform.GetComponent<UILabel>();
		}
		transform = base.transform.FindChild("Top/Progress/upgraded_icon");
		if (transform != null)
		{
			ProgressUpgradedIcon = transform.GetComponent<UISprite>();
		}
		transform = base.transform.FindChild("Top/Progress/Cancel");
		if (transform != null)
		{
			ProgressCancel = transform.gameObject;
		}
		if (ProgressGO != null)
		{
			NGUITools.SetActive(ProgressGO, state: false);
		}
		if (LeftGrid == null || RightGrid == null)
		{
			Debug.LogError("Error initializing grids!");
			return;
		}
		// The UIGrid may sit on a child of the grid object, so children are searched.
		LeftUIGrid = LeftGrid.GetComponentInChildren<UIGrid>();
		RightUIGrid = RightGrid.GetComponentInChildren<UIGrid>();
		InitCategories();
		// Polling runs only in the player's own stronghold.
		if (!UpdateCoroutineRunning && GUIManager.Instance.GetCurrentLevelType() == LevelType.PLAYER_STRONGHOLD)
		{
			StartCoroutine(UpdateCoroutine());
		}
		if (RequestDonationButton)
		{
			// These handlers are removed again in OnDestroy.
			UIEventListener.Get(RequestDonationButton).onClick += OnRequestDonationClicked;
		}
		if (JoinGangButton)
		{
			UIEventListener.Get(JoinGangButton).onClick += OnJoinGangClicked;
		}
		if (CreateGangButton)
		{
			UIEventListener.Get(CreateGangButton).onClick += OnCreateGangClicked;
		}
		// The no-gang message stays hidden until Gang is chosen by a player without a tribe.
		NGUITools.SetActive(NoGangObject, state: false);
	}

	/// <summary>
	/// GetComponent only looks up the listener, where UIEventListener.Get would add one during
	/// teardown.
	/// </summary>
	private void OnDestroy()
	{
		if (RequestDonationButton)
		{
			UIEventListener component = RequestDonationButton.GetComponent<UIEventListener>();
			if (component)
			{
				component.onClick -= OnRequestDonationClicked;
			}
		}
		if (JoinGangButton)
		{
			UIEventListener component2 = JoinGangButton.GetComponent<UIEventListener>();
			if (component2)
			{
				component2.onClick -= OnJoinGangClicked;
			}
		}
		if (CreateGangButton)
		{
			UIEventListener component3 = CreateGangButton.GetComponent<UIEventListener>();
			if (component3)
			{
				component3.onClick -= OnCreateGangClicked;
			}
		}
	}

	/// <summary>
	/// Nothing happens unless UnitManager's callback reports that a request is allowed. Then the
	/// tribe id is packed into a JSON object, sent as the "data" field of a request to the gang
	/// consumable request path for this player, and the view switches to Gang.
	/// </summary>
	private void OnRequestDonationClicked(GameObject go)
	{
		UnitManager.Instance.CanRequestConsumable(true, (bool canRequest) => {
			if (!canRequest)
			{
				return;
			}
			else {
				JALROTIA_JSONObject requestData = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
				requestData.AddField("tribe", GameManager.Instance.TribeId);
				// Records the send time on the network clock.
				GameManager.Instance.DonationRequestTime = NetworkManager.Now;
				NetworkManager.Instance.Request(new UrlRequest(string.Concat("/gang_consumable/request/", GameManager.Instance.PlayerId), new Hashtable()
				{
					{
						"data",
						requestData.Print(false)
					}
				}, null, false, 0));
				SelectCategory(PowerupCategory.Gang);
			}
			return;
		});
	}

	/// <summary>
	/// Runs only when both managers exist; the gang search is skipped if the social hub menu has no
	/// instance.
	/// </summary>
	private void OnJoinGangClicked(GameObject go)
	{
		if (!(BuildingManager.Instance == null) && !(GUIManager.Instance == null))
		{
			GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SOCIAL_HUB);
			if (SocialHubMenu.Instance)
			{
				SocialHubMenu.Instance.SearchGang(go);
			}
		}
	}

	/// <summary>
	/// Opens the same hub but starts the create-gang flow, with no null checks.
	/// </summary>
	private void OnCreateGangClicked(GameObject go)
	{
		GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SOCIAL_HUB);
		SocialHubMenu.Instance.OpenCreateGang();
	}

	/// <summary>
	/// Starts the polling loop each time the component is enabled in the stronghold.
	/// </summary>
	private void OnEnable()
	{
		if (GUIManager.Instance.GetCurrentLevelType() == LevelType.PLAYER_STRONGHOLD)
		{
			StartCoroutine(UpdateCoroutine());
		}
	}

	/// <summary>
	/// Ticks every 0.5 s and has no exit; Unity stops it when the GameObject is deactivated or
	/// destroyed. The progress branch needs three things: a brew or upgrade is running, the scene
	/// is the stronghold, and the Gang view is off. Otherwise progress is hidden, and either the
	/// gang request area or the header is shown.
	/// </summary>
	private IEnumerator UpdateCoroutine()
	{
		UpdateCoroutineRunning = true;
		while (true)
		{
			if ((UnitManager.Instance.IsAnyConsumableBeingBrewed() || UnitManager.Instance.IsAnyConsumableBeingUpgraded()) && GUIManager.Instance.GetCurrentLevelType() == LevelType.PLAYER_STRONGHOLD && !_gangConsumablesActive)
			{
				HideGangTopPanel();
				// Fill colour, icon and cancel button are chosen only when the strip goes from
				// hidden to shown; while it stays visible, they are not checked again.
				if (ProgressGO && !ProgressGO.activeSelf)
				{
					NGUITools.SetActive(ProgressGO, state: true);
					// An upgrade takes precedence: green fill, the upgraded consumable's icon and
					// a cancel button. Brewing alone gets a red fill with no icon or cancel.
					if (UnitManager.Instance.IsAnyConsumableBeingUpgraded())
					{
						if (ProgressUpgradedIcon)
						{
							NGUITools.SetActive(ProgressUpgradedIcon.cachedGameObject, state: true);
							ProgressUpgradedIcon.spriteName = UnitManager.Instance.GetConsumableSprite(UnitManager.Instance.GetUpgradedConsumable());
						}
						if (ProgressFillSprite)
						{
							ProgressFillSprite.spriteName = "radial_bar_greenfill";
						}
						if (ProgressCancel)
						{
							NGUITools.SetActive(ProgressCancel, state: true);
						}
					}
					else
					{
						if (ProgressUpgradedIcon)
						{
							NGUITools.SetActive(ProgressUpgradedIcon.cachedGameObject, state: false);
						}
						if (ProgressFillSprite)
						{
							ProgressFillSprite.spriteName = "radial_bar_redfill";
						}
						if (ProgressCancel)
						{
							NGUITools.SetActive(ProgressCancel, state: false);
						}
					}
				}
				if (TopHeaderLbl && TopHeaderLbl.cachedGameObject.activeSelf)
				{
					NGUITools.SetActive(TopHeaderLbl.cachedGameObject, state: false);
				}
				// Text, fill and price are refreshed on every tick while the strip is shown.
				UpdateProgress();
			}
			else
			{
				if (ProgressGO && ProgressGO.activeSelf)
				{
					NGUITools.SetActive(ProgressGO, state: false);
				}
				// The gang request area and the header are opposites: one is shown exactly when
				// the other is hidden.
				if (!_gangConsumablesActive)
				{
					HideGangTopPanel();
				}
				else
				{
					ShowGangTopPanel();
					// Refreshes the countdown and tint on every tick while in the Gang view.
					SetRequestButtonState();
				}
				if (TopHeaderLbl)
				{
					NGUITools.SetActive(TopHeaderLbl.cachedGameObject, !_gangConsumablesActive);
				}
			}
			yield return UpdateWait;
		}
	}

	/// <summary>
	/// The label shows the remaining wait in hours and minutes while it is above zero, and the
	/// localized request text otherwise. The tint comes from the CanRequestConsumable callback:
	/// white when a request is allowed, gray when not. Both widgets are checked again inside the
	/// callback.
	/// </summary>
	private void SetRequestButtonState()
	{
		if (!RequestDonationButton)
		{
			return;
		}
		TimeSpan timeUntilNextRequest = UnitManager.Instance.GetTimeUntilNextRequest();
		if (RequestButtonLabel)
		{
			if (timeUntilNextRequest > TimeSpan.Zero)
			{
				RequestButtonLabel.text = ToolKit.GetTimeAsStringHoursMinutesOnly(timeUntilNextRequest);
			}
			else
			{
				RequestButtonLabel.text = Language.Get("UI_BUTTON_REQUEST", "Text");
			}
		}
		if (RequestButtonSprite)
		{
			UnitManager.Instance.CanRequestConsumable(false, (bool canRequest) => {
				if (canRequest)
				{
					if (RequestButtonSprite)
					{
						RequestButtonSprite.color = Color.white;
					}
					if (RequestButtonLabel)
					{
						RequestButtonLabel.color = Color.white;
					}
				}
				else
				{
					if (RequestButtonSprite)
					{
						RequestButtonSprite.color = Color.gray;
					}
					if (RequestButtonLabel)
					{
						RequestButtonLabel.color = Color.gray;
					}
				}
			});
		}
	}

	/// <summary>
	/// Returns unless all six progress widgets exist. An upgrade takes precedence over brewing, as
	/// in the polling loop. The fill is 1 minus remaining over total, with negative remaining time
	/// counted as 0 and the result clamped to 0..1; a total of zero gives a full bar. Example: a
	/// 20-minute upgrade with 5 minutes left gives 1 - 5/20 = 0.75.
	/// </summary>
	private void UpdateProgress()
	{
		if (!ProgressGO || !ProgressFillSprite || !ProgressDurationLbl || !ProgressDescLbl || !ProgressDescLbl_2 || !ProgressInstaCostLbl)
		{
			return;
		}
		UnitManager instance = UnitManager.Instance;
		TimeSpan timeSpan = TimeSpan.MinValue;
		if (instance.IsAnyConsumableBeingUpgraded())
		{
			timeSpan = instance.GetConsumableUpgradeTimeLeft();
			// The target level is the current level plus one, so a level 2 consumable is shown
			// with {X} replaced by 3.
			int num = instance.GetConsumableLevel(instance.GetUpgradedConsumable()) + 1;
			ProgressDescLbl.text = Language.Get("UI_UPGRADING_CONSUMABLE", "Text");
			NGUITools.SetActive(ProgressDescLbl_2.gameObject, state: true);
			ProgressDescLbl_2.text = Language.Get(instance.GetUpgradedConsumable().ToString().ToUpper(), "Text") + " - " + Language.Get("UI_LVL", "Text").Replace("{X}", num.ToString());
			float upgradeTimeInMinsToNextLevel = instance.GetUpgradeTimeInMinsToNextLevel(instance.GetUpgradedConsumable());
			float totalMinutes = (float)timeSpan.TotalMinutes;
			float fillAmount = 1f;
			if (upgradeTimeInMinsToNextLevel > 0f)
			{
				fillAmount = Mathf.Clamp01(1f - Mathf.Max(totalMinutes, 0f) / upgradeTimeInMinsToNextLevel);
			}
			ProgressFillSprite.fillAmount = fillAmount;
		}
		else
		{
			// With neither an upgrade nor a brew running, nothing is changed.
			if (!instance.IsAnyConsumableBeingBrewed())
			{
				return;
			}
			timeSpan = instance.GetBrewQueueTimeLeft();
			NGUITools.SetActive(ProgressDescLbl_2.gameObject, state: false);
			ProgressDescLbl.text = Language.Get("UI_TOTAL_BREWING_TIME", "Text");
			// Brewing is measured in seconds: with 600 s in total and 150 s left, the fill is 1 -
			// 150/600 = 0.75.
			float totalBrewInSeconds = instance.TotalBrewInSeconds;
			float totalSeconds = (float)timeSpan.TotalSeconds;
			float fillAmount2 = 1f;
			if (totalBrewInSeconds > 0f)
			{
				fillAmount2 = Mathf.Clamp01(1f - Mathf.Max(totalSeconds, 0f) / totalBrewInSeconds);
			}
			ProgressFillSprite.fillAmount = fillAmount2;
		}
		// timeSpan is always set by here, because the method returns when neither branch applies.
		ProgressDurationLbl.text = ToolKit.GetTimeAsString(timeSpan);
		// The instant-finish price in skulls is computed from the remaining minutes. Below 1, the
		// free label is shown and a pulsing scale tween is added once (1 to 1.25, one second,
		// ping-pong); later ticks find it with GetComponent and do not add another.
		int num2 = NetworkManager.Instance.TimeToSkulls(timeSpan.TotalMinutes, false);
		if (num2 < 1)
		{
			ProgressInstaCostLbl.text = Language.Get("LEADER_SELECT_FREE", "Text");
			TweenScale tweenScale = ProgressInstaCostLbl.cachedGameObject.GetComponent<TweenScale>();
			if (tweenScale == null)
			{
				tweenScale = ProgressInstaCostLbl.cachedGameObject.AddComponent<TweenScale>();
				tweenScale.from = new Vector3(1f, 1f, 1f);
				tweenScale.to = new Vector3(1.25f, 1.25f, 1.25f);
				tweenScale.duration = 1f;
				tweenScale.style = UITweener.Style.PingPong;
				tweenScale.method = UITweener.Method.BounceIn;
				tweenScale.ResetToBeginning();
				tweenScale.enabled = true;
				tweenScale.PlayForward();
			}
		}
		else
		{
			ProgressInstaCostLbl.text = num2.ToString();
		}
	}

	public void InstaFinishClicked()
	{
		// Plays the instant-finish sound before finishing.
		AudioManager.sharedInstance.PlaySound("SFX/instant_finish", SoundInterruptType.DontInterrupt, pitchShift: false);
		// When both are active, the upgrade shown in the panel is finished first and the brews are left running.
		if (UnitManager.Instance.IsAnyConsumableBeingUpgraded())
		{
			UnitManager.Instance.InstantFinishConsumableUpgrades();
		}
		else if (UnitManager.Instance.IsAnyConsumableBeingBrewed())
		{
			UnitManager.Instance.InstantFinishConsumableBrews();
		}
	}

	/// <summary>
	/// Only prepares a confirmation dialog; the cancellation itself runs in OnCancel after the
	/// player confirms. The message gives half the next-level upgrade cost, floored (a cost of 1001
	/// gives 500). A storage warning is added when that amount exceeds the free rum capacity: with
	/// a maximum of 5000 and 4800 held, 200 is free, so 500 triggers it.
	/// </summary>
	public void CancelUpgradeClicked()
	{
		if (UnitManager.Instance.IsAnyConsumableBeingUpgraded())
		{
			PowerUpStat consumableStatsForNextLevel = UnitManager.Instance.GetConsumableStatsForNextLevel(UnitManager.Instance.GetUpgradedConsumable());
			if (consumableStatsForNextLevel != null)
			{
				int num = Mathf.FloorToInt((float)consumableStatsForNextLevel.upgradeCost * 0.5f);
				int num2 = GameManager.Instance.GetRumAmountMax() - GameManager.Instance.GetRumAmount();
				string text = Language.Get("UI_CONFIRM_CANCEL_MESSAGE_RUM", "Text").Replace("{X}", num.ToString());
				if (num > num2)
				{
					text = text + "\n\n" + Language.Get("UI_NOT_ENOUGH_STORAGE", "Text");
				}
				GUIManager.Instance.ShowOkDialog(Language.Get("UI_CONFIRM_CANCEL_TITLE", "Text"), text, Language.Get("UI_CONFIRM", "Text"), OnCancel);
			}
		}
	}

	/// <summary>
	/// Called on confirmation and cancels the running consumable upgrades through UnitManager.
	/// </summary>
	private void OnCancel(OkDialog dialog)
	{
		UnitManager.Instance.CancelConsumableUpgrades();
	}

	/// <summary>
	/// Makes one button per PowerupCategory value, in declaration order, and parents it under the
	/// left grid with local position and scale reset so the UIGrid lays it out. Offensive gets the
	/// bomb image and damage icon, and every other category gets grog and heart. Offensive and
	/// Defensive show the default tab and Gang shows the gang tab; any other value shows neither.
	/// </summary>
	private void InitCategories()
	{
		UnityEngine.Object original = Resources.Load("GUI/Buttons/ConsumableSelectionButton");
		PowerupMap.Clear();
		Array enumValues = Enum.GetValues(typeof(PowerupCategory));
		foreach (PowerupCategory category in enumValues)
		{
			GameObject panel = UnityEngine.Object.Instantiate(original, LeftGrid.transform.position, Quaternion.identity) as GameObject;
			panel.transform.parent = LeftGrid.transform;
			panel.transform.localPosition = Vector3.zero;
			panel.transform.localScale = Vector3.one;
			UILabel componentInChildren = panel.GetComponentInChildren<UILabel>();
			if ((UnityEngine.Object)componentInChildren != (UnityEngine.Object)null)
			{
				if (category != PowerupCategory.Gang)
				{
					// Labels use the key CONSUMABLE_CATEGORY_ plus the upper-cased enum name,
					// upper-cased again after lookup; Gang has its own title key.
					componentInChildren.text = Language.Get("CONSUMABLE_CATEGORY_" + (category.ToString()).ToUpper(), "Text").ToUpper();
				}
				else
				{
					componentInChildren.text = Language.Get("MAD_ALCHEMIST_GANG_TITLE", "Text");
				}
			}
			PowerupData data = default(PowerupData);
			data.obj = panel;
			data.button = panel.GetComponent<ConsumableSelectionButton>();
			if ((UnityEngine.Object)data.button != (UnityEngine.Object)null)
			{
				if (data.button.DefaultImage)
				{
					string sprite = "consumable_grog";
					if (category == PowerupCategory.Offensive)
					{
						sprite = "consumable_bomb";
					}
					data.button.DefaultImage.spriteName = sprite;
					((UIWidget)data.button.DefaultImage).MakePixelPerfect();
				}
				if (data.button.DefaultIcon)
				{
					string sprite2 = "heart_icon";
					if (category == PowerupCategory.Offensive)
					{
						sprite2 = "damage_icon";
					}
					data.button.DefaultIcon.spriteName = sprite2;
				}
				data.button.ParentPanel = this;
				data.button.category = category;
				NGUITools.SetActive(data.button.DefaultTab, false);
				NGUITools.SetActive(data.button.GangConsumableTab, false);
				PowerupCategory cat = category;
				switch (cat)
				{
					case PowerupCategory.Offensive:
					case PowerupCategory.Defensive:
						NGUITools.SetActive(data.button.DefaultTab, true);
						break;
					case PowerupCategory.Gang:
						NGUITools.SetActive(data.button.GangConsumableTab, true);
						break;
				}
			}
			data.category = category;
			PowerupMap[category] = data;
		}
		// repositionNow makes the grid rearrange its children, and the scroll view is reset to its
		// start.
		if (LeftUIGrid)
		{
			LeftUIGrid.repositionNow = true;
			UIDraggablePanel uIDraggablePanel = NGUITools.FindInParents<UIDraggablePanel>(LeftUIGrid.gameObject);
			if (uIDraggablePanel)
			{
				uIDraggablePanel.ResetPosition();
			}
		}
	}

	/// <summary>
	/// The rudder is hidden and the category stored before the map lookup. An unknown category
	/// therefore changes _category but leaves the buttons and the right grid as they were.
	/// Otherwise only the matching button is marked selected.
	/// </summary>
	public void SelectCategory(PowerupCategory category)
	{
		if (Rudder)
		{
			Rudder.SetActive(false);
		}
		_category = category;
		if (!PowerupMap.TryGetValue(category, out var value))
		{
			return;
		}
		foreach (PowerupData value2 in PowerupMap.Values)
		{
			if (value2.button != null)
			{
				value2.button.Selected = (value2.category == category);
			}
		}
		int i;
		for (i = 0; i < PowerupList.Count; i++)
		{
			// DestroyImmediate removes the old items at once, so they are not laid out with the
			// new ones; Destroy would defer removal until the end of the frame.
			UnityEngine.Object.DestroyImmediate(PowerupList[i]);
		}
		PowerupList.Clear();
		// The Gang view leaves the right grid to LoadGangConsumables and skips the reset of the
		// no-gang message and gang flag below.
		if (category == PowerupCategory.Gang)
		{
			if ((UnityEngine.Object)GangConsumableIndicatorHandler.instance != (UnityEngine.Object)null)
			{
				GangConsumableIndicatorHandler.instance.HideIndicator();
			}
			LoadGangConsumables();
			return;
		}
		NGUITools.SetActive(NoGangObject, false);
		_gangConsumablesActive = false;
		UnityEngine.Object original = Resources.Load("GUI/Buttons/PowerupButton");
		int num = 0;
		// Adds one upgrade panel per consumable, in UnitManager's priority order, named "Upgrade
		// Panel 0", "Upgrade Panel 1" and so on; each panel gets Init and then Refresh.
		List<PowerupType> consumablesInCategoryInPriorityOrder = UnitManager.Instance.GetConsumablesInCategoryInPriorityOrder(category);
		foreach (PowerupType type in consumablesInCategoryInPriorityOrder)
		{
			GameObject panel = UnityEngine.Object.Instantiate(original, RightGrid.transform.position, Quaternion.identity) as GameObject;
			panel.name = "Upgrade Panel " + num++;
			panel.transform.parent = RightGrid.transform;
			panel.transform.localPosition = Vector3.zero;
			panel.transform.localScale = Vector3.one;
			BuyPowerupPanel component = panel.GetComponent<BuyPowerupPanel>();
			if (component)
			{
				component.powerupType = type;
				component.Init();
				component.Refresh();
			}
			PowerupList.Add(panel);
		}
		if (RightUIGrid)
		{
			// Upgrade panels use 550-unit cells, and gang slots use 320.
			RightUIGrid.cellHeight = 550f;
			RightUIGrid.repositionNow = true;
			StartCoroutine(LateReposition());
		}
	}

	/// <summary>
	/// Waits two frames so the grid's pending reposition can run before the scroll view is reset,
	/// then enables SpringPanel if there is one.
	/// </summary>
	private IEnumerator LateReposition()
	{
		if (RightUIGrid)
		{
			UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(RightUIGrid.gameObject);
			if (drag)
			{
				yield return null;
				yield return null;
				drag.ResetPosition();
				SpringPanel component = drag.GetComponent<SpringPanel>();
				if (component)
				{
					component.enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Without NoGangObject the Gang view is never entered and the flag stays as it was. An empty
	/// or null TribeId shows the no-gang message, hides the request button and adds no slots.
	/// </summary>
	private void LoadGangConsumables()
	{
		if (!NoGangObject)
		{
			return;
		}
		_gangConsumablesActive = true;
		if (string.IsNullOrEmpty(GameManager.Instance.TribeId))
		{
			NGUITools.SetActive(NoGangObject, state: true);
			NGUITools.SetActive(RequestDonationButton, state: false);
			return;
		}
		NGUITools.SetActive(RequestDonationButton, state: true);
		NGUITools.SetActive(NoGangObject, state: false);
		InitGangConsumables();
	}

	/// <summary>
	/// Unity's null comparison catches a destroyed component, and the method also returns unless
	/// Gang is still selected. It makes one filled slot per owned unit of each gang consumable
	/// type, then adds empty slots up to 3. With 2 owned, there are 2 filled slots and 1 empty one;
	/// with 4 owned, there are 4 filled and none empty.
	/// </summary>
	private void InitGangConsumables()
	{
		if ((UnityEngine.Object)this == (UnityEngine.Object)null)
		{
			return;
		}
		if (_category != PowerupCategory.Gang)
		{
			return;
		}
		UnityEngine.Object gangConsumableRes = Resources.Load("GUI/Buttons/GangConsumableButton");
		int num = 0;
		List<PowerupType> gangConsumableTypes = UnitManager.Instance.GetGangConsumableTypes();
		foreach (PowerupType item in gangConsumableTypes)
		{
			int consumableAmount = UnitManager.Instance.GetConsumableAmount(item);
			num += consumableAmount;
			for (int i = 0; i < consumableAmount; i++)
			{
				GangConsumablePanel gangConsumablePanel = AddGangConsumable(gangConsumableRes);
				gangConsumablePanel.ShowItem(item);
			}
		}
		for (int j = num; j < 3; j++)
		{
			GangConsumablePanel gangConsumablePanel2 = AddGangConsumable(gangConsumableRes);
			gangConsumablePanel2.ShowEmpty();
		}
		if (RightUIGrid)
		{
			RightUIGrid.cellHeight = 320f;
			RightUIGrid.repositionNow = true;
			UIDraggablePanel uIDraggablePanel = NGUITools.FindInParents<UIDraggablePanel>(RightUIGrid.gameObject);
			if (uIDraggablePanel)
			{
				uIDraggablePanel.ResetPosition();
			}
		}
	}

	/// <summary>
	/// The slot goes into PowerupList so the next SelectCategory destroys it. The returned
	/// GangConsumablePanel is null if the prefab lacks that component.
	/// </summary>
	private GangConsumablePanel AddGangConsumable(UnityEngine.Object GangConsumableRes)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(GangConsumableRes, RightGrid.transform.position, Quaternion.identity) as GameObject;
		gameObject.name = "Gang Consumable";
		gameObject.transform.parent = RightGrid.transform;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		PowerupList.Add(gameObject);
		return gameObject.GetComponent<GangConsumablePanel>();
	}

	/// <summary>
	/// Null-checked toggle of the gang request area, used by the polling loop; HideGangTopPanel
	/// below is its counterpart.
	/// </summary>
	private void ShowGangTopPanel()
	{
		if (GangTopObject)
		{
			NGUITools.SetActive(GangTopObject, state: true);
		}
	}

	private void HideGangTopPanel()
	{
		if (GangTopObject)
		{
			NGUITools.SetActive(GangTopObject, state: false);
		}
	}
}
