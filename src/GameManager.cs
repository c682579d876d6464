/*
 * Central singleton that loads the authenticated player's record from the server and keeps it in a
 * PlayerData object. It writes that record back either at once or through a delayed save that
 * merges a burst of changes into one request. Authentication starts a chain: the player record is
 * fetched, then the XP table, store items and event parameters are read, and background coroutines
 * poll friends, gang invitations and chat counts while the player is in their own stronghold.
 * Every scene change first passes through the Loader scene, and OnLevelWasLoaded then continues to
 * the wanted scene or asset bundle and runs setup for the level type. Gold and rum live partly in
 * building storages and partly as overflow in playerData, so every add, remove and total combines
 * both. A restart tears down the persistent objects, destroys this manager and loads the Loader
 * scene again.
 */
using DeltaDNA;
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// Derives from Singleton&lt;GameManager&gt;, so other code reaches it through
/// Singleton&lt;GameManager&gt;.Instance; instance state is lost when a restart destroys this
/// object, while the static flags, events and counters below keep their values across the new
/// instance.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// Restart sets this before the teardown coroutine runs, and DoRestart clears it just before
    /// the Loader scene is loaded again; while it is set, Restart ignores further calls and the
    /// low-memory handler returns early.
    /// </summary>
    public static bool ApplicationIsRestarting = false;
    /// <summary>
    /// Set after the first quit save so that save runs only once; the low-memory handler also
    /// checks it and does nothing while the app is closing.
    /// </summary>
    public static bool ApplicationIsQuitting = false;

    public Camera _mainCamera;
    /// <summary>
    /// Time.time of the last forced asset unload and garbage collection, used to keep those at
    /// least ten seconds apart.
    /// </summary>
    private float LastCleanup = 0;
    /// <summary>
    /// Frame number of the most recent change to a cached player value; the setters for skulls, XP,
    /// level, notoriety, special currency and retention id, and every finished scene load, stamp it
    /// with Time.frameCount.
    /// </summary>
    public static int CacheUpdateFrame;
    /// <summary>
    /// Holds the newest pending delayed save; each later delayed save overwrites it, so a burst of
    /// changes is sent as one request carrying the final state. Null means nothing is waiting.
    /// </summary>
    private PlayerSaveRequest _queuedPlayerInfo = null;
    /// <summary>
    /// Friends keyed by player id, rebuilt from scratch on every friends response; null until the
    /// first response arrives, which is why the lookups below check for null.
    /// </summary>
    private Dictionary<string, PlayerInfo> _friends = null;
    /// <summary>
    /// Invitations from the last poll, split by direction: received holds those whose sender is not
    /// this player, sent holds this player's own. Both lists are cleared and refilled on every poll
    /// response, and InviteFriend adds local entries between polls.
    /// </summary>
    internal List<friendInvite> friendInvitationsReceived = new List<friendInvite>();
    internal List<friendInvite> friendInvitationsSent = new List<friendInvite>();
    internal static System.Action OnFriendInvitesUpdated;
    internal static System.Action OnFriendsUpdated;
    internal static System.Action OnGangInvitationsUpdated;
    internal static System.Action OnGangUpdated;
    internal static System.Action OnDataSaved = null;
    /// <summary>
    /// Starts as an empty lambda so LevelUp can invoke it without a null check; listeners attach
    /// with +=, and the argument is the new level number.
    /// </summary>
    internal static System.Action<int> OnLevelUp = new System.Action<int>(a => { });
    internal static System.Action<int> OnLevelUpPanelClose = new System.Action<int>(a => { });
    /// <summary>
    /// Filled from the Facebook profile after login; compared with the saved id so that only a
    /// changed id causes a save.
    /// </summary>
    public static string FacebookID = string.Empty;


    public string FacebookFriendInviteUrl;
    public string FacebookFriendInviteImage;
    /// <summary>
    /// Realtime and server time captured when the app goes to the background; on return they give
    /// the length of the absence measured two ways.
    /// </summary>
    float m_PauseTime = 0.0f;
    DateTime m_PauseServerTime;
    public static bool isLoadingLevel = false;
    /// <summary>
    /// Set when the app goes to the background; otherwise changed only through the GameIsPaused
    /// property.
    /// </summary>
    private bool paused = false;
    /// <summary>
    /// Seconds of realtime spent in the background during the last pause, exposed through
    /// pausedTime and tested against the 25-second restart limit.
    /// </summary>
    private float fDownTime;

    private ChatMessageCountHandler chatMessageHandler;
    internal ChatTimestampHandler chatTimestampHandler;
    internal CampaignMissions _campaignMissions;
    /// <summary>
    /// One-shot flag: the next return from the background skips the restart check, and the flag is
    /// cleared on that return whether or not a restart would have happened.
    /// </summary>
    public static bool skipRestartWhenReturning = false;

    /// <summary>
    /// Set once an attack check has finished or been skipped, whether or not any attacks came back.
    /// </summary>
    public bool hasAttackNoticeReceived = false;

    public static System.Action onPlayerLoaded;
    public static System.Action onPlayerStrongholdLoaded;

    public static System.Action onAllBuildersBusy;
    public static System.Action<string> onWatchAdButtonClicked;
    public static System.Action<string> onNoAdAvailable;

    // For "Start defending"on PVP screen
    public static System.Action onChangedFromVisitToAttack;


    public delegate void LevelLoadRequested(LevelType levelType);
    /// <summary>
    /// Raised from LoadLevel before the scene switch begins, carrying only the requested level
    /// type.
    /// </summary>
    public static event LevelLoadRequested OnLevelLoadRequested;

    public delegate void LevelLoaded(LevelData levelData);
    /// <summary>
    /// Raised once the requested scene is ready, from OnLevelWasLoadedCoroutine for built-in scenes
    /// or from WaitForSharedData for asset bundle levels.
    /// </summary>
    public static event LevelLoaded OnLevelLoaded;

    public static System.Action onGoldChanged;
    public static System.Action onRumChanged;


    public class PveLevelData
    {
        public int goldAmount; // loot given straight
        public int rumAmount;
    }

    /// <summary>
    /// Unity calls this on quit. The flag check keeps the immediate save from running a second
    /// time, and setting the flag afterwards tells the rest of the class the app is closing.
    /// </summary>
    void OnApplicationQuit()
    {
        if (!ApplicationIsQuitting)
        {
            SavePlayerData(true);
        }
        ApplicationIsQuitting = true;
    }

    public GameObject uiAnchor;
    /// <summary>
    /// Caches Camera.main on first use and again after the cached camera is destroyed, because a
    /// destroyed Unity object compares equal to null.
    /// </summary>
    public Camera mainCamera
    {
        get
        {
            if (_mainCamera == null)
            {
                _mainCamera = Camera.main;
            }
            return _mainCamera;
        }
    }

    /// <summary>
    /// Answers a low-memory message by unloading unused assets and forcing a garbage collection,
    /// but not while quitting, restarting or loading a level. Runs are spaced by at least ten
    /// seconds: with the last run at 100 seconds, a warning at 105 does nothing and one at 111
    /// runs.
    /// </summary>
    public void ReceivedLowMemoryWarning(string message)
    {
        Debug.LogWarning("Low memory warning received");

        if (ApplicationIsQuitting)
        {
            return;
        }

        if (ApplicationIsRestarting)
        {
            return;
        }

        if (isLoadingLevel)
        {
            return;
        }

        if (Time.time - LastCleanup > 10)
        {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            LastCleanup = Time.time;
        }
    }

    #region FacebookSDK

    /// <summary>
    /// Reports whether FacebookCombo currently holds a valid session; the value is read fresh on
    /// every access.
    /// </summary>
    internal static bool IsConnectedToFacebook
    {
        get
        {
            bool isFacebookConnected = false;
#pragma warning disable 0219
            isFacebookConnected = FacebookCombo.isSessionValid();
#pragma warning restore 0219
            return isFacebookConnected;
        }
    }
    #endregion

    internal bool GameIsPaused
    {
        get { return paused; }
        set { paused = value; }
    }

    /// <summary>
    /// Length of the last background period in seconds of realtime, set when the app returns.
    /// </summary>
    internal float pausedTime
    {
        get { return fDownTime; }
    }

    /// <summary>
    /// The live player record. OnPlayerDataReceived replaces it with a new object, so a reference
    /// taken before a reload keeps pointing at the old data; the properties below always read the
    /// current one.
    /// </summary>
    internal PlayerData playerData = new PlayerData();
    internal string _newlyRequestedName;
    /// <summary>
    /// XP table keyed by level number; created empty on every network authentication and filled
    /// from the config dataset once the player record has loaded.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, XPLevelData> xpLevels;
    /// <summary>
    /// Store entries grouped by category; OnStoreDataReceived appends to the lists as it parses the
    /// dataset.
    /// </summary>
    private System.Collections.Generic.Dictionary<StoreCategory, List<StoreData>> storeDatas = new Dictionary<StoreCategory, List<StoreData>>();
    private float samsungFreeLowBounds = 1; // default limits will give a new price always, even if no game parameter is received
    private float samsungFreeHighBounds = 0;
    private bool storeDataReceived;
    /// <summary>
    /// Set when a level-up happens outside the player's own stronghold, where rewards are paid at
    /// once; ShowPossibleLevelUp reads and clears it on the next stronghold load to show the
    /// deferred screen.
    /// </summary>
    private bool levelUpPending;
    /// <summary>
    /// Level whose rewards were already paid before its screen opened, so closing that screen does
    /// not pay them again; -1 when no level is marked.
    /// </summary>
    private int levelUpRewardsPaidLevel = -1;
    /// <summary>
    /// Daily card draws left, as last reported by the server and reduced locally by UsedDraw.
    /// </summary>
    private int _numDraws;
    private int _daysInRow;
    private int _numStreak;
    private int _friendCount;
    /// <summary>
    /// Game speed multiplier mirrored into Time.timeScale; 0 means paused, with unPauseSpeed
    /// holding the speed to return to.
    /// </summary>
    private int speedFactor;
    internal int unPauseSpeed;
    /// <summary>
    /// Brawl schedule in UTC. The old start time is the start of the current period; the new start
    /// time is MaxValue until a later start has been fetched.
    /// </summary>
    private DateTime brawlEndTime;
    private DateTime brawlNewStartTime;
    private DateTime brawlOldStartTime;
    internal bool CombatEnabled;
    internal bool isEventRunning;
    /// <summary>
    /// Event type taken from the SPECIAL_EVENT_TYPE_ALTERNATE parameter; SavePlayerData writes it
    /// as last_event so the next session can tell whether the event changed.
    /// </summary>
    internal eEventType currentEvent;
    internal DateTime eventStart;
    internal DateTime eventEnd;
    internal int eventTappableMinTime;
    internal int eventTappableMaxTime;
    internal int eventTappableRewardTreasure;
    internal int eventTappableRewardCatch;
    /// <summary>
    /// Hours that the special gold and rum buffs last, read from the EASTER_BOOST_DURATION
    /// parameter.
    /// </summary>
    internal int eventBoostDuration;
    internal int PearlBoostDuration;
    internal int watchAdReward;
    internal bool showWatchAd;
    internal int eventStatueLevel;
    internal bool eventSeen;
    internal bool regift;
    private bool hasMapEverBeenLoaded;
    internal static bool instantFinishVisible = false;
    internal int toplist_Browse_Cost;
    /// <summary>
    /// Pause between rounds of the friend, gang and chat polls, built from the FRIEND_INV_POLL_TIME
    /// parameter. Until that parameter arrives the field is null, and a coroutine that yields null
    /// resumes on the next frame.
    /// </summary>
    private WaitForSeconds socialUpgradeIndicatorWait;
    internal int pearl_reward_rat;
    internal int pearl_reward_seagull;
    internal int pearl_reward_chest;
    /// <summary>
    /// Ids of in-flight league and brawl requests. -1 means idle; each loader sends a new request
    /// only while its id is -1 and the reply handler sets it back, so repeated calls do not stack
    /// requests.
    /// </summary>
    private int _endReq = -1;
    private int _startReq = -1;
    private int _loadReq = -1;
    private int _combReq = -1;
    /// <summary>
    /// When set, the next brawl start-time reply is stored as the start of the current period
    /// instead of the upcoming one.
    /// </summary>
    private bool initTime;
    /// <summary>
    /// True while a friend-invite request is in flight; both the poll loop and FriendInviteUpdate
    /// check it, so at most one such request runs at a time.
    /// </summary>
    private bool requestingFriendData;
    private bool checkingFriendInvites;
    /// <summary>
    /// Keeps a second gang-invitation poll coroutine from starting; it is cleared only when the
    /// poll loop ends.
    /// </summary>
    private bool isUpgradingGangInvitations;
    private bool requestingGangInvitationsData;
    /// <summary>
    /// Id of the save request now in flight, or -1. Immediate saves cancel it, and the delayed save
    /// waits until it is back at -1.
    /// </summary>
    private int requestId = -1;
    private bool m_ShowDailyCardGame;
    /// <summary>
    /// Callback handed to UpdateDraws; it is kept and called on every later draws response,
    /// including those started by a stronghold load.
    /// </summary>
    private System.Action<int> m_OnDrawsUpdated;

    public CampaignMissions CampaignMissions
    {
        get
        {
            return _campaignMissions;
        }
    }



    /// <summary>
    /// Unity calls this when the app goes to or returns from the background. Leaving schedules
    /// notifications, records realtime and server time and saves at once; returning cancels those
    /// notifications and may restart the game.
    /// </summary>
    void OnApplicationPause(bool bPause)
    {
        if (NetworkManager.Instance == null)
        {
            return;
        }

        Debug.LogWarning(name + ".OnApplicationPause() " + bPause + " at " + Time.realtimeSinceStartup + " ServerTime: " + NetworkManager.Now);

        if (NotificationManager.Instance != null)
        {
            if (bPause)
            {
                NotificationManager.Instance.AddScheduledNotifications();
            }
            else
            {
                NotificationManager.Instance.CancelScheduledNotifications();
            }
        }
        
        if (bPause)
        {
            paused = true;
            m_PauseTime = Time.realtimeSinceStartup;
            m_PauseServerTime = NetworkManager.Now;

            PirateEventCreator.SessionPaused();
            if (playerData != null && !string.IsNullOrEmpty(playerData.PlayerId))
            {
                Debug.Log("Trying to SavePlayerData()");
                SavePlayerData(true);
            }
        }
        else
        {
            // Downtime is measured in realtime and as the difference of server clocks, so a long
            // absence is caught even if one of the two clocks did not advance.
            fDownTime = Time.realtimeSinceStartup - m_PauseTime;
            TimeSpan timeDiff = NetworkManager.Instance.CompareTimeStamp(NetworkManager.Now, m_PauseServerTime);
            Debug.Log("Server time diff: " + timeDiff.ToString());
            // The one-shot skip flag is used up here whether or not a restart would have been
            // needed.
            bool restart = !skipRestartWhenReturning;
            skipRestartWhenReturning = false;


            // A restart needs more than 25 seconds away by realtime, or a server clock difference
            // beyond 25 seconds in either direction, and a loaded player. Example: 10 seconds of
            // realtime with a 40-second server difference still qualifies.
            if (restart
            && (fDownTime > 25f || timeDiff.TotalSeconds > 25 || timeDiff.TotalSeconds < -25)
            && playerData != null && !string.IsNullOrEmpty(playerData.PlayerId))
            {
                // Each check below cancels the restart while something that a teardown would
                // interrupt is running: a purchase, a friend load, a Facebook login or an ad.
                if (restart && PurchaseManager.purchaseInProgress)
                {
                    restart = false;
                }
                if (restart && SocialManager.Instance && SocialManager.Instance.m_bLoadingFriends)
                {
                    restart = false;
                }
                if (restart && SettingsScreen.loggingInToFacebook)
                {
                    restart = false;
                }
                if (restart && AdController.WatchingAd)
                {
                    restart = false;
                }

                if (restart)
                {
                    Debug.Log("Downtime was " + fDownTime.ToString("N2") + "s, Restarting.");
                    // Restart only starts a coroutine, so TenjinWrapper.Connect runs before the
                    // teardown has finished.
                    Restart();
                    TenjinWrapper.Connect();
                }
            }

        }
    }

    /// <summary>
    /// Starts the teardown coroutine only once; calls made while a restart is already running just
    /// clear the skip flag.
    /// </summary>
    internal void Restart()
    {
        skipRestartWhenReturning = false;
        if (!ApplicationIsRestarting)
        {
            ApplicationIsRestarting = true;
            StartCoroutine(DoRestart());
        }
    }

    /// <summary>
    /// Tears down the running game and boots it again from the Loader scene. It waits for receipt
    /// validation and purchases, flushes a queued save, blanks the cameras, lets every
    /// DontDestroyOnLoad object react to OnApplicationRestart, resets managers, destroys those
    /// objects and finally this manager's own object.
    /// </summary>
    IEnumerator DoRestart()
    {
        GUIManager.Instance.ShowLoadingScreen();
        Debug.Log("**************** RESTART ****************");
        if (PurchaseManager.validateReceiptInProgress)
        {
            // Waits at most the post timeout plus five seconds, in half-second steps; if
            // validation is still flagged after that, the flag is forced off so the restart can go
            // on.
            PurchaseManager.validateReceiptWait = NetworkManager.REQUEST_TIMEOUT_POST + 5;
            while (PurchaseManager.validateReceiptInProgress && PurchaseManager.validateReceiptWait > 0)
            {
                Debug.Log("* Purchase in progress, pending restart: " + PurchaseManager.validateReceiptWait);
                PurchaseManager.validateReceiptWait -= 0.5f;
                yield return Yielders.Get(0.5f);
            }
            Debug.Log("* Done! Now restarting.");
            PurchaseManager.validateReceiptInProgress = false;
        }


        // Same bounded wait for an open purchase, reusing the same countdown field; unlike the
        // validation flag, this flag is left as it is afterwards.
        if (PurchaseManager.purchaseInProgress)
        {
            PurchaseManager.validateReceiptWait = NetworkManager.REQUEST_TIMEOUT_POST + 5;
            while (PurchaseManager.purchaseInProgress && PurchaseManager.validateReceiptWait > 0)
            {
                Debug.Log("* Purchase in progress, pending restart: " + PurchaseManager.validateReceiptWait);
                PurchaseManager.validateReceiptWait -= 0.5f;
                yield return Yielders.Get(0.5f);
            }
            Debug.Log("* Done! Now restarting.");
        }


        // A queued delayed save would be lost when this object is destroyed, so it is sent at
        // once; the immediate path rebuilds the payload from the current data rather than sending
        // the queued one.
        if (_queuedPlayerInfo != null)
        {
            SavePlayerData(true);
        }

        yield return Yielders.Get(0.5f);
        //Scene change doesn't immediately turn off cameras so do it by hand.

        for (int i = 0; i < Camera.allCamerasCount; i++)
        {
            Camera.allCameras[i].clearFlags = CameraClearFlags.Nothing;
            Camera.allCameras[i].cullingMask = 0;
        }
        yield return null;

        List<GameObject> objToDestroy = new List<GameObject>();

        // Objects carrying the DontDestroyOnLoad component survive scene loads, so they are
        // gathered here and destroyed by hand before the Loader scene is loaded again.
        DontDestroyOnLoad[] objs = GameObject.FindObjectsOfType<DontDestroyOnLoad>();
        Debug.Log("Found " + objs.Length + " DontDestroyOnLoad components. Processing and deleting them...");
        for (int i = 0; i < objs.Length; i++)
        {
            DontDestroyOnLoad ddl = objs[i];
            if (ddl == null || ddl.gameObject == null)
            {
                Debug.Log("This object was already deleted.");
            }
            else
            {
                Debug.Log(ddl.name + ": " + i + " Sending OnApplicationQuit to object with DontDestroyOnLoad ");
                // With DontRequireReceiver, objects that have no OnApplicationRestart method are
                // not an error; every live object is queued for destruction either way.
                ddl.SendMessage("OnApplicationRestart", SendMessageOptions.DontRequireReceiver);
                objToDestroy.Add(ddl.gameObject);
            }
        }
        yield return null;

        Debug.Log("Purchase: Restarting resumed");

        if (BackgroundCamera.instance)
        {
            BackgroundCamera.instance.gameObject.SetActive(true);
        }

        // Goes through the property, so Time.timeScale returns to 1 in case the game was paused or
        // sped up.
        SpeedFactor = 1;
        GameManager.ApplicationIsRestarting = true;

        ToolKit.ClearAllAnimations();

        if (PurchaseManager.Instance != null)
        {
            PurchaseManager.Instance.OnRestart();
        }
        BuildScenes.Instance.OnRestart();

        Debug.Log("Clear building instances");
        Building.ClearInstances();

        yield return null;

        // Some queued objects may already be gone, so nulls are skipped; this manager's own object
        // is excluded because it is destroyed last, after the loop.
        int i2;
        for (i2 = 0; i2 < objToDestroy.Count; i2++)
        {
            GameObject g = objToDestroy[i2];
            if (g == null)
            {
                continue;
            }

            if (g == gameObject)
            {
                Debug.Log("Skipped gamemanager delete");
            }
            else
            {
                Debug.Log(i2 + " Destroy " + g.name);
                DestroyImmediate(g);
            }
        }
        objToDestroy.Clear();

        Debug.Log("delete gamemanager");

        // The singleton instance is destroyed here; the restart flag is then cleared and
        // Loader.Running reset before the Loader scene is loaded again.
        DestroyImmediate(gameObject);
        ApplicationIsRestarting = false;
        Debug.Log("Load loader");
        Loader.Running = false;
        Application.LoadLevel("Loader");
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Debug.Log("Restart done!");
    }

    /// <summary>
    /// This check and the two below answer false until some level has been requested.
    /// </summary>
    public bool IsInPlayerStronghold()
    {
        return CurrentLevel != null && CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD;
    }

    public bool IsInEnemyStronghold()
    {
        return CurrentLevel != null && CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD;
    }

    public bool IsInPvE()
    {
        return CurrentLevel != null && CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP;
    }

    public Dictionary<StoreCategory, List<StoreData>> StoreDatas
    {
        get { return storeDatas; }
    }

    /// <summary>
    /// Setting the flag changes playerData and queues a delayed save.
    /// </summary>
    internal bool SamsungFreeUsed
    {
        get { return playerData.SamsungFreeUsed; }
        set
        {
            playerData.SamsungFreeUsed = value;
            SavePlayerData();
        }
    }

    internal float SamsungFreeLowBounds
    {
        get { return samsungFreeLowBounds; }
    }

    internal float SamsungFreeHighBounds
    {
        get { return samsungFreeHighBounds; }
    }

    internal bool StoreDataReceived
    {
        get { return storeDataReceived; }
    }

    /// <summary>
    /// Set when a draws response arrives, and reset when a stronghold load requests the draws
    /// again.
    /// </summary>
    public bool drawsReceived
    {
        get;
        private set;
    }

    internal bool HasDraws()
    {
        return _numDraws > 0;
    }

    /// <summary>
    /// Consumes draws without going below zero: with 5 draws, using 2 leaves 3 and using 7 leaves
    /// 0.
    /// </summary>
    internal void UsedDraw(int drawAmount)
    {
        if (_numDraws <= drawAmount)
        {
            _numDraws = 0;
        }
        else
        {
            _numDraws -= drawAmount;
        }
    }

    internal int LongestStreak()
    {
        return _numStreak;
    }

    /// <summary>
    /// Also sets Time.timeScale, so 0 freezes time-scaled updates and 2 runs them twice as fast.
    /// </summary>
    internal int SpeedFactor
    {
        get { return speedFactor; }
        set
        {
            speedFactor = value;
            Time.timeScale = speedFactor;
        }
    }

    /// <summary>
    /// Steps the speed through 1, 2 and 4, wrapping to 1 when doubling reaches 8. While paused the
    /// new speed is not applied but stored for TogglePause. Example: speed 4 doubles to 8 and wraps
    /// to 1; paused with unPauseSpeed 2, the stored speed becomes 4.
    /// </summary>
    internal void NextSpeed()
    {
        int nextSpeed = SpeedFactor * 2;
        // A current speed of 0 means paused, so the doubling starts from the remembered speed.
        if (nextSpeed == 0)
        {
            nextSpeed = unPauseSpeed * 2;
        }
        // Also catches zero and negative results, such as when unPauseSpeed has never been set.
        if (nextSpeed >= 8 || nextSpeed < 1)
        {
            nextSpeed = 1;
        }

        if (SpeedFactor > 0)
        {
            SpeedFactor = nextSpeed;
        }
        else
        {
            unPauseSpeed = nextSpeed;
        }
    }

    /// <summary>
    /// Pausing remembers the current speed and sets the speed to 0; unpausing restores the
    /// remembered one.
    /// </summary>
    internal void TogglePause()
    {
        if (SpeedFactor > 0)
        {
            unPauseSpeed = SpeedFactor;
            SpeedFactor = 0;
        }
        else
        {
            SpeedFactor = unPauseSpeed;
        }
    }

    internal DateTime BrawlEndTime
    {
        get { return brawlEndTime; }
    }

    internal DateTime BrawlNewStartTime
    {
        get { return brawlNewStartTime; }
    }

    internal DateTime BrawlOldStartTime
    {
        get { return brawlOldStartTime; }
    }

    /// <summary>
    /// The level most recently passed to LoadLevel; it is set before its scene has finished
    /// loading.
    /// </summary>
    public LevelData CurrentLevel
    {
        get { return requestedLevel; }
    }

    internal bool IsIPad()
    {
        return true;
    }

    /// <summary>
    /// Campaign progress comes from CampaignMissions, which is added only after a player record
    /// loads; before that both of these queries answer false.
    /// </summary>
    internal bool IsLevelConquered(string id)
    {
        if (_campaignMissions == null)
        {
            return false;
        }
        return _campaignMissions.IsLevelConquered(id);
    }

    internal bool HasLevelBeenPlayed(string id)
    {
        if (_campaignMissions == null)
        {
            return false;
        }
        return _campaignMissions.HasLevelBeenPlayed(id);
    }

    /// <summary>
    /// Called when storage capacity grows: overflow gold held in playerData is offered to the
    /// storages, and what they cannot take stays as overflow. Example: 50 overflow with room for 40
    /// leaves 10 and queues a save; if the storages take nothing, no save is made.
    /// </summary>
    internal void GoldStorageIncreased()
    {
        if (playerData.Gold > 0)
        {
            int overflowBefore = playerData.Gold;
            if (BuildingManager.Instance != null)
            {
                playerData.Gold = BuildingManager.Instance.AddGoldToStorages(overflowBefore);
                if (playerData.Gold != overflowBefore)
                {
                    Debug.Log("Gold storage increased - Overflow before: " + overflowBefore.ToString() + " Overflow after: " + playerData.Gold.ToString());
                    SavePlayerData();
                }
            }
        }
    }

    internal void AddSkulls(int amount)
    {
        Skulls += amount;
    }

    /// <summary>
    /// Overload for callers that do not need the overflow amount; it starts overflow at 0.
    /// </summary>
    internal int AddGold(int amount, bool AllowOverFlow)
    {
        int overflow = 0;
        return AddGold(amount, AllowOverFlow, ref overflow);
    }

    /// <summary>
    /// Fills building storages first; the part they cannot hold is overflow, kept in
    /// playerData.Gold when allowed and dropped otherwise. Example: adding 100 with room for 70
    /// leaves overflow 30, so the result is 100 when allowed and 70 when not. Without a
    /// BuildingManager no storage is filled and overflow keeps the value the caller passed in.
    /// </summary>
    internal int AddGold(int amount, bool AllowOverFlow, ref int overflow)
    {
        int added = 0;
        if (BuildingManager.Instance != null)
        {
            overflow = BuildingManager.Instance.AddGoldToStorages(amount);
            added = amount - overflow;
        }

        if (overflow > 0)
        {
            Debug.Log("Overflow gold (" + overflow.ToString() + ")");
            if (AllowOverFlow)
            {
                playerData.Gold += overflow;
                Debug.Log("Overflow Allowed, gold is stored");
                added += overflow;
            }
            else
            {
                Debug.Log("Overflow isn't Allowed, gold is lost");
            }
        }

        // Only the amount actually kept counts toward the lifetime GoldEarned total, and the
        // change event fires only when something was added.
        playerData.GoldEarned += added;
        if (added > 0 && onGoldChanged != null)
        {
            onGoldChanged();
        }
        return added;
    }

    /// <summary>
    /// Spends overflow gold in playerData first and takes only the rest from storages. Example: 30
    /// overflow and a cost of 100 empties the overflow and removes 70 from storages. GoldSpent
    /// grows by the full cost, whatever the player actually had.
    /// </summary>
    internal void RemoveGold(int amount)
    {
        playerData.GoldSpent += amount;
        int remaining = amount;
        if (playerData.Gold > 0)
        {
            if (playerData.Gold - remaining >= 0)
            {
                playerData.Gold -= remaining;
                remaining = 0;
            }
            else
            {
                remaining -= playerData.Gold;
                playerData.Gold = 0;
            }
        }

        // onGoldChanged fires only when storages were charged; a cost paid entirely from overflow
        // gold raises no event here.
        if (remaining > 0)
        {
            if (BuildingManager.Instance != null)
            {
                BuildingManager.Instance.RemoveGoldFromStorages(remaining);
            }
            if (onGoldChanged != null)
            {
                onGoldChanged();
            }
        }
    }

    /// <summary>
    /// Total gold is overflow plus the amount held in storages; CanAfford compares prices against
    /// this total.
    /// </summary>
    internal int GetGoldAmount()
    {
        int gold = playerData.Gold;
        if (BuildingManager.Instance != null)
        {
            gold += BuildingManager.Instance.GetGoldAmountInStorages();
        }
        return gold;
    }

    /// <summary>
    /// Only storage capacity counts toward the maximum, so overflow can push GetGoldAmount above
    /// it.
    /// </summary>
    internal int GetGoldAmountMax()
    {
        if (BuildingManager.Instance != null)
        {
            return BuildingManager.Instance.GoldStorageSpace;
        }
        return 0;
    }

    /// <summary>
    /// Display-only amounts set and cleared by callers; nothing in this class adds them to the real
    /// balances.
    /// </summary>
    public int fakeGoldAmount { get; private set; }
    public int fakeRumAmount { get; private set; }
    public int fakeSkullAmount { get; private set; }

    public void ResetFakeResourceAmounts()
    {
        fakeGoldAmount = 0;
        fakeRumAmount = 0;
        fakeSkullAmount = 0;
    }

    public void SetFakeResourceAmounts(int gold, int rum, int skulls)
    {
        fakeGoldAmount = gold;
        fakeRumAmount = rum;
        fakeSkullAmount = skulls;
    }

    /// <summary>
    /// Rum counterpart of GoldStorageIncreased: overflow rum moves into the new storage space, the
    /// leftover stays in playerData.Rum, and a save is queued only when something moved.
    /// </summary>
    internal void RumStorageIncreased()
    {
        if (playerData.Rum > 0)
        {
            int overflowBefore = playerData.Rum;
            if (BuildingManager.Instance != null)
            {
                playerData.Rum = BuildingManager.Instance.AddRumToStorages(overflowBefore);
                if (playerData.Rum != overflowBefore)
                {
                    Debug.Log("Rum storage increased - Overflow before: " + overflowBefore.ToString() + " Overflow after: " + playerData.Rum.ToString());
                    SavePlayerData();
                }
            }
        }
    }

    internal int AddRum(int amount, bool AllowOverFlow)
    {
        int overflow = 0;
        return AddRum(amount, AllowOverFlow, ref overflow);
    }

    /// <summary>
    /// Same storage-first rule as AddGold: storages take what fits, overflow is kept or dropped
    /// according to AllowOverFlow, and RumEarned counts only what was kept.
    /// </summary>
    internal int AddRum(int amount, bool AllowOverFlow, ref int overflow)
    {
        int added = 0;
        if (BuildingManager.Instance != null)
        {
            overflow = BuildingManager.Instance.AddRumToStorages(amount);
            added = amount - overflow;
        }

        if (overflow > 0)
        {
            Debug.Log("Overflow rum (" + overflow.ToString() + ")");
            if (AllowOverFlow)
            {
                playerData.Rum += overflow;
                Debug.Log("Overflow Allowed, rum is stored");
                added += overflow;
            }
            else
            {
                Debug.Log("Overflow isn't Allowed, rum is lost");
            }
        }

        playerData.RumEarned += added;
        if (added > 0 && onRumChanged != null)
        {
            onRumChanged();
        }
        return added;
    }

    /// <summary>
    /// Spends overflow rum first, then the rest from storages; RumSpent records the full amount
    /// asked for, and onRumChanged fires only when storages were charged.
    /// </summary>
    internal void RemoveRum(int amount)
    {
        playerData.RumSpent += amount;
        int remaining = amount;
        if (playerData.Rum > 0)
        {
            if (playerData.Rum - remaining >= 0)
            {
                playerData.Rum -= remaining;
                remaining = 0;
            }
            else
            {
                remaining -= playerData.Rum;
                playerData.Rum = 0;
            }
        }

        if (remaining > 0)
        {
            if (BuildingManager.Instance != null)
            {
                BuildingManager.Instance.RemoveRumFromStorages(remaining);
            }
            if (onRumChanged != null)
            {
                onRumChanged();
            }
        }
    }

    /// <summary>
    /// Rum totals follow the gold pattern: overflow plus storage contents here, and storage
    /// capacity alone as the maximum below.
    /// </summary>
    internal int GetRumAmount()
    {
        int rum = playerData.Rum;
        if (BuildingManager.Instance != null)
        {
            rum += BuildingManager.Instance.GetRumAmountInStorages();
        }
        return rum;
    }

    internal int GetRumAmountMax()
    {
        if (BuildingManager.Instance != null)
        {
            return BuildingManager.Instance.RumStorageSpace;
        }
        return 0;
    }

    /// <summary>
    /// The leader counts as alive once its respawn time is not later than the server's current
    /// time; a respawn time of MinValue therefore means alive.
    /// </summary>
    internal bool IsLeaderAlive()
    {
        return LeaderManager.Instance.Leader_RespawnTime <= NetworkManager.Now;
    }

    /// <summary>
    /// Setting skulls records the change in lifetime totals: 100 to 130 adds 30 to SkullsEarned and
    /// reports the gain to TrackCurrencies, 130 to 90 adds 40 to SkullsSpent. Unlike most setters
    /// here it saves immediately, then stamps CacheUpdateFrame and asks the HUD to refresh.
    /// </summary>
    internal int Skulls
    {
        get { return playerData.Skulls; }
        set
        {
            int previous = playerData.Skulls;
            playerData.Skulls = value;
            int difference = playerData.Skulls - previous;
            if (difference > 0)
            {
                playerData.SkullsEarned += difference;
                TrackCurrencies.TrackSkullGain(difference);
            }
            else if (difference < 0)
            {
                playerData.SkullsSpent += Mathf.Abs(difference);
            }
            SavePlayerData(true);
            CacheUpdateFrame = Time.frameCount;
            if (HUDPanel.instance)
            {
                HUDPanel.instance.forceRefresh = true;
            }
        }
    }

    internal string RetentionId
    {
        get { return playerData.RetentionId; }
        set
        {
            playerData.RetentionId = value;
            SavePlayerData();
            CacheUpdateFrame = Time.frameCount;
        }
    }

    /// <summary>
    /// Same earned and spent bookkeeping as Skulls, but the save is delayed and no analytics call
    /// is made.
    /// </summary>
    internal int SpecialCurrency
    {
        get { return playerData.SpecialCurrency; }
        set
        {
            int previous = playerData.SpecialCurrency;
            playerData.SpecialCurrency = value;
            int difference = playerData.SpecialCurrency - previous;
            if (difference > 0)
            {
                playerData.SpecialEarned += difference;
            }
            else if (difference < 0)
            {
                playerData.SpecialSpent += Mathf.Abs(difference);
            }
            SavePlayerData();
            CacheUpdateFrame = Time.frameCount;
        }
    }

    /// <summary>
    /// Received and sent counters below only change playerData, queue a save and stamp the frame.
    /// </summary>
    internal int SpecialReceived
    {
        get { return playerData.SpecialReceived; }
        set
        {
            playerData.SpecialReceived = value;
            SavePlayerData();
            CacheUpdateFrame = Time.frameCount;
        }
    }

    internal int SpecialSent
    {
        get { return playerData.SpecialSent; }
        set
        {
            playerData.SpecialSent = value;
            SavePlayerData();
            CacheUpdateFrame = Time.frameCount;
        }
    }

    /// <summary>
    /// Setting XP checks for level-ups before saving, so one large gain can raise several levels in
    /// a single assignment; it also unlocks and shows the XP element on the HUD.
    /// </summary>
    internal int XP
    {
        get { return playerData.XP; }
        set
        {
            playerData.XP = value;
            CheckXPLevel();
            SavePlayerData();
            CacheUpdateFrame = Time.frameCount;
            if (HUDPanel.instance && HUDPanel.instance.XP)
            {
                HUDPanel.instance.XP.SetActive(true);
            }
            HUDElement.Unlock(eHUDElement.XP, true);
            HUDElement.ShowElement(eHUDElement.XP, true);
        }
    }

    /// <summary>
    /// Required XP of the next level; refreshed when the level changes and when the XP table loads.
    /// </summary>
    internal int XPNext
    {
        get;
        set;
    }

    /// <summary>
    /// Required XP of the player's current level, or 0 when the table has no such entry, for
    /// example before it has loaded.
    /// </summary>
    internal int XPCurrentLevel
    {
        get
        {
            if (xpLevels.ContainsKey(playerData.XPLevel))
            {
                return xpLevels[playerData.XPLevel].requiredxp;
            }
            return 0;
        }
    }

    /// <summary>
    /// Setting the level queues a save and moves XPNext to the next level's requirement; at the top
    /// of the table XPNext keeps its previous value.
    /// </summary>
    internal int XPLevel
    {
        get { return playerData.XPLevel; }
        set
        {
            playerData.XPLevel = value;
            SavePlayerData();
            if (xpLevels.ContainsKey(value + 1))
            {
                XPNext = xpLevels[value + 1].requiredxp;
            }
            CacheUpdateFrame = Time.frameCount;
        }
    }

    public bool HasMapEverBeenLoaded
    {
        get { return hasMapEverBeenLoaded; }
    }

    /// <summary>
    /// Setting notoriety queues a save; OnPvpActivated uses this setter to apply the server's
    /// value.
    /// </summary>
    internal int Notoriety
    {
        get { return playerData.Notoriety; }
        set
        {
            playerData.Notoriety = value;
            SavePlayerData();
            CacheUpdateFrame = Time.frameCount;
        }
    }

    internal DateTime DonationRequestTime
    {
        get { return playerData.DonationRequestTime; }
        set { playerData.DonationRequestTime = value; }
    }

    /// <summary>
    /// Subscribes to authentication first. If the network is already authenticated, that event has
    /// fired before this object existed, so the handler is called directly and also subscribed for
    /// later authentications.
    /// </summary>
    void Awake()
    {
        PlayerLoaded = false;
        drawsReceived = false;
        SocialManager.onAuthenticated += OnSocialAuthenticated;
        SocialManager.onFriendsLoaded += OnSocialFriendsLoaded;
        if (NetworkManager.authenticated)
        {
            OnNetworkAuthenticated();
        }
        NetworkManager.onAuthenticated += OnNetworkAuthenticated;
        TenjinWrapper.Connect();
    }

    /// <summary>
    /// Runs after every network authentication. It starts the player record load and the coroutine
    /// that waits for it, the game start loop and the polling loops; the friend poll is started
    /// only when none is running, while the gang and chat loops reject duplicates themselves.
    /// </summary>
    void OnNetworkAuthenticated()
    {
        // A new, empty table is created each time and filled by LoadXPLevels once the player
        // record is in.
        xpLevels = new Dictionary<int, XPLevelData>();
        Debug.Log("OnNetworkAuthenticated:LoadPlayerData()");
        LoadPlayerData();
        StartCoroutine(LoadAfterPlayerData());
        StartCoroutine(StartGameLoop());
        if (!checkingFriendInvites)
        {
            StartCoroutine(FriendUpgradePoll());
        }
        StartCoroutine(GangInvitationsUpgradePoll());
        StartCoroutine(UpdateChatMessages());
        Language._miscData = LocalGame.GameParameters;
        Debug.Log("OnNetworkAuthenticated:OnNetworkAuthenticated() ended");
    }

    // The XP levels and the level check read the player's data, which arrives with its own request.
    IEnumerator LoadAfterPlayerData()
    {
        while (!PlayerLoaded)
        {
            yield return null;
        }
        LoadXPLevels();
        Debug.Log("OnNetworkAuthenticated:CheckXPLevel()");
        CheckXPLevel();
        Debug.Log("OnNetworkAuthenticated:LoadStoreData()");
        LoadStoreData();
        Debug.Log("OnNetworkAuthenticated:LoadEventData()");
        LoadEventData();
    }

    void Start()
    {
        StartCoroutine(StartUI());
    }

    /// <summary>
    /// GUIManager may not exist during the first frames, so this waits for it, one frame at a time,
    /// before showing the loading screen.
    /// </summary>
    IEnumerator StartUI()
    {
        while (GUIManager.Instance == null)
        {
            yield return Yielders.EndOfFrame;
        }
        GUIManager.Instance.ShowLoadingScreen();
    }

    /// <summary>
    /// Holds the game start until a player id is set and tutorial progress has loaded and, for
    /// players who finished the main tutorials, until mission data is ready; the game parameters
    /// are requested only after that.
    /// </summary>
    IEnumerator StartGameLoop()
    {
        while (PlayerId == string.Empty)
        {
            yield return Yielders.EndOfFrame;
        }

        while (TutorialsManager.Instance == null)
        {
            yield return Yielders.EndOfFrame;
        }

        // When the tutorial manager has not loaded its progress on its own, the load is started
        // here and awaited.
        if (!TutorialsManager.Instance.m_ProgressLoaded)
        {
            Debug.Log("Forcing tutorialmanager to start load progress");
            TutorialsManager.Instance.LoadTutorialProgress();
            while (!TutorialsManager.Instance.m_ProgressLoaded)
            {
                yield return null;
            }
        }

        if (!TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
        {
            while (MissionManager.Instance == null)
            {
                yield return Yielders.EndOfFrame;
            }
            while (!MissionManager.Instance.DataLoaded)
            {
                yield return Yielders.EndOfFrame;
            }
        }

        StartGame();
        GetGameParameters();
    }

    /// <summary>
    /// Removes every static event handler this instance attached, so a destroyed manager is not
    /// called after a restart, and clears PlayerLoaded and the card data for the next instance.
    /// </summary>
    void OnDestroy()
    {
        AdController.Destroy();
        NetworkManager.onAuthenticated -= OnNetworkAuthenticated;
        SocialManager.onAuthenticated -= OnSocialAuthenticated;
        SocialManager.onFriendsLoaded -= OnSocialFriendsLoaded;
        LoadConfigDataRequest.OnDataLoaded -= OnXpLevelsDataLoaded;
        LoadConfigDataRequest.OnDataLoaded -= OnStoreDataLoaded;
        StopAllCoroutines();
        PlayerLoaded = false;
        CardManager.ClearData();
    }

    /// <summary>
    /// Starts the game through TutorialsManager only when it is waiting or all tutorials are
    /// completed; otherwise it invokes itself again by name after half a second until one of those
    /// modes is reached.
    /// </summary>
    void StartGame()
    {
        if (TutorialsManager.Instance.ManagerMode == TutorialsManager.Mode.WAITING || TutorialsManager.Instance.ManagerMode == TutorialsManager.Mode.ALL_COMPLETED)
        {
            Debug.LogWarning("Starting game...");
            TutorialsManager.Instance.StartGame();
            return;
        }

        Debug.Log(name + ": Waiting for TutorialsManager to finish loading");
        Invoke("StartGame", 0.5f);
    }

    /// <summary>
    /// Each parameter is a separate request with the same callback, which tells them apart by the
    /// key the response carries. The third argument permits a cached value.
    /// </summary>
    void GetGameParameters()
    {
        NetworkManager.Instance.Request(new GameParameterRequest("1x1_WALLS", OnGameParametersReceived, true));
        NetworkManager.Instance.Request(new GameParameterRequest("TOPLIST_BROWSE_PRICE_RUM", OnGameParametersReceived, true));
        NetworkManager.Instance.Request(new GameParameterRequest("FRIEND_INV_POLL_TIME", OnGameParametersReceived, true));
        NetworkManager.Instance.Request(new GameParameterRequest("PEARL_REWARD_RAT", OnGameParametersReceived, true));
        NetworkManager.Instance.Request(new GameParameterRequest("PEARL_REWARD_SEAGULL", OnGameParametersReceived, true));
        NetworkManager.Instance.Request(new GameParameterRequest("PEARL_REWARD_CHEST", OnGameParametersReceived, true));
        NetworkManager.Instance.Request(new GameParameterRequest("FACEBOOK_FRIEND_INVITE_IMAGE", OnGameParametersReceived, true));
        NetworkManager.Instance.Request(new GameParameterRequest("FACEBOOK_FRIEND_INVITE_URL", OnGameParametersReceived, true));
        NetworkManager.Instance.Request(new GameParameterRequest("SFL", OnGameParametersReceived, true));
        NetworkManager.Instance.Request(new GameParameterRequest("SFH", OnGameParametersReceived, true));
    }

    /// <summary>
    /// Dispatches one game parameter by its key. Responses without a key or with a null value are
    /// ignored, so the defaults stay. this == null catches replies arriving after destruction,
    /// because destroyed Unity objects compare equal to null.
    /// </summary>
    void OnGameParametersReceived(string data)
    {
        if (this == null)
        {
            return;
        }

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (j.HasField("key") && j.HasField("value") && !j["value"].IsNull)
        {
            string key = j["key"].str;
            if (key == "1x1_WALLS")
            {
                BuildingLoader.use1x1walls = j.GetBool("value", false);
            }
            if (key == "TOPLIST_BROWSE_PRICE_RUM")
            {
                j.GetField(ref toplist_Browse_Cost, "value");
            }
            if (key == "PEARL_REWARD_RAT")
            {
                j.GetField(ref pearl_reward_rat, "value");
            }
            if (key == "PEARL_REWARD_SEAGULL")
            {
                j.GetField(ref pearl_reward_seagull, "value");
            }
            if (key == "PEARL_REWARD_CHEST")
            {
                j.GetField(ref pearl_reward_chest, "value");
            }
            if (key == "FRIEND_INV_POLL_TIME")
            {
                // The wait object is rebuilt from the new interval, and each poll loop uses it
                // from its next round on.
                float pollTime = j["value"].f;
                socialUpgradeIndicatorWait = Yielders.Get(pollTime);
            }
            if (key == "FACEBOOK_FRIEND_INVITE_IMAGE")
            {
                j.GetField(ref FacebookFriendInviteImage, "value");
            }
            if (key == "FACEBOOK_FRIEND_INVITE_URL")
            {
                j.GetField(ref FacebookFriendInviteUrl, "value");
            }
            if (key == "SFL")
            {
                j.GetField(ref samsungFreeLowBounds, "value");
            }
            if (key == "SFH")
            {
                j.GetField(ref samsungFreeHighBounds, "value");
            }
        }
    }

    void OnSocialAuthenticated()
    {
    }

    void OnSocialFriendsLoaded()
    {
    }

    void UpdateSocialPlayer()
    {
    }

    public void AddSocialIdToPlayer(string socialId)
    {
    }

    public void DeclineSocialAccount(string socialId)
    {
    }

    void UpdateSocialFriends()
    {
    }

    /// <summary>
    /// Reads the XP table from the shared config dataset, first requesting the dataset when it has
    /// not been loaded.
    /// </summary>
    internal void LoadXPLevels()
    {
        if (LoadConfigDataRequest.dataLoaded)
        {
            OnXpLevelsDataLoaded();
        }
        else
        {
            LoadConfigDataRequest.OnDataLoaded += OnXpLevelsDataLoaded;
            NetworkManager.Instance.Request(new LoadConfigDataRequest("/dataset"));
        }
    }



    /// <summary>
    /// The handler removes itself first, so a later dataset load does not parse the XP levels a
    /// second time.
    /// </summary>
    private void OnXpLevelsDataLoaded()
    {
        LoadConfigDataRequest.OnDataLoaded -= OnXpLevelsDataLoaded;
        LoadConfigDataRequest.GetDatasetValue("xplevels", OnXPLevelsReceived);
    }

    private void OnXPLevelsReceived(string data)
    {
        LoadXPLevelsFromJSON(new JALROTIA_JSONObject(data, -2, false, false));
    }

    /// <summary>
    /// Adds or replaces one entry per element, keyed by its xplevel field, so a repeated level
    /// keeps the last element; fields absent from an element keep their defaults. A missing or
    /// empty list leaves the table as it was.
    /// </summary>
    private void LoadXPLevelsFromJSON(JALROTIA_JSONObject j)
    {
        if (j == null)
        {
            Debug.LogError(name + ".LoadXPLevelsFromJSON() got nothing");
            return;
        }

        JALROTIA_JSONObject xpLevelData = j.GetField("xplevels");
        if (!xpLevelData || xpLevelData.Count <= 0)
        {
            return;
        }

        for (int i = 0; i < xpLevelData.list.Count; i++)
        {
            JALROTIA_JSONObject data = xpLevelData.list[i];
            if (!data)
            {
                continue;
            }
            XPLevelData queue = new XPLevelData();
            data.GetField(ref queue.xplevel, "xplevel");
            data.GetField(ref queue.requiredxp, "requiredxp");
            data.GetField(ref queue.mansionlevel, "mansionlevel");
            data.GetField(ref queue.rewardgold, "rewardgold");
            data.GetField(ref queue.rewardrum, "rewardrum");
            data.GetField(ref queue.rewardskulls, "rewardskulls");
            xpLevels[queue.xplevel] = queue;
        }
        // XPNext is set here as well, because the player record is parsed before the table exists.
        if (xpLevels.ContainsKey(XPLevel + 1))
        {
            XPNext = xpLevels[XPLevel + 1].requiredxp;
        }
    }

    /// <summary>
    /// Raises the level one step at a time while the next level's requirement is met, so each level
    /// pays its own rewards. Example: at level 3 with 550 XP and requirements 300, 500 and 800 for
    /// levels 4 to 6, the player reaches 5 and stops. Afterwards the upgrade building is removed
    /// when no level is loaded, or when nothing leveled up outside a hostile level.
    /// </summary>
    internal void CheckXPLevel()
    {
        bool isLevelUpAvailable = false;

        int currentLevel = XPLevel;
        int newLevel = currentLevel + 1;
        while (xpLevels.ContainsKey(newLevel))
        {
            if (xpLevels[newLevel].requiredxp > XP)
            {
                break;
            }
            isLevelUpAvailable = true;
            LevelUp(newLevel);
            newLevel++;
        }

        if (requestedLevel == null)
        {
            BuildingUpgradeManager.Instance.RemoveUpgradeBuilding();
        }
        else if (!isLevelUpAvailable && !requestedLevel.IsHostile())
        {
            BuildingUpgradeManager.Instance.RemoveUpgradeBuilding();
        }
    }

    /// <summary>
    /// Moves to level i; the XPLevel setter saves and updates XPNext. Level 1 grants nothing.
    /// Outside the player's stronghold rewards are paid at once without overflow and the screen is
    /// deferred through levelUpPending; inside the stronghold the screen opens now and the rewards
    /// are paid when it closes.
    /// </summary>
    internal void LevelUp(int i)
    {
        if (!xpLevels.ContainsKey(i))
        {
            Debug.LogError("Can't level up to " + i);
            return;
        }
        XPLevelData lvl = xpLevels[i];

        XPLevel = i;

        if (i > 1)
        {
            if (CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
            {
                AddGold(lvl.rewardgold, false);
                AddRum(lvl.rewardrum, false);
                Skulls += lvl.rewardskulls;

                levelUpPending = true;

                BuildingUpgradeManager.Instance.RemoveUpgradeBuilding();
            }
            else
            {
                ShowLevelUpScreen(lvl);
            }
            // Called without a null check, which relies on the empty lambda OnLevelUp starts with.
            OnLevelUp(i);
            Debug.Log("Level UP to " + i + "! Rewards: Gold +" + lvl.rewardgold + " Rum +" + lvl.rewardrum + " Skulls +" + lvl.rewardskulls + ". Next level at " + XPNext + ".");
            PirateEventCreator.ReachedLevel(PirateEventCreator.LevelUpType.PlayerLevel, i, lvl.rewardskulls, lvl.rewardgold, lvl.rewardrum);
        }
    }

    /// <summary>
    /// Fills the level-up window. When the window is already open from an earlier level-up, the
    /// previous level is settled first through OnLvlWinClose, paying its rewards, and the same
    /// window is reused for the new level.
    /// </summary>
    private void ShowLevelUpScreen(XPLevelData lvl)
    {
        UIPanel win = null;
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.LEVEL_UP)
        {
            win = GUIManager.Instance.GetCurrentInGameWindow();
            OnLvlWinClose(this.XPLevel - 1);
        }
        else
        {
            win = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.LEVEL_UP, true);
        }

        if (win)
        {
            LevelUpWindow window = win.GetComponent<LevelUpWindow>();
            if (window)
            {
                window.SetLevel(XPLevel);
                window.SetLevelText(Language.Get("LEVEL_UP_LEVEL", "Sheet1") + " " + XPLevel);
                window.SetRewards(lvl.rewardgold, lvl.rewardrum, lvl.rewardskulls);
                window.m_onPanelCloseCb = OnLvlWinClose;

            }
        }

    }

    /// <summary>
    /// Runs when the level-up window closes. Rewards are paid unless this level was already paid
    /// when the level-up happened away from the stronghold; the paid marker is then reset to -1.
    /// </summary>
    private void OnLvlWinClose(int level)
    {
        if (OnLevelUpPanelClose != null)
        {
            OnLevelUpPanelClose(level);
        }
        XPLevelData lvl = xpLevels[level];
        if (level != levelUpRewardsPaidLevel)
        {
            AddGold(lvl.rewardgold, false);
            AddRum(lvl.rewardrum, false);
            Skulls += lvl.rewardskulls;
        }
        levelUpRewardsPaidLevel = -1;
        BuildingUpgradeManager.Instance.RemoveUpgradeBuilding();
    }

    /// <summary>
    /// True once a player record has been fully parsed; LoadAfterPlayerData and other code poll it.
    /// Being static, it survives destruction of the instance, which is why OnDestroy resets it.
    /// </summary>
    public static bool PlayerLoaded { get; private set; }

    /// <summary>
    /// Starts loading the record of the authenticated player. A valid id that matches the loaded
    /// record finishes at once; a valid new id is wrapped in the same JSON shape a create reply has
    /// and handed to OnPlayerIdReceived; with no valid id, a new player is created on the server.
    /// </summary>
    internal void LoadPlayerData()
    {
        PlayerLoaded = false;

        if (!string.IsNullOrEmpty(NetworkManager.Instance.GetSupportId()))
        {
            playerData.SupportId = NetworkManager.Instance.GetSupportId();
        }

        string playerId = NetworkManager.Instance.GetAuthenticatedPlayer();
        if (NetworkManager.IsObjectId(playerId))
        {
            if (playerData.PlayerId == playerId)
            {
                Debug.Log(name + ": Player loaded already, abort.");
                PlayerLoaded = true;
                return;
            }

            if (LoadingScreen.instance)
            {
                LoadingScreen.instance.Begin("PlayerDataLoaded", 1.0f);
            }
            Debug.Log(name + ": Using player id from NetworkManager: " + playerId);
            // Building the JSON by hand lets both paths share OnPlayerIdReceived.
            OnPlayerIdReceived("{\"version\":1,\"playerid\":\"" + playerId + "\"}");
        }
        else
        {
            if (LoadingScreen.instance)
            {
                LoadingScreen.instance.Begin("PlayerDataLoaded", 1.0f);
            }

            Debug.LogError(name + ": Didn't get player id from network?!");
            Debug.Log(name + ": Creating new player id.");
            NetworkManager.Instance.RequestImmediate(new PlayerCreateRequest(OnPlayerIdReceived));
        }
    }

    /// <summary>
    /// Requests the full record for a string playerid; a missing or non-string id stops the load
    /// without setting PlayerLoaded.
    /// </summary>
    void OnPlayerIdReceived(string data)
    {
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data);
        if (!j)
        {
            return;
        }
        JALROTIA_JSONObject playerIdField = j.GetField("playerid");
        if (!playerIdField || !playerIdField.IsString)
        {
            Debug.LogWarning("Invalid player id");
            return;
        }

        NetworkManager.Instance.RequestImmediate(new PlayerInfoRequest(playerIdField.str, OnPlayerDataReceived));
    }

    /// <summary>
    /// Parses the full record into a new PlayerData, applies side effects such as the language,
    /// faction textures and notifications, then sets PlayerLoaded and sends the follow-up requests
    /// for cards, friends, immunity cooldowns and gang info.
    /// </summary>
    void OnPlayerDataReceived(string data)
    {
        Debug.Log("GameManager::OnPlayerDataReceived()");
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data);
        if (j == null)
        {
            Debug.LogError("Unable to load data from server");
            UnityEngine.Application.Quit();
            return;
        }

        JALROTIA_JSONObject errorField = j.GetField("error");
        // A server error ends parsing without setting PlayerLoaded, so everything waiting on it
        // keeps waiting.
        if (errorField)
        {
            Debug.LogError(name + ".OnPlayerDataReceived: " + errorField.str);
            return;
        }

        int version = -1;
        j.GetField(ref version, "version");
        JALROTIA_JSONObject playerIdField = j.GetField("playerid");
        // The id may come as playerid or as _id; with neither, the old record is abandoned, the
        // tutorial is forced to start and a new player is created.
        if (playerIdField == null || !playerIdField.IsString)
        {
            playerIdField = j.GetField("_id");
        }
        if (playerIdField == null || !playerIdField.IsString)
        {
            Debug.LogError("Fail! No ID found. Requesting new ID, byebye old save.");
            TutorialsManager.Instance.ForcedStart = true;
            NetworkManager.Instance.RequestImmediate(new PlayerCreateRequest(OnPlayerIdReceived));
            return;
        }
        // Everything from the previous record is dropped here; fields the server leaves out take
        // the defaults set below or those of PlayerData itself.
        playerData = new PlayerData();
        playerData.PlayerId = playerIdField.str;

        int gold = 0;
        int rum = 0;
        int skulls = 0;


        int pearls = 0;
        int specialCurrency = 0;

        j.GetField(ref gold, "gold");
        j.GetField(ref rum, "rum");
        j.GetField(ref skulls, "skulls");
        j.GetField(ref pearls, "pearls");
        j.GetField(ref specialCurrency, "special_event_valentine");


        // Negative balances from the server are raised to zero.
        playerData.Gold = Mathf.Max(0, gold);
        playerData.Rum = Mathf.Max(0, rum);
        playerData.Skulls = Mathf.Max(0, skulls);
        playerData.SpecialCurrency = Mathf.Max(0, specialCurrency);


        int xpLevel = 0;
        int xp = 0;
        j.GetField(ref xpLevel, "xplevel");
        j.GetField(ref xp, "xp");
        playerData.XPLevel = xpLevel;
        playerData.XP = xp;
        // The XP table is normally still empty here, since it loads only after PlayerLoaded;
        // LoadXPLevelsFromJSON sets XPNext again then.
        if (xpLevels.ContainsKey(xpLevel + 1))
        {
            XPNext = xpLevels[xpLevel + 1].requiredxp;
        }

        JALROTIA_JSONObject nameField = j.GetField("name");
        if (nameField && nameField.IsString)
        {
            playerData.Name = nameField.str;
        }

        int mansionLevel = 0;
        if (j.GetField(ref mansionLevel, "mansionlevel", 0))
        {
            playerData.MansionLevel = mansionLevel;
        }

        // socialId is read only from records of version 8 or later.
        if (version >= 8)
        {
            JALROTIA_JSONObject socialIdField = j.GetField("socialId");
            if (socialIdField && socialIdField.IsString)
            {
                playerData.SocialId = socialIdField.str;
            }
        }

        JALROTIA_JSONObject RumBuffEndField = j.GetField("rum_buff_end");
        DateTime endTimeRum;
        if (RumBuffEndField && RumBuffEndField.IsString)
        {
            endTimeRum = DateTime.MinValue;
            // Dates are parsed with the same fixed culture SavePlayerData writes them with, so the
            // strings round-trip; a string that fails to parse leaves MinValue.
            DateTime.TryParse(RumBuffEndField.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out endTimeRum);
            playerData.RumBuffEndTime = endTimeRum;
        }

        JALROTIA_JSONObject GoldBuffEndField = j.GetField("gold_buff_end");
        DateTime endTimeGold;
        if (GoldBuffEndField && GoldBuffEndField.IsString)
        {
            endTimeGold = DateTime.MinValue;
            DateTime.TryParse(GoldBuffEndField.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out endTimeGold);
            playerData.GoldBuffEndTime = endTimeGold;
        }

        float goldBuff = 0;
        float rumBuff = 0;

        j.GetField(ref goldBuff, "gold_buff");
        j.GetField(ref rumBuff, "rum_buff");

        playerData.GoldBuff = goldBuff;
        playerData.RumBuff = rumBuff;



        JALROTIA_JSONObject RumBuffEndField_Special = j.GetField("special_rum_buff_end");
        DateTime endTimeRum_Special;
        if (RumBuffEndField_Special && RumBuffEndField_Special.IsString)
        {
            endTimeRum_Special = DateTime.MinValue;
            DateTime.TryParse(RumBuffEndField_Special.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out endTimeRum_Special);
            playerData.SpecialRumBuffEndTime = endTimeRum_Special;
        }

        JALROTIA_JSONObject GoldBuffEndField_Special = j.GetField("special_gold_buff_end");
        DateTime endTimeGold_Special;
        if (GoldBuffEndField_Special && GoldBuffEndField_Special.IsString)
        {
            endTimeGold_Special = DateTime.MinValue;
            DateTime.TryParse(GoldBuffEndField_Special.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out endTimeGold_Special);
            playerData.SpecialGoldBuffEndTime = endTimeGold_Special;
        }

        float goldBuff_Special = 0;
        float rumBuff_Special = 0;

        j.GetField(ref goldBuff_Special, "special_gold_buff");
        j.GetField(ref rumBuff_Special, "special_rum_buff");

        playerData.SpecialGoldBuff = goldBuff_Special;
        playerData.SpecialRumBuff = rumBuff_Special;



        JALROTIA_JSONObject PearlRumBuffEndField = j.GetField("pearl_rum_buff_end");
        DateTime endTimePearlRum;
        if (PearlRumBuffEndField && PearlRumBuffEndField.IsString)
        {
            endTimePearlRum = DateTime.MinValue;
            DateTime.TryParse(PearlRumBuffEndField.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out endTimePearlRum);
        }

        JALROTIA_JSONObject PearlGoldBuffEndField = j.GetField("pearl_gold_buff_end");
        DateTime endTimePearlGold;
        if (PearlGoldBuffEndField && PearlGoldBuffEndField.IsString)
        {
            endTimePearlGold = DateTime.MinValue;
            DateTime.TryParse(PearlGoldBuffEndField.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out endTimePearlGold);
        }

        JALROTIA_JSONObject PearlLeaderXpBuffEndField = j.GetField("pearl_leaderxp_buff_end");
        DateTime endTimeLeaderXp;
        if (PearlLeaderXpBuffEndField && PearlLeaderXpBuffEndField.IsString)
        {
            endTimeLeaderXp = DateTime.MinValue;
            DateTime.TryParse(PearlLeaderXpBuffEndField.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out endTimeLeaderXp);
        }

        float pearlGoldBuff = 0;
        float pearlRumBuff = 0;
        float pearlLeaderXp = 0;

        j.GetField(ref pearlGoldBuff, "pearl_gold_buff");
        j.GetField(ref pearlRumBuff, "pearl_rum_buff");
        j.GetField(ref pearlLeaderXp, "pearl_leaderxp_buff");

        float totalPlayTime = 0;
        j.GetField(ref totalPlayTime, "total_play_time");
        playerData.TotalPlayTime = totalPlayTime;
        
        int barrelSend = 0;
        int barrelReceive = 0;
        j.GetField(ref barrelSend, "barrels_sent");
        j.GetField(ref barrelReceive, "barrels_received");
        playerData.BarrelsSent = barrelSend;
        playerData.BarrelsReceived = barrelReceive;

        int pvpBattleCount = 0;
        int colonyProgress = 0;
        int notoriety = 0;
        int leaderResets = 0;
        j.GetField(ref pvpBattleCount, "pvp_battle_count");
        j.GetField(ref colonyProgress, "colonyprogress");
        j.GetField(ref notoriety, "notoriety");
        j.GetField(ref leaderResets, "leader_resets");
        playerData.PVPBattleCount = pvpBattleCount;
        playerData.ColonyProgress = colonyProgress;
        playerData.Notoriety = notoriety;
        playerData.LeaderResets = leaderResets;

        JALROTIA_JSONObject tutorialTimeField = j.GetField("tutorial_started");
        DateTime tutorialTime;
        if (tutorialTimeField && tutorialTimeField.IsString)
        {

            tutorialTime = DateTime.MinValue;
            DateTime.TryParse(tutorialTimeField.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out tutorialTime);
            playerData.CurrentTutorialStarted = tutorialTime;
        }

        string analyticsData = string.Empty;
        string pirateLevelFlags = string.Empty;
        j.GetField(ref analyticsData, "analytics_data");
        j.GetField(ref pirateLevelFlags, "pirate_level_flags");
        playerData.AnalyticsData = analyticsData;
        playerData.PirateLevelFlags = pirateLevelFlags;

        int failedAttacksInRow = 0;
        int failedDefencesInRow = 0;
        j.GetField(ref failedAttacksInRow, "failed_attacks_in_row");
        j.GetField(ref failedDefencesInRow, "failed_defences_in_row");
        playerData.FailedAttacksInRow = failedAttacksInRow;
        playerData.FailedDefencesInRow = failedDefencesInRow;

        bool wasInitialized = false;
        j.GetField(ref wasInitialized, "received_first_alliance_gift");
        // Assigned through the property, which changes playerData without saving.
        ReceivedAllianceGift = wasInitialized;

        JALROTIA_JSONObject invitations = j.GetField("invitations");
        if (invitations && invitations.Count > 0)
        {
            for (int i = 0; i < invitations.list.Count; i++)
            {
                JALROTIA_JSONObject queue = invitations.list[i];
                if (!queue || !queue.IsString)
                {
                    continue;
                }
                playerData.GangInvitations.Add(queue.str);
            }
        }

        // Falls back to the current UI language when the record has no lang, and to EN when that
        // is empty; the UI language is switched only when it differs.
        string lang = j.GetString("lang", Language.CurrentLanguageString());
        if (string.IsNullOrEmpty(lang))
        {
            playerData.Lang = "EN";
        }
        else
        {
            playerData.Lang = lang;
        }
        if (playerData.Lang != Language.CurrentLanguageString())
        {
            Language.ApplyLanguage(playerData.Lang);
        }

        // A record with a league level loads the brawl times at once; a record without one is
        // enrolled in a league first, and the enrolment reply loads the times.
        if (j.HasField("brawl_lvl"))
        {
            playerData.LeagueLevel = ((int)j["brawl_lvl"].n);
            InitTimes(true);
        }
        else
        {
            NetworkManager.Instance.SecureRequest(new AddPlayerToLeague(Singleton<GameManager>.Instance.PlayerId, OnLeagueInfoReceived));
        }

        if (j.HasField("brawl_nr"))
        {
            playerData.LeagueNumber = ((int)j["brawl_nr"].n);
        }
        else
        {
            playerData.LeagueNumber = -1;
        }

        if (j.HasField("brawl_skull"))
        {
            playerData.LeaguePendingSkulls = ((int)j["brawl_skull"].n);
        }
        else
        {
            playerData.LeaguePendingSkulls = 0;
        }

        if (j.HasField("brawl_prevLVL"))
        {
            playerData.LeaguePreviousLevel = ((int)j["brawl_prevLVL"].n);
        }
        else
        {
            playerData.LeaguePreviousLevel = 0;
        }

        if (j.HasField("brawl_prevPOS"))
        {
            playerData.LeaguePreviousPosition = ((int)j["brawl_prevPOS"].n);
        }
        else
        {
            playerData.LeaguePreviousPosition = 0;
        }
        
        if (j.HasField("brawl_pts"))
        {
            playerData.LeagueBrawlPoints = ((int)j["brawl_pts"].n);
        }
        else
        {
            playerData.LeagueBrawlPoints = 0;
        }

        // A record without stored rating conditions marks the rating data for first-time setup.
        if (j.HasField("unirate_conditions"))
        {
            playerData.RatingData = j["unirate_conditions"].str;
        }
        else
        {
            playerData.RatingData = string.Empty;
            InitRating = true;
        }


        if (j.HasField("samsung_free_used"))
        {
            playerData.SamsungFreeUsed = j["samsung_free_used"].b;
        }
        else
        {
            playerData.SamsungFreeUsed = false;
        }

        if (j.HasField("_offline_id") && j["_offline_id"].IsString)
        {
            playerData.OfflineId = j["_offline_id"].str;
        }

        string retentionId = string.Empty;
        j.GetField(ref retentionId, "retention_id");
        playerData.RetentionId = retentionId;

        if (j.HasField("donation_request_time") && j["donation_request_time"].IsString)
        {
            playerData.DonationRequestTime = NetworkManager.DateStringToDateTimeUtc(j["donation_request_time"].str);
        }
        else
        {
            playerData.DonationRequestTime = DateTime.MinValue;
        }

        if (SocialManager.Instance.IsAuthenticated())
        {
            UpdateSocialPlayer();
        }

        if (SocialManager.Instance.IsFriendsLoaded())
        {
            UpdateSocialFriends();
        }

        // TribeId is set through its property, which also requests gang info and starts the
        // alliance gift check.
        JALROTIA_JSONObject tribeField = j.GetField("tribe");
        if (tribeField && tribeField.IsString)
        {
            TribeId = tribeField.str;
        }

        JALROTIA_JSONObject fidField = j.GetField("facebook_id");
        if (fidField && fidField.IsString)
        {
            // The Facebook id is stored compressed and decompressed here; SavePlayerData
            // compresses it again before sending.
            playerData.FacebookId = NetworkManager.LZFDecompress(fidField.str);
        }

        JALROTIA_JSONObject tribeChatIdField = j.GetField("tribechatid");
        if (tribeChatIdField && tribeChatIdField.IsString)
        {
            playerData.TribeChatId = tribeChatIdField.str;
        }

        int wallLevel = 1;
        j.GetField(ref wallLevel, "walllevel");
        playerData.WallLevel = wallLevel;

        int playerSessionCount = 1;
        j.GetField(ref playerSessionCount, "_session_count");

        // Account age in whole days, or -1 when created is absent or does not parse with the
        // default culture; it feeds the comeback notifications, the event session data and
        // analytics.
        int daysFromAccountCreation = -1;
        JALROTIA_JSONObject createdField = j.GetField("created");
        if (createdField && createdField.IsString)
        {
            DateTime storeDate = NetworkManager.Now;
            if (DateTime.TryParse(createdField.str, out storeDate))
            {
                TimeSpan elapsed = NetworkManager.Now - storeDate;
                daysFromAccountCreation = (int)elapsed.TotalDays;
            }
        }

        JALROTIA_JSONObject shieldField = j.GetField("shield");
        // A record without a shield date gets an end time of now, meaning no active shield.
        if (shieldField && shieldField.IsString)
        {
            playerData.ShieldEnd = NetworkManager.DateStringToDateTimeUtc(shieldField.str);
        }
        else
        {
            playerData.ShieldEnd = NetworkManager.Now;
        }


        // Support id priority: the value stored on the server, then the one held by
        // NetworkManager, then a newly generated GUID.
        JALROTIA_JSONObject supportIDField = j.GetField("support_id");
        if (supportIDField && supportIDField.IsString)
        {
            playerData.SupportId = supportIDField.str;
        }
        else if (!string.IsNullOrEmpty(NetworkManager.Instance.GetSupportId()))
        {
            playerData.SupportId = NetworkManager.Instance.GetSupportId();
        }
        else
        {
            playerData.SupportId = System.Guid.NewGuid().ToString();
        }

        int defences = 0;
        j.GetField(ref defences, "defences_total");
        playerData.TotalDefences = defences;

        DateTime respawnTime = DateTime.MinValue;
        JALROTIA_JSONObject respawnTimeField = j.GetField("leader_respawntime");
        if (respawnTimeField && respawnTimeField.IsString)
        {
            DateTime.TryParse(respawnTimeField.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out respawnTime);
        }
        // An absent or unparsable respawn time stays at MinValue, which makes IsLeaderAlive true.
        playerData.Leader_RespawnTime = respawnTime;

        JALROTIA_JSONObject eventField = j.GetField("last_event");
        if (eventField && eventField.IsString)
        {
            eEventType eventType = eEventType.NONE;
            ToolKit.TryParseEnum(ref eventType, eventField.str);
            playerData.LastEvent = eventType;
        }

        // Both branches rebuild the free premium buildings from the streak, so the list always
        // matches the loaded record.
        if (j.HasField("longest_streak"))
        {
            _numStreak = ((int)j["longest_streak"].n);
            SetFreePremiumBuildings();
        }
        else
        {
            _numStreak = 0;
            SetFreePremiumBuildings();
        }

        Faction startingFaction = Faction.HUMANS;
        j.GetFieldEnum<Faction>(ref startingFaction, "faction", Faction.HUMANS);
        // Set through the Faction property so an alien faction swaps the texture atlases at once.
        Singleton<GameManager>.Instance.Faction = startingFaction;

        COUNTRY countryBuff = COUNTRY.NONE;
        j.GetFieldEnum<COUNTRY>(ref countryBuff, "country_buff", COUNTRY.NONE);
        playerData.PlayerCountry = countryBuff;

        bool ageGate = false;
        if (j.HasField("age_gate"))
        {
            j.GetField(ref ageGate, "age_gate");
        }
        else
        {
            // With no stored answer, the age gate comes from GameDataManager's fallback value.
            ageGate = GameDataManager.Instance.GetAgeGateFallback();
        }
            playerData.AgeGate = ageGate;

        NotificationManager.Instance.ScheduleComeBackNotifications(playerSessionCount, daysFromAccountCreation);

        EventManager.Instance.SessionCount = playerSessionCount;
        PirateEventCreator.StrongholdAgeDays = daysFromAccountCreation;

        Debug.Log("*** Player id is " + playerData.PlayerId + ", name is " + playerData.Name + ", stronghold age is " + daysFromAccountCreation + " days, session count is " + playerSessionCount);

        // Listeners run before PlayerLoaded is set, so code triggered by onPlayerLoaded still sees
        // PlayerLoaded as false.
        if (onPlayerLoaded != null)
        {
            onPlayerLoaded();
        }

        PlayerLoaded = true;

        AdController.Init();
        CardManager.LoadAllCards();
        ChestManager.Init();

        NetworkManager.Instance.SecureRequest(new DailyRewardCardsRequest(Singleton<GameManager>.Instance.PlayerId, OnCardsReceived));

        if (Config.testBuild)
        {
            var go = new GameObject("FacebookEventListener", new Type[] { typeof(FacebookEventListener) });
            go.transform.parent = null; ;
            DontDestroyOnLoad(go);
        }


        FacebookCombo.init();

        FacebookAndroid.setSessionLoginBehavior(Prime31.FacebookSessionLoginBehavior.SSOOnly);
        Prime31.FacebookManager.sessionOpenedEvent += () => OnFacebookInitialized();


        // This first friends load uses a cacheable request; later refreshes in UpdateFriends send
        // a plain UrlRequest through SecureRequest.
        NetworkManager.Instance.Request(new CacheableUrlRequest("/friends/" + PlayerId, new Hashtable() { { "start", 0 }, { "limit", 100 } }, OnFriendsReceived));
        NetworkManager.Instance.Request(new UrlRequest("/immunity_cooldown/" + PlayerId, null, OnImmunityCooldownsLoaded));
        GetMyTribeInfo();

        if (LoadingScreen.instance)
        {
            LoadingScreen.instance.Finish("PlayerDataLoaded");
        }

        // CampaignMissions is added only here, so campaign queries answer false until a record has
        // loaded.
        _campaignMissions = gameObject.AddComponent<CampaignMissions>();
        _campaignMissions.Init(PlayerId);
    }

    /// <summary>
    /// With a gang id, gang info is requested and OnTribeInfoReceived raises OnGangUpdated; without
    /// one, an empty info object is stored and the event fires at once.
    /// </summary>
    public void GetMyTribeInfo()
    {
        if (TribeId != string.Empty)
        {
            NetworkManager.Instance.Request(new GetTribeInfoRequest(TribeId, true, OnTribeInfoReceived));
        }
        else
        {
            playerData.TribeInfo = new TribeBasicInfo();

            if (OnGangUpdated != null)
            {
                OnGangUpdated();
            }
        }
    }

    /// <summary>
    /// Reply to league enrolment: stores the level and number when present, then loads the brawl
    /// times, allowing cached values.
    /// </summary>
    void OnLeagueInfoReceived(string data)
    {

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data);
        if (j.HasField("brawl_lvl"))
        {
            playerData.LeagueLevel = ((int)j["brawl_lvl"].n);
        }

        if (j.HasField("brawl_nr"))
        {
            playerData.LeagueNumber = ((int)j["brawl_nr"].n);
        }
        InitTimes(true);
    }

    /// <summary>
    /// Ignores empty replies and replies arriving after destruction; otherwise stores the parsed
    /// gang info and raises OnGangUpdated.
    /// </summary>
    void OnTribeInfoReceived(string obj)
    {
        if (this == null || string.IsNullOrEmpty(obj))
        {
            return;
        }

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(obj);
        TribeBasicInfo tribeInfo = new TribeBasicInfo(j);
        playerData.TribeInfo = tribeInfo;

        if (OnGangUpdated != null)
        {
            OnGangUpdated();
        }
    }

    /// <summary>
    /// Asks the server for the player's current gang id; the reply goes through the TribeId setter,
    /// which then refreshes gang info.
    /// </summary>
    internal void UpdateTribeID()
    {
        if (!string.IsNullOrEmpty(PlayerId))
        {
            NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(PlayerId, false, OnPlayerReceived));
        }
    }

    /// <summary>
    /// A literal offline reply carries no data, so nothing changes and no event is raised.
    /// </summary>
    void OnPlayerReceived(string data)
    {
        if (this == null || data == "offline")
        {
            return;
        }

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data);

        if (j.HasField("tribe"))
        {
            TribeId = j["tribe"].str;
        }

        if (OnGangUpdated != null)
        {
            OnGangUpdated();
        }
    }




    /// <summary>
    /// Setting the gang id, even to the same value, requests gang info and starts another alliance
    /// gift check.
    /// </summary>
    internal string TribeId
    {
        get { return playerData.TribeId; }
        set
        {
            playerData.TribeId = value;
            GetMyTribeInfo();
            StartCoroutine(CheckAllianceGiftReceived());
        }
    }

    /// <summary>
    /// Waits in three-second steps for the loading screen to close. A gang member who never got the
    /// join gift receives it directly while in the social hub, or after confirming a message
    /// elsewhere; a member who already has it sees the join message once, until the PlayerPrefs
    /// flag is set.
    /// </summary>
    IEnumerator CheckAllianceGiftReceived()
    {
        while (GUIManager.Instance.loadingSreenIsOn)
        {
            yield return new WaitForSeconds(3);
        }

        if (!ReceivedAllianceGift && !string.IsNullOrEmpty(TribeId))
        {
            if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SOCIAL_HUB)
            {
                GetAllianceGift(null);
            }
            else
            {
                ImportantMessage tut = GUIManager.Instance.ShowJoinAllianceMessage(Language.Get("GANG_TITLE_JOINED_MSG", "Text"), GetAllianceGift);
                tut.showMeHowButton.GetComponentInChildren<UILabel>().text = Language.Get("IAP_WARN_OK", "Text");
             }
        }
        else if (!string.IsNullOrEmpty(TribeId) && !ShowAllianceDialog)
        {
            ImportantMessage tut = GUIManager.Instance.ShowJoinAllianceMessage(Language.Get("GANG_TITLE_JOINED_MSG", "Text"), SaveAllianceDialog);
            tut.showMeHowButton.GetComponentInChildren<UILabel>().text = Language.Get("IAP_WARN_OK", "Text");
        }
    }

    /// <summary>
    /// Grants the first-alliance chest, marks it received, saves at once so the flag reaches the
    /// server, and records that the join dialog was shown.
    /// </summary>
    void GetAllianceGift(GameObject go)
    {
        int chestAmount = 100;
        ChestManager.FindChest("Chest _10", chestAmount);
        ReceivedAllianceGift = true;
        SavePlayerData(true);

        SaveAllianceDialog(go);
    }

    void SaveAllianceDialog(GameObject go)
    {
        PlayerPrefs.SetInt("AllianceDialog", 1);
    }

    /// <summary>
    /// True once the join dialog has been acknowledged on this device; LeaveTribe deletes the key
    /// so joining again shows it anew.
    /// </summary>
    internal bool ShowAllianceDialog
    {
        get
        {
            return PlayerPrefs.HasKey("AllianceDialog");
        }
    }

    /// <summary>
    /// Marks the next start-time reply as the start of the current period and requests both brawl
    /// dates.
    /// </summary>
    internal void InitTimes(bool allowCached = false)
    {
        initTime = true;
        LoadBrawlEndTime(allowCached);
        LoadBrawlStartTime(allowCached);
    }

    /// <summary>
    /// Sends the end-date request unless one is in flight; the id is cleared when a reply other
    /// than a literal null is handled.
    /// </summary>
    internal void LoadBrawlEndTime(bool allowCached = false)
    {
        if (_endReq == -1)
        {
            _endReq = NetworkManager.Instance.Request(new GameParameterRequest("BRAWL_NEXT_END_DATE", OnBrawlEndTimeReturn, allowCached));
        }
    }

    /// <summary>
    /// Stores the brawl end as UTC after stripping quotes from the value; a reply without a value
    /// sets the end to now, and a literal null reply changes nothing.
    /// </summary>
    internal void OnBrawlEndTimeReturn(string data)
    {
        if (data == "null")
        {
            return;
        }

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (j["value"] != null)
        {
            brawlEndTime = Convert.ToDateTime(j["value"].str.Replace("\"", string.Empty)).ToUniversalTime();
        }
        else
        {
            brawlEndTime = NetworkManager.Now.ToUniversalTime();
        }
        _endReq = -1;
    }

    internal void LoadBrawlStartTime(bool allowCached = false)
    {
        if (_startReq == -1)
        {
            _startReq = NetworkManager.Instance.Request(new GameParameterRequest("BRAWL_NEXT_START_DATE", OnBrawlStartTimeReturn, allowCached));
        }
    }

    /// <summary>
    /// The first reply after InitTimes becomes the current start, with no later start known yet;
    /// later replies set the upcoming start and leave the current one alone.
    /// </summary>
    internal void OnBrawlStartTimeReturn(string data)
    {
        if (data == "null")
        {
            return;
        }

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (j["value"] != null)
        {
            if (initTime)
            {
                brawlOldStartTime = Convert.ToDateTime(j["value"].str.Replace("\"", string.Empty)).ToUniversalTime();
                brawlNewStartTime = DateTime.MaxValue;
                initTime = false;
            }
            else
            {
                brawlNewStartTime = Convert.ToDateTime(j["value"].str.Replace("\"", string.Empty)).ToUniversalTime();
            }
        }
        _startReq = -1;
    }

    /// <summary>
    /// Refreshes league data and the combat switch, then rolls the brawl period forward: the
    /// upcoming start becomes the current one, while the next start and the end become MaxValue
    /// until replies arrive.
    /// </summary>
    internal void LoadPlayerLeagueData()
    {
        if (_loadReq == -1)
        {
            _loadReq = NetworkManager.Instance.Request(new GetLeaguePlayerDataRequest(PlayerId, OnPlayerLeagueDataLoaded, null, false));
        }

        if (_combReq == -1)
        {
            _combReq = NetworkManager.Instance.Request(new GameParameterRequest("BRAWL_COMBAT_ENABLED", CombatEnabledChecked, false));
        }

        brawlEndTime = DateTime.MaxValue;
        LoadBrawlEndTime();
        brawlOldStartTime = brawlNewStartTime;
        brawlNewStartTime = DateTime.MaxValue;
    }

    /// <summary>
    /// Same league fields as in the player record; absent fields fall back to -1 or 0, except the
    /// level, which keeps its previous value.
    /// </summary>
    void OnPlayerLeagueDataLoaded(string data)
    {
        if (data == "null")
        {
            return;
        }

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (j.IsNull)
        {
            Debug.LogError("OnPlayerLeagueDataLoaded got nothing!");
            return;
        }

        if (j.HasField("brawl_lvl"))
        {
            playerData.LeagueLevel = ((int)j["brawl_lvl"].n);
        }

        if (j.HasField("brawl_nr"))
        {
            playerData.LeagueNumber = ((int)j["brawl_nr"].n);
        }
        else
        {
            playerData.LeagueNumber = -1;
        }

        if (j.HasField("brawl_skull"))
        {
            playerData.LeaguePendingSkulls = ((int)j["brawl_skull"].n);
        }
        else
        {
            playerData.LeaguePendingSkulls = 0;
        }

        if (j.HasField("brawl_prevLVL"))
        {
            playerData.LeaguePreviousLevel = ((int)j["brawl_prevLVL"].n);
        }
        else
        {
            playerData.LeaguePreviousLevel = 0;
        }

        if (j.HasField("brawl_prevPOS"))
        {
            playerData.LeaguePreviousPosition = ((int)j["brawl_prevPOS"].n);
        }
        else
        {
            playerData.LeaguePreviousPosition = 0;
        }

        if (j.HasField("brawl_pts"))
        {
            playerData.LeagueBrawlPoints = ((int)j["brawl_pts"].n);
        }
        else
        {
            playerData.LeagueBrawlPoints = 0;
        }
        _loadReq = -1;
    }

    /// <summary>
    /// Combat stays disabled when the reply has no value field.
    /// </summary>
    void CombatEnabledChecked(string data)
    {
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        CombatEnabled = false;
        j.GetField(ref CombatEnabled, "value");
        _combReq = -1;
    }

    /// <summary>
    /// Tells the server the player is active in PvP and starts the social polling loops again; each
    /// loop keeps a second copy of itself from running.
    /// </summary>
    internal void ActivateOnline()
    {
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
        j.AddField("player_id", Singleton<GameManager>.Instance.PlayerId);

        NetworkManager.Instance.Request(
            new UrlRequest(
                "/activate_pvp/" + Singleton<GameManager>.Instance.PlayerId,
                new Hashtable { { "data", j.Print() } },
                OnPvpActivated)
            );

        if (!checkingFriendInvites)
        {
            StartCoroutine(FriendUpgradePoll());
        }
        StartCoroutine(GangInvitationsUpgradePoll());
        StartCoroutine(UpdateChatMessages());
    }

    /// <summary>
    /// Refreshes friends first, then applies notoriety through its property, which queues a save,
    /// and the shield end the server returned.
    /// </summary>
    void OnPvpActivated(string data)
    {
        UpdateFriends(string.Empty);

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (j == null)
        {
            return;
        }

        int notoriety = 0;
        j.GetField(ref notoriety, "notoriety");
        Notoriety = notoriety;

        JALROTIA_JSONObject shieldField = j.GetField("shield");
        if (shieldField && shieldField.IsString)
        {
            playerData.ShieldEnd = NetworkManager.DateStringToDateTimeUtc(shieldField.str);
        }
        else
        {
            playerData.ShieldEnd = NetworkManager.Now;
        }

        if (HUDPanel.instance != null)
        {
            HUDPanel.instance.forceRefresh = true;
        }
    }

    /// <summary>
    /// False until the first friends response has arrived.
    /// </summary>
    internal bool IsFriend(string playerId)
    {
        if (_friends == null)
        {
            return false;
        }
        return _friends.ContainsKey(playerId);
    }

    /// <summary>
    /// Requests the first 100 friends; the string parameter lets the method serve as a request
    /// callback.
    /// </summary>
    internal void UpdateFriends(string data = "")
    {
        if (this == null)
        {
            return;
        }

        NetworkManager.Instance.SecureRequest(
            new UrlRequest(
                "/friends/" + PlayerId,
                new Hashtable { { "start", 0 }, { "limit", 100 } },
                OnFriendsReceived)
            );
    }

    /// <summary>
    /// Replaces the friend map with the response's results, skipping entries without an _id, then
    /// updates the count and raises OnFriendsUpdated.
    /// </summary>
    void OnFriendsReceived(string data)
    {
        if (this == null)
        {
            return;
        }

        Debug.Log("GameManger::OnFriendsReceived()");
        _friends = new Dictionary<string, PlayerInfo>();

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (j.HasField("results") && j["results"].isContainer)
        {
            foreach (JALROTIA_JSONObject friend in j["results"].list)
            {
                if (friend["_id"] == null)
                {
                    continue;
                }
                string friendId = friend["_id"].str;
                _friends.Add(friendId, new PlayerInfo(friendId, friend));
            }
        }

        _friendCount = _friends.Count;

        if (OnFriendsUpdated != null)
        {
            OnFriendsUpdated();
        }
    }

    internal List<PlayerInfo> GetFriendsInfo()
    {
        if (_friends == null)
        {
            return new List<PlayerInfo>();
        }
        return _friends.Values.ToList();
    }

    /// <summary>
    /// Matches on the stored info's id rather than the map key, and returns the default PlayerInfo
    /// when nothing matches.
    /// </summary>
    internal PlayerInfo GetFriendInfo(string friendId)
    {
        if (_friends != null)
        {
            foreach (PlayerInfo info in _friends.Values)
            {
                if (info.id == friendId)
                {
                    return info;
                }
            }
        }
        return default(PlayerInfo);
    }

    /// <summary>
    /// Polls friend invites and friends until a restart dialog appears. Each round waits until the
    /// loading screen is gone, no invite request is in flight, the player is in their own
    /// stronghold and has an id, then sends both requests and waits one poll interval.
    /// </summary>
    IEnumerator FriendUpgradePoll()
    {
        checkingFriendInvites = true;
        while (GUIManager.Instance == null)
        {
            yield return null;
        }

        while (RestartDialog.instance == null)
        {
            while (GUIManager.Instance.loadingSreenIsOn)
            {
                yield return null;
            }

            while (requestingFriendData || GUIManager.Instance.GetCurrentLevelType() != LevelType.PLAYER_STRONGHOLD || string.IsNullOrEmpty(PlayerId))
            {
                yield return null;
            }

            if (this == null)
            {
                yield break;
            }

            FriendInviteUpdate(string.Empty);
            UpdateFriends(string.Empty);
            yield return socialUpgradeIndicatorWait;
        }
        checkingFriendInvites = false;
    }

    /// <summary>
    /// Sends one friend-request poll at a time; its reply clears requestingFriendData. It also
    /// serves as the callback after sending or rejecting an invite, so the lists refresh then.
    /// </summary>
    internal void FriendInviteUpdate(string data)
    {
        if (this == null)
        {
            return;
        }

        if (!requestingFriendData)
        {
            requestingFriendData = true;
            NetworkManager.Instance.SecureRequest(new UrlRequest("/friends/request/" + Singleton<GameManager>.Instance.PlayerId, null, OnFriendPollReceived));
            Debug.LogWarning("getting friend requestes");
        }
    }

    /// <summary>
    /// Works like the friend poll: without a gang it polls invitations to join one, with a gang it
    /// polls the gang's info to count pending applications.
    /// </summary>
    IEnumerator GangInvitationsUpgradePoll()
    {
        if (isUpgradingGangInvitations)
        {
            yield break;
        }
        isUpgradingGangInvitations = true;

        while (GUIManager.Instance == null)
        {
            yield return null;
        }

        while (RestartDialog.instance == null)
        {
            while (requestingGangInvitationsData || GUIManager.Instance.GetCurrentLevelType() != LevelType.PLAYER_STRONGHOLD || string.IsNullOrEmpty(PlayerId) || GangInvitations == null)
            {
                yield return null;
            }

            if (this == null)
            {
                yield break;
            }

            while (NetworkManager.Instance == null)
            {
                yield return null;
            }

            requestingGangInvitationsData = true;
            if (string.IsNullOrEmpty(TribeId))
            {
                NetworkManager.Instance.SecureRequest(new UrlRequest("/player/" + PlayerId + "/invitation", null, OnGangInvitationPollReceived));
            }
            else
            {
                NetworkManager.Instance.Request(new GetTribeInfoRequest(TribeId, false, OnGangApplicationPollReceived));
            }
            yield return socialUpgradeIndicatorWait;
        }
        isUpgradingGangInvitations = false;
    }

    internal ChatMessageCountHandler GetChatMessageCounter()
    {
        return chatMessageHandler;
    }

    /// <summary>
    /// Creates the chat counters once, then polls unread counts: gang chat from the last seen
    /// TribeChatId while in a gang, and personal messages every round. When the loop ends the
    /// handlers are cleared, so a later call can start it again.
    /// </summary>
    IEnumerator UpdateChatMessages()
    {
        if (chatMessageHandler != null)
        {
            yield break;
        }

        chatMessageHandler = new ChatMessageCountHandler();
        chatTimestampHandler = new ChatTimestampHandler();
        ChatTimestampHandler.UpdateTimestamps();

        while (GUIManager.Instance == null)
        {
            yield return null;
        }

        while (RestartDialog.instance == null)
        {
            while (GUIManager.Instance.GetCurrentLevelType() != LevelType.PLAYER_STRONGHOLD || string.IsNullOrEmpty(PlayerId) || GUIManager.Instance.loadingSreenIsOn)
            {
                yield return null;
            }

            while (NetworkManager.Instance == null)
            {
                yield return null;
            }

            if (TribeId != string.Empty)
            {
                string uri = string.Format("/tribechat/{0}/{1}?from={2}", PlayerId, TribeId, TribeChatId);
                NetworkManager.Instance.Request(new UrlRequest(uri, null, chatMessageHandler.OnGangPollCompleted));
            }

            NetworkManager.Instance.SecureRequest(new UrlRequest("/count_message/" + PlayerId, null, chatMessageHandler.OnPlayerPollCompleted));
            yield return socialUpgradeIndicatorWait;
        }

        chatMessageHandler = null;
        chatTimestampHandler = null;
    }

    /// <summary>
    /// Rebuilds both invite lists from the response. A friend involved in a pending invite is
    /// dropped from the friend map and triggers a full refresh, as does any accepted invite.
    /// </summary>
    void OnFriendPollReceived(string data)
    {
        if (this == null)
        {
            return;
        }

        bool friendsChanged = false;
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (j.HasField("requests") && j["requests"].isContainer)
        {
            int requestCount = j["requests"].list.Count;
            friendInvitationsReceived.Clear();
            friendInvitationsSent.Clear();
            if (requestCount > 0)
            {
                foreach (JALROTIA_JSONObject request in j["requests"].list)
                {
                    friendInvite invite = new friendInvite();
                    if (request.HasField("_id"))
                    {
                        invite.messageID = request["_id"].str;
                    }
                    if (request.HasField("message"))
                    {
                        invite.message = request["message"].str;
                    }
                    if (request.HasField("from"))
                    {
                        invite.fromID = request["from"].str;
                    }
                    if (request.HasField("to"))
                    {
                        invite.toID = request["to"].str;
                    }
                    if (request.HasField("name"))
                    {
                        invite.fromName = request["name"].str;
                    }
                    if (request.HasField("tribe"))
                    {
                        invite.tribeId = request["tribe"].str;
                    }

                    if (invite.fromID != PlayerId)
                    {
                        friendInvitationsReceived.Add(invite);
                    }
                    else
                    {
                        friendInvitationsSent.Add(invite);
                    }

                    // The loop stops right after Remove, because changing a Dictionary while it is
                    // being enumerated makes the next enumeration step throw.
                    foreach (string friendId in _friends.Keys)
                    {
                        if (friendId == invite.fromID || friendId == invite.toID)
                        {
                            _friends.Remove(friendId);
                            friendsChanged = true;
                            break;
                        }
                    }
                }
            }
        }

        int acceptedCount = 0;
        if (j.HasField("accepted") && j["accepted"].isContainer)
        {
            acceptedCount = j["accepted"].list.Count;
            if (acceptedCount > 0)
            {
                friendsChanged = true;
            }
        }

        if (friendsChanged)
        {
            UpdateFriends(string.Empty);
        }

        Debug.LogWarning("Friend invitations received: " + friendInvitationsReceived.Count);
        Debug.LogWarning("Friend invitations sent: " + friendInvitationsSent.Count);
        Debug.LogWarning("Friend invitations approved: " + acceptedCount);

        requestingFriendData = false;

        if (OnFriendInvitesUpdated != null)
        {
            OnFriendInvitesUpdated();
        }
    }

    /// <summary>
    /// Expects an array with a single element that lists invitation ids; any other shape leaves the
    /// invitation list empty.
    /// </summary>
    internal void OnGangInvitationPollReceived(string data)
    {
        if (this == null)
        {
            return;
        }

        GangInvitations.Clear();
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (j.list != null && j.list.Count == 1)
        {
            foreach (JALROTIA_JSONObject invitation in j.list[0].list)
            {
                GangInvitations.Add(invitation.str);
            }
        }

        requestingGangInvitationsData = false;

        if (OnGangInvitationsUpdated != null)
        {
            OnGangInvitationsUpdated();
        }
    }

    /// <summary>
    /// Counts the pending applications to the player's gang from the gang info; it also empties the
    /// invitation list.
    /// </summary>
    internal void OnGangApplicationPollReceived(string data)
    {
        if (this == null)
        {
            return;
        }

        GangInvitations.Clear();
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (j["applications"] != null && j["applications"].isContainer)
        {
            GangApplicationCount = j["applications"].list.Count;
        }

        requestingGangInvitationsData = false;

        if (OnGangUpdated != null)
        {
            OnGangUpdated();
        }
    }

    /// <summary>
    /// Checks both directions, so an invite from the selected player counts as well as one to them.
    /// </summary>
    internal bool IsInvitationSent(string selectedID)
    {
        if (friendInvitationsSent.Count > 0)
        {
            foreach (friendInvite invite in friendInvitationsSent)
            {
                if (invite.toID == selectedID && invite.fromID == PlayerId)
                {
                    return true;
                }
                if (invite.toID == PlayerId && invite.fromID == selectedID)
                {
                    return true;
                }
            }
        }
        return false;
    }



    internal string TribeChatId
    {
        get { return playerData.TribeChatId; }
        set
        {
            playerData.TribeChatId = value;
        }
    }

    /// <summary>
    /// Wall, mansion and colony values queue a save on every change.
    /// </summary>
    internal int WallLevel
    {
        get { return playerData.WallLevel; }
        set
        {
            playerData.WallLevel = value;
            SavePlayerData();
        }
    }

    internal int MansionLevel
    {
        get { return playerData.MansionLevel; }
        set
        {
            playerData.MansionLevel = value;
            SavePlayerData();
        }
    }

    internal int ColonyProgress
    {
        get { return playerData.ColonyProgress; }
        set
        {
            playerData.ColonyProgress = value;
            SavePlayerData();
        }
    }

    internal int LeaderResets
    {
        get { return playerData.LeaderResets; }
        set
        {
            playerData.LeaderResets = value;
            Debug.Log("LeaderResets: " + playerData.LeaderResets);
            SavePlayerData();
        }
    }

    internal TribeBasicInfo TribeInfo
    {
        get { return playerData.TribeInfo; }
    }





    internal bool ReceivedAllianceGift
    {
        get { return playerData.ReceivedAllianceGift; }
        set
        {
            playerData.ReceivedAllianceGift = value;
        }
    }

    /// <summary>
    /// Read-only: the player id changes only when OnPlayerDataReceived builds a new record.
    /// </summary>
    internal string PlayerId
    {
        get { return playerData.PlayerId; }
    }









    internal int FriendCount
    {
        get { return _friendCount; }
    }

    /// <summary>
    /// An empty id never matches, even before the player's own id is set.
    /// </summary>
    internal bool IsCurrentPlayer(string playerId)
    {
        if (playerId == string.Empty)
        {
            return false;
        }
        return PlayerId == playerId;
    }

    internal string FacebookId
    {
        get { return playerData.FacebookId; }
    }

    internal int GiftSigns
    {
        get
        {
            return playerData.GiftSigns;
        }
        set
        {
            playerData.GiftSigns = value;
        }
    }

    internal int GiftBarrels
    {
        get
        {
            return playerData.GiftBarrels;
        }
        set
        {
            playerData.GiftBarrels = value;
        }
    }

    internal DateTime GoldBuffEndTime
    {
        get { return playerData.GoldBuffEndTime; }
        set { playerData.GoldBuffEndTime = value; }
    }

    internal float GoldBuff
    {
        get { return playerData.GoldBuff; }
        set { playerData.GoldBuff = value; }
    }




    internal DateTime SpecialGoldBuffEndTime
    {
        get { return playerData.SpecialGoldBuffEndTime; }
        set { playerData.SpecialGoldBuffEndTime = value; }
    }

    internal float SpecialGoldBuff
    {
        get { return playerData.SpecialGoldBuff; }
        set { playerData.SpecialGoldBuff = value; }
    }

    internal DateTime RumBuffEndTime
    {
        get { return playerData.RumBuffEndTime; }
        set { playerData.RumBuffEndTime = value; }
    }

    internal float RumBuff
    {
        get { return playerData.RumBuff; }
        set { playerData.RumBuff = value; }
    }

    internal DateTime SpecialRumBuffEndTime
    {
        get { return playerData.SpecialRumBuffEndTime; }
        set { playerData.SpecialRumBuffEndTime = value; }
    }

    internal float SpecialRumBuff
    {
        get { return playerData.SpecialRumBuff; }
        set { playerData.SpecialRumBuff = value; }
    }

    internal bool HasPlayerName
    {
        get
        {
            if (string.IsNullOrEmpty(playerData.Name))
            {
                return false;
            }
            return true;
        }
    }

    internal string PlayerName
    {
        get
        {
            return playerData.Name;
        }
    }

    internal int LeagueLevel
    {
        get { return playerData.LeagueLevel; }
    }

    internal int LeagueNumber
    {
        get { return playerData.LeagueNumber; }
    }

    internal int LeagueBrawlPoints
    {
        get { return playerData.LeagueBrawlPoints; }
        set { playerData.LeagueBrawlPoints = value; }
    }

    internal int LeaguePreviousLevel
    {
        get { return playerData.LeaguePreviousLevel; }
    }

    internal int LeaguePreviousPosition
    {
        get { return playerData.LeaguePreviousPosition; }
    }

    internal int LeaguePendingSkulls
    {
        get { return playerData.LeaguePendingSkulls; }
    }

    internal DateTime GetImmunityCooldown(int days)
    {
        return playerData.GetImmunityCooldown(days);
    }

    internal bool IsImmunityOnCooldown(int days)
    {
        return playerData.IsImmunityOnCooldown(days);
    }

    /// <summary>
    /// Choosing ALIENS points the UI, render and battle atlases at their alien replacements; other
    /// values leave the atlases as they are.
    /// </summary>
    internal Faction Faction
    {
        get
        {
            return playerData.PlayerFaction;
        }
        set
        {
            playerData.PlayerFaction = value;
            if (playerData.PlayerFaction == Faction.ALIENS)
            {
                QualitySetter.Instance.UITexturesAtlas.replacement = QualitySetter.Instance.UITexturesAtlas_alien.replacement;
                QualitySetter.Instance.RenderAtlas.replacement = QualitySetter.Instance.RenderAtlas_alien.replacement;
                QualitySetter.Instance.RenderAtlas2.replacement = QualitySetter.Instance.RenderAtlas_alien2.replacement;
                QualitySetter.Instance.RenderAtlas3.replacement = QualitySetter.Instance.RenderAtlas_alien3.replacement;
                QualitySetter.Instance.RenderAtlas4.replacement = QualitySetter.Instance.RenderAtlas_alien4.replacement;
                QualitySetter.Instance.RenderAtlas5.replacement = QualitySetter.Instance.RenderAtlas_alien5.replacement;
                QualitySetter.Instance.BattleUIAtlas.replacement = QualitySetter.Instance.BattleUIAtlas_alien.replacement;
            }
        }
    }

    internal bool IsAlien()
    {
        return playerData.PlayerFaction == Faction.ALIENS;
    }

    internal COUNTRY Country
    {
        get
        {
            return playerData.PlayerCountry;
        }
        set
        {
            playerData.PlayerCountry = value;
        }
    }

    /// <summary>
    /// These counters and the ones below only change playerData: they neither save nor stamp
    /// CacheUpdateFrame, and the payload built in SavePlayerData has no field for them.
    /// </summary>
    internal int GoldEarned
    {
        get
        {
            return playerData.GoldEarned;
        }
        set
        {
            playerData.GoldEarned = value;
        }
    }

    internal int GoldEarnedPVP
    {
        get
        {
            return playerData.GoldEarnedPVP;
        }
        set
        {
            playerData.GoldEarnedPVP = value;
        }
    }

    internal int GoldSpent
    {
        get
        {
            return playerData.GoldSpent;
        }
        set
        {
            playerData.GoldSpent = value;
        }
    }

    internal int RumEarned
    {
        get
        {
            return playerData.RumEarned;
        }
        set
        {
            playerData.RumEarned = value;
        }
    }

    internal int RumEarnedPVP
    {
        get
        {
            return playerData.RumEarnedPVP;
        }
        set
        {
            playerData.RumEarnedPVP = value;
        }
    }

    internal int RumSpent
    {
        get
        {
            return playerData.RumSpent;
        }
        set
        {
            playerData.RumSpent = value;
        }
    }

    internal int SkullsEarned
    {
        get
        {
            return playerData.SkullsEarned;
        }
        set
        {
            playerData.SkullsEarned = value;
        }
    }

    internal int SkullsEarnedPVP
    {
        get
        {
            return playerData.SkullsEarnedPVP;
        }
        set
        {
            playerData.SkullsEarnedPVP = value;
        }
    }

    internal int SkullsSpent
    {
        get
        {
            return playerData.SkullsSpent;
        }
        set
        {
            playerData.SkullsSpent = value;
        }
    }

    internal int FTEFlags
    {
        get
        {
            return playerData.FTEFlags;
        }
        set
        {
            playerData.FTEFlags = value;
        }
    }

    internal string PirateLevelFlags
    {
        get
        {
            return playerData.PirateLevelFlags;
        }
        set
        {
            playerData.PirateLevelFlags = value;
        }
    }

    internal float DailyMissionPlayTime
    {
        get
        {
            return playerData.DailyMissionPlayTime;
        }
        set
        {
            playerData.DailyMissionPlayTime = value;
        }
    }

    internal float LevelPlayTime
    {
        get
        {
            return playerData.LevelPlayTime;
        }
        set
        {
            playerData.LevelPlayTime = value;
        }
    }

    internal float TotalPlayTime
    {
        get
        {
            return playerData.TotalPlayTime;
        }
        set
        {
            playerData.TotalPlayTime = value;
        }
    }

    internal int FriendsVisited
    {
        get
        {
            return playerData.FriendsVisited;
        }
        set
        {
            playerData.FriendsVisited = value;
        }
    }

    internal int CurrentTutorialStep
    {
        get
        {
            return playerData.CurrentTutorialStep;
        }
        set
        {
            playerData.CurrentTutorialStep = value;
        }
    }

    internal int BarrelsSent
    {
        get
        {
            return playerData.BarrelsSent;
        }
        set
        {
            playerData.BarrelsSent = value;
        }
    }

    internal int BarrelsReceived
    {
        get
        {
            return playerData.BarrelsReceived;
        }
        set
        {
            playerData.BarrelsReceived = value;
        }
    }

    internal int PVPBattleCount
    {
        get
        {
            return playerData.PVPBattleCount;
        }
        set
        {
            playerData.PVPBattleCount = value;
        }
    }

    internal int PVPDefendCount
    {
        get
        {
            return playerData.PVPDefendCount;
        }
        set
        {
            playerData.PVPDefendCount = value;
        }
    }

    internal int DailyMissionSessionCount
    {
        get
        {
            return playerData.DailyMissionSessionCount;
        }
        set
        {
            playerData.DailyMissionSessionCount = value;
        }
    }

    internal int CompletedDailyMissions
    {
        get
        {
            return playerData.CompletedDailyMissions;
        }
        set
        {
            playerData.CompletedDailyMissions = value;
        }
    }

    internal DateTime CurrentTutorialStarted
    {
        get
        {
            return playerData.CurrentTutorialStarted;
        }
        set
        {
            playerData.CurrentTutorialStarted = value;
        }
    }

    internal int EventAnimalTreasure
    {
        get
        {
            return playerData.EventAnimalTreasure;
        }
        set
        {
            playerData.EventAnimalTreasure = value;
        }
    }

    internal int EventAnimalCatch
    {
        get
        {
            return playerData.EventAnimalCatch;
        }
        set
        {
            playerData.EventAnimalCatch = value;
        }
    }


    internal int RewardVideosWatched
    {
        get
        {
            return playerData.RewardVideosWatched;
        }
        set
        {
            playerData.RewardVideosWatched = value;
        }
    }

    internal int EventCurrencyCollected
    {
        get
        {
            return playerData.EventCurrencyCollected;
        }
        set
        {
            playerData.EventCurrencyCollected = value;
        }
    }

    internal int EventCurrencyBought
    {
        get
        {
            return playerData.EventCurrencyBought;
        }
        set
        {
            playerData.EventCurrencyBought = value;
        }
    }

    internal int EventCurrencySpent
    {
        get
        {
            return playerData.EventCurrencySpent;
        }
        set
        {
            playerData.EventCurrencySpent = value;
        }
    }

    internal enum PearlPurchaseType
    {
        Earned,
        Bought,
        Collected,
        Spent
    }

    internal int PacksBought
    {
        get
        {
            return playerData.PacksBought;
        }
        set
        {
            playerData.PacksBought = value;
        }
    }


    internal int ConsumablesDonated
    {
        get
        {
            return playerData.ConsumablesDonated;
        }
        set
        {
            playerData.ConsumablesDonated = value;
        }
    }

    internal int IapsMade
    {
        get
        {
            return playerData.IapsMade;
        }
        set
        {
            playerData.IapsMade = value;
        }
    }

    internal int BrawlBattleCount
    {
        get
        {
            return playerData.BrawlBattleCount;
        }
        set
        {
            playerData.BrawlBattleCount = value;
        }
    }

    internal int MultiplayerWins
    {
        get
        {
            return playerData.MultiplayerWins;
        }
        set
        {
            playerData.MultiplayerWins = value;
        }
    }

    internal int MultiplayerDefeats
    {
        get
        {
            return playerData.MultiplayerDefeats;
        }
        set
        {
            playerData.MultiplayerDefeats = value;
        }
    }

    internal int ConsumablesBrewed
    {
        get
        {
            return playerData.ConsumablesBrewed;
        }
        set
        {
            playerData.ConsumablesBrewed = value;
        }
    }

    internal int ConsumablesUpgraded
    {
        get
        {
            return playerData.ConsumablesUpgraded;
        }
        set
        {
            playerData.ConsumablesUpgraded = value;
        }
    }

    internal int ShieldsPurchased
    {
        get
        {
            return playerData.ShieldsPurchased;
        }
        set
        {
            playerData.ShieldsPurchased = value;
        }
    }

    internal int GoldPurchased
    {
        get
        {
            return playerData.GoldPurchased;
        }
        set
        {
            playerData.GoldPurchased = value;
        }
    }

    internal int RumPurchased
    {
        get
        {
            return playerData.RumPurchased;
        }
        set
        {
            playerData.RumPurchased = value;
        }
    }

    internal int SupportPresses
    {
        get
        {
            return playerData.SupportPresses;
        }
        set
        {
            playerData.SupportPresses = value;
        }
    }

    internal DateTime ShieldEnd
    {
        get
        {
            return playerData.ShieldEnd;
        }
    }

    internal int FailedAttacksInRow
    {
        get
        {
            return playerData.FailedAttacksInRow;
        }
        set
        {
            playerData.FailedAttacksInRow = value;
        }
    }

    internal int FailedDefencesInRow
    {
        get
        {
            return playerData.FailedDefencesInRow;
        }
    }

    internal bool RATE_ShouldRate
    {
        get { return playerData.RATE_ShouldRate; }
        set { playerData.RATE_ShouldRate = value; }
    }

    internal bool RATE_Victory
    {
        get { return playerData.RATE_Victory; }
        set { playerData.RATE_Victory = value; }
    }

    internal bool RATE_LevelUp
    {
        get { return playerData.RATE_LevelUp; }
        set { playerData.RATE_LevelUp = value; }
    }

    internal bool RATE_ShowPopup
    {
        get { return playerData.RATE_ShowPopup; }
        set { playerData.RATE_ShowPopup = value; }
    }

    internal int RATE_PopUpCounter
    {
        get { return playerData.RATE_PopUpCounter; }
        set { playerData.RATE_PopUpCounter = value; }
    }

    internal int RATE_SessionCounter
    {
        get { return playerData.RATE_SessionCounter; }
        set { playerData.RATE_SessionCounter = value; }
    }

    internal int RATE_LevelCriterion
    {
        get { return playerData.RATE_LevelCriterion; }
        set { playerData.RATE_LevelCriterion = value; }
    }

    internal bool InitRating
    {
        get { return playerData.initRating; }
        set { playerData.initRating = value; }
    }

    /// <summary>
    /// The live list inside playerData; the gang polls clear and refill it in place.
    /// </summary>
    internal List<string> GangInvitations
    {
        get
        {
            return playerData.GangInvitations;
        }
    }

    /// <summary>
    /// Pending applications to the player's gang, taken from the last gang poll.
    /// </summary>
    internal int GangApplicationCount
    {
        get;
        set;
    }

    internal string SupportId
    {
        get
        {
            return playerData.SupportId;
        }
    }

    internal string SocialId
    {
        get { return playerData.SocialId; }
    }

    internal string OfflineId
    {
        get { return playerData.OfflineId; }
    }

    /// <summary>
    /// Serializes the saved fields to JSON. An immediate save drops any queued save, cancels the
    /// one in flight and sends now. Otherwise the payload is queued and DelayedPlayerSave starts
    /// only if nothing was queued before, so ten changes in one frame produce one request carrying
    /// the last state. Nothing is saved before a player id exists.
    /// </summary>
    internal void SavePlayerData(bool bImmediate = false)
    {
        if (playerData == null)
        {
            Debug.LogError("GameManager.SavePlayerData() NOT SAVING ANYTHING NO PLAYERDATA");
            return;
        }
        if (string.IsNullOrEmpty(playerData.PlayerId))
        {
            Debug.LogError("GameManager.SavePlayerData() NOT SAVING ANYTHING NO PLAYERID");
            return;
        }

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
        j.AddField("version", PlayerData.PLAYER_DATA_VERSION);
        j.AddField("playerid", playerData.PlayerId);
        j.AddField("name", NetworkManager.SanitizeString(playerData.Name));
        j.AddField("facebook_id", NetworkManager.LZFCompress(playerData.FacebookId));
        j.AddField("gold", playerData.Gold);
        j.AddField("rum", playerData.Rum);
        j.AddField("skulls", playerData.Skulls);
        j.AddField("special_event_valentine", playerData.SpecialCurrency);
        j.AddField("xp", playerData.XP);
        j.AddField("xplevel", playerData.XPLevel);
        j.AddField("mansionlevel", playerData.MansionLevel);
        j.AddField("colonyprogress", playerData.ColonyProgress);
        j.AddField("tribechatid", playerData.TribeChatId);
        j.AddField("received_first_alliance_gift", ReceivedAllianceGift);

        j.AddField("gold_buff", playerData.GoldBuff);
        // Dates are written with a fixed culture so OnPlayerDataReceived can parse them back with
        // the same one.
        j.AddField("gold_buff_end", playerData.GoldBuffEndTime.ToString(new CultureInfo("fi-FI")));
        j.AddField("rum_buff", playerData.RumBuff);
        j.AddField("rum_buff_end", playerData.RumBuffEndTime.ToString(new CultureInfo("fi-FI")));

        j.AddField("special_gold_buff", playerData.SpecialGoldBuff);
        j.AddField("special_rum_buff", playerData.SpecialRumBuff);
        j.AddField("special_gold_buff_end", playerData.SpecialGoldBuffEndTime.ToString(new CultureInfo("fi-FI")));
        j.AddField("special_rum_buff_end", playerData.SpecialRumBuffEndTime.ToString(new CultureInfo("fi-FI")));


        j.AddField("walllevel", playerData.WallLevel);
        j.AddField("total_play_time", playerData.TotalPlayTime);
        j.AddField("tutorial_started", playerData.CurrentTutorialStarted.ToString(new CultureInfo("fi-FI")));
        j.AddField("analytics_data", playerData.AnalyticsData);
        j.AddField("unirate_conditions", playerData.RatingData);
        j.AddField("pirate_level_flags", playerData.PirateLevelFlags);
        j.AddField("support_id", playerData.SupportId);
        // last_event stores the event running now; WaitForPlayerLoaded compares it next session to
        // reset the event counters.
        j.AddField("last_event", currentEvent.ToString());
        j.AddField("lang", playerData.Lang);
        j.AddField("retention_id", playerData.RetentionId);
        j.AddField("faction", playerData.PlayerFaction.ToString());
        j.AddField("country_buff", playerData.PlayerCountry.ToString());
        j.AddField("age_gate", playerData.AgeGate);

        // The push token is included only when it is set and differs from the last token sent.
        if (sentToken != NotificationManager.m_NotificationToken && !string.IsNullOrEmpty(NotificationManager.m_NotificationToken))
        {
            j.AddField("push_token", NotificationManager.m_NotificationToken);
            sentToken = NotificationManager.m_NotificationToken;
        }

        string id = j["playerid"].str;
        if (bImmediate && NetworkManager.Instance != null)
        {
            _queuedPlayerInfo = null;
            if (requestId != -1)
                NetworkManager.Instance.CancelRequest(requestId);

            requestId = NetworkManager.Instance.RequestImmediate(
            new PlayerSaveRequest(
            id, new Hashtable { { "id", id }, { "data", j.Print() } },
            SavePlayerDataFinished));
        }
        else
        {
            if (_queuedPlayerInfo == null)
            {
                StartCoroutine(DelayedPlayerSave());
            }

            _queuedPlayerInfo = new PlayerSaveRequest(
            id, new Hashtable { { "id", id }, { "data", j.Print() } },
            SavePlayerDataFinished);
        }
    }

    /// <summary>
    /// Skips replies arriving after destruction; otherwise releases the in-flight id so a queued
    /// save may go out, and raises OnDataSaved.
    /// </summary>
    void SavePlayerDataFinished(string data)
    {
        if (this == null)
        {
            return;
        }
        requestId = -1;

        if (OnDataSaved != null)
        {
            OnDataSaved();
        }
    }

    /// <summary>
    /// Waits 1.5 seconds to gather changes, then for any save in flight, then sends the latest
    /// queued payload. An immediate save in the meantime empties the queue, and this coroutine then
    /// sends nothing.
    /// </summary>
    IEnumerator DelayedPlayerSave()
    {
        yield return Yielders.Get(1.5f);
        while (requestId != -1)
        {
            yield return null;
        }
        yield return Yielders.EndOfFrame;
        if (_queuedPlayerInfo != null)
        {
            if (NetworkManager.Instance)
            {
                requestId = NetworkManager.Instance.SecureRequest(_queuedPlayerInfo);
            }
        }
        _queuedPlayerInfo = null;
    }

    /// <summary>
    /// Humans live in the human stronghold scene and attack the alien one; any other faction is the
    /// reverse.
    /// </summary>
    public static string GetPlayerStrongholdScene()
    {
        return (Singleton<GameManager>.Instance.Faction == Faction.HUMANS) ? "Human_Stronghold" : "Alien_Stronghold";
    }

    public static string GetEnemyStrongholdScene()
    {
        return (Singleton<GameManager>.Instance.Faction == Faction.HUMANS) ? "Alien_Stronghold" : "Human_Stronghold";
    }

    /// <summary>
    /// The player's own stronghold loads with their id; every other type loads with an empty id.
    /// </summary>
    internal void LoadLevel(int level, LevelType type)
    {
        LoadLevel(level, type, type == LevelType.PLAYER_STRONGHOLD ? Singleton<GameManager>.Instance.PlayerId : string.Empty);
    }

    LevelData requestedLevel;

    /// <summary>
    /// Records the request and always switches to the Loader scene first; OnLevelWasLoadedCoroutine
    /// then continues to the wanted scene by name or index. Friend visits are counted here.
    /// </summary>
    internal void LoadLevel(int level, LevelType type, string playerId, string playerName = "", string levelName = "")
    {
        GUIManager.Instance.ShowLoadingScreen();
        if (type == LevelType.FRIEND_STRONGHOLD)
        {
            playerData.FriendsVisited++;
        }

        if (OnLevelLoadRequested != null)
        {
            OnLevelLoadRequested(type);
        }

        requestedLevel = new LevelData(level, type, playerId, playerName);

        //Keep syncing on the GameManager rather than trying to create a new object with the world loading
        m_WantedLevel = levelName;
        m_WantedLevelNum = level;

        StartCoroutine(LoadLoader());
    }

    /// <summary>
    /// Loads a named level like the overload below, then asks UnitManager to poll gang consumables.
    /// </summary>
    internal void LoadLevel(string levelName, LevelType type)
    {
        LoadLevel(levelName, type, type == LevelType.PLAYER_STRONGHOLD ? Singleton<GameManager>.Instance.PlayerId : string.Empty);

        if (UnitManager.Instance != null)
        {
            UnitManager.Instance.ImmediateGangConsumablePoll();
        }
    }

    internal bool IsTestingDefenses()
    {
        return CurrentLevel.PlayerId == PlayerId;
    }

    /// <summary>
    /// Ignored while a load is in progress. Scenes built into the player resolve to an index, -1
    /// when not found; asset bundle levels use -1 and are later loaded by name.
    /// </summary>
    internal void LoadLevel(string levelName, LevelType type, string playerId, string playerName = "")
    {
        if (isLoadingLevel)
        {
            return;
        }

        int sceneIndex = -1;

        if (!BuildScenes.Instance.IsAssetBundleLevel(levelName))
        {
            sceneIndex = BuildScenes.Instance.GetIndexOfLevel(levelName);
            if (sceneIndex == -1)
            {
                Debug.LogError("The scene \"" + levelName + "\" could not be found!");
            }
            LoadLevel(sceneIndex, type, playerId, playerName, levelName);
        }
        else
        {
            LoadLevel(-1, type, playerId, playerName, levelName);
        }
    }

    /// <summary>
    /// Switches to the Loader scene, then over several frames clears NGUI font references,
    /// refreshes panels, releases inactive draw calls and unloads unused assets, so the old scene's
    /// resources are freed before the next scene loads.
    /// </summary>
    IEnumerator LoadLoader()
    {
        isLoadingLevel = true;
        yield return Yielders.EndOfFrame;
        GUIManager.Instance.ClearData();
        UnityEngine.Application.LoadLevel("Loader");

        yield return Yielders.EndOfFrame;
        yield return Yielders.EndOfFrame;
        NGUIText.bitmapFont = null;
        NGUIText.dynamicFont = null;

        UIPanel[] panels = FindObjectsOfType<UIPanel>();
        foreach (UIPanel panel in panels)
        {
            panel.Refresh();
        }

        yield return Yielders.EndOfFrame;
        yield return Yielders.EndOfFrame;
        UIDrawCall.ReleaseInactive();
        yield return Yielders.EndOfFrame;
        yield return Yielders.EndOfFrame;
        Resources.UnloadUnusedAssets();
        isLoadingLevel = false;
    }


    bool sharedDataLoaded = false;
    string m_WantedDownloadLevel = string.Empty;
    /// <summary>
    /// The shared bundle has finished: loads its resources, detaches the handler, destroys the
    /// request component and lets WaitForSharedData go on.
    /// </summary>
    void SharedDataLoaded(AssetBundleRequest request)
    {
        if (this == null)
        {
            return;
        }
        request.OnLoaded -= SharedDataLoaded;
        request.LoadResource(m_WantedDownloadLevel + "_shared");
        Destroy(request);

        sharedDataLoaded = true;
    }

    AssetBundleRequest newRequest;

    /// <summary>
    /// The main bundle has finished: loads its resources, removes the request component and waits
    /// for the shared bundle before the scene itself is loaded.
    /// </summary>
    void LevelDataLoaded(AssetBundleRequest request)
    {
        newRequest = null;
        request.LoadResource(m_WantedDownloadLevel);
        request.OnLoaded -= LevelDataLoaded;
        Destroy(request);

        StartCoroutine(WaitForSharedData());
    }

    /// <summary>
    /// Loads the bundle scene only after its shared data is in, frees memory, and raises
    /// OnLevelLoaded itself, because OnLevelWasLoadedCoroutine skips that while a download is
    /// pending.
    /// </summary>
    IEnumerator WaitForSharedData()
    {
        isLoadingLevel = true;
        while (!sharedDataLoaded)
        {
            yield return null;
        }

        yield return null;

        yield return Application.LoadLevelAsync(m_WantedDownloadLevel);
        m_WantedDownloadLevel = string.Empty;
        yield return Resources.UnloadUnusedAssets();
        System.GC.Collect();

        if (OnLevelLoaded != null)
        {
            OnLevelLoaded(requestedLevel);
        }
        isLoadingLevel = false;
    }

    string m_WantedLevel = string.Empty;
    int m_WantedLevelNum = -1;

    /// <summary>
    /// Unity calls this after every scene load; the work runs in a coroutine so it can wait for the
    /// end of the frame.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        StartCoroutine(OnLevelWasLoadedCoroutine(level));
    }

    IEnumerator OnLevelWasLoadedCoroutine(int level)
    {
        isLoadingLevel = true;
        yield return Yielders.EndOfFrame;
        CacheUpdateFrame = Time.frameCount;

        // On arriving at the Loader scene with a target pending, the second hop starts: asset
        // bundle levels fetch the optional shared bundle and the main bundle side by side,
        // built-in scenes load by name or by index.
        if (level == BuildScenes.Instance.GetIndexOfLevel("Loader"))
        {
            if (m_WantedLevel != string.Empty)
            {
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
                Debug.Log("Empty scene loaded, continuing to " + m_WantedLevel);
                if (BuildScenes.Instance.IsAssetBundleLevel(m_WantedLevel))
                {
                    m_WantedDownloadLevel = m_WantedLevel;
                    string sharedFile = BuildScenes.Instance.GetSharedAssetBundleForLevel(m_WantedLevel);
                    if (!string.IsNullOrEmpty(sharedFile))
                    {
                        sharedDataLoaded = false;
                        AssetBundleRequest request = gameObject.AddComponent<AssetBundleRequest>();
                        request.Initialize(sharedFile);
                        request.OnLoaded += SharedDataLoaded;
                        request.LoadBundleAsync();
                    }
                    else
                    {
                        sharedDataLoaded = true;
                    }
                    string mainFile = BuildScenes.Instance.GetAssetBundleForLevel(m_WantedDownloadLevel);
                    newRequest = gameObject.AddComponent<AssetBundleRequest>();
                    newRequest.Initialize(mainFile);
                    newRequest.OnLoaded += LevelDataLoaded;
                    newRequest.LoadBundleAsync();
                    yield break;
                }
                m_WantedDownloadLevel = string.Empty;
                yield return Application.LoadLevelAsync(m_WantedLevel);
                isLoadingLevel = false;
                yield break;
            }

            // Only positive indices continue, so index 0 is never loaded through this path.
            if (m_WantedLevelNum > 0)
            {
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
                Debug.Log("Empty scene loaded, continuing to scene " + m_WantedLevelNum);
                yield return Application.LoadLevelAsync(m_WantedLevelNum);
                isLoadingLevel = false;
                yield break;
            }
        }

        // Reached for the target scene itself, or for a Loader with nothing pending, so the
        // pending target is cleared.
        m_WantedLevel = string.Empty;
        m_WantedLevelNum = -1;

        if (requestedLevel == null)
        {
            isLoadingLevel = false;
            yield break;
        }

        if (level == BuildScenes.Instance.GetIndexOfLevel("Loader"))
        {
            MusicManager.sharedInstance.PlayMenuMusic();
        }

        // Setup by level type: the own stronghold stops replay recording, shows a deferred
        // level-up and requests the card draws; enemy and friend strongholds record a replay and
        // load the defender's buffs; replays start playback.
        if (requestedLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            ReplayManager.Instance.StopRecording(false);
            ShowPossibleLevelUp();
            drawsReceived = false;
            NetworkManager.Instance.SecureRequest(new DailyRewardDrawsRequest(Singleton<GameManager>.Instance.PlayerId, OnDrawsReceived));

            if (onPlayerStrongholdLoaded != null)
            {
                onPlayerStrongholdLoaded();
            }
        }
        else if (requestedLevel.LevelType == LevelType.ENEMY_STRONGHOLD || requestedLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
        {
            ReplayManager.Instance.StartRecording();
            if (requestedLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
            {
                ReplayManager.Instance.StartEventTimer();
            }

            if (BuffManager.Instance != null && !string.IsNullOrEmpty(requestedLevel.PlayerId))
            {
                BuffManager.Instance.LoadEnemyBuffs(requestedLevel.PlayerId);
            }

        }
        else if (requestedLevel.LevelType == LevelType.REPLAY)
        {
            ReplayManager.Instance.StartPlayback();

            if (BuffManager.Instance != null && !string.IsNullOrEmpty(requestedLevel.PlayerId))
            {
                BuffManager.Instance.LoadEnemyBuffs(requestedLevel.PlayerId);
            }
        }

        _mainCamera = Camera.main;

        // A far clip plane beyond 5000 is reduced to 500, with the near plane set to 1.
        if (_mainCamera && mainCamera.farClipPlane > 5000.0f)
        {
            _mainCamera.farClipPlane = 500.0f;
            _mainCamera.nearClipPlane = 1.0f;
        }

        // For bundle levels m_WantedDownloadLevel is still set at this point, so OnLevelLoaded is
        // left to WaitForSharedData and no local save is made here.
        if (m_WantedDownloadLevel == string.Empty && OnLevelLoaded != null)
        {
            OnLevelLoaded(requestedLevel);
        }

        if (requestedLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            CheckForMessages();
        }

        if (m_WantedDownloadLevel == string.Empty)
        {
            LocalGame.SaveLocally();
        }

        // Only map, replay and PvE camp levels hide the loading screen here.
        if (level != -1)
        {
            if (requestedLevel.LevelType == LevelType.MAP)
            {
                GUIManager.Instance.HideLoadingScreen();
            }
            else if (requestedLevel.LevelType == LevelType.REPLAY)
            {
                GUIManager.Instance.HideLoadingScreen();
            }
            else if (requestedLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
            {
                GUIManager.Instance.HideLoadingScreen();
            }
        }

        // Outside replays, the faction's cutscene prefab is placed at the main camera; without a
        // main camera it is destroyed again.
        if (!ReplayManager.Instance.IsReplaying())
        {
            UnityEngine.Object Prefab = null;
            GameObject cutscene = null;

            if (Faction == Faction.HUMANS)
            {
                Prefab = Resources.Load("WeaponCutScenes/SpaceWeapon_cutscene");
            }
            else
            {
                Prefab = Resources.Load("WeaponCutScenes/SpaceWeapon_cutscene_alien");
            }

            if (Prefab != null) { cutscene = UnityEngine.Object.Instantiate(Prefab) as GameObject; }

            if (cutscene != null)
            {
                if (Camera.main != null)
                {
                    cutscene.transform.position = Camera.main.transform.position;
                }
                else
                {
                    Destroy(cutscene);
                }
            }
        }

        isLoadingLevel = false;
    }

    /// <summary>
    /// Reloads the player record and the units; LoadPlayerData returns early when the same player
    /// is already loaded.
    /// </summary>
    internal void LoadStuff()
    {
        Debug.Log("GameManager::LoadStuff()");

        DeltaDNA.Singleton<GameManager>.Instance.LoadPlayerData();
        UnitManager.Instance.LoadUnits();
    }

    internal void SelectLeader(UnitTypes leader)
    {
        LeaderManager.Instance.Leader = leader;
    }

    /// <summary>
    /// Shows the level-up screen that LevelUp deferred and marks its level as paid, so closing the
    /// screen does not pay the rewards a second time.
    /// </summary>
    internal void ShowPossibleLevelUp()
    {
        if (levelUpPending)
        {
            levelUpPending = false;
            if (GUIManager.Instance && xpLevels.ContainsKey(XPLevel))
            {
                XPLevelData lvl = xpLevels[XPLevel];
                levelUpRewardsPaidLevel = XPLevel;
                ShowLevelUpScreen(lvl);
            }
        }
    }

    /// <summary>
    /// Enabled unless the DailyCardGame app parameter says otherwise; the result is also kept in
    /// m_ShowDailyCardGame.
    /// </summary>
    internal bool IsCardGameEnabled()
    {
        bool enabled = true;
        if (LocalGame.HasAppParameter("DailyCardGame"))
        {
            enabled = LocalGame.GetAppParameterValue("DailyCardGame").b;
        }

        m_ShowDailyCardGame = enabled;
        if (m_ShowDailyCardGame)
        {
            Debug.Log("Daily Card Game is enabled");
        }
        else
        {
            Debug.Log("Daily Card Game is disabled");
        }
        return m_ShowDailyCardGame;
    }

    /// <summary>
    /// Opens the card game panel and sets up its reward screen when the panel has one.
    /// </summary>
    internal void ShowDailyCardGame()
    {
        UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.CARD_GAME, true);
        if (panel)
        {
            JalrotiaDailyRewardScreen screen = panel.GetComponent<JalrotiaDailyRewardScreen>();
            if (screen)
            {
                screen.Setup();
            }
        }
    }

    /// <summary>
    /// Sends the leave request without waiting for its reply, then clears the gang id through the
    /// property, which resets the gang info, and forgets the join-dialog flag.
    /// </summary>
    internal void LeaveTribe(string tribe)
    {
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
        j.AddField("action", "leave");
        j.AddField("playerid", Singleton<GameManager>.Instance.PlayerId);

        NetworkManager.Instance.SecureRequest(
            new ModifyTribeRequest(
                tribe,
                new Hashtable { { "data", j.Print() } },
                null,
                false)
            );

        TribeId = string.Empty;
        PlayerPrefs.DeleteKey("AllianceDialog");
    }

    internal void CheckForAttacks()
    {
        // hasAttackNoticeReceived is set even when no request goes out, so it always marks the
        // check as finished.
        if (PlayerId != null)
        {
            NetworkManager.Instance.Request(new UrlRequest("/attack/" + PlayerId, null, OnAttacksReceived, true, 0));
        }
        else
        {
            hasAttackNoticeReceived = true;
        }
    }

    /// <summary>
    /// The flag is set before validation, so empty or malformed responses also count as received; a
    /// notice is shown only for a non-empty attacks list.
    /// </summary>
    void OnAttacksReceived(string data)
    {
        hasAttackNoticeReceived = true;

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (!j)
        {
            return;
        }

        JALROTIA_JSONObject attacks = j.GetField("attacks");
        if (!attacks || attacks.list == null)
        {
            return;
        }

        if (attacks.list.Count > 0)
        {
            StartCoroutine(WaitToShowAttackNotice(attacks));
        }
    }

    /// <summary>
    /// Waits until no in-game panel is open, so the notice opens on its own.
    /// </summary>
    IEnumerator WaitToShowAttackNotice(JALROTIA_JSONObject attacks)
    {
        while (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
        {
            yield return null;
        }

        UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.ATTACK_NOTICE, true);
        if (panel)
        {
            WelcomeScreen window = panel.GetComponent<WelcomeScreen>();
            if (window)
            {
                window.Init(attacks.list);
            }
        }
    }

    internal void CheckForMessages()
    {
        if (PlayerId != null)
        {
            NetworkManager.Instance.RequestImmediate(new UrlRequest("/messages/" + PlayerId, null, OnMessagesReceived, false, 1000));
        }
    }

    /// <summary>
    /// Shows a broadcast message only when the response holds a non-null message object that itself
    /// contains a message string.
    /// </summary>
    void OnMessagesReceived(string data)
    {
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (j == null || j.IsNull)
        {
            return;
        }

        JALROTIA_JSONObject message = j.GetField("message");
        if (message == null || message.IsNull)
        {
            return;
        }

        StartCoroutine(WaitToShowDevMsg(message));
    }

    IEnumerator WaitToShowDevMsg(JALROTIA_JSONObject message)
    {
        while (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
        {
            yield return null;
        }

        string text = string.Empty;
        if (message.GetField(ref text, "message"))
        {
            UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.BROADCAST_MESSAGE, true);
            if (panel)
            {
                BroadcastMessagesPanel messagesPanel = panel.GetComponent<BroadcastMessagesPanel>();
                if (messagesPanel)
                {
                    messagesPanel.Init(text);
                }
            }
        }
    }

    /// <summary>
    /// Stores the callback for this and every later draws response, and asks for the current draw
    /// count.
    /// </summary>
    public void UpdateDraws(System.Action<int> onDrawsUpdated)
    {
        m_OnDrawsUpdated = onDrawsUpdated;
        NetworkManager.Instance.SecureRequest(new DailyRewardDrawsRequest(Singleton<GameManager>.Instance.PlayerId, OnDrawsReceived));
    }

    /// <summary>
    /// drawsReceived is set even when the response cannot be parsed; absent fields default to 0
    /// draws and 1 day in a row.
    /// </summary>
    void OnDrawsReceived(string data)
    {
        Debug.Log("OnDrawsReceived: " + data);
        drawsReceived = true;

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (!j)
        {
            return;
        }

        _numDraws = j.GetInt("draws", 0);
        _daysInRow = j.GetInt("days", 1);

        if (m_OnDrawsUpdated != null)
        {
            m_OnDrawsUpdated(_numDraws);
        }
    }

    /// <summary>
    /// The reward is a percentage: 50 becomes a 0.5 bonus lasting 24 hours by default, and the
    /// change queues a save.
    /// </summary>
    internal void SetGoldProductionBuff(int rewardAmount, int hours = 24)
    {
        GoldBuff = rewardAmount / 100f;
        GoldBuffEndTime = NetworkManager.Now + new TimeSpan(hours, 0, 0);
        SavePlayerData();
    }

    internal void SetRumProductionBuff(int rewardAmount, int hours = 24)
    {
        RumBuff = rewardAmount / 100f;
        RumBuffEndTime = NetworkManager.Now + new TimeSpan(hours, 0, 0);
        SavePlayerData();
    }

    /// <summary>
    /// Special buffs last eventBoostDuration hours from now and are also given as a percentage.
    /// </summary>
    internal void SetSpecialGoldProductionBuff(int rewardAmount)
    {
        SpecialGoldBuffEndTime = NetworkManager.Now.AddHours(Singleton<GameManager>.Instance.eventBoostDuration);
        SpecialGoldBuff = rewardAmount / 100f;
        SavePlayerData();
    }

    internal void SetSpecialRumProductionBuff(int rewardAmount)
    {
        SpecialRumBuffEndTime = NetworkManager.Now.AddHours(Singleton<GameManager>.Instance.eventBoostDuration);
        SpecialRumBuff = rewardAmount / 100f;
        SavePlayerData();
    }

    internal bool HasGoldBuff
    {
        get { return GoldBuffEndTime >= NetworkManager.Now; }
    }

    internal bool HasRumBuff
    {
        get { return RumBuffEndTime >= NetworkManager.Now; }
    }

    /// <summary>
    /// Adds the active bonuses to a base of 1. Example: a 0.5 gold buff, no special buff and a
    /// building multiplier of 1.2 give 1 + 0.5 + 0.2 = 1.7.
    /// </summary>
    internal float GetTitaniumProductionBuff()
    {
        float buff = 1f;
        if (NetworkManager.Now < GoldBuffEndTime)
        {
            buff += GoldBuff;
        }
        if (NetworkManager.Now < SpecialGoldBuffEndTime)
        {
            buff += SpecialGoldBuff;
        }

        float buildingBuff = BuffManager.Instance.GetBuffAmountByType(true, buffYieldType.TITANIUM_PRODUCTION_SPEED_BOOST);
        if (buildingBuff != 1f)
        {
            buff += buildingBuff - 1f;
        }
        return buff;
    }

    /// <summary>
    /// Same sum for plasma, taken from the rum buffs and the plasma building multiplier.
    /// </summary>
    internal float GetPlasmaProductionBuff()
    {
        float buff = 1f;
        if (NetworkManager.Now < RumBuffEndTime)
        {
            buff += RumBuff;
        }
        if (NetworkManager.Now < SpecialRumBuffEndTime)
        {
            buff += SpecialRumBuff;
        }

        float buildingBuff = BuffManager.Instance.GetBuffAmountByType(true, buffYieldType.PLASMA_PRODUCTION_SPEED_BOOST);
        if (buildingBuff != 1f)
        {
            buff += buildingBuff - 1f;
        }
        return buff;
    }

    /// <summary>
    /// Works out to the building multiplier itself: 1 + (1.25 - 1) = 1.25.
    /// </summary>
    internal float GetLeaderXPBuff()
    {
        float buff = 1f;
        buff += BuffManager.Instance.GetBuffAmountByType(true, buffYieldType.LEADER_XP_BOOST) - 1f;
        return buff;
    }

    internal bool LeaderPassiveUnlocked()
    {
        return LeaderManager.Instance.Passive_Talent != TalentTypes.NONE;
    }

    /// <summary>
    /// Reads store items from the config dataset, first requesting it when needed;
    /// StoreDataReceived stays false until parsing finishes.
    /// </summary>
    void LoadStoreData()
    {
        storeDataReceived = false;
        if (LoadConfigDataRequest.dataLoaded)
        {
            OnStoreDataLoaded();
        }
        else
        {
            LoadConfigDataRequest.OnDataLoaded += OnStoreDataLoaded;
            NetworkManager.Instance.Request(new LoadConfigDataRequest("/dataset", false, 1000));
        }
    }

    void OnStoreDataLoaded()
    {
        LoadConfigDataRequest.OnDataLoaded -= OnStoreDataLoaded;
        LoadConfigDataRequest.GetDatasetValue("store", OnStoreDataReceived);
    }

    /// <summary>
    /// Groups valid items by category. Items without a parsable category, or with UNIT_CHEAT, are
    /// logged and skipped; since UNIT_CHEAT is also the starting value, a failed parse can never
    /// pass as a real category.
    /// </summary>
    void OnStoreDataReceived(string data)
    {
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (!j)
        {
            Debug.LogError("Store data invalid");
            return;
        }

        JALROTIA_JSONObject storeList = j.GetField("store");
        if (!storeList || storeList.Count <= 0)
        {
            Debug.LogError("Store list empty");
            return;
        }

        for (int i = 0; i < storeList.list.Count; i++)
        {
            JALROTIA_JSONObject item = storeList.list[i];
            if (!item)
            {
                continue;
            }

            JALROTIA_JSONObject categoryField = item.GetField("category");
            if (!categoryField || !categoryField.IsString)
            {
                Debug.LogError("Invalid store category " + item.Print());
                continue;
            }

            StoreCategory category = StoreCategory.UNIT_CHEAT;
            if (!ToolKit.TryParseEnum(ref category, categoryField.str))
            {
                Debug.LogError("Invalid store category " + item.Print());
                continue;
            }

            if (category == StoreCategory.UNIT_CHEAT)
            {
                Debug.LogError("Invalid store category " + item.Print());
                continue;
            }

            StoreData storeData = new StoreData();
            if (!item.GetField(ref storeData.productId, "productId"))
            {
                storeData.productId = string.Empty;
            }

            JALROTIA_JSONObject currencyField = item.GetField("currency");
            if (currencyField && currencyField.IsString && !ToolKit.TryParseEnum(ref storeData.currency, currencyField.str))
            {
                Debug.LogError("Invalid currency " + item.Print());
            }

            // The dataset price also serves as the dollar price and is shown with a leading dollar
            // sign.
            item.GetField(ref storeData.price, "price");
            storeData.dollarPrice = storeData.price;
            storeData.formattedPrice = "$" + storeData.price.ToString();
            item.GetField(ref storeData.yield, "yield");

            JALROTIA_JSONObject yieldTypeField = item.GetField("yield_type");
            if (yieldTypeField && yieldTypeField.IsString && !ToolKit.TryParseEnum(ref storeData.yieldType, yieldTypeField.str))
            {
                Debug.LogWarning("Invalid yield type " + item.Print());
            }

            item.GetField(ref storeData.localizationKey, "LOCALIZATION");
            item.GetField(ref storeData.priority, "priority");
            item.GetField(ref storeData.fuseboxxKey, "fuseboxx_key");
            item.GetField(ref storeData.duration, "duration");
            item.GetField(ref storeData.offer, "offer");
            item.GetField(ref storeData.cooldown, "cooldown");
            item.GetField(ref storeData.chest, "chest");
            item.GetField(ref storeData.card, "card");
            // Offers stay in the list but are hidden from the regular store.
            storeData.showInStore = !storeData.offer;

            if (storeDatas.ContainsKey(category))
            {
                storeDatas[category].Add(storeData);
            }
            else
            {
                List<StoreData> categoryList = new List<StoreData>();
                categoryList.Add(storeData);
                storeDatas.Add(category, categoryList);
            }
        }

        storeDataReceived = true;
    }

    /// <summary>
    /// Each event parameter is a separate request handled by DatabaseValueLoaded.
    /// </summary>
    void LoadEventData()
    {
        NetworkManager.Instance.Request(new GameParameterRequest("SPECIAL_EVENT_RUNNING_ALTERNATE", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("SPECIAL_EVENT_NEXT_START_DATE_ALTERNATE", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("SPECIAL_EVENT_NEXT_END_DATE_ALTERNATE", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("SPECIAL_EVENT_TYPE_ALTERNATE", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("SPECIAL_EVENT_NOTIFICATION_1_ALTERNATE", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("SPECIAL_EVENT_NOTIFICATION_2_ALTERNATE", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("SPECIAL_EVENT_NOTIFICATION_3_ALTERNATE", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("SPECIAL_EVENT_NOTIFICATION_4_ALTERNATE", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("SPECIAL_EVENT_NOTIFICATION_5_ALTERNATE", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("BUNNY_MIN_RESPAWN_TIME", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("BUNNY_MAX_RESPAWN_TIME", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("BUNNY_REWARD_TREASURE", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("BUNNY_REWARD_CATCH", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("EASTER_BOOST_DURATION", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("SHOW_WATCH_AD", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("WATCH_AD_REWARD", DatabaseValueLoaded, true));
    }

    /// <summary>
    /// Dispatches event parameters by key, ignoring absent or null values. Date values have their
    /// quotes stripped and are converted to UTC.
    /// </summary>
    void DatabaseValueLoaded(string data)
    {
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (!j.HasField("key") || !j.HasField("value") || j["value"].IsNull)
        {
            return;
        }

        string key = j["key"].str;
        if (key == "SPECIAL_EVENT_RUNNING_ALTERNATE")
        {
            isEventRunning = j["value"].b;
        }
        else if (key == "SPECIAL_EVENT_NEXT_START_DATE_ALTERNATE")
        {
            eventStart = Convert.ToDateTime(j["value"].str.Replace("\"", string.Empty)).ToUniversalTime();
        }
        else if (key == "SPECIAL_EVENT_NEXT_END_DATE_ALTERNATE")
        {
            eventEnd = Convert.ToDateTime(j["value"].str.Replace("\"", string.Empty)).ToUniversalTime();
            // Once the event has ended, the locally stored seen flag is deleted, as soon as a
            // player id exists.
            if (eventEnd < NetworkManager.Now && LocalDB.HasKey("special_event_seen"))
            {
                StartCoroutine(WaitForPlayerID());
            }
        }
        else if (key == "SPECIAL_EVENT_TYPE_ALTERNATE")
        {
            eEventType eventType = eEventType.NONE;
            ToolKit.TryParseEnum(ref eventType, j["value"].str);
            currentEvent = eventType;
            StartCoroutine(WaitForPlayerLoaded());
        }
        else if (key == "BUNNY_MIN_RESPAWN_TIME")
        {
            eventTappableMinTime = (int)j["value"].n;
        }
        else if (key == "BUNNY_MAX_RESPAWN_TIME")
        {
            eventTappableMaxTime = (int)j["value"].n;
        }
        else if (key == "BUNNY_REWARD_TREASURE")
        {
            eventTappableRewardTreasure = (int)j["value"].n;
        }
        else if (key == "BUNNY_REWARD_CATCH")
        {
            eventTappableRewardCatch = (int)j["value"].n;
        }
        else if (key == "EASTER_BOOST_DURATION")
        {
            eventBoostDuration = (int)j["value"].n;
        }
        else if (key == "PEARL_BOOST_DURATION")
        {
            PearlBoostDuration = (int)j["value"].n;
        }
        else if (key == "SHOW_WATCH_AD")
        {
            showWatchAd = j["value"].b;
        }
        else if (key == "WATCH_AD_REWARD")
        {
            watchAdReward = (int)j["value"].n;
        }
    }

    IEnumerator WaitForPlayerID()
    {
        while (PlayerId == string.Empty)
        {
            yield return null;
        }
        LocalDB.DeleteKey("special_event_seen");
    }

    /// <summary>
    /// When the event running now differs from the one saved last session, the event currency and
    /// every event counter are reset. SpecialCurrency goes through its setter, so the reset amount
    /// is counted as spent and a save is queued.
    /// </summary>
    IEnumerator WaitForPlayerLoaded()
    {
        while (PlayerId == string.Empty)
        {
            yield return null;
        }

        if (currentEvent != playerData.LastEvent)
        {
            SpecialCurrency = 0;
            PacksBought = 0;
            EventCurrencySpent = 0;
            EventCurrencyBought = 0;
            EventCurrencyCollected = 0;
            RewardVideosWatched = 0;
            EventAnimalCatch = 0;
            EventAnimalTreasure = 0;
            eventStatueLevel = 0;
        }
    }

    /// <summary>
    /// Rat rewards use the configured pearl amount, other rewards the amount passed in; zero or
    /// negative amounts add nothing.
    /// </summary>
    internal void AddReward(RewardEventTypes reward, int amount = 0)
    {
        int pearls = reward == RewardEventTypes.RAT ? pearl_reward_rat : amount;
        if (pearls > 0)
        {
            SpecialCurrency += pearls;
        }
    }

    internal void UpdateShieldTime(DateTime endTime)
    {
        playerData.ShieldEnd = endTime;
        Debug.Log("Shield end on client: " + playerData.ShieldEnd.ToString());
    }

    internal void DisableShield()
    {
        playerData.ShieldEnd = NetworkManager.Now;
        Debug.Log("Shield disabled.");
    }

    void OnFacebookInitialized()
    {
        if (FacebookCombo.isSessionValid())
        {
            OnFacebookLoginSucceeded();
        }
    }

    void OnHideUnity(bool isGameShown)
    {
        Debug.Log("OnHide unity");
    }

    /// <summary>
    /// Fetches the Facebook profile and stores its id, saving only when it changed, and then sends
    /// the Facebook friend list to the server.
    /// </summary>
    internal void OnFacebookLoginSucceeded()
    {
        if (Config.testBuild)
        {
            Debug.Log("Facebook init success");
        }

        Facebook.instance.getMe((error, result) =>
        {
            if (this == null)
            {
                return;
            }

            if (error != null)
            {
                return;
            }

            if (result == null)
            {
                return;
            }

#pragma warning disable 0219
            FacebookID = result.id;
#pragma warning restore 0219

            if (playerData.FacebookId != FacebookID)
            {
                playerData.FacebookId = FacebookID;
                SavePlayerData();
            }
        });

        Facebook.instance.getFriends(OnFacebookFriendsLoaded);
    }

    /// <summary>
    /// Clears the stored Facebook id and saves at once.
    /// </summary>
    internal void ResetFacebookID()
    {
        playerData.FacebookId = string.Empty;
        SavePlayerData(true);
    }

#pragma warning disable 0219
    /// <summary>
    /// Sends each friend's Facebook id, compressed like the stored id, as an ids array; the reply
    /// triggers a friends refresh.
    /// </summary>
    void OnFacebookFriendsLoaded(string error, FacebookFriendsResult result)
    {
        if (this == null)
        {
            return;
        }
        if (error != null)
        {
            Debug.LogWarning("Error: " + error);
            return;
        }

        if (result == null)
        {
            return;
        }

        if (result.data == null)
        {
            return;
        }

        JALROTIA_JSONObject ids = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);

        JALROTIA_JSONObject list = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);

        ids.AddField("ids", list);

        for (int i = 0; i < result.data.Count; i++)
        {
            FacebookFriend d = result.data[i];

            string encryptedID = NetworkManager.LZFCompress(d.id);

            list.Add(encryptedID);
        }

        NetworkManager.Instance.SecureRequest(
            new UrlRequest(
                "/friends/addfacebook/" + Singleton<GameManager>.Instance.PlayerId,
                new Hashtable { { "data", ids.Print() } },
                UpdateFriends)
            );
    }
#pragma warning restore 0219

    /// <summary>
    /// Removes the friend locally at once and refreshes the list when the server replies.
    /// </summary>
    internal void RemoveFriend(string ID)
    {
        if (this == null)
        {
            return;
        }

        _friends.Remove(ID);
        NetworkManager.Instance.SecureRequest(
            new UrlRequest(
                "/friends/remove/" + Singleton<GameManager>.Instance.PlayerId,
                new Hashtable { { "friendId", ID } },
                UpdateFriends)
            );
    }

    /// <summary>
    /// Adds a local sent invite with an empty message id so it shows at once; the next poll
    /// replaces the lists with server data.
    /// </summary>
    internal void InviteFriend(string ID, string message)
    {
        if (this == null)
        {
            return;
        }

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);

        j.AddField("to", ID);
        j.AddField("message", message);

        //IMMEDIATELY SHOW IT
        friendInvite temp = new friendInvite();
        if (temp != null)
        {
            temp.messageID = string.Empty;
            temp.message = message;
            temp.fromID = PlayerId;
            temp.toID = ID;
            friendInvitationsSent.Add(temp);
        }


        NetworkManager.Instance.SecureRequest(
            new UrlRequest(
                "/friends/request/" + Singleton<GameManager>.Instance.PlayerId,
                new Hashtable { { "data", j.Print() } },
                FriendInviteUpdate)
            );
    }


    /// <summary>
    /// Finds the received invite by message id, removes it locally and posts accept or reject;
    /// accepting refreshes friends, rejecting refreshes invites. An unknown id does nothing.
    /// </summary>
    internal void ReplyFriendInvitation(bool accept, string invitationID)
    {
        if (this == null)
        {
            return;
        }

        friendInvite temp = null;
        //lets find the friendinvite
        for (int i = 0; i < friendInvitationsReceived.Count; i++)
        {
            if (invitationID == friendInvitationsReceived[i].messageID)
            {
                temp = friendInvitationsReceived[i];
            }
        }

        if (temp != null)
        {
            JALROTIA_JSONObject j = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);

            j.AddField("from", temp.fromID);

            string command = "/friends/request/reject/";
            if (accept)
            {
                command = "/friends/request/accept/";
            }
            friendInvitationsReceived.Remove(temp);
            if (accept)
            {
                NetworkManager.Instance.SecureRequest(
                    new UrlRequest(
                        command + temp.toID,
                        new Hashtable { { "data", j.Print() } },
                        UpdateFriends)
                    );
            }
            else
            {
                NetworkManager.Instance.SecureRequest(
                    new UrlRequest(
                        command + temp.toID,
                        new Hashtable { { "data", j.Print() } },
                        FriendInviteUpdate)
                    );
            }
        }
    }

    /// <summary>
    /// Push token last included in a save, so an unchanged token is not sent again.
    /// </summary>
    string sentToken = null;

    /// <summary>
    /// Setting the language queues a save and applies it to the UI at once.
    /// </summary>
    internal string PlayerLanguage
    {
        get { return playerData.Lang; }
        set
        {
            playerData.Lang = value;
            SavePlayerData();
            Language.ApplyLanguage(value);
        }
    }


    /// <summary>
    /// Parses the card game configuration into the static DailyCardGameParams: one CardDetails per
    /// usable card entry, where an unknown type keeps the default reward, plus optional jackpot and
    /// extra-draw settings.
    /// </summary>
    private void OnCardsReceived(string data)
    {
        if (this == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
        if (j == null)
        {
            return;
        }

        JALROTIA_JSONObject cardsField = j.GetField("cards");
        if (cardsField == null || !cardsField.isContainer)
        {
            return;
        }

        DailyCardGameParams.cardValues = new List<DailyCardGame.CardDetails>(cardsField.list.Count);

        // parse reward for each day
        for (int i = 0; i < cardsField.list.Count; ++i)
        {
            JALROTIA_JSONObject card = cardsField.list[i];
            if (!card)
            {
                continue;
            }

            DailyCardGame.CardDetails details = new DailyCardGame.CardDetails();

            JALROTIA_JSONObject type = card.GetField("type");
            if (type && type.IsString)
            {
                ToolKit.TryParseEnum(ref details.reward, type.str);
            }

            card.GetField(ref details.amount, "amount");

            DailyCardGameParams.cardValues.Add(details);
        }

        // Parse jackpot data
        JALROTIA_JSONObject jackpot = j.GetField("jackpot");
        if (jackpot != null && jackpot.isContainer)
        {
            jackpot.GetField(ref DailyCardGameParams.jackpotChance, "chance");
            jackpot.GetField(ref DailyCardGameParams.jackpotReward, "reward");
            jackpot.GetField(ref DailyCardGameParams.jackpotCost, "cost");
            jackpot.GetField(ref DailyCardGameParams.jackpotPool, "pool");
        }

        // Parse cost for additional draw
        JALROTIA_JSONObject config = j.GetField("config");
        if (config != null && config.isContainer)
        {
            config.GetField(ref DailyCardGameParams.extraDrawCost, "extra_draw_cost");
            config.GetField(ref DailyCardGameParams.minReward, "min_reward");
        }
    }

    //
    // DAILY GET PARAMS
    //
    /// <summary>
    /// Available number of buildings user can get
    /// </summary>
    public List<eBuildingType> freePremiumBuildings = new List<eBuildingType>();

    /// <summary>
    /// Unlocks reward buildings in list order, one for every three streak days; a negative argument
    /// means the stored streak is used. Example: a streak of 7 passes the thresholds 3 and 6 but
    /// not 9, unlocking the first two buildings.
    /// </summary>
    internal void SetFreePremiumBuildings(int streak = -1)
    {
        freePremiumBuildings.Clear();
        int streakVal = 0;
        if (streak < 0)
        {
            streakVal = _numStreak;
        }
        else
        {
            streakVal = streak;
        }

        for (int i = 0; i < DailyCardGameParams.rewardBuildings.Length; ++i)
        {
            if (streakVal >= (i * 3 + 3))   // if 3..5 unlock first building, if 6..9 unlock 2nd building etc.
            {
                freePremiumBuildings.Add(DailyCardGameParams.rewardBuildings[i]);
            }
            else // finish the loop since reward buildings sorted in order
            {
                break;
            }
        }
    }

    /// <summary>
    /// Every third day from 3 to 15 maps to a reward building: day 3 to index 0, day 9 to index 2,
    /// day 15 to index 4; all other days give NONE.
    /// </summary>
    internal eBuildingType GetBuildingReward(int day)
    {
        if (day > 0 && day < 16 && (day % 3) == 0)
        {
            return DailyCardGameParams.rewardBuildings[(day - 3) / 3];
        }
        return eBuildingType.NONE;
    }

    /// <summary>
    /// Buildings outside the reward list are never locked; reward buildings are unlocked only when
    /// the streak has freed them.
    /// </summary>
    internal bool IsRewardBuildingUnlocked(eBuildingType building)
    {
        bool found = false;

        for (int i = 0, size = DailyCardGameParams.rewardBuildings.Length; i < size; ++i)
        {
            if (DailyCardGameParams.rewardBuildings[i] == building)
            {
                found = true;
                break;
            }
        }

        if (!found) return true; // not a reward building -> not locked

        return IsRewardBuildingFree(building);
    }

    /// <summary>
    /// Hands the raw cooldown JSON to PlayerData for parsing.
    /// </summary>
    void OnImmunityCooldownsLoaded(string data)
    {
        playerData.ParseImmunityCooldowns(new JALROTIA_JSONObject(data));
    }

    internal bool IsRewardBuildingFree(eBuildingType building)
    {
        if (freePremiumBuildings == null)
        {
            return false;
        }

        for (int i = 0, size = freePremiumBuildings.Count; i < size; ++i)
        {
            if (freePremiumBuildings[i] == building)
            {
                return true;
            }
        }
        return false;
    }

    //
    // SHIELD
    //
    internal void AddShield(int days, bool offer, int amountPaid)
    {
        // Requests a shield for the given number of days. Shields that are not offers are reported
        // to analytics in hours, for example 3 days as 72 hours, and counted in ShieldsPurchased.
        NetworkManager.Instance.SecureRequest(
            new UrlRequest(
                "/activate_shield/" + Singleton<GameManager>.Instance.PlayerId,
                new Hashtable { { "days", days }, { "offer", offer } },
                OnShieldPurchased
            )
        );

        if (!offer)
        {
            PirateEventCreator.Defending(String.Format("{0} hours", 24 * days), amountPaid);
            Singleton<GameManager>.Instance.ShieldsPurchased += 1;
        }
    }

    /// <summary>
    /// Applies a shield purchase only when the reply has valid set to true: the new end time, the
    /// immunity cooldowns and, while the construction menu is open, a refresh of that menu.
    /// </summary>
    private void OnShieldPurchased(string data)
    {
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data);
        if (j.HasField("valid"))
        {
            bool valid = j["valid"].b;
            if (!valid)
            {
                return;
            }
        }
        else
        {
            return;
        }

        if (j.HasField("endTime"))
        {
            DateTime shield = NetworkManager.DateStringToDateTimeUtc(j["endTime"].str);
            Singleton<GameManager>.Instance.UpdateShieldTime(shield);
        }

        if (j.HasField("cooldowns"))
        {
            JALROTIA_JSONObject cooldowns = j["cooldowns"];
            playerData.ParseImmunityCooldowns(cooldowns);
        }

        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU)
        {
            BuildingMenu menu = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<BuildingMenu>();
            if (menu)
            {
                menu.Refresh();
            }
        }
    }

    //
    // PayMethods
    //
    public bool CanAfford(PriceData priceData)
    {
        // Each currency in the price must be affordable on its own for the whole check to pass.
        int gold;
        int rum;
        int skulls;
        int pearls;
        priceData.TryGetPrice(InGameCurrency.GOLD, out gold);
        priceData.TryGetPrice(InGameCurrency.RUM, out rum);
        priceData.TryGetPrice(InGameCurrency.SKULLS, out skulls);
        priceData.TryGetPrice(InGameCurrency.PEARLS, out pearls);
        return CanAfford(InGameCurrency.GOLD, gold)
            && CanAfford(InGameCurrency.RUM, rum)
            && CanAfford(InGameCurrency.SKULLS, skulls)
            && CanAfford(InGameCurrency.PEARLS, pearls);
    }

    /// <summary>
    /// Gold and rum are compared with overflow plus storage, skulls with the balance; any other
    /// currency reaches the final return and counts as affordable.
    /// </summary>
    public bool CanAfford(InGameCurrency currency, int amount)
    {
        switch (currency)
        {
            case InGameCurrency.GOLD:
                return GetGoldAmount() >= amount;

            case InGameCurrency.RUM:
                return GetRumAmount() >= amount;

            case InGameCurrency.SKULLS:
                return Skulls >= amount;
        }
        return true;
    }

    /// <summary>
    /// Pays every currency of the price in turn without checking affordability; CanAfford is the
    /// separate check.
    /// </summary>
    public void Pay(PriceData price)
    {
        int gold;
        int rum;
        int skulls;
        int pearls;
        price.TryGetPrice(InGameCurrency.RUM, out rum);
        price.TryGetPrice(InGameCurrency.GOLD, out gold);
        price.TryGetPrice(InGameCurrency.SKULLS, out skulls);
        price.TryGetPrice(InGameCurrency.PEARLS, out pearls);
        Pay(InGameCurrency.GOLD, gold);
        Pay(InGameCurrency.RUM, rum);
        Pay(InGameCurrency.SKULLS, skulls);
        Pay(InGameCurrency.PEARLS, pearls);
    }

    /// <summary>
    /// Gold and rum go through RemoveGold and RemoveRum, skulls through the Skulls setter, which
    /// saves at once.
    /// </summary>
    public void Pay(InGameCurrency currency, int amount)
    {
        switch (currency)
        {
            case InGameCurrency.GOLD:
                RemoveGold(amount);
                return;

            case InGameCurrency.RUM:
                RemoveRum(amount);
                return;

            case InGameCurrency.PEARLS:
                //not implemented
                return;

            case InGameCurrency.SKULLS:
                Skulls -= amount;
                return;
        }
    }

    #region SetAgeGate

    /// <summary>
    /// Ages of 13 and up turn the age gate on together with four notification types; younger ages
    /// turn all of them off.
    /// </summary>
    public void SetAgeData(int ageNum)
    {
        bool enablePrompts = (ageNum >= 13);
        if (enablePrompts)
        {
            playerData.AgeGate = true;
            NotifSettingPanel.SetImmunityNotif(true);
            NotifSettingPanel.SetSquadHealNotif(true);
            NotifSettingPanel.SetResourceCollectNotif(true);
            NotifSettingPanel.SetBuildingCompleteNotif(true);
        }
        else
        {
            playerData.AgeGate = false;
            NotifSettingPanel.SetImmunityNotif(false);
            NotifSettingPanel.SetSquadHealNotif(false);
            NotifSettingPanel.SetResourceCollectNotif(false);
            NotifSettingPanel.SetBuildingCompleteNotif(false);
        }
    }

    public bool IsValidAge()
    {
        return playerData.AgeGate;
    }

    #endregion
}
