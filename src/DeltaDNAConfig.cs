using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;

using DeltaDNA;

using UnityEngine;

/// <summary>
/// Starts the DeltaDNA SDK only after the age check has been shown, the age is valid and the player
/// is authenticated. Only one instance survives.
/// </summary>
public class DeltaDNAConfig : MonoBehaviour
{
    public const string DEV_KEY     = "DEV_ENVIRONMENT_KEY_PLACEHOLDER";
    public const string LIVE_KEY    = "LIVE_ENVIRONMENT_KEY_PLACEHOLDER";
    public const string COLLECT_URL = "http://collectPLACEHOLDER.deltadna.net/collect/api";
    public const string ENGAGE_URL  = "http://engagePLACEHOLDER.deltadna.net";

    private static DeltaDNAConfig instance;


    #region Unity API

    void Awake()
    {
        // A second copy destroys its own GameObject and returns before starting the coroutine, so
        // the start sequence is never scheduled twice.
        if (instance != null)
        {
            // keep only one instance!
            Destroy(gameObject);
            return;
        } else
        {
            instance = this;
        }

        StartCoroutine(StartIfOfAge());
    }

    /// <summary>
    /// Polls once a second and never ends if the age check is never shown. If the age is not valid,
    /// the SDK is never started.
    /// </summary>
    IEnumerator StartIfOfAge()
    {
        // wait till we have verified that KIDS+ is enabled/disabled
        while ((GameDataManager.Instance == null) || (GameDataManager.Instance.HasAgeCheckBeenShown() == false))
        {
            yield return new WaitForSeconds(1);
        }

        if (GameDataManager.Instance.IsValidAge())
        {
            Singleton<DDNA>.Instance.AndroidNotifications.RegisterForPushNotifications(Config.GcmSenderId);
            // This covers a login that happened before the subscription below. Later logins arrive
            // through the event.
            if (NetworkManager.authenticated)
            {
                OnUserAuthenticated();
            }
            NetworkManager.onAuthenticated += OnUserAuthenticated;
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            // Only the instance that subscribed removes the handler. A destroyed duplicate never
            // added it.
            NetworkManager.onAuthenticated -= OnUserAuthenticated;
        }
    }

    #endregion


    #region Private API

    private void OnUserAuthenticated()
    {
        StartSDK(NetworkManager.Instance.GetAuthenticatedPlayer());
    }

    private void StartSDK(string userid)
    {
        bool debugMode = (NetworkManager.ServerType != NetworkManager.ServerBuildType.Production);
        string envKey = (debugMode == true) ? DEV_KEY : LIVE_KEY;
        envKey = LIVE_KEY;

        // Timestamps add NetworkManager.TimeDiff to UTC now. For example, a TimeDiff of +90 s
        // stamps 12:01:30 when the device reads 12:00:00 UTC.
        Singleton<DDNA>.Instance.SetTimestampFunc(() => {
            DateTime timestamp = DateTime.UtcNow.Add(NetworkManager.TimeDiff);			//If the time we're on has been fudged in order to compensate for a timeskew because of the device having an incorrect clock, we need to accomodate for that.
            return timestamp;
        });


        // DeltaDNA wants to log the game version
        Singleton<DDNA>.Instance.ClientVersion = NetworkManager.GetBundleVersion();

        // set debug mode to DEBUG when we are not in production
        Singleton<DDNA>.Instance.Settings.DebugMode = debugMode;
        // start the SDK with the calculated environment key. Uses the singleton access so be sure
        // to call this after configuring the SDK as above.
        Singleton<DDNA>.Instance.StartSDK(envKey, COLLECT_URL, ENGAGE_URL, userid);

        // start with firstTimeExperience
        PirateEventCreator.FirstTimeExperience(3);
    }

    #endregion
}
