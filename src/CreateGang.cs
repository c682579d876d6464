/*
 * Builds one panel that either creates a new tribe or edits the current one, sharing one emblem
 * state (symbol number, primary and secondary color), a gang type and a notoriety requirement.
 * InitTribeCreation picks the mode: create mode resets everything and shows the panel at once,
 * while modify mode hides the name box and asks the server for the tribe, and OnShowModifyTribe
 * loads the reply and then shows the panel. Grid entries built from one prefab receive this panel
 * as parent, and the internal *Selected methods store a choice and redraw the emblem through
 * RefreshLogo. Creating a tribe takes two requests: StartCreateTribe validates and asks whether
 * the name is free, and OnNameCheckReply then sends the create request whose reply reaches
 * OnTribeCreated. Edits go out as one request from ModifyTribeApplyClicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreateGang : BaseTribePanel
{
	// Tribe Creation
	public GameObject createTribeButton;
	public UISprite createTribeBGLeft;
	public UISprite createTribeBGRight;
	public UISprite createTribeBGCenter;
	public UISprite createTribeIcon;
	public UISprite createTribeEdge;
	public UISprite createTribeSymbol;
	public UILabel gangTypeText;
	/// <summary>
	/// -1 means no create request is pending; otherwise it holds the id returned by SecureRequest,
	/// and OnTribeCreated sets it back to -1.
	/// </summary>
	private int _tribeCreationRequest = -1;

	public GameObject cancelButton;
	public GameObject applyButton;
	public GameObject _minimumGloryButton;

	public GameObject nameBox;
	public GameObject gangTypeButton;
	public GameObject gangTypeOpenButton;
	public UISprite typeOpenSprite;
	public GameObject gangTypeInviteButton;
	public UISprite typeInviteSprite;

	/// <summary>
	/// Set to 0 by the open button and 1 by the invite button, but OnShowModifyTribe can load any
	/// number the server sends; it is sent as "gang_type".
	/// </summary>
	private int GangType;

	/// <summary>
	/// Makes the grid building and input hookups in InitTribeCreation run once per instance; the
	/// mode switching before that check runs on every call.
	/// </summary>
	private bool tribeCreationInitialized = false;
	/// <summary>
	/// These three defaults are applied again by Reset and used by OnShowModifyTribe when the
	/// server omits a field.
	/// </summary>
	private EmblemColor _newTribePrimaryColor = EmblemColor.DarkBlue;
	private EmblemColor _newTribeSecondaryColor = EmblemColor.LightGreen;
	private int _newTribeSymbol = 1;

	public UIInput nameBoxInput;
	public UILabel bannerNameText;


	// Tribe Modification
	public UILabel descBoxText;
	public UILabel notorietyRequiredLabel;
	public Transform symbolGrid;
	public Transform primaryGrid;
	public Transform secondaryGrid;
	public UIInput NameInput;
	public UIInput DescriptionInput;
	public DisplayRudder _mainRudderScript;
	
	// Use this for initialization
	void Start ()
	{
		// Each handler is added only when its object is assigned; OnDestroy removes the same set
		// under the same checks.
		if (createTribeButton)
		{
			UIEventListener.Get(createTribeButton).onClick += CreateNewTribe;
		}
		if (gangTypeButton)
		{
			UIEventListener.Get (gangTypeButton).onClick += GangTypeClick;
		}
		if (gangTypeOpenButton)
		{
			UIEventListener.Get (gangTypeOpenButton).onClick += GangTypeOpenClick;
		}
		if (gangTypeInviteButton)
		{
			UIEventListener.Get (gangTypeInviteButton).onClick += GangTypeInviteClick;
		}
		if (_minimumGloryButton)
		{
			UIEventListener.Get(_minimumGloryButton).onClick += ChangeGlory;
		}
		if (cancelButton)
		{
			UIEventListener.Get (cancelButton).onClick += TribeCancelClicked;
		}

		if (applyButton)
		{
			UIEventListener.Get (applyButton).onClick += ModifyTribeApplyClicked;
		}
		if (_mainRudderScript)
		{
			_mainRudderScript.Init (gameObject);
		}

		if( nameBoxInput )
		{
			// Placeholder texts come from the "Text" language table.
			nameBoxInput.defaultText = Language.Get("ALLIANCE_CREATE_ENTER_NAME", "Text");
		}
		if (DescriptionInput)
		{
			DescriptionInput.defaultText = Language.Get("ALLIANCE_CREATE_DESCRIPTION", "Text");
		}
	}
			
	void OnDestroy()
	{
		if (createTribeButton)
		{
			UIEventListener.Get(createTribeButton).onClick -= CreateNewTribe;
		}
		if (gangTypeButton)
		{
			UIEventListener.Get (gangTypeButton).onClick -= GangTypeClick;
		}
		if (gangTypeOpenButton)
		{
			UIEventListener.Get (gangTypeOpenButton).onClick -= GangTypeOpenClick;
		}
		if (gangTypeInviteButton)
		{
			UIEventListener.Get (gangTypeInviteButton).onClick -= GangTypeInviteClick;
		}
		if (_minimumGloryButton)
		{
			UIEventListener.Get(_minimumGloryButton).onClick -= ChangeGlory;
		}
		if (cancelButton)
		{
			UIEventListener.Get (cancelButton).onClick -= TribeCancelClicked;
		}
		if (applyButton)
		{
			UIEventListener.Get (applyButton).onClick -= ModifyTribeApplyClicked;
		}
	}
	
	/// <summary>
	/// Needs nameBoxInput and DescriptionInput assigned, since both are used without a check. The
	/// name is cleared before UpdateBannerName so the banner shows empty too, and RefreshLogo runs
	/// last so the emblem shows the restored default colors and symbol 1.
	/// </summary>
	void Reset ()
	{
		nameBoxInput.value = string.Empty;
		UpdateBannerName();
		_newTribePrimaryColor = EmblemColor.DarkBlue;
		_newTribeSecondaryColor = EmblemColor.LightGreen;
		_newTribeSymbol = 1;
		DescriptionInput.value = string.Empty;
		if (notorietyRequiredLabel)
		{
			notorietyRequiredLabel.text = "0";
		}

		GangType = 0;
		UpdateGangType ();
		RefreshLogo();
	}
	
	/// <summary>
	/// In modify mode the panel is not activated here; OnShowModifyTribe does that once the tribe
	/// info arrives, so stale fields are never shown.
	/// </summary>
	public void InitTribeCreation(bool modifyTribe = false)
	{
		if (modifyTribe)
		{
			NGUITools.SetActive(createTribeButton, false);
			NGUITools.SetActive(applyButton, true);
			NGUITools.SetActive(cancelButton, true);
			NGUITools.SetActive(nameBox, false);
			NetworkManager.Instance.Request(new GetTribeInfoRequest(GameManager.Instance.TribeId, false, OnShowModifyTribe));
		}
		else
		{
			Reset();
			NGUITools.SetActive(createTribeButton, true);
			NGUITools.SetActive(applyButton, false);
			NGUITools.SetActive(cancelButton, false);
			NGUITools.SetActive(nameBox, true);
			NGUITools.SetActive(gameObject, true);
		}
		
		// Later calls stop here, so the grids are filled and the onChange handlers added only
		// once.
		if (tribeCreationInitialized)
		{
			return;
		}
		
		tribeCreationInitialized = true;
		
		// Children are gathered into a list before Destroy is called, so the loop does not walk
		// the transform while it is being emptied.
		List<GameObject> children = new List<GameObject>();
		foreach (Transform child in symbolGrid)
		{
			children.Add(child.gameObject);
		}
		children.ForEach(child => Destroy(child));
		
		if (NameInput)
		{
			// Names are capped at 24 characters; the two onChange handlers run in the order added,
			// so emoji removal runs before the banner copies the name from nameBoxInput.
			NameInput.characterLimit = 24;
			EventDelegate.Add(NameInput.onChange, NetworkManager.RemoveEmoji);
			EventDelegate.Add(NameInput.onChange, UpdateBannerName);
		}

		if (DescriptionInput)
		{
			// Descriptions are capped at 50 characters.
			DescriptionInput.characterLimit = 50;
			EventDelegate.Add(DescriptionInput.onChange, NetworkManager.RemoveEmoji);
		}
		UpdateGangType ();
		// The Emblem Symbol Grid
		UIGrid symbolUIGrid = symbolGrid != null ? symbolGrid.GetComponent<UIGrid>() : null;
		UIScrollView symbolScroll = symbolGrid != null ? symbolGrid.GetComponent<UIScrollView>() : null;
		
		// One prefab serves all three grids; if it fails to load, a grid is only emptied and not
		// refilled.
		UnityEngine.Object colorSelectionPrefab = Resources.Load("GUI/Buttons/TribeColorSelection");
		if (symbolUIGrid && symbolScroll && colorSelectionPrefab)
		{
			// Nine symbols with emblem numbers 1 to 9 (i+1), matching the "Emblem_symbol_" +
			// number sprite names RefreshLogo builds, e.g. i = 0 gives emblem 1, the default.
			for (int i = 0; i < 9; ++i)
			{
				GameObject instantiatedSelection = (GameObject)Instantiate(colorSelectionPrefab);
				if (instantiatedSelection)
				{
					Transform instatiatedTransform = instantiatedSelection.transform;
					instatiatedTransform.parent = symbolGrid;
					instatiatedTransform.localPosition = Vector3.zero;
					instatiatedTransform.localScale = Vector3.one;
					
					TribeColorSelection selection = instantiatedSelection.GetComponent<TribeColorSelection>();
					if (selection)
					{
						selection.type = TribeColorSelection.Type.Symbol;
						selection.emblem = (i+1);
						selection.parentPanel = this;
						selection.SetSprite();
					}
				}
			}
			
			if (symbolUIGrid != null)
			{
				// repositionNow asks the UIGrid to lay out the new children, and ResetPosition
				// moves the scroll view back to its start.
				symbolUIGrid.repositionNow = true;
			}
			symbolScroll.ResetPosition();
		}
		
		// The Primary color grid
		UIGrid primaryUIGrid = primaryGrid != null ? primaryGrid.GetComponent<UIGrid>() : null;
		UIScrollView primaryScroll = primaryGrid != null ? primaryGrid.GetComponent<UIScrollView>() : null;
		// The primary grid is emptied the same way and refilled with one entry per color in
		// BaseTribePanel.PrimaryColors.
		children = new List<GameObject>();
		foreach (Transform child in primaryGrid)
		{
			children.Add(child.gameObject);
		}
		children.ForEach(child => Destroy(child));
		if (colorSelectionPrefab && primaryUIGrid && primaryScroll)
		{
			foreach (EmblemColor color in BaseTribePanel.PrimaryColors)
			{
				GameObject instantiatedSelection = (GameObject)Instantiate(colorSelectionPrefab);
				if (instantiatedSelection)
				{
					Transform instatiatedTransform = instantiatedSelection.transform;
					instatiatedTransform.parent = primaryGrid;
					instatiatedTransform.localPosition = Vector3.zero;
					instatiatedTransform.localScale = Vector3.one;
					
					TribeColorSelection selection = instantiatedSelection.GetComponent<TribeColorSelection>();
					if (selection)
					{
						selection.type = TribeColorSelection.Type.PrimaryColor;
						selection.color = color;
						selection.parentPanel = this;
						selection.SetSprite();
					}
				}
			}
			
			if (primaryUIGrid != null)
			{
				primaryUIGrid.repositionNow = true;
			}
			primaryScroll.ResetPosition();
		}
		
		// The Secondary color grid
		UIGrid secondaryUIGrid = secondaryGrid != null ? secondaryGrid.GetComponent<UIGrid>() : null;
		UIScrollView secondaryScroll = secondaryGrid != null ? secondaryGrid.GetComponent<UIScrollView>() : null;
		
		// Same steps for the secondary grid, using BaseTribePanel.SecondaryColors.
		children = new List<GameObject>();
		foreach (Transform child in secondaryGrid)
		{
			children.Add(child.gameObject);
		}
		children.ForEach(child => Destroy(child));
		if (colorSelectionPrefab && secondaryUIGrid && secondaryScroll)
		{
			foreach (EmblemColor color in BaseTribePanel.SecondaryColors)
			{
				GameObject instantiatedSelection = (GameObject)Instantiate(colorSelectionPrefab);
				if (instantiatedSelection)
				{
					Transform instatiatedTransform = instantiatedSelection.transform;
					instatiatedTransform.parent = secondaryGrid;
					instatiatedTransform.localPosition = Vector3.zero;
					instatiatedTransform.localScale = Vector3.one;
					
					TribeColorSelection selection = instantiatedSelection.GetComponent<TribeColorSelection>();
					if (selection)
					{
						selection.type = TribeColorSelection.Type.SecondaryColor;
						selection.color = color;
						selection.parentPanel = this;
						selection.SetSprite();
					}
				}
			}
			
			if (secondaryUIGrid != null)
			{
				secondaryUIGrid.repositionNow = true;
			}
			secondaryScroll.ResetPosition();
		}
		
		RefreshLogo();
	}

	/// <summary>
	/// Needs bannerNameText and nameBoxInput assigned; it is also the onChange handler added to
	/// NameInput.
	/// </summary>
	void UpdateBannerName()
	{
		bannerNameText.text = nameBoxInput.value;
	}

	/// <summary>
	/// A player without a name is first sent through the naming tutorial, with StartCreateTribe
	/// passed as the step to continue with.
	/// </summary>
	void CreateNewTribe(GameObject go)
	{
		if(!GameManager.Instance.HasPlayerName)
		{
			GUIManager.Instance.ShowTutorialPlayerNaming(StartCreateTribe);
			return;
		}		
		
		StartCreateTribe();
	}

	void StartCreateTribe()
	{
		// Ignores clicks while a create request is pending.
		if( _tribeCreationRequest != -1 )
		{
			return;
		}
		
		// Checks run in order: empty name, bad words in the name, then bad words in the
		// description, which is read from the descBoxText label. Each failure shows a localized
		// message and stops.
		string gangName = nameBoxInput != null ? nameBoxInput.value : string.Empty;
		if (string.IsNullOrEmpty(gangName))
		{
			string message = Language.Get("ERROR_ALLIANCE_NAME_EMPTY", "Errors");
			GUIManager.Instance.ShowImportantMessage(message, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			Debug.LogWarning("Gang name is empty!");
			return;
		}
		
		if (NetworkManager.Instance.CheckForUglyLanguage(gangName))
		{
			string message = Language.Get("ERROR_ALLIANCE_NAME_CONTAINS_BAD_WORDS", "Errors");
			GUIManager.Instance.ShowImportantMessage(message, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			Debug.LogWarning("Gang name is invalid!");
			return;
		}
		
		string gangDescription = descBoxText.text;
		if (NetworkManager.Instance.CheckForUglyLanguage(gangDescription))
		{
			string message = Language.Get("ERROR_ALLIANCE_DESCRIPTION_CONTAINS_BAD_WORDS", "Errors");
			GUIManager.Instance.ShowImportantMessage(message, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			Debug.LogWarning("Gang description is invalid!");
			return;
		}
		
		gangName = NetworkManager.SanitizeGangName(gangName);
		gangDescription = NetworkManager.EscapeString(gangDescription);
		
		// Only the sanitized name goes into the availability check, as JSON under "data" on a URL
		// ending in the player id; the reply goes to OnNameCheckReply.
		JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		data.AddField("name", gangName);
		NetworkManager.Instance.Request(new UrlRequest("/tribes/name_available/" + GameManager.Instance.PlayerId,
		                                               new Hashtable {{ "data", data.print(false) }}, OnNameCheckReply, false, 0));
	}
	
	void OnNameCheckReply(string obj)
	{
		JALROTIA_JSONObject data = new JALROTIA_JSONObject(obj);
		// A reply whose bool is false means the name is taken; this message is fixed text rather
		// than a language lookup.
		if (data == null || !data.b)
		{
			string message = "Name is in use!";
			GUIManager.Instance.ShowImportantMessage(message, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			return;
		}
		// Name and description are read again from the UI at reply time, sanitized and escaped the
		// same way as in StartCreateTribe.
		string gangDescription = NetworkManager.EscapeString(descBoxText.text);

		string gangName = NetworkManager.SanitizeGangName(nameBoxInput != null ? nameBoxInput.value : string.Empty);

		int applyNotorityReq = 0;

		// Text that is not a number, or is negative, becomes 0 and the label is rewritten, e.g.
		// "-5" or "abc" both end up as "0".
		if(!int.TryParse(notorietyRequiredLabel.text, out applyNotorityReq))
		{
			applyNotorityReq = 0;
		}

		if(applyNotorityReq < 0)
		{
			applyNotorityReq = 0;
		}

		notorietyRequiredLabel.text = applyNotorityReq.ToString();

		JALROTIA_JSONObject gangData = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		gangData.AddField("name", gangName);
		gangData.AddField("description", gangDescription);
		// Colors are sent as enum names through ToString, e.g. EmblemColor.DarkBlue as "DarkBlue";
		// OnShowModifyTribe parses them back without regard to case.
		gangData.AddField("primary_color", _newTribePrimaryColor.ToString());
		gangData.AddField("secondary_color", _newTribeSecondaryColor.ToString());
		gangData.AddField("symbol", _newTribeSymbol);
		gangData.AddField("gang_type", GangType);
		gangData.AddField ("apply_notority_req", applyNotorityReq);
        // Storing the returned id makes StartCreateTribe ignore clicks until OnTribeCreated clears
        // it.
        _tribeCreationRequest = NetworkManager.Instance.SecureRequest
            (new UrlRequest("/tribes", 
                            new Hashtable {{ "id", GameManager.Instance.PlayerId }, { "data", gangData.Print(false) }}, OnTribeCreated, false, 0));
	}
	
	void OnTribeCreated(string data)
	{
		// Unity's equality makes a destroyed component compare equal to null, so a reply that
		// arrives after the panel is gone stops here.
		if(this == null)
		{
			return;
		}
		
		// Cleared before parsing so that any reply, error or not, allows a new attempt.
		_tribeCreationRequest = -1;
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		if( json.HasField("error") )
		{
			// Errors are only logged; the user sees no message.
			string error = json["error"].str;
			Debug.LogWarning("Error creating Gang: " + error);
			return;
		}
		else if( json.HasField("tribe") )
		{
            // On success the new id is stored on GameManager, the tribe info is shown, and a
            // Create gang event is raised.
            string tribeID = json["tribe"].str;
            GameManager.Instance.TribeId = tribeID;
            ShowTribeInfo( tribeID, false );
            
            PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Create, tribeID);
		}
		// Reached after a success or a reply with neither field, but not after an error, which
		// returns early.
		SocialHubMenu.Instance.UpdataTabs(0);
	}
	
	void OnShowModifyTribe(string data)
	{
		if(this == null)
		{
			return;
		}
		
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		
		string gangDescription = string.Empty;
		string curNotoriety = "0";
		
		// Missing fields fall back to the defaults; Enum.Parse throws if the server sends a color
		// name that EmblemColor lacks.
		_newTribePrimaryColor = json.HasField("primary_color") ? (EmblemColor)Enum.Parse(typeof(EmblemColor), json["primary_color"].str, true) : EmblemColor.DarkBlue;
		_newTribeSecondaryColor = json.HasField("secondary_color") ? (EmblemColor)Enum.Parse(typeof(EmblemColor), json["secondary_color"].str, true) : EmblemColor.LightGreen;
		_newTribeSymbol = json.HasField("symbol") ? (int)json["symbol"].n : 1;
		RefreshLogo();

		if (json.HasField ("gang_type"))
		{
			GangType = json.HasField ("gang_type") ? (int)json ["gang_type"].n : 0;
			UpdateGangType ();
		}
	
		if(json.HasField("apply_notority_req"))
		{
			// Stored as an int string so ChangeGlory's exact text cases can match, e.g. 600.0
			// becomes "600"; a value outside that list makes ChangeGlory do nothing.
			curNotoriety = ((int)json["apply_notority_req"].n).ToString();
			if (notorietyRequiredLabel)
			{
				notorietyRequiredLabel.text = curNotoriety;
			}

		}

		if( json.HasField("name") )
		{
			// The name only fills the banner, since the name box is hidden in this mode;
			// ModifyTribeApplyClicked sends the banner text back as the name.
			bannerNameText.text = GetString(json, "name");
		}

		if (json.HasField ("description"))
		{
			// The description is unescaped, passed through RemoveEmoji, and then written to both
			// the input and the label, because the apply step reads descBoxText.
			gangDescription = NetworkManager.UnEscapeString(GetString(json, "description"));
			gangDescription = NetworkManager.RemoveEmoji(gangDescription, "@");
			DescriptionInput.value = gangDescription;
			descBoxText.text = gangDescription;
		}

		if (_mainRudderScript)
		{
			// The rudder is hidden while editing; ModifyTribeApplyClicked shows it again.
			_mainRudderScript.SetActive(false);
		}
		
		NGUITools.SetActive(gameObject, true);
	}
	
	void TribeCancelClicked(GameObject go)
	{
		if(SocialHubMenu.Instance)
		{
			SocialHubMenu.Instance.ShowProfile();
		}
	}
	
	/// <summary>
	/// The panel is hidden and the rudder shown before any check, so a rejected description closes
	/// the editor and shows the profile when a tribe id exists. Here the description is escaped
	/// before the bad-word check.
	/// </summary>
	void ModifyTribeApplyClicked(GameObject go)
	{
		if (_mainRudderScript)
		{
			_mainRudderScript.SetActive(true);
		}
		NGUITools.SetActive(gameObject, false);
		string gangDescription = NetworkManager.EscapeString(descBoxText.text);
		if (NetworkManager.Instance.CheckForUglyLanguage(gangDescription))
		{
			string message = Language.Get("ERROR_ALLIANCE_DESCRIPTION_CONTAINS_BAD_WORDS", "Errors");
			GUIManager.Instance.ShowImportantMessage(message, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			Debug.LogWarning("Gang description is invalid!");
			if (GameManager.Instance.TribeId != null && SocialHubMenu.Instance)
			{
				SocialHubMenu.Instance.ShowProfile();
			}
			return;
		}

		// Same clamping as in OnNameCheckReply: non-numeric or negative text is sent as 0.
		int applyNotorityReq = 0;
		
		if(!int.TryParse(notorietyRequiredLabel.text, out applyNotorityReq))
		{
			applyNotorityReq = 0;
		}
		
		if(applyNotorityReq < 0)
		{
			applyNotorityReq = 0;
		}
		
		notorietyRequiredLabel.text = applyNotorityReq.ToString();

		// The tribe id goes into the request itself, and the payload adds an "updateinfo" action
		// and the player id to the same fields that creation sends.
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		json.AddField("action", "updateinfo");
		json.AddField("name", bannerNameText.text );
		json.AddField("description", gangDescription);
		json.AddField("primary_color", _newTribePrimaryColor.ToString());
		json.AddField("secondary_color", _newTribeSecondaryColor.ToString());
		json.AddField("symbol", _newTribeSymbol);
		json.AddField("gang_type", GangType);
		json.AddField ("apply_notority_req", applyNotorityReq);
		json.AddField("playerid", GameManager.Instance.PlayerId);
		NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(
			GameManager.Instance.TribeId,
			new Hashtable {{ "id", GameManager.Instance.PlayerId }, { "data", json.Print(false) }},
			OnTribeModified, false));
	}
	
	/// <summary>
	/// Errors are only logged; on success the profile is shown and a gang event of type Unknown is
	/// raised for the current tribe.
	/// </summary>
	void OnTribeModified(string data)
	{
		if(this == null)
		{
			return;
		}
		
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		if( json.HasField("error") )
		{
			string error = json["error"].str;
			Debug.LogWarning("Error modifying Gang: " + error);
		}
		else if (json.HasField("tribe"))
		{

			if (SocialHubMenu.Instance)
			{
				SocialHubMenu.Instance.ShowProfile();
			}

			PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Unknown, GameManager.Instance.TribeId);
		}
	}
	
	/// <summary>
	/// Cycles 1 to 0 and 0 to 1; any loaded value wraps as well, e.g. 1 becomes 2 and then 0, and
	/// -1 becomes 0.
	/// </summary>
	void GangTypeClick(GameObject go)
	{
		++GangType;
		if (GangType > 1)
		{
			GangType = 0;
		}
		UpdateGangType ();
	}
	void GangTypeOpenClick(GameObject go)
	{
		GangType = 0;
		UpdateGangType ();
	}
	void GangTypeInviteClick(GameObject go)
	{
		GangType = 1;
		UpdateGangType ();
	}
	void UpdateGangType()
	{
		// The sprites are swapped only when gangTypeText is assigned. The selected type gets the
		// blue button sprite, as in GroupButton, and the other the crown sprite.
		if (gangTypeText != null)
		{
			switch(GangType)
			{
				// Any value other than 1 is shown like type 0; typeOpenSprite and typeInviteSprite
				// must be assigned whenever gangTypeText is.
				case 1:
					typeOpenSprite.spriteName = "Crown_Blue_9Slice";
					typeInviteSprite.spriteName = "Button_CTA_Blue_9Slice";
					break;
				default:
					typeOpenSprite.spriteName = "Button_CTA_Blue_9Slice";
					typeInviteSprite.spriteName = "Crown_Blue_9Slice";
					break;
			}
		}
	}
	/// <summary>
	/// The number is stored as given, with no range check, and shown through the "Emblem_symbol_"
	/// sprite name.
	/// </summary>
	internal void SymbolSelected(int emblem)
	{
		_newTribeSymbol = emblem;
			
		RefreshLogo();
	}
	
	internal void PrimaryColorSelected(EmblemColor color)
	{
		_newTribePrimaryColor = color;
			
		RefreshLogo();
	}
	
	internal void SecondaryColorSelected(EmblemColor color)
	{
		_newTribeSecondaryColor = color;
			
		RefreshLogo();
	}
	
	/// <summary>
	/// The primary color tints the three background pieces and the icon, the secondary color tints
	/// the symbol and edge, e.g. symbol 3 uses sprite "Emblem_symbol_3"; unassigned sprites are
	/// skipped.
	/// </summary>
	void RefreshLogo()
	{
		Color primaryColor = BaseTribePanel.EnumToColor(_newTribePrimaryColor);
		Color secondaryColor = BaseTribePanel.EnumToColor(_newTribeSecondaryColor);
		
		if( createTribeSymbol )
		{
			createTribeSymbol.spriteName = "Emblem_symbol_" + _newTribeSymbol;
			createTribeSymbol.color = secondaryColor;
		}
		if( createTribeBGCenter )
		{
			createTribeBGCenter.color = primaryColor;
		}
		if( createTribeBGLeft )
		{
			createTribeBGLeft.color = primaryColor;
		}
		if( createTribeBGRight )
		{
			createTribeBGRight.color = primaryColor;
		}
		if( createTribeIcon )
		{
			createTribeIcon.color = primaryColor;
		}
		if( createTribeEdge )
		{
			createTribeEdge.color = secondaryColor;
		}
	}

	/// <summary>
	/// A null object resets the requirement to 0; otherwise the label steps 0, 600, 1000, 1200,
	/// 1500, 2000 and back to 0, and any other text is left unchanged.
	/// </summary>
	void ChangeGlory(GameObject go)
	{
		if (go == null)
		{
			notorietyRequiredLabel.text = 0.ToString ();
			return;
		}

		switch (notorietyRequiredLabel.text)
		{
		case "0":
			notorietyRequiredLabel.text = 600.ToString();
			break;
		case "600":
			notorietyRequiredLabel.text = 1000.ToString();
			break;
		case "1000":
			notorietyRequiredLabel.text = 1200.ToString ();
			break;
		case "1200":
			notorietyRequiredLabel.text = 1500.ToString ();
			break;
		case "1500":
			notorietyRequiredLabel.text = 2000.ToString ();
			break;
		case "2000":
			notorietyRequiredLabel.text = 0.ToString ();
			break;
		}
	}
}
