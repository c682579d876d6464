/*
 * Drives a social screen. Start wires click handlers onto each assigned button, fills the user and
 * support ID labels from GameManager and sets the sign-in label; OnDestroy removes the same
 * handlers and clears the social manager's authentication callback. Link buttons do not act at
 * once: they schedule a method by name half a second later through Invoke, and that method opens
 * the page and replays the button's release animation. The sign-in button toggles between signing
 * out and starting authentication, and OnSocialUpdate refreshes its label from the current state.
 */
using UnityEngine;
using DeltaDNA;

public class SocialMediaScreen : MonoBehaviour 
{		
	/// <summary>
	/// Every button is optional. A null reference means its handler is never registered in Start
	/// and is skipped in OnDestroy.
	/// </summary>
	public GameObject FacebookButton;
	public GameObject TwitterButton;
	public GameObject YoutubeButton;
    public GameObject InstagramButton;
    public GameObject PinterestButton;
    public GameObject GoogleButton;
	public GameObject AchievementListButton;

    [Header("Social")]
    public GameObject SocialParent;
    public GameObject SocialButton;
    public UILabel SocialDescription;

    [Header("User")]
    public UILabel UserId;
    public UILabel SupportId;
	
	// Use this for initialization
	void Start() 
	{
		if(FacebookButton != null)
		{
			UIEventListener.Get(FacebookButton).onClick += OnFacebookClicked;
		}

		if(TwitterButton != null)
		{
			UIEventListener.Get(TwitterButton).onClick += OnTwitterClicked;
		}

		if(YoutubeButton != null)
		{
			UIEventListener.Get(YoutubeButton).onClick += OnYoutubeClicked;
		}

        if(InstagramButton != null)
        {
            UIEventListener.Get(InstagramButton).onClick += OnInstagramClicked;
        }
		
        if(PinterestButton != null)
        {
            UIEventListener.Get(PinterestButton).onClick += OnPinterestClicked;
        }
		
        if(GoogleButton != null)
        {
            UIEventListener.Get(GoogleButton).onClick += OnGoogleClicked;
        }

        if (AchievementListButton != null)
        {
            UIEventListener.Get(AchievementListButton).onClick += OnAchievementListButtonClicked;
        }

        // The label refresh only runs when SocialButton is assigned. OnSocialUpdate writes to
        // SocialDescription without a null check, so that label must be set whenever this button
        // is.
        if (SocialButton != null)
        {
            UIEventListener.Get(SocialButton).onClick += OnSocialButtonClicked;
            OnSocialUpdate();
        }

        // Both ID labels are left untouched when GameManager has no instance.
        if (GameManager.Instance != null)
        {
            if (UserId != null)
            {
                UserId.text = "ID: " + GameManager.Instance.PlayerId;
            }

            if (SupportId != null)
            {
                SupportId.text = Language.Get("ERROR_ABOUTID", "Errors") + ": " + GameManager.Instance.SupportId;
            }
        }
	}

    /// <summary>
    /// Chooses the label text from the current authentication state: the sign-out text while signed
    /// in, otherwise the sign-in text.
    /// </summary>
    private void OnSocialUpdate()
    {
        bool authenticated = SocialManager.Instance.IsAuthenticated();

        if (authenticated)
        {
            SocialDescription.text = Language.Get("GOOGLE_PLAY_SERVICE_LOGOUT");
        }
        else
        {   
            SocialDescription.text = Language.Get("GOOGLE_PLAY_SERVICE_LOGIN");
        }
    }

	void OnDestroy()
	{	
		if(FacebookButton != null)
			UIEventListener.Get(FacebookButton).onClick -= OnFacebookClicked;
		
		if(TwitterButton != null)
			UIEventListener.Get(TwitterButton).onClick -= OnTwitterClicked;
		
		if(YoutubeButton != null)
			UIEventListener.Get(YoutubeButton).onClick -= OnYoutubeClicked;
		
        if(InstagramButton != null)
            UIEventListener.Get(InstagramButton).onClick -= OnInstagramClicked;
		
        if(PinterestButton != null)
            UIEventListener.Get(PinterestButton).onClick -= OnPinterestClicked;
		
        if(GoogleButton != null)
            UIEventListener.Get(GoogleButton).onClick -= OnGoogleClicked;

        if (AchievementListButton != null)
            UIEventListener.Get(AchievementListButton).onClick -= OnAchievementListButtonClicked;

        if (SocialButton != null)
            UIEventListener.Get(SocialButton).onClick -= OnSocialButtonClicked;

        // Clearing the callback stops SocialManager from calling OnSocialUpdate on this screen
        // after it is destroyed.
        SocialManager.Instance.AuthenticateCallback = null;
    }

	/// <summary>
	/// Invoke looks up the method by its string name, so renaming FacebookClicked or any of its
	/// siblings stops the link working without a compile error. The 0.5 s delay comes before the
	/// page opens.
	/// </summary>
	void OnFacebookClicked(GameObject go)
	{
		Invoke("FacebookClicked", 0.5f);
	}
	
	void OnTwitterClicked(GameObject go)
	{
		Invoke("TwitterClicked", 0.5f);
	}

	void OnYoutubeClicked(GameObject go)
	{
		Invoke("YoutubeClicked", 0.5f);
	}

    void OnInstagramClicked(GameObject go)
    {
        Invoke("InstagramClicked", 0.5f);
    }

    void OnPinterestClicked(GameObject go)
    {
        Invoke("PinterestClicked", 0.5f);
    }

    void OnGoogleClicked(GameObject go)
    {
        Invoke("GoogleClicked", 0.5f);
    }

    void OnSocialButtonClicked(GameObject go)
    {
        // When signed in, this signs out and refreshes the label at once. When signed out, it
        // registers OnSocialUpdate as the callback and starts authentication, so the label changes
        // only when SocialManager calls back.
        bool authenticated = SocialManager.Instance.IsAuthenticated();

        if (authenticated)
        {
            SocialManager.Instance.SignOut();
            OnSocialUpdate();
        }
        else
        {
            SocialManager.Instance.AuthenticateCallback = OnSocialUpdate;
            SocialManager.Instance.Authenticate(true);
        }
    }

    /// <summary>
    /// Opens the achievement list through SocialManager with no authentication check on this side.
    /// </summary>
    void OnAchievementListButtonClicked(GameObject go)
    {
        SocialManager.Instance.ShowAchievements();
    }
	
	// User clicked on the Facebook button
	void FacebookClicked()
	{	
		Application.OpenURL("https://www.facebook.com/ExampleGame");
		ResetButtonAnim(FacebookButton);
	}
	
	// User clicked on the Twitter button
	void TwitterClicked()
	{	
		Application.OpenURL("https://twitter.com/ExampleGame");
		ResetButtonAnim(TwitterButton);
	}

	// User clicked on the Youtube button
	void YoutubeClicked()
	{	
		Application.OpenURL("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID");
		ResetButtonAnim(YoutubeButton);
	}

    // User clicked on the Instagram button
    void InstagramClicked()
    {
        Application.OpenURL("https://instagram.com/examplegame/");
        ResetButtonAnim(InstagramButton);
    }

    // User clicked on the Pinterest button
    void PinterestClicked()
    {
        Application.OpenURL("https://www.pinterest.com/examplestudio/");
        ResetButtonAnim(PinterestButton);
    }

    // User clicked on the Google+ button
    void GoogleClicked()
    {
        Application.OpenURL("https://plus.google.com/EXAMPLE_PAGE_ID/posts");
        ResetButtonAnim(GoogleButton);
    }

	/// <summary>
	/// Plays the release state named by the button's AwesomeGUIAnimations on its Animator. If
	/// either component is missing, the button keeps its current animation state.
	/// </summary>
	void ResetButtonAnim(GameObject go)
	{
		Animator anim = go.GetComponent<Animator>();
		
		AwesomeGUIAnimations gui_anim = go.GetComponent<AwesomeGUIAnimations>();
		
		if(anim && gui_anim)
		{
			anim.Play(gui_anim.ButtonReleaseAnim);
		}
	}
}
