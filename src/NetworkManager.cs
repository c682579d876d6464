/*
 * NetworkManager is a persistent singleton MonoBehaviour that authenticates the device with the
 * game server and then routes all HTTP traffic through one prioritised queue. Start runs Init,
 * which records the server address and sends an immediate /auth request, then starts a coroutine
 * that loads language data. The auth reply reaches OnAuthenticated, which stores the player and
 * support ids, applies server-sent parameters through ConfigureApp and computes the clock offset
 * used by Now. UpdateNetworkQueue starts on the first GoOnline. It sends queued NetworkRequest
 * objects up to MAX_REQUESTS at a time, stops at blockers, resends failures, turns fatal statuses
 * into restart dialogs and passes response text to callbacks. Every request shares the m_Headers
 * dictionary, so auth and session headers set here reach all later sends.
 */
#region AUTHENTICATION AND CONNECTION MANAGER

using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using DeltaDNA;

/// <summary>
/// This singleton class wraps all network communication between the game and server. 
/// In it are added the necessary identification tokens that will authenticate this client app.
/// </summary>
public class NetworkManager : MonoBehaviour
{
	/// <summary>
	/// Each request queued through NetworkQueue gets this value as its secure flag. The "frcsec"
	/// app parameter can override it in ConfigureApp.
	/// </summary>
	private bool m_ForceSecure = true;
 	/// <summary>
 	/// When true, a SET-COOKIE response header is copied into the COOKIE request header, so later
 	/// requests reuse the same server session. The "stcky" app parameter can override it.
 	/// </summary>
 	private bool m_StickySession = true;
	
	/// <summary>
	/// Holds name and URL pairs. Init adds exactly one entry, so currentServerIndex must stay 0 to
	/// index it.
	/// </summary>
	internal List<KeyValuePair<string, string>> servers; // For future use case of switching servers.

	/// <summary>
	/// Invoked by GoOnline after m_Online is set, so subscribers already see Online as true.
	/// </summary>
	internal static Action onOnline;
	/// <summary>
	/// Invoked by GoOffline after m_Online has been cleared.
	/// </summary>
	internal static Action onOffline;
	/// <summary>
	/// Invoked at the end of OnAuthenticated, after ids, parameters and the clock offset are in
	/// place.
	/// </summary>
	internal static Action onAuthenticated;

	/// <summary>
	/// The constructor stores this dictionary instance in every NetworkRequest, so a header added
	/// or replaced here is included in any request that is sent or resent afterwards.
	/// </summary>
	private Dictionary<string, string> m_Headers = new Dictionary<string, string>();
	/// <summary>
	/// Written only by GoOnline and GoOffline. A false value also makes UpdateNetworkQueue stop
	/// starting new sends after the first request it handles.
	/// </summary>
	private bool m_Online = false;
	/// <summary>
	/// Guards the single start of the UpdateNetworkQueue coroutine in OnOnline. It is never reset,
	/// so the coroutine is not restarted after it exits.
	/// </summary>
	private bool m_BeenOnline = false;
	/// <summary>
	/// Stays empty until an auth reply carries a playerId. An empty value also keeps
	/// OnAuthenticated from touching the offline and online profile keys.
	/// </summary>
	private string m_AuthenticatedPlayer = string.Empty;
	private string m_SupportId = string.Empty;

	private UILabel m_DebugLabel;
	private bool m_bMainMenuDebug = false;
	private Censor censor;

	/// <summary>
	/// Realtime of the last touch or loading screen. Update compares it with a 240 second window to
	/// detect idling.
	/// </summary>
	private float _lastActiveTime = 0f;
	/// <summary>
	/// Keeps the idle restart dialog, so Update creates it only once.
	/// </summary>
	private GameObject _restartDialog = null;

	/// <summary>
	/// False from ResetData until OnResetCompleted runs, so callers can wait for the reset round
	/// trip.
	/// </summary>
	private bool resetCompleted = true;

	// Server url
	internal static ServerBuildType ServerType = ServerBuildType.Production;
	/// <summary>
	/// Default bucket address. ConfigureApp replaces it when a non-empty versioned bucket parameter
	/// arrives, and IsS3 matches request URLs against it by substring.
	/// </summary>
	internal static string BUCKET_URL = "https://s3.amazonaws.com/example-configdata-prod";
	internal static string SERVER_URL = "https://production.game-server.example";

	// Version identifier.
	private static string CLIENT_VERSION = string.Empty;

	// Store url to redirect user to.
	internal static string STORE_URL = string.Empty;
	/// <summary>
	/// Set true at the end of the store URL step of ConfigureApp, even when no store_url parameter
	/// was sent.
	/// </summary>
	internal static bool URL_RECEIVED = false;

	/// <summary>
	/// Frame number of the last reachability check. HasInternetConnection queries the platform at
	/// most once per frame and reuses internet otherwise.
	/// </summary>
	private int _cacheFrame = -1;
	private bool internet = false;

	// The address of the server under consideration.
	internal static string SERVER_ADDRESS = string.Empty;
	/// <summary>
	/// Index into servers used by Init to pick SERVER_ADDRESS.
	/// </summary>
	internal static int currentServerIndex = 0;
	/// <summary>
	/// Id of the last request that got a good reply, or that took the offline auth fallback. It is
	/// set before the callback runs, so OnAuthenticated can find the auth request and estimate the
	/// lag.
	/// </summary>
	internal int LastCompletedRequestID = -1;

	// Default timeout for network requests
	internal static float REQUEST_TIMEOUT_POST = 30.0f;
	/// <summary>
	/// Base timeout for GET, /auth and bucket requests. GetRequestTimeOut adds one more base period
	/// per retry.
	/// </summary>
	internal static float REQUEST_TIMEOUT_GET = 30.0f;
	// How many web requests can be sent at time
	internal static int MAX_REQUESTS = 5;
	// How many times a timeouted request can be repeated before considered connection problems with the server.
	internal static int MAX_RETRY_COUNT = 15;
	// How often in seconds to retrieve chat updates from the server
	internal static float CHAT_POLL_INTERVAL = 3;
	// Maximum chat message length
	internal static int CHAT_MAX_MSG_LENGTH = 160;

	// This holds data received and queued from server.
	// Sometimes the number of requests can be too high per time frame, while the game itself is not yet ready to use the received data.
	private List<NetworkRequest> m_NetworkQueue = new List<NetworkRequest>();

	// Connection error events to be recorded to DeltaDNA once it is initialised.
	private List<EventBuilder> connectionErrorEvents = new List<EventBuilder>();

	// If set to false, a failing authentication lets the game continue offline.
	private static bool MustReachServer = true;

	// Difference between server clock and device.
	private static TimeSpan m_TimeDiff = TimeSpan.Zero;

	// Remote configurable params

	// Disable/enable features from server
	internal static bool LighthouseEnabled = true;
	/// <summary>
	/// Feature switches. Each keeps its default unless ConfigureApp finds the matching key in the
	/// app parameters.
	/// </summary>
	internal static bool ToplistsEnabled = true;
	internal static bool ReplaysEnabled = true;
	internal static bool MatchmakingEnabled = true;
	internal static bool AttacksEnabled = true;
	internal static bool GangCreationEnabled = true;
	internal static bool TournamentsEnabled = true;
	internal static bool ChatEnabled = true;

    /// <summary>
    /// Becomes true only when onAuthenticated has at least one subscriber at the time the auth
    /// reply is processed. OnDestroy clears it again.
    /// </summary>
    internal static bool authenticated = false;

	public static int bytesDownloadFailed = 0;
	public static int bytesDownloadSucceeded = 0;

	/// <summary>
	/// Strips every regexEmoji match from the text of the currently focused NGUI input, writing the
	/// result back in place. It does nothing when no input is current.
	/// </summary>
	[Obfuscation(Feature = "renaming")]
	internal static void RemoveEmoji()
	{
		if (UIInput.current)
		{
			UIInput.current.value = regexEmoji.Replace(UIInput.current.value, string.Empty);
		}
	}

	/// <summary>
	/// Returns str with every regexEmoji match replaced by replace, which removes them by default.
	/// SanitizeString relies on this.
	/// </summary>
	[Obfuscation(Feature = "renaming")]
	internal static string RemoveEmoji(string str, string replace = "")
	{
		return regexEmoji.Replace(str, replace);
	}

	internal bool Online
	{
		get { return m_Online; }
	}

	internal bool ResetCompleted
	{
		get { return resetCompleted; }
	}

	#region Singleton

	// UI singleton.
	private static NetworkManager s_Instance = null;
	/// <summary>
	/// Next id to hand out. Each NetworkRequest constructor takes the current value and increments
	/// it, so ids start at 0, are unique for the process and are all below this value.
	/// </summary>
	internal static int RequestID = 0; // Running counter for id's for requests.

	internal string GetAuthenticatedPlayer()
	{
		return m_AuthenticatedPlayer;
	}

	internal string GetSupportId()
	{
		return m_SupportId;
	}

	public static NetworkManager Instance
	{
		get { return s_Instance; }
	}

	/// <summary>
	/// The first instance registers itself and survives scene loads. Any later instance destroys
	/// its own GameObject and returns false, which makes Init return before sending another
	/// authentication.
	/// </summary>
	private bool CreateSingleton()
	{
		if (s_Instance != null)
		{
			// A NetworkManager instance object already exists in the game
			Destroy(gameObject);
			return false;
		}

		// This is a never before created GameObject
		ToolKit.DontDestroyOnLoad(gameObject);
		s_Instance = this;

		return true;
	}
	#endregion

	#region Version
	/// <summary>
	/// Get the product version identifier.
	/// </summary>
	/// <returns>product version</returns>
	public static string GetClientVersion()
	{
		if (string.IsNullOrEmpty(CLIENT_VERSION))
		{
			System.Reflection.Assembly BuildNumber = System.Reflection.Assembly.GetExecutingAssembly();
			if (BuildNumber != null)
			{
				CLIENT_VERSION = BuildNumber.GetName().Version.ToString();
			switch (ServerType)
			{
				case ServerBuildType.Development:
						CLIENT_VERSION += "D";
						break;
				case ServerBuildType.Production:
						CLIENT_VERSION += "P";
						break;
				case ServerBuildType.Staging:
						CLIENT_VERSION += "S";
						break;
				}
			}
		}
		return CLIENT_VERSION;
	}
	#endregion

	#region Delegates

	private static Action<string> onSaveStateLoaded;
    #endregion

    //Regex for removing emoji's and other UTF-8 Emojis
    private static Regex regexEmoji = new Regex(@"[\u0000-\u002F] 
													|[\u003A-\u0040]
													|[\u005B-\u0060]
													|[\u007B-\u00BE]
													|[\u02B9-\u0390]
													|[\u0588-\u05CF]
													|[\u05EB-\u060A]
													|[\u085F-\u089F]
													|[\u08B5-\u0903]
													|[\u0FD5-\u0FFF]
													|[\u1AAE-\u1AFF]
													|[\u1C80-\u1CFF]
													|[\u1FFF-\u2E7F]
													|[\u2FF0-\u3040]
													|[\u3200-\u33FF]
													|[\u4DB6-\u4DFF]
													|[\u9FCD-\uFFFF]");

	/// <summary>
	/// Initial setup needed to establish the online connection.
	/// </summary>
	private void Init()
	{
		// Init must run once per process. Start calls it before ContinueInit, and it ends by
		// sending the auth request.
		if (!CreateSingleton())
		{
			// The object is already in existence
			return;
		}

        authenticated = false;

		// Starting the idle clock here gives the player a full 240 seconds before Update can show
		// the idle restart dialog.
		_lastActiveTime = Time.realtimeSinceStartup;

		// Servers collection is used for future use case of switching different servers.
		servers = new List<KeyValuePair<string, string>>();
		// The entry is keyed by the build type name, and its value becomes SERVER_ADDRESS, which
		// relative request URLs are appended to.
		servers.Add(new KeyValuePair<string, string>(ServerType.ToString(), SERVER_URL));

		SERVER_ADDRESS = servers[currentServerIndex].Value;
		Debug.Log("SERVER: " + SERVER_ADDRESS);

		Debug.Log("CLIENT VERSION: " + GetClientVersion());

		// The detection binding is set up before Authenticate reads its five checks to build jstr.
		JailBrakeDetectBinding.InitJailBreakDetect();

        // Determine true offline mode locally.
        // Determine if server must be authenticated with.
        // Using player prefs since DB is not yet available.
        bool hasOfflineId = LocalDB.HasKey("offline_id"); // keep using offline id if exists
		// These keys are only logged here. OnAuthenticated later deletes offline_id and writes
		// online_profile once a player id arrives.
		bool hasOnlineProfile = LocalDB.HasKey("online_profile");
		bool hasEverBeenStarted = PlayerPrefs.HasKey("FirstRun");

		bool CanStartNewGameOffline = false;
		bool CanContinueOffline = false;

		// Both flags are false as set here, so MustReachServer is true. The UpdateNetworkQueue
		// branch that answers a failing /auth with "offline" is therefore not taken, and /auth is
		// retried like any other request.
		MustReachServer = !CanStartNewGameOffline && !CanContinueOffline;
		Debug.Log("HasOfflineId: " + hasOfflineId + " HasOnlineProfile: " + hasOnlineProfile + " HasEverBeenStarted: " + hasEverBeenStarted
			+ " -> CanStartNewGameOffline: " + CanStartNewGameOffline + " CanContinueOffline: " + CanContinueOffline
			+ " -> MustReachServer: " + MustReachServer);

		Authenticate();
	}

	/// <summary>
	/// Yields one frame first, then picks a language. A saved "language" preference wins, otherwise
	/// the system language is used. If the result is NONE, the current culture's two-letter code is
	/// tried, except for the invariant culture's "iv".
	/// </summary>
	private IEnumerator ContinueInit()
	{
		yield return null;
		Debug.Log("ContinueInit() START " + LocalizationSettings.IsLanguageSelected() + " " + PlayerPrefs.GetString("language"));
		if (LoadingScreen.instance)
			LoadingScreen.instance.Begin("LoadLanguage", 1.0f);
		// Starts at 0. If TryParseEnum cannot parse the saved string, lg keeps whatever value it
		// had, and LoadLanguageData receives that.
		LanguageCode lg = 0;
		if (PlayerPrefs.HasKey("language"))
		{
			Debug.Log("ContinueInit() Reading PlayerPref: language");
			ToolKit.TryParseEnum<LanguageCode>(ref lg, PlayerPrefs.GetString("language"));
		}
		else
		{
			// if saved lang is not found, use system language
			lg = Language.LanguageNameToCode(Application.systemLanguage);
		}

		if (lg == LanguageCode.NONE)
		{
			// we don't know what to do, let's use system settings
			string cult = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
			if (cult != "iv") // iv = invariantculture
			{
				lg = LocalizationSettings.GetLanguageEnum(cult);
			}
		}
		Language.LoadLanguageData(lg);
		if (LoadingScreen.instance)
			LoadingScreen.instance.Finish("LoadLanguage");
	}

	/// <summary>
	/// Init runs synchronously and queues and sends /auth before the language coroutine gets its
	/// first frame.
	/// </summary>
	private void Start()
	{
		Init();
		StartCoroutine(ContinueInit());
	}

	/// <summary>
	/// Only the registered instance clears the static singleton and auth flag, so a duplicate that
	/// destroys itself in CreateSingleton leaves them intact.
	/// </summary>
	private void OnDestroy()
	{
		if (s_Instance == this)
		{
            s_Instance = null;
            authenticated = false;
		}
	}
	#region Networking
	
	/// <summary>
	/// Sets client online status.
	/// </summary>
	private void GoOnline()
	{
		// The flag is set before OnOnline and the static callback run, so both see Online as true.
		m_Online = true;
		OnOnline();
		if (onOnline != null) onOnline();
	}

	/// <summary>
	/// Sets client offline status.
	/// </summary>
	private void GoOffline()
	{
		m_Online = false;
		OnOffline();
		if (onOffline != null) onOffline();
	}

	/// <summary>
	/// This denotes an online status.
	/// The first time online, processing of the network queue is started.
	/// </summary>
	private void OnOnline()
	{
		Debug.Log(name + "() Network status ONLINE.");

		// The first time online starts the queue coroutine. Later transitions only log, because
		// the coroutine that is already running keeps polling the same m_NetworkQueue.
		if (!m_BeenOnline)
		{
			// in case of first time starting the game.
			m_BeenOnline = true;
			StartCoroutine(UpdateNetworkQueue());
		}
		else
		{
			string msg = ("Connection restored, resuming " + m_NetworkQueue.Count + " requests.");
			Debug.Log(msg);
		}
		UpdateConnectionDebugLabel();
	}

	/// <summary>
	/// This denotes an offline status.
	/// </summary>
	private void OnOffline()
	{
		Debug.Log(name + "() Network status OFFLINE.");
		
		UpdateConnectionDebugLabel();
	}

	/// <summary>
	/// Determines wherher has internet connection. Achieves this by checking if equipment is connected LAN or WAN.
	/// May return true when in fact there is no server connection.
	/// </summary>
	internal bool HasInternetConnection()
	{
		// Reachability only shows whether a network interface is up, and the value is cached per
		// frame, so repeated calls within one frame cost one platform query.
		if (_cacheFrame != Time.frameCount)
		{
			_cacheFrame = Time.frameCount;
			internet = Application.internetReachability != NetworkReachability.NotReachable;
		}
		return internet;
	}

	#endregion

	#region Authentication

	/// <summary>
	/// Gets the Android device id.
	/// </summary>
	/// <returns>The device id.</returns>
	public static string GetUniqueDeviceID()
	{
		// Unique id is on need basis obtained from Java.
		AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		// Reads the Android secure setting "android_id" through JNI from the current Unity
		// activity's content resolver. Authenticate and ResetData call it each time rather than
		// caching it.
		AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
		AndroidJavaClass secureClass = new AndroidJavaClass("android.provider.Settings$Secure");
		return secureClass.CallStatic<string>("getString", contentResolver, "android_id");
	}

	/// <summary>
	/// Builds device credentials and client checks, sends them to /auth ahead of everything else
	/// and then marks the client online so the queue coroutine starts and can poll the reply.
	/// </summary>
	private void Authenticate()
	{
		Debug.Log("NetworkManager.Authenticate() START");
		if (LoadingScreen.instance)
			LoadingScreen.instance.Begin("AuthenticationPre", 1.0f);

        // Clearing first means a repeated authentication starts with only the Authorization
        // header, without an earlier session or cookie header.
        m_Headers.Clear();

		string device_unique_id = GetUniqueDeviceID();
		string client_sign = string.Empty;
		// client_sign is the MD5 of a fixed prefix followed by the device id twice. The
		// Authorization header is Basic with base64 of "deviceid:client_sign".
		string client_sign_str = "rog" + device_unique_id + device_unique_id;
		client_sign = ToolKit.Md5Sum(client_sign_str);
		// auth-token for server
		m_Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(device_unique_id + ":" + client_sign)));

		// Stays empty, but it is still sent as form field "a" and included in client_check, so the
		// server sees an empty value in both places.
		string client_token = string.Empty;

		// jstr is a five-character string of 0 and 1 flags, in the order the binding checks are
		// called. For example, only the second check true gives "01000".
		string jstr = "";
		if (JailBrakeDetectBinding.isDeviceCracked())
		{
			jstr += "1";
		}
		else
		{
			jstr += "0";
		}
		if (JailBrakeDetectBinding.isHaveAdBlocker())
		{
			jstr += "1";
		}
		else
		{
			jstr += "0";
		}
		if (JailBrakeDetectBinding.isHaveAppCake())
		{
			jstr += "1";
		}
		else
		{
			jstr += "0";
		}
		if (JailBrakeDetectBinding.isHaveCydia())
		{
			jstr += "1";
		}
		else
		{
			jstr += "0";
		}
		if (JailBrakeDetectBinding.isHaveEvasion())
		{
			jstr += "1";
		}
		else
		{
			jstr += "0";
		}
		Debug.Log("jstr: " + jstr);


		// Sent empty as "bckid" and hashed into client_check.
		string bckid = string.Empty;

        #region Calculate checksum of APK data file

        if (LoadingScreen.instance)
			LoadingScreen.instance.Begin("Hashing", 1.0f);

		// The editor keeps "gpa" and the fixed placeholder. On a device both are replaced by "ga"
		// and the hash result below.
		string md5type = "gpa";
		string debug_ret = "editor-android"; // on Editor platform it is ignored by server

        if (!Application.isEditor)
		{
            Stopwatch md5task_w = Stopwatch.StartNew();
            // A jar: URL addresses the managed game assembly inside the installed package, so WWW
            // can read it as a local file.
            string md5target = "jar:file://" + Application.dataPath + "!/assets/bin/Data/Managed/Assembly-CSharp.dll";
            WWW www = new WWW(md5target);
            // Spins until the read completes, so Authenticate does not go on until the file is
            // loaded and hashed.
            while (!www.isDone) { }
            // This stopwatch starts after loading, so the second timing in the log covers only
            // hashing, while md5task_w covers load plus hash.
            Stopwatch wait_w = Stopwatch.StartNew();
            // On a read error, debug_ret holds "FAILED " plus the error text instead of a hash,
            // and that text is what the server receives as "h" and inside client_check.
            if (!string.IsNullOrEmpty(www.error))
            {
                debug_ret = "FAILED " + www.error;
            }
            else
            {
                debug_ret = ToolKit.Md5Sum(www.text);
            }
            md5type = "ga";
            Debug.Log("Md5 for " + md5target + " : " + debug_ret + " took " + md5task_w.ElapsedMilliseconds / 1000.0 + " seconds. Hashing(" + wait_w.ElapsedMilliseconds / 1000.0f + ")");
        }

        if (LoadingScreen.instance)
            LoadingScreen.instance.Finish("Hashing");
        
		Debug.Log("Binhash is: " + debug_ret);


		string localclk = null;
		string client_check = null;
        System.DateTime utc = System.DateTime.UtcNow;
        // The round-trip "o" format keeps full precision and the UTC marker. The same string is
        // sent as "localclk" and is part of client_check, which concatenates address, version,
        // token, hash type, device id, jstr, bckid, clock, hash and a fixed suffix before MD5.
        localclk = utc.ToString("o");


        #endregion

        // Checksum over the authentication parameters.
        client_check = ToolKit.Md5Sum(SERVER_ADDRESS + GetClientVersion() + client_token + md5type + device_unique_id + jstr + bckid + localclk + debug_ret + "Auth");

        if (LoadingScreen.instance)
			LoadingScreen.instance.Finish("AuthenticationPre");

		if (LoadingScreen.instance)
			LoadingScreen.instance.Begin("Authentication", 1.0f);

		Debug.Log("Send authentication");

		// Call the authentication script with all credentials we have to authenticate the client with.
		// Carries the local clock value to see time diff and correct timers before any requests.
		const string url = "/auth";
		// Every value that went into client_check is also sent on its own, so the server can
		// rebuild the checksum from the form.
		Hashtable form = new Hashtable();
		form.Add("v", GetClientVersion());
		form.Add("a", client_token);
		form.Add("p", md5type);
		form.Add("d", device_unique_id);
		form.Add("jstr", jstr);
		form.Add("bckid", bckid);
		form.Add("localclk", localclk);
		form.Add("h", debug_ret);
		form.Add("c", client_check);
		// Inserted at the head of the queue and sent at once. The blocker flag stops
		// UpdateNetworkQueue from starting any later request until this reply has been handled.
		// The high priority keeps it in front after later sorts.
		RequestImmediate(url, form, OnAuthenticated, true, 100000);

		// Calling GoOnline here, while the request is in flight, is what starts UpdateNetworkQueue
		// for the first time. That loop then sees the reply and calls OnAuthenticated.
		GoOnline();
	}

	/// <summary>
	/// Runs as the onReady callback of /auth, before the queue removes that request. It resets ids
	/// and the clock offset, fills them from the JSON reply when it parses, applies parameters,
	/// writes local profile keys and finally notifies onAuthenticated.
	/// </summary>
	private void OnAuthenticated(string data)
	{
		if (LoadingScreen.instance)
			LoadingScreen.instance.Finish("Authentication");

		if (LoadingScreen.instance)
			LoadingScreen.instance.Begin("AuthenticationPost", 1.0f);

		// Authorization header is only needed for authentication.
		m_Headers.Remove("Authorization");

		// Player id may have changed.
		m_AuthenticatedPlayer = string.Empty;
		// Both ids are cleared before parsing, so a reply without these fields leaves them empty
		// rather than keeping values from an earlier login.
		m_SupportId = string.Empty;

		// Zeroed first, so if srvclk is missing or fails to parse, Now falls back to the device
		// clock.
		m_TimeDiff = TimeSpan.Zero;

		// Parse the response
		JALROTIA_JSONObject payload = new JALROTIA_JSONObject(data, -2, false, false);
		if (payload)
		{
			// Missing fields give empty strings, which the player-id check later in this method
			// treats as not logged in.
			m_AuthenticatedPlayer = (payload.HasField("playerId")) ? payload["playerId"].str : string.Empty;
			m_SupportId = (payload.HasField("support_id")) ? payload["support_id"].str : string.Empty;

			if (payload.HasField("app_parameters"))
			{
				LocalGame.SetAppParameters(payload["app_parameters"]);
			}
			else
			{
				Debug.LogError("Did not get app_parameters!");
			}

			if (payload.HasField("game_parameters"))
			{
				LocalGame.SetGameParameters(payload["game_parameters"], null);
			}
			else
			{
				Debug.LogError("Did not get game_parameters!");
			}

			// load app parameters before fetching srvclk
			ConfigureApp();

			// ConfigureApp has already run at this point, so the server clock is processed with
			// the new timeouts and feature flags in place.
			if (payload.HasField("srvclk"))
			{
				try
				{
					System.DateTime localUTC = DateTime.UtcNow;
					System.DateTime serverUTC;
					serverUTC = DateStringToDateTimeUtc(payload["srvclk"].str);

					Debug.Log("Local UTC: " + localUTC.ToString("o"));
					Debug.Log("Server UTC: " + serverUTC.ToString("o"));

					// The auth request is still in m_NetworkQueue because the queue calls onReady
					// before removing it, and LastCompletedRequestID was set just before the
					// callback, so this lookup finds it.
					NetworkRequest request = m_NetworkQueue.Find((NetworkRequest req) => { return req.requestId == LastCompletedRequestID; });
					if (request != null)
					{
						// we need to compensate for the time it took server to come to us.
						double time = (Time.realtimeSinceStartup - request.timeSent) * 0.5;
						// Half the round trip is added to the server time. For example, sent at
						// 10.0 s and handled at 10.8 s adds 0.4 s.
						serverUTC = serverUTC.AddSeconds(time);
						Debug.Log("Corr. Server UTC: " + serverUTC.ToString("o") + " lag: " + time + "s");
					}

					// Offset is server minus local. For example, server five seconds ahead gives
					// +5 s, and Now then adds five seconds to the device UTC time.
					m_TimeDiff = CompareTimeStamp(serverUTC, localUTC);
					Debug.Log("Time Diff: " + m_TimeDiff);
				}
				catch(Exception e)
				{
					// DateStringToDateTimeUtc already catches format errors and returns Now, so
					// this handler only covers other failures, such as a missing str.
					Debug.LogWarning("Can't sync date with: " + payload["srvclk"] + "  " + e.Message);
				}
			}
		}
		Debug.Log(name + ".OnAuthenticated() Synchronized time is: " + Now.ToString());
		Debug.Log(name + ".OnAuthenticated() Received player id: " + m_AuthenticatedPlayer + " support id: " + m_SupportId);

		Debug.Log(name + ".OnAuthenticated() reqto " + REQUEST_TIMEOUT_POST + " reqmax " + MAX_REQUESTS + " maxret " + MAX_RETRY_COUNT + " chtint " + CHAT_POLL_INTERVAL + " frcsec " + m_ForceSecure + " maxchat" + CHAT_MAX_MSG_LENGTH);

		PirateEventCreator.LoginEvent(JailBrakeDetectBinding.isDeviceCracked(), true);

		// A non-empty player id means the device is linked to a server profile. The offline id is
		// dropped and online_profile is written once.
		if (m_AuthenticatedPlayer != string.Empty)
		{
			// connected to profile, throw away offline id from now on
			if (LocalDB.HasKey("offline_id"))
				LocalDB.DeleteKey("offline_id");

			if (!LocalDB.HasKey("online_profile"))
				LocalDB.SaveString("online_profile", "1");
		}

		// The authenticated flag is set only inside this branch, so it stays false when nothing
		// subscribed to onAuthenticated.
		if (onAuthenticated != null)
		{
			onAuthenticated();
            authenticated = true;
		}

		if (LoadingScreen.instance)
			LoadingScreen.instance.Finish("AuthenticationPost");
	}

	/// <summary>
	/// Set needed variables after a secure connection has been established. Some are settable for testing purposes.
	/// </summary>
	private void ConfigureApp()
	{
		// Each value is overwritten only when its key exists. All of them are then clamped, so a
		// server value outside a range is pulled to its nearest bound.
		if (LocalGame.HasAppParameter("reqto"))
		{
			REQUEST_TIMEOUT_POST = LocalGame.GetAppParameterValue("reqto").f;
		}

		if (LocalGame.HasAppParameter("reqtoget"))
		{
			REQUEST_TIMEOUT_GET = LocalGame.GetAppParameterValue("reqtoget").f;
		}

		if (LocalGame.HasAppParameter("reqmax"))
		{
			MAX_REQUESTS = (int)LocalGame.GetAppParameterValue("reqmax").n;
		}

		if (LocalGame.HasAppParameter("maxret"))
		{
			MAX_RETRY_COUNT = (int)LocalGame.GetAppParameterValue("maxret").n;
		}

		if (LocalGame.HasAppParameter("chtint"))
		{
			CHAT_POLL_INTERVAL = LocalGame.GetAppParameterValue("chtint").f;
		}

		if (LocalGame.HasAppParameter("frcsec"))
		{
			m_ForceSecure = LocalGame.GetAppParameterValue("frcsec").b;
		}

		if (LocalGame.HasAppParameter("chtmax"))
		{
			CHAT_MAX_MSG_LENGTH = (int)LocalGame.GetAppParameterValue("chtmax").n;
		}

		if (LocalGame.HasAppParameter("stcky"))
		{
			m_StickySession = LocalGame.GetAppParameterValue("stcky").b;
		}

		// Example: reqto 5 becomes 10, reqmax 50 becomes 30 and maxret 1 becomes 2. Values already
		// inside the ranges pass unchanged.
		REQUEST_TIMEOUT_POST = Mathf.Clamp(REQUEST_TIMEOUT_POST, 10.0f, 180.0f);
		REQUEST_TIMEOUT_GET = Mathf.Clamp(REQUEST_TIMEOUT_GET, 3.0f, 180.0f);
		MAX_REQUESTS = Mathf.Clamp(MAX_REQUESTS, 1, 30);
		MAX_RETRY_COUNT = Mathf.Clamp(MAX_RETRY_COUNT, 2, 32);
		CHAT_POLL_INTERVAL = Mathf.Clamp(CHAT_POLL_INTERVAL, 1, 200);
		CHAT_MAX_MSG_LENGTH = Mathf.Clamp(CHAT_MAX_MSG_LENGTH, 50, 256);

		// Bucket loading is off unless the parameter is present and true.
		if (LocalGame.HasAppParameter("use_s3"))
		{
			bool useS3 = LocalGame.GetAppParameterValue("use_s3").b;
			Debug.Log((useS3 ? String.Empty : "NOT ") + "using Simple Storage Service");
			LoadConfigDataRequest.useS3 = useS3;
		}
		else
		{
			LoadConfigDataRequest.useS3 = false;
		}

		// The key includes the bundle major and minor version. For example, version 2.5 looks up
		// "s3_bucketv_2_5", and an empty value keeps the current BUCKET_URL.
		if (LocalGame.HasAppParameter("s3_bucketv_" + CurrentBundleVersion.major + "_" + CurrentBundleVersion.minor))
		{
			string bucket_url = LocalGame.GetAppParameterValue("s3_bucketv_" + CurrentBundleVersion.major +
			                                                   "_" + CurrentBundleVersion.minor).str;
			if (!string.IsNullOrEmpty(bucket_url))
			{
				BUCKET_URL = bucket_url;
			}
		}
		Debug.Log("S3 Bucket url is " + BUCKET_URL);

		if (LocalGame.HasAppParameter("lighthouse"))
		{
			LighthouseEnabled = LocalGame.GetAppParameterValue("lighthouse").b;
		}
		Debug.Log("Lighthouse is " + (LighthouseEnabled ? "ENABLED" : "DISABLED"));

		if (LocalGame.HasAppParameter("toplists"))
		{
			ToplistsEnabled = LocalGame.GetAppParameterValue("toplists").b;
		}
		Debug.Log("Toplists are " + (ToplistsEnabled ? "ENABLED" : "DISABLED"));

		if (LocalGame.HasAppParameter("replays"))
		{
			ReplaysEnabled = LocalGame.GetAppParameterValue("replays").b;
		}
		Debug.Log("Replays are " + (ReplaysEnabled ? "ENABLED" : "DISABLED"));

		if (LocalGame.HasAppParameter("store_url"))
		{
			string storeURL = LocalGame.GetAppParameterValue("store_url").str;
			if (!string.IsNullOrEmpty(storeURL))
			{
				STORE_URL = storeURL;
			}
		}
		Debug.Log("Store url is " + STORE_URL);

		// Marks that the store URL step has run, whether or not a store_url arrived.
		URL_RECEIVED = true;

		if (LocalGame.HasAppParameter("attacking"))
		{
			AttacksEnabled = LocalGame.GetAppParameterValue("attacking").b;
		}
		Debug.Log("Attacks are " + (AttacksEnabled ? "ENABLED" : "DISABLED"));

		if (LocalGame.HasAppParameter("matchmaking"))
		{
			MatchmakingEnabled = LocalGame.GetAppParameterValue("matchmaking").b;
		}
		Debug.Log("Matchmaking is " + (MatchmakingEnabled ? "ENABLED" : "DISABLED"));

		if (LocalGame.HasAppParameter("tournaments"))
		{
			TournamentsEnabled = LocalGame.GetAppParameterValue("tournaments").b;
		}
		Debug.Log("Tournaments are " + (TournamentsEnabled ? "ENABLED" : "DISABLED"));

		if (LocalGame.HasAppParameter("gang_creation"))
		{
			GangCreationEnabled = LocalGame.GetAppParameterValue("gang_creation").b;
		}
		Debug.Log("Gang creation is " + (GangCreationEnabled ? "ENABLED" : "DISABLED"));

		if (LocalGame.HasAppParameter("chat"))
		{
			ChatEnabled = LocalGame.GetAppParameterValue("chat").b;
		}
		Debug.Log("Chat is " + (ChatEnabled ? "ENABLED" : "DISABLED"));

		// The poll delay goes to MissionManager only if that manager already exists when
		// parameters arrive.
		if (LocalGame.HasAppParameter("daily_mission_poll"))
		{
			int daily_mission_poll = (int)LocalGame.GetAppParameterValue("daily_mission_poll").n;
			if (MissionManager.Instance != null)
				MissionManager.Instance.UpdateDelay = daily_mission_poll;
		}

		// Each leader value falls back to 0 when its game parameter is missing, and all four are
		// handed over together only when LeaderManager exists.
		int reset_base = 0;
		if (LocalGame.HasGameParameter("LEADER_RESET_BASE"))
		{
			reset_base = (int)LocalGame.GetGameParameterValue("LEADER_RESET_BASE").n;
		}

		int reset_max = 0;
		if (LocalGame.HasGameParameter("LEADER_RESET_MAX"))
		{
			reset_max = (int)LocalGame.GetGameParameterValue("LEADER_RESET_MAX").n;
		}

		int reset_increase = 0;
		if (LocalGame.HasGameParameter("LEADER_RESET_INCREASE"))
		{
			reset_increase = (int)LocalGame.GetGameParameterValue("LEADER_RESET_INCREASE").n;
		}

		int respawn_time = 0;
		if (LocalGame.HasGameParameter("LEADER_RESPAWN_TIME"))
		{
			respawn_time = (int)LocalGame.GetGameParameterValue("LEADER_RESPAWN_TIME").n;
		}

		if (LeaderManager.Instance)
		{
			LeaderManager.Instance.SetConfigValues(reset_base, reset_max, reset_increase, respawn_time);
		}

		// Only the presence of the key changes instantFinishVisible, otherwise the current value
		// is kept.
		if (LocalGame.HasGameParameter("BUILDING_SKULL_FINISH"))
		{
			GameManager.instantFinishVisible = LocalGame.GetGameParameterValue("BUILDING_SKULL_FINISH").b;
		}
	}

	
	#endregion

	#region Network Queue helpers
	
	/// <summary>
	/// Sorts the Queue requests based on priority. The bigger priority the sooner the request gets executed.
	/// If a request has a larger priority, it moves to the front of the queue.
	/// </summary>
	internal static int SortByPriorityAndAge(NetworkRequest a, NetworkRequest b)
    {
        // Used as the queue's sort comparison. Null entries go first. Higher priority comes
        // earlier, and equal priorities put the longer-waiting request first. For example, two
        // priority 0 requests created at 5 s and 8 s put the 5 s one ahead. Both ages use the same
        // current time, so only timeCreated decides.
        if (a == null) return -1;
		if (b == null) return  1;

		int aPriority = a.priority;
		int bPriority = b.priority;

		// If we have the same priority, compare them by how long they've been in the queue.
		if (aPriority == bPriority) 
		{
			float aAge = Time.realtimeSinceStartup - a.timeCreated;
			return (Time.realtimeSinceStartup - b.timeCreated).CompareTo(aAge);
		}

		// Otherwise compare them by priority.
		return bPriority.CompareTo(aPriority);
	}
	#endregion

	#region WWW Dispose queue, since WWW has its own thread we need to dispose them in a later stage

	/// <summary>
	/// Disposable WWW queue
	/// </summary>
	private static List<WWW> m_DisposeWWW = new List<WWW>();

	/// <summary>
	/// Adds a www request that will be disposed
	/// </summary>
	internal static void DisposeWWW(WWW _paskaa)
	{
		// Null is ignored. Queued objects are disposed later by UpdateDispose once they report
		// done.
		if (_paskaa == null) return;
		m_DisposeWWW.Add(_paskaa);
	}

	/// <summary>
	/// Disposes only finished WWW objects. After RemoveAt, the index steps back so the element
	/// shifted into slot i is not skipped.
	/// </summary>
	private void UpdateDispose()
	{
		for (int i = 0; i < m_DisposeWWW.Count; i++)
		{
			if (m_DisposeWWW[i] != null && m_DisposeWWW[i].isDone)
			{
				Debug.Log(name + ": Disposing WWW request: " + m_DisposeWWW[i].url + ": " + m_DisposeWWW[i].error);
				m_DisposeWWW[i].Dispose();
				m_DisposeWWW.RemoveAt(i);
				i--;
			}
		}
	}
	#endregion

	/// <summary>
	/// Executes the request unless a restart dialog is shown.
	/// </summary>
	/// <param name="request">request to execute</param>
	/// <returns>The request id, or -1 if not executed.</returns>
	internal int Request(BaseRequest request)
	{
		// While a restart dialog exists no new work starts. Otherwise the result is whatever
		// BaseRequest.Execute returns.
		if (RestartDialog.instance != null) return -1;
		return request.Execute();
	}

	/// <summary>
	/// Direct request to server using secure connection.
	/// </summary>
	/// <param name="request">request to execute</param>
	/// <returns>The request id, or -1 if not executed.</returns>
	internal int SecureRequest(BaseRequest request)
	{
		if (RestartDialog.instance != null) return -1;
	    // Marks the request secure before it executes, which the plain Request overload leaves
	    // unchanged.
	    request.Secure = true;
		return request.Execute();
	}

	/// <summary>
	/// Queue an immediate request to the network. Same as SecureRequest() without delay..
	/// </summary>
	/// <param name="request">request to execute</param>
	/// <returns>The request id, or -1 if not executed.</returns>
	internal int RequestImmediate(BaseRequest request)
	{
		if (RestartDialog.instance != null) return -1;
		// After the secure execute, a queued NetworkRequest with the returned id is sent at once.
		// Once its WWW is set, the queue loop only polls it and never sends it again. If no queued
		// request has that id, only the execute happens.
		int id = (int)SecureRequest(request);
		if (id >= 0)
		{
			// Send the queued request right away instead of waiting for the priority queue.
			NetworkRequest networkRequest = m_NetworkQueue.Find((NetworkRequest req) => { return req.requestId == id; });
			if (networkRequest != null)
				networkRequest.Send();
		}
		return id;
	}

	// Add a network request for url. 
	//
	// form - the POST arguments to pass
	// 
	// onReady - the delegate to call when the data is ready
	//         This is a function that receives a string parameter: void MyDataReady(string data)
	// 
	// Returns the id of the request - returns -1 if a restart dialog is shown
	// You can cancel the request by passing this id in to CancelRequest

	internal int NetworkQueue(string url, Hashtable form = null, Action<string> onReady = null, bool blocker = false, bool fullUrl = false, int priority = 0)
	{
		// Appends the request and re-sorts the whole queue, so it is sent in order of priority and
		// age when UpdateNetworkQueue next has capacity.
		if (RestartDialog.instance != null) return -1;

		NetworkRequest request = new NetworkRequest(url, form, m_Headers, onReady, blocker, fullUrl, priority);
		request.secure = m_ForceSecure;
		m_NetworkQueue.Add(request);
		m_NetworkQueue.Sort((a, b) => SortByPriorityAndAge(a, b));
		UpdateConnectionDebugLabel();
		return request.requestId;
	}

	/// <summary>
	/// Secures the request.
	/// </summary>
	/// <returns>The request id.</returns>
	/// <param name="url">URL.</param>
	/// <param name="form">Form.</param>
	/// <param name="onReady">On ready.</param>
	/// <param name="blocker">If set to <c>true</c> blocker.</param>
	private int SecureRequest(string url, Hashtable form = null, Action<string> onReady = null, bool blocker = false, int priority = 0)
	{
		// Same as NetworkQueue but always secure and always relative to SERVER_ADDRESS.
		if (RestartDialog.instance != null) return -1;

		NetworkRequest request = new NetworkRequest(url, form, m_Headers, onReady, blocker, false, priority);
		request.secure = true;
		m_NetworkQueue.Add(request);
		m_NetworkQueue.Sort((a, b) => SortByPriorityAndAge(a, b));
		UpdateConnectionDebugLabel();
		return request.requestId;
	}

	/// <summary>
	/// Immediately starts the request
	/// </summary>
	/// <returns>The request id.</returns>
	private int RequestImmediate(string url, Hashtable form = null, Action<string> onReady = null, bool blocker = false, int priority = 0)
	{
		// Skips sorting: the request goes to index 0 and is sent at once. Later sorts may move it,
		// but its WWW is already set, so it is never sent twice.
		if (RestartDialog.instance != null) return -1;

		NetworkRequest request = new NetworkRequest(url, form, m_Headers, onReady, blocker, false, priority);
		request.secure = true;
		m_NetworkQueue.Insert(0, request);
		request.Send();
		UpdateConnectionDebugLabel();
		return request.requestId;
	}

	/// <summary>
	/// Cancels the request in the queue
	/// </summary>
	internal void CancelRequest(int idx)
	{
		// Ids below 0 or above RequestID were never handed out. A found request only gets flagged,
		// and the queue loop disposes and removes it on its next pass.
		if (idx < 0 || idx > RequestID) return;
		NetworkRequest request = m_NetworkQueue.Find((NetworkRequest req) => { return req.requestId == idx; });
		if (request != null)
		{
			request.Cancel();
		}
	}

	/// <summary>
	/// Returns null for ids out of range or requests that have already left the queue.
	/// </summary>
	internal NetworkRequest GetRequest(int idx)
	{
		if (idx < 0 || idx > RequestID) return null;
		foreach (NetworkRequest request in m_NetworkQueue)
		{
			if (request != null && request.requestId == idx)
			{
				return request;
			}
		}
		return null;
	}

	/// <summary>
	/// Sends queued requests and process the responses.
	/// </summary>
	/// <returns>Enumerable used in coroutines.</returns>
	[Obfuscation(Feature = "renaming")]
	private IEnumerator UpdateNetworkQueue()
	{
		// Runs forever once started and does at most about 5 ms of queue work per frame. It ends
		// early only on a forced restart error.
		Debug.Log(name + "() Network Queue Starting");
		UpdateConnectionDebugLabel();
		int iPendingRequests = 0;

		// Each frame check WWW status to see if a response has been received.
		// If we have a reply given by the server, call its callback function with the data.
		// If no reply has been received, and the timeout for the request has passed, cancel/retry the call.
		// If more calls need be sent, then schedule a request up to MAX_REQUESTS.
		while (true)
		{
			// While the queue is empty, the pending counter is reset so a fresh batch can use all
			// MAX_REQUESTS slots.
			while (m_NetworkQueue.Count == 0)
			{
				iPendingRequests = 0;
				yield return Yielders.EndOfFrame;
			}

			// Don't ever cross a request flagged as a Blocker to make sure things happen in the right order.
			bool bSeenBlocker = false;
			// The time budget is checked before each request. Requests not reached are handled in
			// a later frame's pass.
			Stopwatch watch = Stopwatch.StartNew();

			// do not modify queue as we are going through it
			List<NetworkRequest> currentQueue = new List<NetworkRequest>(m_NetworkQueue);
			// Iterates a copy, so removals and callbacks that queue new requests do not disturb
			// this pass. New requests are seen next frame.
			for (int i = 0; i < currentQueue.Count; i++)
			{
				// Requests skipped here stay in m_NetworkQueue untouched and are picked up in a
				// later frame.
				if (watch.ElapsedMilliseconds > 5)
				{
					break;
				}
				NetworkRequest request = currentQueue[i];

				// IF null request, skip
				if (request == null)
					continue;

				// IF not cancelled
				if (!request.IsCancelled())
				{
					// IF request object was not created
					if (request.www == null)
					{
						// IF no blockers and pending requests are less then allowed simultaneous connections
						if (!bSeenBlocker && iPendingRequests < MAX_REQUESTS)
						{
							// Start the request
							iPendingRequests++;
							// Only unsent requests use a slot. Requests already sent earlier, or
							// sent directly by the immediate methods, are just polled.
							request.Send();
						}
						else
						{
							// Skip unsent request in the queue
							continue;
						}
					}

					// IF is blocker or not online, block following requests
					if (request.IsBlocker() || !Online)
					{
						// From here on, later unsent requests are not started in this pass.
						// Requests already in flight are still polled and completed.
						bSeenBlocker = true;
					}

					// IF is not done with request
					if (!request.IsDone())
					{
						// Continue, nothing to see here!!!
						continue;
					}

					// IF is done with request but is error for some reason.
					if (request.IsError())
					{
						// IsError has already increased Retry_Count by this point, so the logged
						// count includes the current failure.
						Debug.LogWarning("UpdateNetworkQueue() Error processing request " + request.requestId + ": " + request.url + ", Retry count: " + request.Retry_Count);
						// Make sure error handling happens when localisation has been initialised first time.

						while (!Language.IsLoaded())
						{
							// Waiting here pauses the whole queue until language data is loaded,
							// so a dialog shown below can use localised text.
							yield return null;
						}

						// restart flag
						bool bRestart = false;
						// An empty code means the error is not fatal, and the request is simply
						// resent on a later pass.
						string errorCode = GetErrorCode(request);

						// IF error code is standard forced restart
						if (!string.IsNullOrEmpty(errorCode))
						{
							Debug.LogWarning("ERROR CODE IS: " + errorCode);
							// Any non-empty code ends the coroutine after cleanup, because the
							// client is expected to restart from the dialog.
							bRestart = true;

							string strError = request.GetError();

							// For a locked account, a BAN-REASON response header replaces the
							// generic error text shown in the dialog.
							if (errorCode == "ACCOUNT_LOCKED" && request.www.responseHeaders.ContainsKey("BAN-REASON"))
							{
								strError = request.www.responseHeaders["BAN-REASON"];
							}

							// ShowRestartDialog also removes the X-CS-Auth header, and its dialog
							// makes every new request method return -1.
							ShowRestartDialog(errorCode, strError);
						}
							
						// Queue a connection error event for analytics.
						try
						{
							// The event is built inside a try block, so a URL that Uri cannot
							// parse only logs an exception and skips the event.
							Uri myUri;
							if (request.fullUrl)
							{
								myUri = new Uri(request.url);
							}
							else
							{
								myUri = new Uri(SERVER_ADDRESS + request.url);
							}
							EventBuilder eventParams = new EventBuilder();
							eventParams.AddParam("path", myUri.GetLeftPart (UriPartial.Path));
							// GET requests report the base GET timeout times the retry count, for
							// example 30 s with 3 retries gives 90. Requests with a form report
							// the POST timeout.
							eventParams.AddParam ("timeout", request.form == null ? ((int)REQUEST_TIMEOUT_GET) * request.Retry_Count : (int)REQUEST_TIMEOUT_POST);
							eventParams.AddParam ("timesent", Mathf.RoundToInt(request.timeSent));
							eventParams.AddParam ("lastprogressed", Mathf.RoundToInt(request.timeLastProgressed));
							eventParams.AddParam ("totalTimeSinceStartup", Mathf.RoundToInt(Time.realtimeSinceStartup));
							eventParams.AddParam ("retrycount", request.Retry_Count);
							eventParams.AddParam ("errormessage", request.GetError());
							// Events only collect here. UpdateConnectionErrors sends them once
							// DDNA reports that it is initialised.
							connectionErrorEvents.Add(eventParams);
						}
						catch(Exception e)
						{
							Debug.LogException(e);
						}

						bool bDontWait = false;

						// Edge case: if login produced error and offline play is allowed
						if (request.url == "/auth" && !MustReachServer)
						{
							Debug.LogWarning("Online auth failing but offline capable.");
							// This fallback path answers the caller with the literal "offline" and
							// drops the request, so it is never retried.
							LastCompletedRequestID = request.requestId;

							// call request callback function (if any) with the responsetext
							if (request.onReady != null)
								request.onReady("offline");

							// remove the request off the queue
							m_NetworkQueue.Remove(request);
							// The request is removed from the real queue here, and the snapshot
							// loop goes on to the shared cleanup further down this branch.
							bDontWait = true;
						} // Still error in communication and not a forced restart
						else
						{
							// Go Offline and wait for request retry. 
							if (Online)
								GoOffline();
							
							// The request stays queued, so it is sent again in a later pass while
							// Online is false.
							Debug.Log(name + "() Offline callback done. bDontWait " + bDontWait + " bRestart " + bRestart + " Retry_Count " + request.Retry_Count);
						}

						// Cleanup
						DisposeWWW(request.www);
						// Clearing www makes the loop treat the request as unsent, which is how a
						// retry happens: the next pass calls Send again if a slot is free and no
						// blocker comes before it.
						request.www = null;

						// Request timeout it will resend the request until retrycount has reached max retry count
						request.timedout = false;
						// Frees the slot this request used, so another send can start in this
						// pass.
						iPendingRequests--;

						if (bRestart)
						{
							// Leaves the coroutine for good. m_BeenOnline stays true, so OnOnline
							// will not start it again.
							yield break; // that restarts client - exits coroutine
						}	
						else
						{
							// The request will be resent on a following pass.
							continue;
						}
					}
					else
					{
						// At this point we get a flawless connection and receive a response.
						if (!Online)
							GoOnline();

						// Obtain last url, to use in repeat request if connection problems arise.
						LastCompletedRequestID = request.requestId;

						// If www response carries error, throw some info at it.
						if (!string.IsNullOrEmpty(request.www.error))
						{
							// A WWW can finish with an error string that IsError did not treat as
							// a failure. It is only logged, and the callback still gets the body
							// text.
							Debug.LogError("UpdateNetworkQueue() Reply carries error: " + request.www.error);
						}

						// If the server returns a different security header, dynamically replace our existing one.
						if (request.www.responseHeaders != null && request.www.responseHeaders.ContainsKey("X-CS-AUTH"))
						{
							// Reads X-CS-AUTH from the response, strips "success=" and stores the
							// rest as the X-CS-Auth request header. For example, "success=abc"
							// becomes "abc".
							m_Headers["X-CS-Auth"] = request.www.responseHeaders["X-CS-AUTH"].Replace("success=", String.Empty);
						}

						// The cookie is forwarded only when sticky sessions are on, so the server
						// can keep routing this client to the same session.
						if (m_StickySession)
						{
							if (request.www.responseHeaders != null && request.www.responseHeaders.ContainsKey("SET-COOKIE"))
							{
								m_Headers["COOKIE"] = request.www.responseHeaders["SET-COOKIE"];
							}
						}

						// Call the request response callback function with the returned result.
						if (request.onReady != null)
							request.onReady(request.www.text);
					}
				}

				// Cleanup
				DisposeWWW(request.www);
				// Shared cleanup for successful and cancelled requests, including the offline auth
				// fallback. The WWW is queued for later disposal rather than disposed while it may
				// still be finishing.
				request.www = null;

				// Removal from the real queue is what finally retires the request. Failed requests
				// skip this through the continue above.
				m_NetworkQueue.Remove(request);
				UpdateConnectionDebugLabel();
				// Cancelled requests also pass here, since the cancelled check skips only the send
				// and response handling.
				iPendingRequests--;
			}

			// One pass per frame, after rendering, keeps network polling off the frame's critical
			// path.
			yield return Yielders.EndOfFrame;
		}
	}

	/// <summary>
	/// Checks the response code.
	/// </summary>
	/// <returns>The error code.</returns>
	/// <param name="request">request.</param>
	private string GetErrorCode(NetworkRequest request)
	{
		// Maps a failed request to a restart code. An empty result means retry quietly. The error
		// string is replaced by the STATUS response header when one exists and the failure was not
		// a timeout.
		string code = String.Empty;
		string responseCode = request.GetError();

		// IF response code is not empty
		if (!string.IsNullOrEmpty(responseCode))
		{
			// IF not timeout
			if (request != null && !request.timedout && request.www != null && request.www.responseHeaders != null && request.www.responseHeaders.ContainsKey("STATUS"))
			{
				// Matching below uses Contains, so a status line such as "HTTP/1.1 426 Upgrade
				// Required" matches on "426".
				responseCode = request.www.responseHeaders["STATUS"];
			}

			// 426 Game out of date
			if (responseCode.Contains("426"))
			{
				// IF response codes has update URL defined
				if (request.www.responseHeaders.ContainsKey("UPDATE-URL"))
				{
					// The UPDATE-URL header, when present, becomes the store link that the restart
					// dialog and OpenStore use. Otherwise the store link is cleared.
					STORE_URL = request.www.responseHeaders["UPDATE-URL"];
				}
				else
				{
					STORE_URL = string.Empty;
				}
				code = "UPDATE_AVAILABLE";
			} // 444 Player needs to pair account with game center
			else if (responseCode.Contains("444"))
			{
				code = "PAIRED_WITH_GAME_CENTER";
			} // 445 Player is under attack
			else if (responseCode.Contains("445"))
			{
				code = "UNDER_ATTACK";
			} // 446 Account locked!
			else if (responseCode.Contains("446"))
			{
				code = "ACCOUNT_LOCKED";
			} // 401 Session expired or 403 Forbidden by server - which can be also during maintenance...
			else if (responseCode.Contains("401") || responseCode.Contains("403"))
			{
				// For 401 and 403 the X-CS-AUTH response header decides the case: maintenance, a
				// lost session lock, or a plain connection error.
				if (request.www.responseHeaders != null && request.www.responseHeaders.ContainsKey("X-CS-AUTH") && request.www.responseHeaders["X-CS-AUTH"].Contains("error=maintenance"))
				{
					code = "SERVER_MAINTENANCE";
				}
				else if (request.www.responseHeaders != null && request.www.responseHeaders.ContainsKey("X-CS-AUTH") && request.www.responseHeaders["X-CS-AUTH"].Contains("error=sessionlockfail"))
				{
					code = "SESSION_CLOSED";
				}
				else
				{
					code = "CONNECTION_ERROR";
				}
			}
			else if (request.Retry_Count >= MAX_RETRY_COUNT)
			{
				// Other failures, including timeouts, escalate only once Retry_Count reaches
				// MAX_RETRY_COUNT. With the default 15, the fifteenth failure brings up the
				// restart dialog.
				code = "CONNECTION_ERROR";
			}
		}
		return code;
	}

	/// <summary>
	/// Shows a message about a failed server connection.
	/// </summary>
	/// <param name="error">Optional error text to append.</param>
	internal void ConnectionErrorNag(string error = "")
	{
		// Builds the message with an optional error detail on a new line and shows it through
		// GUIManager.
		string msg = "Error connecting to server";
		if (!string.IsNullOrEmpty(error))
			msg += ":\n" + error;
		GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
	}

	internal GameObject ShowRestartDialog(string prefix = "CONNECTION_ERROR", string strError = "")
	{
		// Only one restart dialog exists at a time, and a second call returns null without
		// changing anything.
		if (RestartDialog.instance != null) return null;

		// Drop the session token
		m_Headers.Remove("X-CS-Auth");

		// Show the restart prompt with default setting.
		UnityEngine.Object go_prefab = Resources.Load("GUI/Panels/RestartDialog");
		// If the prefab is missing, no dialog appears and the session header has already been
		// dropped.
		if (go_prefab == null) 
		{
			Debug.Log("GUI/Panels/RestartDialog not found");
			return null;
		}
		Debug.LogWarning("Restart dialog " + prefix + " : " + strError);

		// The dialog is placed under the UI anchor at the origin with unit scale and gets the
		// code, error text and store URL. Without a UI root the game restarts at once.
		GameObject go_inst = (GameObject)Instantiate(go_prefab);
		if (go_inst != null && GUIManager.Instance != null && GUIManager.Instance.uiRoot != null)
		{
			go_inst.transform.parent = GUIManager.Instance.uiAnchor ? GUIManager.Instance.uiAnchor.transform : null;
			go_inst.transform.localPosition = Vector3.zero;
			go_inst.transform.localScale 	= Vector3.one;
			RestartDialog dialog = go_inst.GetComponent<RestartDialog>();
			if (dialog != null)
				dialog.Init(prefix, strError, STORE_URL);
		}
		else
		{
			GameManager.Instance.Restart();
		}

		// Reduce resource usage while the dialog is shown
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		// Lowering the frame rate and restoring the system sleep timeout reduce power use while
		// the game waits for a restart.
		Application.targetFrameRate = 15;
		return go_inst;
	}

	internal void OpenStore()
	{
		if (!string.IsNullOrEmpty(STORE_URL))
		{
			// Does nothing when no store URL was received from parameters or a 426 reply.
			Application.OpenURL(STORE_URL);
		}
	}

	/// <summary>
	/// Called after every queue change, but it has an empty body, so these calls have no effect.
	/// </summary>
	private void UpdateConnectionDebugLabel()
	{
	}

	internal static TimeSpan TimeDiff
	{
		get { return m_TimeDiff; }
	}

	/// <summary>
	/// This needs to be used throughout the client code whenever working with player time to correct system time to server time.
	/// </summary>
	internal static DateTime Now
	{
		// Device UTC shifted by the offset measured at authentication. For example, a +5 s offset
		// makes Now five seconds ahead of DateTime.UtcNow.
		get { return DateTime.UtcNow.Add(m_TimeDiff); }
	}

	/// <summary>
	/// Compare two timestamps.
	/// </summary>
	/// <param name="time1">timestamp</param>
	/// <param name="time2">timestamp</param>
	/// <returns>TimeSpan</returns>
	internal TimeSpan CompareTimeStamp(DateTime time1, DateTime time2)
	{
		// Returns time1 minus time2, so the sign is positive when time1 is later.
		TimeSpan dcomp = time1 - time2;
		return dcomp;
	}

	internal bool IsTimePassed(DateTime time1, DateTime time2)
	{
		// True only when time1 is strictly later than time2. Equal times give false.
		return (time1 - time2).Ticks>0;
	}

	/// <summary>
	/// Format server date to client side.
	/// </summary>
	/// <param name="s">UTC date string from server</param>
	/// <returns>the parsed UTC date, or the current server time if parsing fails</returns>
	internal static DateTime DateStringToDateTimeUtc(string s)
	{
		// The string must match the pattern exactly, including three fraction digits and a
		// trailing Z. Anything else logs an error and returns the current server-corrected time.
		DateTime d = Now;
		try
		{
			d = DateTime.ParseExact(s, "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}
		catch(Exception e)
		{
			Debug.LogError("NetworkManager: Failed to parse date string '" + s + "', defaulting to NOW: " + e.Message);
		}
		return d;
	}


	
	internal void ResetData()
	{
		// Needs a player id and an online connection, because the reset is done on the server
		// against that id.
		if ((GameManager.Instance.PlayerId == string.Empty) || (!Online))
		{
			GUIManager.Instance.ShowImportantMessage("Can't reset yet: no player id received or offline.", ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			return;
		}
        
        // facebook relink
        GameManager.Instance.ResetFacebookID();
        
		// Delete all client side keys
		LocalDB.DeleteAll();

		// Only serverside keys remaining now, delete them too
        string url = "/reset/" + GameManager.Instance.PlayerId;
		// The device id goes with the reset so the server gets it for this player.
		Hashtable form = new Hashtable();
		form.Add("d", GetUniqueDeviceID());
		NetworkQueue(url, form, OnResetCompleted);
		// Cleared after queueing, and set back only in OnResetCompleted.
		resetCompleted = false;
	}

	private void OnResetCompleted(string data)
	{
		// Local keys are wiped again because other responses may have written new keys between
		// ResetData and this reply.
		LocalDB.DeleteAll();	//in case data has already been queued
		Debug.Log(name + ".OnResetCompleted() " + data);

		// Kill the game and restart
		if (TutorialsManager.Instance)
		{
			TutorialsManager.Instance.Reset();
		}

		if (GameManager.Instance)
		{
			GameManager.Instance.Restart(); // reset should cause restart
		}

        // Set after Restart returns, so anything polling ResetCompleted sees true only once the
        // restart call has finished.
        resetCompleted = true;
	}

	internal void ClearQueue()
	{
		// Hands each WWW to the deferred disposal list and empties the queue. Callbacks of the
		// dropped requests are never called.
		for(int i=0;i<this.m_NetworkQueue.Count;i++)
		{
			NetworkRequest request = this.m_NetworkQueue[i];
			if(request == null)
			{
				continue;
			}
			NetworkManager.DisposeWWW(request.www);
			Debug.Log(name + ".ClearQueue() Request " + request.requestId + " cancelled.");
		}

		this.m_NetworkQueue.Clear();
	}

	#region Pricing
	/// <summary>
	/// Calculates skulls to time required to build or train stuff.
	/// </summary>
	/// <param name="minutes">minutes</param>
	/// <param name="building">whether this is consumable or a building </param>
	/// <returns>amount of skulls required to speed this up</returns>
	[Obfuscation(Feature = "inline", Exclude = false)]
	internal int TimeToSkulls(double minutes, bool building)
	{
		// Speed-ups are free while main tutorials remain. Otherwise the cost is a piecewise linear
		// function of seconds. For example, 30 minutes gives 0.00960452 times 1740 plus 1, which
		// rounds to 18, and 2 hours gives 0.006884058 times 3600 plus 30, which rounds to 55.
		if(TutorialsManager.Instance && TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			return 0;
		}

		// calculate what it costs to perform player action
		float seconds = (float)minutes * 60;
		
		// buildings up to 3 minutes are free
		if (seconds <= 3 * 60)
		{
			// A building of 2 minutes costs 0. The same 2 minutes for a non-building falls through
			// to the hour branch and costs round(0.00960452 times 60 plus 1), which is 2.
			if (building)
				return 0;
		}
		
		if (seconds <= 60)	// 1 min
			return 1;
		
		if (seconds <= 1 * 60 * 60) // 1 hour
			return (int)Mathf.Round(0.00960452f * (seconds - 60) + 1);

		if (seconds <= 24 * 60 * 60) // 24 h
			return (int)Mathf.Round(0.006884058f * (seconds - 3600) + 30);

		// over 24 h
		return (int)Mathf.Round(0.006095679f * (seconds - (1 * 24 * 60 * 60)) + 640);
	}
		
	/// <summary>
	/// Calculates skulls to gold amount required to build or train stuff.
	/// </summary>
	/// <param name="amount">amount of gold</param>
	/// <returns>amount of skulls required to complete the transaction</returns>
	[Obfuscation(Feature = "inline", Exclude = false)]
	internal int GoldToSkulls(int amount)
	{
		// Piecewise linear by amount. For example, 2000 gold gives 0.00475 times 1000 plus 1,
		// which rounds to 6, and 50000 gold gives 0.0022222223 times 40000 plus 50, which rounds
		// to 139.
		if (amount <= 0)
			return 0;

		if (amount <= 1000) // 1 000
			return 1;
		
		if (amount <= 5000) // 5 000
			return (int)Mathf.Round(0.00475f * (amount - 1000) + 1);
		
		if (amount <= 10000) // 10 000
			return (int)Mathf.Round(0.006f * (amount - 5000) + 20);
		
		if (amount <= 100000) // 100 000
			return (int)Mathf.Round(0.0022222223f * (amount - 10000) + 50);
		
		if (amount <= 1000000) // 1 000 000
			return (int)Mathf.Round(0.0019444445f * (amount - 100000) + 250);

		// over 1 000 000
		return (int)Mathf.Round(0.0006f * (amount - 1000000) + 2000);
	}
	
	/// <summary>
	/// Calculates skulls to rum amount required to build or train stuff
	/// </summary>
	/// <param name="amount">amount of rum</param>
	/// <returns>amount of skulls required to complete the transaction</returns>
	[Obfuscation(Feature = "inline", Exclude = false)]
	internal int RumToSkulls(int amount)
	{
		// Same shape as GoldToSkulls with rum breakpoints. For example, 20000 rum gives
		// 0.002352941 times 5000 plus 75, which rounds to 87.
		if (amount <= 0)
			return 0;
		
		if (amount <= 1000) // 1 000
			return 1;
		
		if (amount <= 7500) // 7 500
			return (int)Mathf.Round(0.0044615385f * (amount - 1000) + 1);
		
		if (amount <= 15000) // 15 000
			return (int)Mathf.Round(0.006f * (amount - 7500) + 30);
		
		if (amount <= 100000) // 100 000
			return (int)Mathf.Round(0.002352941f * (amount - 15000) + 75);
		
		if (amount <= 1000000) // 1 000 000
			return (int)Mathf.Round(0.0016944445f * (amount - 100000) + 275);
		
		// over 1 000 000
		return (int)Mathf.Round(0.0014f * (amount - 1000000) + 1800);
	}
	#endregion
	#region Censoring and Poll updating
	internal string CleanUpString(ref string p)
	{
		// The Censor is built from the word list on first use and reused for later calls,
		// including ContainsBadWords.
		if (censor == null)
			censor = new Censor(HardCodedJson.censoredWords);

		if (censor == null)
			return p;
		
		return censor.CensorText(ref p);
	}
	
	internal bool ContainsBadWords(ref string p)
	{
		// Shares the lazily built censor with CleanUpString.
		if (censor == null)
			censor = new Censor(HardCodedJson.censoredWords);

		if (censor == null)
			return false;
		
		return censor.HasBadWords(ref p);
	}

	internal bool CheckForUglyLanguage(string str)
	{
		// The name is sanitised first, so the bad-word check sees the same text a display name
		// would have, with emoji and banned characters removed and length cut to 15.
		string newStr = NetworkManager.SanitizeName(str);
		bool badWords = ContainsBadWords(ref newStr);

		return badWords;
	}
	#endregion
	
	#region Pirate Utilities

	/// <summary>
	/// Determines whether a string is object id
	/// </summary>
	/// <returns><c>true</c> if this instance is object id the specified s; otherwise, <c>false</c>.</returns>
	/// <param name="s">S.</param>
	internal static bool IsObjectId(string s)
	{
		// Only the length is checked, so any 24-character string counts as an object id.
		if (s == null)
			return false;
		
		return (s.Length == 24);
	}
	
	/// <summary>
	/// Escapes the string with WWW.EscapeURL
	/// </summary>
	internal static string EscapeString(string s)
	{
		return WWW.EscapeURL(s);
	}
	
	internal static string UnEscapeString(string s)
	{
		return WWW.UnEscapeURL(s);
	}

	/// <summary>
	/// Whitespace and control characters that RemoveUnwantedChars deletes one string at a time.
	/// </summary>
	static string[] badString = {
		"\u00A0", // NO-BREAK SPACE , C2 A0 ,Decimal a0
		"\u0009", // HORIZONTAL TABULATION , 09 ,
		"\u000A", // LINE FEED, 0A
		"\u000B", // VERTICAL TAB
		"\u000C", // FORM FEED
		"\u000D", // CARRIAGE RETURN
		"\u0085", // NEXT LINE(NEL)
		"\u1680", // Ogham Space Mark
		"\u2000", // EN QUAD
		"\u2001", // EM QUAD
		"\u2002", // EN SPACE
		"\u2003", // EM SPACE
		"\u2004", // THREE-PER-EM SPACE
		"\u2005", // FOUR-PER-EM SPACE
		"\u2006", // SIX-PER-EM SPACE
		"\u2007", // FIGURE SPACE
		"\u2008", // PUNCTUATION SPACE
		"\u2009", // THIN SPACE
		"\u200A", // HAIR SPACE
		"\u2028", // LINE SEPARATOR
		"\u2029", // PARAGRAPH SEPARATOR
		"\u202F", // NARROW NO-BREAK SPACE
		"\u205F", // MEDIUM MATHEMATICAL SPACE
		"\u3000", // IDEOGRAPHIC SPACE
		"\u0090"
	};
		
	/// <summary>
	/// Each listed character is removed wherever it appears. Ordinary spaces are kept.
	/// </summary>
	internal static string RemoveUnwantedChars(string s)
	{
		foreach(string c in badString)
			s = s.Replace(c, string.Empty);
		
		return s;
	}

	/// <summary>
	/// Quotes, backslashes, line breaks, tabs and dollar signs are dropped from sanitised text.
	/// </summary>
	static char[] badChars = { '"', '\\', '\n', '\t', '\r', '$' };
	internal static string SanitizeString(string s)
	{
		s = RemoveEmoji(s, String.Empty);
		// Splitting on the banned characters and joining with nothing deletes every occurrence.
		// For example, a"b$c becomes abc.
		return string.Join(String.Empty, s.Split(badChars));
	}

	/// <summary>
	/// Sanitizes the name - max 15 chars for display purposes.
	/// </summary>
	internal static string SanitizeName(string s)
	{
		s.Trim();
		// Sanitising runs before the cut, so removed characters do not count toward the 15.
		s = SanitizeString(s);
		// Cut to at most 15 characters and then trimmed, so a cut that ends in a space yields
		// fewer than 15.
		return s.Substring(0, Math.Min(s.Length, 15)).Trim();
	}

	/// <summary>
	/// Sanitizes the gang name - max 24 chars for gang overview (thus keep the preferred spacing).
	/// </summary>
	/// <returns>sanitized gang name</returns>
	/// <param name="s">input string</param>
	internal static string SanitizeGangName(string s)
	{
		s.Trim();
		s = SanitizeString(s);
		// Same steps as SanitizeName with a 24-character limit.
		return s.Substring(0, Math.Min(s.Length, 24)).Trim();
	}
	#endregion

	#region Compression

	// Compression using LZF
	internal static string LZFCompress(string s)
	{
		// Null or empty input is returned as is. Otherwise the ASCII bytes are compressed with
		// CLZF2 and base64-encoded. If compression throws, the original string is returned because
		// s was not reassigned.
		if (string.IsNullOrEmpty(s))
			return s;

		string i = s;
		try
		{
			// encode as base64 string
			s = Convert.ToBase64String(CLZF2.Compress(Encoding.ASCII.GetBytes(s)));
		}
		catch(Exception e)
		{
			Debug.Log("LZFCompress: Exception " + e.ToString() + " While Compressing " + s);
		}

		Debug.Log("LZFCompress: " + i + " -> " + s);
		return s;
	}

	internal static string LZFDecompress(string s)
	{
		if (string.IsNullOrEmpty(s))
			return s;

		// Text that is not base64 is returned unchanged, so plain uncompressed strings pass
		// through safely.
		if (!s.IsBase64String())
		{
			Debug.Log("Trying to decompress non base64 string: " + s);
			return s;
		}

		string i = s;

		Debug.LogWarning("LZFDecompress: Decompressing: " + i);

		try
		{
			// Base64 is decoded, decompressed and read back as ASCII. Any exception leaves s as
			// the input string.
			byte[] b = Convert.FromBase64String(s);
			byte[] d = CLZF2.Decompress(b);
			s = Encoding.ASCII.GetString(d);
		}
		catch(Exception e)
		{
			Debug.Log("LZFDecompress: Exception " + e.ToString() + " While Decompressing " + s);
		}

		Debug.Log("LZFDecompress: " + i + " -> " + s);
		return s;
	}

	/// <summary>
	/// Extracts the name from device name.
	/// </summary>
	/// <returns>The user name from device name.</returns>
	internal string GetUserNameFromDeviceName()
	{
		// Derives a user name from the device name. "Owner's Phone" gives "Owner", because
		// everything from the first apostrophe on is removed. Without an apostrophe, the first
		// parenthesised text is used, so "Phone (Owner)" gives "Owner". Otherwise the trimmed
		// device name is returned.
		string deviceName = SystemInfo.deviceName.Trim();
		string userName = deviceName;
		if (deviceName.Contains("'"))
		{
			int indexOfApostrophe = deviceName.IndexOf("'");
			userName = deviceName.Replace(deviceName.Substring(indexOfApostrophe), String.Empty);
		}
		else if (deviceName.Contains("("))
		{
			Match match = Regex.Match(deviceName, @"\((.*?)\)");
			if (match.Groups.Count > 1)
				userName = match.Groups[1].Value;
		}
		return userName.Trim();
	}
        #endregion

	/// <summary>
	/// Each frame flushes analytics, disposes finished WWW objects and checks for idling. The idle
	/// check runs only once TouchManager exists.
	/// </summary>
	private void Update()
	{
		UpdateConnectionErrors();
		UpdateDispose();

		if (TouchManager.Instance)
		{
			if (TouchManager.Instance.IsPressed || GUIManager.Instance.loadingSreenIsOn)
			{
				_lastActiveTime = Time.realtimeSinceStartup;
			}
			else
			{
				// The threshold is 240 seconds before now, floored at 0, so nothing counts as idle
				// during the first 240 seconds. For example, at 1000 s a last activity at 700 s is
				// below 760 and counts as idle.
				float inactiveTime = Mathf.Max(0,Time.realtimeSinceStartup - (240));
				if (_lastActiveTime < inactiveTime)
				{
					// idle for too long, ask for a restart
					if (this._restartDialog == null)
					{
						// ShowRestartDialog returns null while another restart dialog exists, in
						// which case this reference stays null and the call is repeated on later
						// idle frames.
						this._restartDialog = ShowRestartDialog("IDLE");
					}
					// also remove anything in queue for next restart
					ClearQueue();
				}
			}
		}
	}

	/// <summary>
	/// Records queued connection error events once DeltaDNA is initialised.
	/// </summary>
	private void UpdateConnectionErrors()
	{
		// Events stay queued until DDNA is initialised, so errors from before that point are still
		// recorded.
		if (!DDNA.Instance.IsInitialised)
		{
			return;
		}

		if (connectionErrorEvents.Count == 0)
		{
			return;
		}

		for (int i=0; i<this.connectionErrorEvents.Count; i++)
		{
			DDNA.Instance.RecordEvent("connection_error", this.connectionErrorEvents[i]);
		}
		// Cleared after recording, so each event is sent once.
		this.connectionErrorEvents.Clear();
	}

	#region Build version
	public static string GetBundleVersion ()
	{
		// Returns the same cached string as GetClientVersion, build type suffix included.
		return GetClientVersion ();
	}
	#endregion

    internal void LoadSaveState(string savestate)
    {
        // The save state goes inside a JSON object under "savestate", and the object's text is
        // posted as form field "data".
        JALROTIA_JSONObject data = new JALROTIA_JSONObject();
        data.AddField("savestate", savestate);

        string url = "/savestate/" + GameManager.Instance.PlayerId;
        Hashtable form = new Hashtable();
        form.Add("data", data.ToString());
        
		// The callback is created once and reused. Whatever the reply, it restarts the game. The
		// request is sent immediately as a blocker, so the queue starts no other send until it has
		// been handled.
		if(onSaveStateLoaded == null) onSaveStateLoaded = new Action<string>((obj) => { GameManager.Instance.Restart(); });
        RequestImmediate(url, form, onSaveStateLoaded, true, 100000);
    }

	/// <summary>
	/// Chooses the letter GetClientVersion appends: S, P or D.
	/// </summary>
	public enum ServerBuildType
	{
		Staging,
		Production,
		Development
	}

	/// <summary>
	/// One queued HTTP call. A null www means not sent yet. Send creates the WWW, IsDone polls it
	/// and detects stalls, IsError counts retries, and the queue clears www to force a resend.
	/// </summary>
	internal class NetworkRequest
	{
		internal bool secure;
		internal int requestId;
		internal float timeCreated;
		internal float timeSent;
		internal float timeLastProgressed;
		internal float progress;
		internal float uploadProgress;
		internal WWW www;
		internal bool timedout;
		internal bool cancelled;
		internal bool fullUrl;
		internal int Retry_Count;
		internal int priority;

		/// <summary>
		/// Requests start secure. NetworkQueue then overwrites the flag with m_ForceSecure. The
		/// headers argument is stored as given, so later changes to the caller's dictionary apply
		/// to later sends.
		/// </summary>
		internal NetworkRequest(string _url, Hashtable _form = null, Dictionary<string,string> _headers = null, Action<string> _onReady = null, bool _blocker = false, bool _fullUrl = false, int _priority = 0)
		{
			secure = true;
			url = _url;
			form = _form;
			headers = _headers;
			onReady = _onReady;
			blocker = _blocker;
			fullUrl = _fullUrl;

			// Takes the next global id, so ids follow creation order.
			requestId = RequestID++;
			timeCreated = Time.realtimeSinceStartup;
			timeSent = 0;
			timeLastProgressed = 0;
			progress = 0;
			uploadProgress = 0;
			www = null;
			timedout = false;
			cancelled = false;

			this.priority = _priority;

			if (blocker)
				Debug.LogWarning("Blocker request created: " + url);
		}

		/// <summary>
		/// Gets or sets the URL.
		/// </summary>
		/// <value>The URL of the request</value>
		internal string url { get; set; }

		/// <summary>
		/// Gets or sets the POST arguments.
		/// </summary>
		/// <value>POST args</value>
		internal Hashtable form { get; set; }

		/// <summary>
		/// Gets or sets the headers.
		/// </summary>
		/// <value>The security headers</value>
		internal Dictionary<string, string> headers { get; set; }

		/// <summary>
		/// Gets or sets the on ready callback.
		/// </summary>
		/// <value>The on ready after we get a response from the server</value>
		internal Action<string> onReady { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="NetworkManager+NetworkRequest"/> is blocker.
		/// </summary>
		/// <value><c>true</c> if blocker; otherwise, <c>false</c>.</value>
		internal bool blocker { get; set; }

		/// <summary>
		/// Send this request object to the server.
		/// </summary>
		/// <returns>WWW reply object to carry data from server.</returns>
		internal WWW Send()
		{
			// A cancelled request creates no WWW and returns null.
			if (IsCancelled())
				return null;

			// Every send or resend restarts the timing and progress baselines, so timeouts count
			// from this attempt.
			timeSent = Time.realtimeSinceStartup;
			timeLastProgressed = Time.realtimeSinceStartup;
			timedout = false;
			progress = 0;
			uploadProgress = 0;
			
			// A form makes a POST, with each entry converted to strings. A null form makes a GET.
			// fullUrl decides whether url is used as is or appended to SERVER_ADDRESS.
			if (form != null) 
			{
				var wform = new WWWForm();

				foreach (DictionaryEntry entry in form)
				{
					wform.AddField(entry.Key.ToString(), entry.Value.ToString());
				}

				if (fullUrl)
				{
					www = new WWW(url, wform.data, headers);
				}
				else
				{
					www = new WWW(NetworkManager.SERVER_ADDRESS + url, wform.data, headers);
				}
			}
			else 
			{
				if (fullUrl)
				{
					www = new WWW(url, null, headers);
				}
				else
				{
					www = new WWW(NetworkManager.SERVER_ADDRESS + url, null, headers);
				}
			}

			return www;
		}

		/// <summary>
		/// Is the request done for processing?
		/// </summary>
		/// <returns><c>true</c> if this instance is response to our request; otherwise, <c>false</c>.</returns>
		internal bool IsDone()
		{
			// Any change in upload or download progress resets the stall clock, so the timeout
			// measures time without progress rather than total time.
			if (www == null) return false;

			if (uploadProgress != www.uploadProgress || progress != www.progress)
			{
				timeLastProgressed = Time.realtimeSinceStartup;
				this.progress = www.progress;
				this.uploadProgress = www.uploadProgress;
				Debug.Log("NetworkRequest: Request " + requestId + ". URL: " + url + " Download progress: " + ((int)(progress*100)) + "% Upload progress: " + ((int)(uploadProgress * 100)) + "% Time Spent: " + (timeLastProgressed - timeSent).ToString("F2") + "s");
			}

			// check for progress timeout
			float timeout = GetRequestTimeOut();
			// A stall marks the request timed out and reports it as done, so the queue handles it
			// as an error. For example, a GET with one retry may stall 60 s before this triggers.
			if (IsSent() && (Time.realtimeSinceStartup - timeLastProgressed) > timeout)
			{
				Debug.LogWarning("NetworkRequest: Request " + requestId + ". URL: " + url + " Progress: " + (int)(progress * 100) + "% TIMEOUT: " + Time.realtimeSinceStartup + " / " + timeLastProgressed + " / " + timeout);
				timedout = true;
				return true;
			}

			return www.isDone;
		}

		/// <summary>
		/// Is the reply carrying error?
		/// </summary>
		/// <returns><c>true</c> if this instance is error; otherwise, <c>false</c>.</returns>
		internal bool IsError()
		{
			// Each call that sees a timeout or WWW error raises Retry_Count, up to
			// MAX_RETRY_COUNT. The queue calls it once per completed attempt.
			if ((timedout) || ((www != null) && www.error != null))
			{
				if (Retry_Count < MAX_RETRY_COUNT)
					Retry_Count++;
				Debug.LogWarning("NetworkRequest: Request " + requestId + ". URL: " + url + " retry: " + Retry_Count + "\n" + GetError());
			}
			// Returns true whenever GetError is non-null, which includes the case where no WWW
			// exists.
			return GetError() != null;
		}

		/// <summary>
		/// Gets the error.
		/// </summary>
		/// <returns>The error.</returns>
		internal string GetError()
		{
			// A timeout always reports "No response from server", even when the WWW also carries
			// an error.
			string e = (www == null) ? "<no WWW object>" : www.error;

			return timedout ? "No response from server" : e;
		}
		
		/// <summary>
		/// Is request sent already?
		/// </summary>
		/// <returns><c>true</c> if this instance is sent; otherwise, <c>false</c>.</returns>
		internal bool IsSent()
		{
			// timeSent stays 0 until Send sets it from the realtime clock.
			return timeSent > 0;
		}

		/// <summary>
		/// Is this request a blocker? =Will other pending requests be sent while this blocks?
		/// </summary>
		/// <returns><c>true</c> if this instance is blocker; otherwise, <c>false</c>.</returns>
		internal bool IsBlocker()
		{
			return blocker;
		}

		/// <summary>
		/// Cancel this request and unregister it
		/// </summary>
		internal void Cancel()
		{
			// Clearing onReady means a reply that arrives later is never delivered to the caller.
			onReady = null;
			cancelled = true;
			Debug.LogWarning(" Request id " + requestId + " " + url + " cancelled" + (IsSent() ? " (was sent)" : " (wasn't sent)"));
		}

		/// <summary>
		/// Is this request cancelled?
		/// </summary>
		/// <returns><c>true</c> if this instance is cancelled; otherwise, <c>false</c>.</returns>
		internal bool IsCancelled()
		{
			return cancelled;
		}

		/// <summary>
		/// Is the request using S3 server?
		/// </summary>
		/// <returns><c>true</c> if this instance is s3; otherwise, <c>false</c>.</returns>
		internal bool IsS3()
		{
			// Any URL containing the current bucket address counts as a bucket request.
			return url.Contains(NetworkManager.BUCKET_URL);
		}

		/// <summary>
		/// Gets the request time out. 
		/// </summary>
		/// <returns>The request time out based on this request type: post or get</returns>
		internal float GetRequestTimeOut()
		{
			// Auth, GET and bucket requests get a timeout that grows with retries. For example, a
			// 30 s base with 2 retries gives 90 s. Other POST requests get the fixed POST timeout.
			if (url == "/auth" || form == null || IsS3())
			{
				return REQUEST_TIMEOUT_GET + (REQUEST_TIMEOUT_GET * Retry_Count); //30 + 30 secs per retry
			}

			return REQUEST_TIMEOUT_POST;
		}

		/// <summary>
		/// Gets the progress of the serverside request
		/// </summary>
		/// <returns>get progress</returns>
		internal float GetProgress()
		{
			return progress;
		}

		/// <summary>
		/// Disposes the www reply request.
		/// </summary>
		internal void DisposeWWW()
		{
			// Hands this request's WWW to the shared deferred disposal list.
			NetworkManager.DisposeWWW(www);
		}
	}
}
#endregion
