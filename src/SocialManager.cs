/*
 * Signs the local player in to Google Play Games through Unity's Social API, then loads their
 * friends list and exposes profile data to the rest of the game. A single instance persists across
 * scenes; Awake subscribes its own handlers to the static onAuthenticated and onFriendsLoaded
 * events, and OnDestroy removes them. Start waits half a second and then calls Authenticate. A
 * successful sign-in raises onAuthenticated, whose handler stores the auto-login flag and calls
 * LoadFriends, whose success raises onFriendsLoaded. A PlayerPrefs flag decides whether that
 * automatic attempt runs at all.
 */
using UnityEngine;
using System.Collections;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

public class SocialManager : MonoBehaviour {

	/// <summary>
	/// PlayerPrefs key holding 1 after a successful sign-in and 0 once an attempt has started or
	/// failed; a stored 0 stops the automatic sign-in in Authenticate unless it is forced.
	/// </summary>
	public const string AUTO_LOGIN = "AutoLogin";

	/// <summary>
	/// Raised after a successful sign-in; the live instance adds OnAuthenticated in Awake, and
	/// other code can add its own handlers.
	/// </summary>
	public static System.Action onAuthenticated;
	public static System.Action onFriendsLoaded;
	/// <summary>
	/// Set by OnFriendsLoaded and reset at the start of every Authenticate call, including the
	/// already-signed-in path.
	/// </summary>
	private bool m_bFriendsLoaded = false;

	private static SocialManager s_Instance;

	public System.Action AuthenticateCallback;
	/// <summary>
	/// Set when a friends request starts and cleared only in OnFriendsLoaded, so it stays true if
	/// the request fails.
	/// </summary>
	internal bool m_bLoadingFriends;

	public bool IsAuthenticated() { return Social.localUser.authenticated; }
	public bool IsFriendsLoaded() { return m_bFriendsLoaded; }
	public string GetUserName() { return Social.localUser.userName; }
	public string GetUserId() { return Social.localUser.id; }
	public int GetUserHash() { return Social.localUser.GetHashCode(); }
	public Texture2D GetUserImage() { return Social.localUser.image; }
	public bool IsUnderage() { return Social.localUser.underage; }
	public IUserProfile[] GetFriends() { return Social.localUser.friends; }

	public static SocialManager Instance { get { return s_Instance; } }
	/// <summary>
	/// The first instance wins: a later duplicate destroys its own GameObject and returns false so
	/// its Awake skips setup, while the survivor is kept across scene loads.
	/// </summary>
	private bool CreateSingleton()
	{
		if (s_Instance != null)
		{
			Destroy(this.gameObject);
			return false;
		}

		DontDestroyOnLoad(this.gameObject);
		s_Instance = this;
		return true;
	}

	private void Awake()
	{
		if (!CreateSingleton())
			return;

		Debug.Log(this.name + ": Active social platform is: " + Social.Active.ToString());

		onAuthenticated += OnAuthenticated;
		onFriendsLoaded += OnFriendsLoaded;
	}

	private void Start()
	{
		StartCoroutine(DelayedAuth(0.5f));
		StartCoroutine(DebugPrint());
	}

	private void OnDestroy()
	{
		// Only the registered instance clears the static reference and unsubscribes, so destroying
		// a duplicate leaves the live singleton's handlers in place.
		if (s_Instance == this)
		{
			s_Instance = null;

			onAuthenticated -= OnAuthenticated;
			onFriendsLoaded -= OnFriendsLoaded;
		}
	}

	private IEnumerator DelayedAuth(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);

		Authenticate();
	}

	public bool IsLoggedToGameCenter()
	{
		if (!Social.localUser.authenticated)
			return false;

		// Detects Game Center by searching the active platform's type name, and only for a
		// signed-in user.
		return Social.Active.ToString().Contains("GameCenter");
	}

	public void Authenticate(bool force = false)
	{
		m_bFriendsLoaded = false;

		if (Social.localUser.authenticated)
		{
			Debug.Log(this.name + ".Authenticate() Already authenticated");

			LoadFriends();

			return;
		}

		

		// Example: a stored 0 from an earlier attempt that failed or never finished makes the
		// delayed call from Start return here; passing force=true skips this check, and a missing
		// key lets the attempt go ahead.
		if (!force && PlayerPrefs.HasKey(AUTO_LOGIN) && PlayerPrefs.GetInt(AUTO_LOGIN) == 0)
		{
			Debug.Log("not authenticating with social, they have already seen it");
			return;
		}

        // Written before the attempt so that an attempt that never reports back still blocks the
        // next automatic one; OnAuthenticated overwrites it with 1 on success.
        PlayerPrefs.SetInt(AUTO_LOGIN, 0);
        Debug.Log(this.name + ".Authenticate()");

        GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder builder = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder();

        PlayGamesClientConfiguration config = builder.Build();

        // The Play Games platform is initialized and activated before
        // Social.localUser.Authenticate so that the call goes through it.
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);

        PlayGamesPlatform.DebugLogEnabled = true;

        // Activate the Google Play Games platform
        GooglePlayGames.PlayGamesPlatform.Activate();

        Social.localUser.Authenticate((bool success) =>
            {
                Debug.Log(this.name + ".Authenticate() " + success);

                if (success)
                {
                    // onAuthenticated runs before AuthenticateCallback, so the flag is already 1
                    // and friends loading has started when the instance callback runs.
                    if (onAuthenticated != null)
                        onAuthenticated();

                    if (AuthenticateCallback != null)
                        AuthenticateCallback();
                }
                else
                {
                    PlayerPrefs.SetInt(AUTO_LOGIN, 0);
                    PlayerPrefs.Save();
                }
            });

	}

	private void OnAuthenticated()
	{
		PlayerPrefs.SetInt(AUTO_LOGIN, 1);
		PlayerPrefs.Save();

		string logged = "Username: " + Social.localUser.userName
							+ "\nUser ID: " + Social.localUser.id
							+ "\nUser Hash: " + Social.localUser.GetHashCode()
							+ "\nIsUnderage: " + Social.localUser.underage;
		Debug.Log(logged);

		LoadFriends();
	}

	public void SignOut()
	{
		if (!Social.localUser.authenticated)
			return;
		GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
	}

	private void LoadFriends()
	{
		Debug.Log(this.name + ".LoadFriends()");

		m_bLoadingFriends = true;

		// On failure no event is raised and nothing retries, so m_bFriendsLoaded stays false.
		Social.localUser.LoadFriends((bool success) =>
			{
				Debug.Log(this.name + ".LoadFriends() " + success);

				if (success)
				{
					if (onFriendsLoaded != null)
						onFriendsLoaded();
				}
			});
	}

	private void OnFriendsLoaded()
	{
		m_bFriendsLoaded = true;
		m_bLoadingFriends = false;

		foreach (IUserProfile profile in Social.localUser.friends)
			Debug.Log("- Friend: " + profile.ToString());
	}

	private IEnumerator DebugPrint()
	{
		// The label object is looked up once; if it is missing the coroutine ends, otherwise the
		// label is rewritten every half second for as long as this object lives.
		GameObject go = GameObject.Find("Debug_Social");
		if (go == null)
			yield break;

		while (true)
		{
			UILabel label = go.GetComponent<UILabel>();

			if (label != null)
			{
				string friends = string.Empty;
				foreach (IUserProfile friend in Social.localUser.friends)
					friends += "- " + friend.ToString() + "\n";

				label.text = string.Format("Social Platform: {0}\nUser: {1} (ID: {2}, Hash: {3})\nFriends:\n{4}",
					Social.Active.ToString().Replace("UnityEngine.SocialPlatforms.", string.Empty),
					Social.localUser.userName, Social.localUser.id, Social.localUser.GetHashCode(),
					friends
					);
			}

			yield return Yielders.Get(0.5f);
		}
	}
	public void ShowAchievements ()
	{
		// The achievements screen opens only for a signed-in user.
		if (!Social.localUser.authenticated)
			return;
		Social.Active.ShowAchievementsUI();
	}
}
