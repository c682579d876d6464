/*
 * Shows a short popup message that closes itself after DisplayTime seconds or as soon as it is
 * clicked. The message can also carry a show-me-how button that starts a guided tutorial, an OK
 * button with a callback, or a card or building image beside the text. Closing always plays the
 * close animations and calls Hide half a second later. Hide runs the callback and resets the card
 * area for the next message.
 */
using UnityEngine;

public class ImportantMessage : MonoBehaviour
{
	public UILabel textLabel;

	public GameObject showMeHowButton;

	public float DisplayTime = 3f;

	public float FadeTime = 0.15f;

	/// <summary>
	/// Counts seconds since the popup opened. A value of -1 means closing has already started and
	/// the countdown is stopped.
	/// </summary>
	private float displayTimer;

	private UIPanel targetpanel;

	private PanelAnimation aniObj;

	private ShowMeHowManager.ShowMeHow m_showMeType;

	private eBuildingType m_buildingType;

	private UIEventListener.VoidDelegate m_callback;

	public GameObject CardBaseRoot;

	public UILabel CardBaseTxt;

	public UISprite BuildingIcon;

	private CardUIBase m_cardUIBase;

	private void Awake()
	{
		if (base.gameObject != null)
		{
			displayTimer = 0f;
			aniObj = base.gameObject.GetComponent<PanelAnimation>();
		}
	}

	/// <summary>
	/// Reactivates the popup, restarts the timer and plays the opening animations. It also stores
	/// the panel that SetStartYPosition moves, so ReInit has to be called first.
	/// </summary>
	public void ReInit(UIPanel panel)
	{
		if (base.gameObject != null)
		{
			base.gameObject.SetActive(true);
			displayTimer = 0f;
			aniObj.PlayAnimations();
		}
		targetpanel = panel;
	}

	public void SetStartYPosition(float y)
	{
		Vector3 localPosition = targetpanel.cachedTransform.localPosition;
		localPosition.y = y;
		targetpanel.cachedTransform.localPosition = localPosition;
	}

	public void SetMessageText(string msg)
	{
		if (textLabel != null)
		{
			textLabel.text = msg;
		}
	}

	private void Update()
	{
		if (displayTimer == -1f)
		{
			return;
		}
		// With DisplayTime 3, the close animations start on the first frame at or past 3 seconds
		// and Hide runs 0.5 seconds after that.
		displayTimer += Time.deltaTime;
		if (displayTimer >= DisplayTime)
		{
			aniObj.PlayCloseAnimations();
			displayTimer = -1f;
			Invoke("Hide", 0.5f);
		}
	}

	/// <summary>
	/// Restores the plain text layout and hides the card area, so the next message starts without a
	/// card or image.
	/// </summary>
	public void Hide()
	{
		if (m_callback != null)
		{
			m_callback(base.gameObject);
		}
		textLabel.gameObject.SetActive(true);
		CardBaseRoot.SetActive(false);
		base.gameObject.SetActive(false);
	}

	private void OnClick()
	{
		// Jumps the timer to its limit, so the next Update starts closing the popup.
		displayTimer = DisplayTime;
	}

	public void SetShowMeHow(ShowMeHowManager.ShowMeHow showMeHowType, eBuildingType buildingType)
	{
		// NONE hides the button. When the button is shown, the text moves up 45 units to make room
		// for it.
		bool active = showMeHowType != ShowMeHowManager.ShowMeHow.NONE;
		m_showMeType = showMeHowType;
		m_buildingType = buildingType;
		showMeHowButton.SetActive(active);
		textLabel.transform.localPosition = ((!active) ? Vector3.zero : (Vector3.up * 45f));
		UIEventListener.Get(showMeHowButton).onClick = OnShowMeButtonClicked;
	}

	/// <summary>
	/// Reuses the show-me-how button as an OK button. The callback runs when the button is clicked
	/// and again when Hide runs.
	/// </summary>
	public void SetButtonCallback(UIEventListener.VoidDelegate callback)
	{
		showMeHowButton.SetActive(true);
		showMeHowButton.GetComponentInChildren<UILabel>().text = Language.Get("IAP_WARN_OK");
		textLabel.transform.localPosition = Vector3.up * 45f;
		m_callback = callback;
		UIEventListener.Get(showMeHowButton).onClick = callback;
	}

	private void OnShowMeButtonClicked(GameObject button)
	{
		PirateEventCreator.ShowMeHow(m_showMeType);
		ShowMeHowBase showMeHowBase = ShowMeHowManager.Instance.Play(m_showMeType);
		if (m_showMeType == ShowMeHowManager.ShowMeHow.UpgradeBuilding)
		{
			ShowMeHowUpgradeBuilding showMeHowUpgradeBuilding = showMeHowBase as ShowMeHowUpgradeBuilding;
			if (showMeHowUpgradeBuilding != null)
			{
				showMeHowUpgradeBuilding._buildingType = m_buildingType;
			}
		}
		else if (m_showMeType == ShowMeHowManager.ShowMeHow.ConstructBuilding)
		{
			GUIManager.Instance.HideCurrentInGamePanel();
			// The stored type is mapped through BuildingManager.GetCorrectBuildingType before
			// being given to the tutorial.
			ShowMeHowManager.Instance._buildingType = BuildingManager.GetCorrectBuildingType(m_buildingType);
		}
		// Closes the popup the same way the timeout does.
		aniObj.PlayCloseAnimations();
		displayTimer = -1f;
		Invoke("Hide", 0.5f);
	}

	/// <summary>
	/// Copies the current label text into CardBaseTxt, so SetMessageText must be called before
	/// this. The card object is created only once and then reused.
	/// </summary>
	public void SetCardBase(eCardName cardName)
	{
		CreateCardBase();
		if (m_cardUIBase == null)
		{
			Debug.LogError("create card failed");
			return;
		}
		textLabel.gameObject.SetActive(false);
		m_cardUIBase.SetCardArt(cardName);
		m_cardUIBase.SetRarity(cardName);
		m_cardUIBase.SetLevel(0);
		m_cardUIBase.ShowProgressPanel(false);
		CardBaseTxt.text = textLabel.text;
		CardBaseRoot.SetActive(true);
	}

	public void SetBuildingImage(eBuildingType buildingType)
	{
		BuildingIcon.spriteName = GetSprite(buildingType);
		BuildingIcon.MakePixelPerfect();
		textLabel.gameObject.SetActive(false);
		CardBaseTxt.text = textLabel.text;
		CardBaseRoot.SetActive(true);
	}

	private string GetSprite(eBuildingType buildingType)
	{
		string text = string.Empty;
		switch (buildingType)
		{
		// Both rifle tower types share the archer tower icon. Any other type uses its enum name in
		// lowercase, and _icon is added in every case.
		case eBuildingType.RIFLE_TOWER:
		case eBuildingType.RIFLE_TOWER_ALIEN:
			text = "archer_tower";
			break;
		default:
			text = buildingType.ToString().ToLower();
			break;
		}
		return text + "_icon";
	}

	private void CreateCardBase()
	{
		// Loads and instantiates the card prefab only once. It is placed under CardBaseRoot at 0.7
		// scale and a fixed offset.
		if (!(m_cardUIBase != null))
		{
			Object @object = ResourceManager.Load("GUI/Panels/Cards/CardBase");
			if (@object != null)
			{
				GameObject gameObject = Object.Instantiate((GameObject)@object);
				m_cardUIBase = gameObject.GetComponent<CardUIBase>();
				gameObject.transform.parent = CardBaseRoot.transform;
				gameObject.transform.localScale = Vector3.one * 0.7f;
				gameObject.transform.localPosition = new Vector3(-235f, -18f, 0f);
				gameObject.transform.localRotation = Quaternion.identity;
			}
		}
	}
}
