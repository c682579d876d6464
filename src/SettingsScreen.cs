/*
 * Drives the settings menu: Awake and Start attach NGUI click handlers to whichever button objects
 * were assigned. Start also finds the graphics, language, credits and linking sub-panels under the
 * current in-game window. OnEnable refreshes button captions from Language each time the menu is
 * shown. A click toggles stored state (music volume in PlayerPrefs, HUD visibility), opens a
 * sub-panel, or delays an outside action such as a mailto or web link through Invoke. Facebook
 * login swaps defaultLayer for facebookLayer and subscribes once to FacebookManager events; the
 * success and failure handlers unsubscribe, refresh the button and clear the static
 * loggingInToFacebook flag.
 */
using Prime31;
using UnityEngine;

public class SettingsScreen : MonoBehaviour 
{
	/// <summary>
	/// Assigned in every Awake and set to null in every OnDestroy, so it names the last screen that
	/// awoke, or null once any screen has been destroyed after it.
	/// </summary>
	public static SettingsScreen instance;
	private Transform mTrans;
	/// <summary>
	/// Caches the component's transform on first access and returns the cached reference
	/// afterwards.
	/// </summary>
	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null) mTrans = transform;
			return mTrans;
		}
	}
	public GameObject graphicsButton;
	public GameObject musicButton;
	public GameObject hudButton;
	public GameObject faceBookButton;
	public GameObject helpButton;
	public GameObject restorePurchasesButton;
	public GameObject skipTutorialsButton;
	/// <summary>
	/// ShowFacebookLogin switches defaultLayer and facebookLayer against each other, so when both
	/// are assigned exactly one of them is active after any call.
	/// </summary>
	public GameObject defaultLayer;
	public GameObject facebookLayer;
	public GameObject facebookLoginButton;
	public GameObject facebookDeclineButton;
	public GameObject languageMenuButton;
	public GameObject creditsMenuButton;
	public GameObject rateUsMenuButton;
	public GameObject linkingMenuButton;
	public GameObject forumLinkButton;
	public GameObject playVideo;
	public GameObject InviteByMailButton;
    public UILabel errorText;
    public GameObject facebookSkullReward;
    public GameObject EULAButton;
    public GameObject TOSButton;
    public GameObject PPButton;
    
    /// <summary>
    /// Start fills these from the current in-game window's hierarchy when the matching menu button
    /// is assigned; a failed lookup leaves the field as it was set in the inspector.
    /// </summary>
    public GraphicsSettingsPanel graphicsPanel;
    public LanguagePanel languagePanel;
    public CreditsPanel creditsPanel;
    public LinkingPanel linkingPanel;
    /// <summary>
    /// True while this screen is subscribed to FacebookManager's session-opened and login-failed
    /// events. It stops repeated login clicks from subscribing twice, and whichever handler fires
    /// first clears it.
    /// </summary>
    private bool facebookCallbacksAdded = false;
	/// <summary>
	/// Static so other code can see that a login started here is still pending; a login click sets
	/// it, and either Facebook callback or the next Awake clears it.
	/// </summary>
	internal static bool loggingInToFacebook = false;

	void Awake()
	{
		instance = this;
		// Every handler attached here skips a null field, so any of these buttons may be left
		// unassigned.
		if (musicButton != null)
			UIEventListener.Get(musicButton).onClick += OnMusicClicked;
		if (hudButton != null)
			UIEventListener.Get(hudButton).onClick += OnHudClicked;
		if (faceBookButton != null)
			UIEventListener.Get(faceBookButton).onClick += OnFacebookClicked;

		if (facebookLoginButton != null)
			UIEventListener.Get(facebookLoginButton).onClick += OnFacebookLoginClicked;

		if (facebookDeclineButton != null)
			UIEventListener.Get(facebookDeclineButton).onClick += OnFacebookDeclined;

		if (helpButton != null)
			UIEventListener.Get(helpButton).onClick += OnHelpClicked;

		if (restorePurchasesButton != null)
			UIEventListener.Get(restorePurchasesButton).onClick += OnRestoreClicked;

		if (skipTutorialsButton != null)
			UIEventListener.Get(skipTutorialsButton).onClick += OnSkipTutorialsClicked;

		if (forumLinkButton != null)
			UIEventListener.Get(forumLinkButton).onClick += OnForumLinkButtonClicked;

		if (InviteByMailButton != null)
			UIEventListener.Get(InviteByMailButton).onClick += OnInviteByMailClicked;
            
        // The screen starts with the ordinary settings layer showing and the Facebook prompt
        // hidden.
        if (facebookLayer != null)
            NGUITools.SetActive(facebookLayer, false);

        if (defaultLayer != null)
            NGUITools.SetActive(defaultLayer, true);

        if (EULAButton != null)
            UIEventListener.Get(EULAButton).onClick += OnEULAClicked;

        if (TOSButton != null)
            UIEventListener.Get(TOSButton).onClick += OnTOSClicked;

        if (PPButton != null)
            UIEventListener.Get(PPButton).onClick += OnPPClicked;         

		// Clears a pending-login flag that a previous screen instance may have left in the static
		// field.
		loggingInToFacebook = false;
	}

	/// <summary>
	/// Each of the four sub-panel lookups runs only when its menu button is assigned, and each
	/// searches a fixed path under Settings_Group/Window/Panel of the current in-game window.
	/// Rate-us only gets a handler, because it opens a GUIManager panel rather than a child panel.
	/// </summary>
	void Start()
	{
		if (graphicsButton != null)
        {            
        	UIEventListener.Get(graphicsButton).onClick += OnGraphicsClicked;
			
			var testPanel = GUIManager.Instance.GetCurrentInGameWindow().transform;
            if(testPanel)
            {
				var panel = testPanel.FindChild("Settings_Group/Window/Panel/Graphics");
				if(panel)
				{
				    graphicsPanel = panel.GetComponent<GraphicsSettingsPanel>();
				}
				else
				{
				    Debug.LogWarning("Couldn't find Languages");
				}
			}
			else
			{
				Debug.LogWarning("Couldn't find GetCurrentInGameWindow");
			}
        }

        if (languageMenuButton != null)
        {
            UIEventListener.Get(languageMenuButton).onClick += OnLanguageMenuClicked;
			
			var testPanel = GUIManager.Instance.GetCurrentInGameWindow().transform;
            if(testPanel)
            {
				var panel = testPanel.FindChild("Settings_Group/Window/Panel/Languages");
				if(panel)
				{
				    languagePanel = panel.GetComponent<LanguagePanel>();
				}
				else
				{
				    Debug.LogWarning("Couldn't find Languages");
				}
			}
			else
			{
				Debug.LogWarning("Couldn't find GetCurrentInGameWindow");
			}
        }

        if (creditsMenuButton != null)
        {
            UIEventListener.Get(creditsMenuButton).onClick += OnCreditsMenuClicked;
			
			var testPanel = GUIManager.Instance.GetCurrentInGameWindow().transform;
			
            if(testPanel)
            {
				var panel = testPanel.FindChild("Settings_Group/Window/Panel/Credits");
				if(panel)
				{
				    creditsPanel = panel.GetComponent<CreditsPanel>();
				}
				else
				{
				    Debug.LogWarning("Couldn't find Credits");
				}
			}
			else
			{
				Debug.LogWarning("Couldn't find GetCurrentInGameWindow");
			}
        }
        
        if (rateUsMenuButton != null)
        {
            UIEventListener.Get(rateUsMenuButton).onClick += OnRateUsMenuClicked;
        }

        if (linkingMenuButton != null)
        {
            UIEventListener.Get(linkingMenuButton).onClick += OnLinkingMenuClicked;

			var testPanel = GUIManager.Instance.GetCurrentInGameWindow().transform;
			
			if(testPanel)
            {
				var panel = testPanel.FindChild("Settings_Group/Window/Panel/Linking");
				if(panel)
				{
				    linkingPanel = panel.GetComponent<LinkingPanel>();
				}
				else
				{
				    Debug.LogWarning("Couldn't find Linking");
				}
			}
			else
			{
				Debug.LogWarning("Couldn't find GetCurrentInGameWindow");
			}
        }
	}
	
	/// <summary>
	/// Hides the HUD toggle button whatever its state; OnEnable calls it, so the button is hidden
	/// each time the menu is shown.
	/// </summary>
	void UpdateHudButton()
	{
		NGUITools.SetActive(hudButton, false);
	}
	
    /// <summary>
    /// Flips the HUD panel's active state, so repeated clicks alternate between hidden and shown;
    /// it does nothing when there is no HUDPanel instance.
    /// </summary>
    void OnHudClicked(GameObject go)
	{		
		if(HUDPanel.instance)
	 	{
			var state = NGUITools.GetActive(HUDPanel.instance.gameObject);
			NGUITools.SetActive(HUDPanel.instance.gameObject, !state);
			
		}
	}
	
    /// <summary>
    /// Runs each time the menu becomes active, so captions follow the current Language and the
    /// music and Facebook buttons reflect the current PlayerPrefs and session state.
    /// </summary>
    void OnEnable()
    {
        // A missing music_volume key counts as on (default 1.0); any positive stored value shows
        // the ON caption and 0 shows OFF.
        float musicOn = PlayerPrefs.GetFloat("music_volume", 1.0f);
        UpdateMusicButton(musicOn > 0.0f);
        UpdateFacebookButton();
        UpdateHudButton();

        UILabel text = hudButton.GetComponentInChildren<UILabel>();
        if (text != null)
        {
            text.text = Language.Get("HUD_ON_OFF", "Text");
        }
        if (graphicsButton != null)
        {
            text = graphicsButton.GetComponentInChildren<UILabel>();
            if (text != null)
            {
                text.text = Language.Get("BUTTON_GRAPHICS","Text");
            }
        }
        if (languageMenuButton != null)
        {
            text = languageMenuButton.GetComponentInChildren<UILabel>();
            if (text != null)
            {
                text.text = Language.Get("BUTTON_LANGUAGE","Text");
            }
        }
        if (creditsMenuButton != null)
        {
            text = creditsMenuButton.GetComponentInChildren<UILabel>();
            if (text != null)
            {
                text.text = Language.Get("BUTTON_CREDITS","Text");
            }
        }
        if (rateUsMenuButton != null)
        {
            text = rateUsMenuButton.GetComponentInChildren<UILabel>();
            if (text != null)
            {
                text.text = Language.Get("BUTTON_RATE_US","Text");
            }
        }
        if (linkingMenuButton != null)
        {
	        text = linkingMenuButton.GetComponentInChildren<UILabel>();
	        if (text != null)
	        {
	            text.text = Language.Get("BUTTON_LINKING","Text");
	        }
        }
        if (playVideo)
        {
        	text = playVideo.GetComponentInChildren<UILabel>();
	        if (text != null)
	        {
	            text.text = Language.Get("BUTTON_WATCH_INTRO","Text");
	        }
        }
        if (helpButton != null)
        {
            text = helpButton.GetComponentInChildren<UILabel>();
            if (text != null)
            {
                text.text = Language.Get("UI_HELP_AND_SUPPORT","Text");
            }
        }
        if (forumLinkButton != null)
        {
	        text = forumLinkButton.GetComponentInChildren<UILabel>();
	        if (text != null)
	        {
	            text.text = Language.Get("LINK_TO_FORUM","Text");
	        }
        }
    }

    /// <summary>
    /// Clears any Facebook error message so it does not reappear the next time the menu opens.
    /// </summary>
    void OnDisable()
    {
        if (errorText)
        {
            errorText.text = string.Empty;
        }
    }
    
    /// <summary>
    /// Clears the static instance and removes the click handlers from the language, credits,
    /// rate-us, linking and invite buttons.
    /// </summary>
    void OnDestroy()
    {
        instance = null;

        if (languageMenuButton)
            UIEventListener.Get(languageMenuButton).onClick -= OnLanguageMenuClicked;

        if (creditsMenuButton)
            UIEventListener.Get(creditsMenuButton).onClick -= OnCreditsMenuClicked;
            
        if (rateUsMenuButton)
            UIEventListener.Get(rateUsMenuButton).onClick -= OnRateUsMenuClicked;

        if (linkingMenuButton)
            UIEventListener.Get(linkingMenuButton).onClick -= OnLinkingMenuClicked;

        if (InviteByMailButton != null)
            UIEventListener.Get(InviteByMailButton).onClick -= OnInviteByMailClicked;
    }

    /// <summary>
    /// Opens the rate-game prompt as an in-game panel through GUIManager.
    /// </summary>
    void OnRateUsMenuClicked(GameObject go)
    {
        GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.RATE_GAME_PROMPT, true);
    }

	void OnRestoreClicked(GameObject go)
	{
	}

	/// <summary>
	/// Help, forum, invite, EULA, TOS and privacy clicks all act half a second later through
	/// Invoke. Invoke looks the method up by name, so renaming OpenHelp without changing the string
	/// makes the click do nothing.
	/// </summary>
	void OnHelpClicked(GameObject go)
	{
		Invoke("OpenHelp", 0.5f);
	}
	
	/// <summary>
	/// Writes the support email, then plays the help button's release animation.
	/// </summary>
	void OpenHelp()
	{
		SendEmail();
		ResetButtonAnim(helpButton);
	}

    /// <summary>
    /// With a valid session this logs out, asks the server to drop this player's Facebook friends
    /// and refreshes the button. Otherwise it shows the login prompt layer rather than logging in
    /// directly.
    /// </summary>
    void OnFacebookClicked(GameObject go)
    {
        if (FacebookCombo.isSessionValid())
        {
            FacebookCombo.logout();
            // OnFacebookFriendsRemoved runs later, when the request completes;
            // UpdateFacebookButton below runs right away and reads the session state after logout.
            NetworkManager.Instance.Request(new UrlRequest("/friends/remove/facebook/" + GameManager.Instance.PlayerId, null, OnFacebookFriendsRemoved));
           	UpdateFacebookButton();
        }
        else
        {
            ShowFacebookLogin(true);
        }
    }
    
    /// <summary>
    /// Ignores the response body and only tells GameManager to refresh friend invites with an empty
    /// string.
    /// </summary>
    void OnFacebookFriendsRemoved(string data)
    {
        if (GameManager.Instance)
        {
            GameManager.Instance.FriendInviteUpdate(string.Empty);
        }
    }
    
  	/// <summary>
  	/// True shows facebookLayer and hides defaultLayer; false does the reverse. The error label is
  	/// cleared only when facebookLayer exists.
  	/// </summary>
  	public void ShowFacebookLogin(bool visible)
	{       
        if (facebookLayer != null)
        {
            NGUITools.SetActive(facebookLayer, visible);
            if (errorText)
            {
                errorText.text = string.Empty;
            }
        }

        if (defaultLayer != null)
            NGUITools.SetActive(defaultLayer, !visible);
	}

    void OnFacebookDeclined(GameObject go)
    {
        ShowFacebookLogin(false);
    }

    /// <summary>
    /// Subscribes to both FacebookManager events at most once per pending login, then sets the
    /// static flag and starts the login. The result arrives through sessionOpenedEvent or
    /// loginFailedEvent.
    /// </summary>
    void OnFacebookLoginClicked(GameObject go)
	{
		if (!facebookCallbacksAdded)
        {
			FacebookManager.sessionOpenedEvent += sessionOpenedEvent;
			FacebookManager.loginFailedEvent += loginFailedEvent;
			facebookCallbacksAdded = true;
		}

		// trigger login
		loggingInToFacebook = true;
		FacebookCombo.login();
	}
	
	/// <summary>
	/// Each sub-panel button opens the panel that Start found, or logs a warning when that lookup
	/// failed or never ran.
	/// </summary>
	void OnGraphicsClicked(GameObject go)
	{
        if (graphicsPanel) {
            graphicsPanel.OpenPanel();
            Debug.Log("Opening Graphics menu");
        }
        else
        {
            Debug.LogWarning("Could not find graphics panel");
        }
        
	}

    void OnLanguageMenuClicked(GameObject go)
    {
        if (languagePanel) {
            languagePanel.OpenPanel();
            Debug.Log("Opening Language menu");
        }
        else
        {
            Debug.LogWarning("Could not find language panel");
        }
    }

    void OnCreditsMenuClicked(GameObject go)
    {
        if (creditsPanel) {
            creditsPanel.OpenPanel();
            Debug.Log("Opening Credits menu");
        }
        else
        {
            Debug.LogWarning("Could not find credits panel");
        }
    }

    void OnLinkingMenuClicked(GameObject go)
    {
        if (linkingPanel) {
            linkingPanel.OpenPanel();
            Debug.Log("Opening Linking menu");
        }
        else
        {
            Debug.LogWarning("Could not find Linking panel");
        }
    }

	/// <summary>
	/// On success this unsubscribes, informs GameManager, hides the login layer, logs the event and
	/// refreshes the button.
	/// </summary>
	void sessionOpenedEvent()
	{
		// remove our callbacks
		if (facebookCallbacksAdded)
        {
			FacebookManager.sessionOpenedEvent -= sessionOpenedEvent;
			FacebookManager.loginFailedEvent -= loginFailedEvent;
			facebookCallbacksAdded = false;
		}

        // Grants 30 skulls only while GameManager's FacebookId is empty. The check runs before
        // OnFacebookLoginSucceeded, so it sees the FacebookId as it was before that call.
        if (GameManager.Instance.FacebookId == string.Empty)
        {
            GameManager.Instance.Skulls += 30;
        }
        
        GameManager.Instance.OnFacebookLoginSucceeded();
        
		ShowFacebookLogin(false);

		PirateEventCreator.FacebookLogin(true);
		
		UpdateFacebookButton();
		loggingInToFacebook = false;
	}

	/// <summary>
	/// Cleanup comes first, so the subscriptions and the static flag are reset even when a null
	/// error makes the method return early.
	/// </summary>
	void loginFailedEvent(P31Error error)
	{
		if (facebookCallbacksAdded)
        {
			FacebookManager.sessionOpenedEvent -= sessionOpenedEvent;
			FacebookManager.loginFailedEvent -= loginFailedEvent;
			facebookCallbacksAdded = false;
		}

		PirateEventCreator.FacebookLogin(false);
		
		UpdateFacebookButton();
		loggingInToFacebook = false;

		if(error == null || error.userInfo == null)
		{
			Debug.LogWarning("Facebook login cancelled (dialog failed without error)");
			return;
		}
		
		string text = string.Empty;
		// A null error.message skips both checks here and reaches the fallback below, which handles
		// a null message.
		if(error.message != null && error.message.Contains("SystemLoginDisallowedWithoutError"))
		{
			text = Language.Get("FACEBOOK_ERROR", "Errors");
		}
		else if (error.message != null && error.message.Contains("LoginCancelled"))
		{
			text = Language.Get("FACEBOOK_ERROR_CANCEL", "Errors");
		}
		else
		{
			// Example: code 5 with message "boom" replaces {X} with "code(5)" followed directly by
			// the sanitized "boom", with no separator between them.
			text = Language.Get("ERROR_FAIL","Errors").Replace("{X}","code("+error.code+")"+NetworkManager.SanitizeString(error.message ?? error.userInfo.ToString()));
		}
		
		if (GUIManager.Instance)
		{
			// The dialog is shown only when a GUIManager exists; the warning log below runs in
			// both cases.
			GUIManager.Instance.ShowOkDialog(
				Language.Get("TIP_FACEBOOK_LOGIN_TITLE", "Tutorial"),
				text,
				Language.Get("NOTIFICATION_ACTION_BUTTON", "Notifications"),
                null, null, 20);
        }

		Debug.LogWarning("Facebook Login error: " + error);
	}

    /// <summary>
    /// Toggles music between 0 and MusicManager.MAX_MUSIC_VOLUME and saves at once. A stored 0.4
    /// becomes 0, and a stored 0 becomes the maximum. Turning music off stops and mutes it; turning
    /// it on sets the volume, unmutes and starts the action music.
    /// </summary>
    void OnMusicClicked(GameObject go)
    {
        var musicOn = PlayerPrefs.GetFloat("music_volume", MusicManager.MAX_MUSIC_VOLUME);
        if (musicOn > 0f) musicOn = 0.0f;
        else musicOn = MusicManager.MAX_MUSIC_VOLUME;

        PlayerPrefs.SetFloat("music_volume", musicOn);
        PlayerPrefs.Save();

        bool musicState = musicOn > 0f;
        UpdateMusicButton(musicState);

        // Reports the new state, not the previous one.
        PirateEventCreator.Options("Music", musicState == false ? "Disabled" : "Enabled");

        if (musicOn <= 0.0f)
        {
            MusicManager.sharedInstance.StopMusic(true);
            MusicManager.sharedInstance.SetMuted(true);
        }
        else
        {
            MusicManager.sharedInstance.SetVolume(musicOn);
            MusicManager.sharedInstance.SetMuted(false);
            MusicManager.sharedInstance.PlayActionMusic();
        }
    }

    /// <summary>
    /// True shows the ON caption and false the OFF caption; nothing happens when musicButton is
    /// missing.
    /// </summary>
    void UpdateMusicButton(bool b)
    {
        if (!musicButton)
            return;
            
        UILabel text = musicButton.GetComponentInChildren<UILabel>();
        if (text != null)
        {
			text.text = (b == false ?
				Language.Get("UI_MUSIC_OFF","Text") :
				Language.Get("UI_MUSIC_ON","Text"));
        }
    }

    /// <summary>
    /// The caption shows connected or disconnected from the live session. The skull-reward marker
    /// shows only when there is no session and GameManager has no FacebookId, the same FacebookId
    /// check under which sessionOpenedEvent grants skulls.
    /// </summary>
    void UpdateFacebookButton()
    {
        if (!faceBookButton)
            return;
            
		Transform t = faceBookButton.transform;
		if (!t)
			return;

		bool active = false;
        active = FacebookCombo.isSessionValid();
        Transform sprite = t.FindChild("Button_Group/Sprite");
        Transform label = t.FindChild("Button_Group/Label");
        UILabel text = label != null ? label.GetComponent<UILabel>() : null;
        if (text != null)
        {
			text.text = (active == false ? Language.Get("UI_DISCONNECTED", "Text") : Language.Get("UI_CONNECTED", "Text"));
        }

        bool skullReward = !active && GameManager.Instance.FacebookId == string.Empty;
        if (facebookSkullReward)
        {
            NGUITools.SetActive(facebookSkullReward, skullReward);
        }
    }

    void OnForumLinkButtonClicked(GameObject go)
    {
        Invoke("OpenForumUrl", 0.5f);
    }

    /// <summary>
    /// Asks the server for the FORUM_URL game parameter. The browser opens later in OnUrlReceived,
    /// while the button animation resets right away.
    /// </summary>
    void OpenForumUrl()
    {
        NetworkManager.Instance.Request(new GameParameterRequest("FORUM_URL", OnUrlReceived, true));    
        ResetButtonAnim(forumLinkButton);
    }

    /// <summary>
    /// Opens the URL only when the JSON has a key equal to FORUM_URL and a value that is present
    /// and not null; any other response is dropped without feedback.
    /// </summary>
    void OnUrlReceived(string data)
    {
        JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, -2);
        if (json.HasField("key") && json.HasField("value") && !json["value"].IsNull)
        {
            if (json["key"].str == "FORUM_URL")
            {
                Application.OpenURL(json["value"].str);
            }
        }
    }

	/// <summary>
	/// Passes the request to TutorialsManager when one exists, with no confirmation or button
	/// update.
	/// </summary>
	void OnSkipTutorialsClicked(GameObject go)
	{
		if (TutorialsManager.Instance != null)
		{
			TutorialsManager.Instance.SkipTutorials();
		}
	}
	
	/// <summary>
	/// Builds a mailto link to a fixed recipient. The body holds player, device, OS, version and
	/// per-bundle CRC details between two marker lines. IntPtr.Size 8 means a 64-bit process and
	/// selects the 64bit suffix; any other size gets 32bit.
	/// </summary>
	void SendEmail()
	{	
		var appendStrBit = " (32bit)";
		if(System.IntPtr.Size == 8)
		{
			appendStrBit = " (64bit)";
		}
		
		string mailAddress = "support@mail.example";
		string mailSubject = MyEscapeURL("Support request");
		string mailBody = "\n\n--- Reporter Info (do not modify)---\nNick Name:    " + GameManager.Instance.PlayerName + "\nPlayer infos:    " 
			+ GameManager.Instance.SupportId + " / " + GameManager.Instance.MansionLevel + "\nDevice infos:    " + SystemInfo.deviceModel + " / " 
			+ SystemInfo.deviceType + " / " + SystemInfo.systemMemorySize + " MB\nGraphic infos:    " 
			+ SystemInfo.graphicsDeviceID + " / " + SystemInfo.graphicsDeviceName +" / " + SystemInfo.graphicsDeviceVendor + " / " 
			+ SystemInfo.graphicsMemorySize + " MB / " + SystemInfo.maxTextureSize + "\nOS:    " 
			+ SystemInfo.operatingSystem + appendStrBit + "\nVersion infos:    " + NetworkManager.GetClientVersion() 
			+ " / " + Application.bundleIdentifier + "\nCRCs:    ";

        // Adds one tab-indented "name : crc" line for each non-null bundle in BuildScenes' list
        // and skips null entries.
        for (int i = 0, imax = BuildScenes.Instance.allAssetBundles.Count; i < imax; i++)
        {
            BuildScenes.AssetBundleData abd = BuildScenes.Instance.allAssetBundles[i];
            if(abd == null)
                continue;

            mailBody += "\n\t" + abd.bundleName + " : " + abd.crc;
        }
        
		mailBody += "\n--- Reporter Info ---\n\n";
		// The finished body is escaped once, so its newlines become %0A and the mail client shows
		// the original line breaks.
		mailBody = MyEscapeURL(mailBody);
		Application.OpenURL("mailto:" + mailAddress + "?subject=" + mailSubject + "&body=" + mailBody);
	}

	void OnInviteByMailClicked(GameObject go)
    {
        Invoke("OpenMailUrl", 0.5f);
    }

    /// <summary>
    /// Uses the same mailto pattern with an empty recipient. The subject comes from Language, and
    /// the body is the default invite text and the invite URL string separated by blank lines.
    /// </summary>
    void OpenMailUrl()
    {
    	string mailAddress = string.Empty;
		string mailSubject = MyEscapeURL(Language.Get("INVITE_A_FRIEND_SUBJECT", "Text"));
		string mailBody =  MyEscapeURL(Language.Get("INVITE_A_FRIEND_DEFAULT", "Text") + "\n\n" + Language.Get("INVITE_A_FRIEND_URL", "Text")
			+ "\n\n");

		Application.OpenURL("mailto:" + mailAddress + "?subject=" + mailSubject + "&body=" + mailBody);
		
		ResetButtonAnim(InviteByMailButton);
	}

    /// <summary>
    /// Plays the release animation named by AwesomeGUIAnimations when the object has both that
    /// component and an Animator; go must not be null, because GetComponent is called on it
    /// directly.
    /// </summary>
    void ResetButtonAnim(GameObject go)
    {
		Animator ator = go.GetComponent<Animator>();
		AwesomeGUIAnimations anim = go.GetComponent<AwesomeGUIAnimations>();
		if (ator && anim)
        {
			ator.Play(anim.ButtonReleaseAnim);
		}
    }
    
	string MyEscapeURL (string url) { 
	    return WWW.EscapeURL (url).Replace ("+", "%20"); 
	} 
	
	/// <summary>
	/// Each legal-document link opens half a second after the click, through Invoke by method name.
	/// </summary>
	void OnEULAClicked(GameObject go)
	{
		Invoke("EULAClicked", 0.5f);
	}
	
	void OnTOSClicked(GameObject go)
	{
		Invoke("TOSClicked", 0.5f);
	}
	
	void OnPPClicked(GameObject go)
	{
		Invoke("PPClicked", 0.5f);
	}
	
	void EULAClicked ()
	{
		Application.OpenURL("http://www.studio.example/#!eula/a0ycu/");
	}
	
	void TOSClicked ()
	{
		Application.OpenURL("http://www.studio.example/#!tos/ymhcc/");
	}
	
	void PPClicked ()
	{
		Application.OpenURL("http://www.studio.example/#!privacy-policy/uc8jv/");
	}
}
