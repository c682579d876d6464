/*
 * Waits after start-up for the game configuration flag to turn true or for a timeout to pass, and
 * records which of the two happened; it also handles watch-ad clicks raised by GameManager. Each
 * click either reserves the next ad slot, holding later ads back for timeBetweenAds seconds, or
 * reports through GameManager.onNoAdAvailable that no ad is shown for the clicked zone. All state
 * is static, so every instance shares it and each Awake resets the flags.
 */
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Prime31;
using UnityEngine;

[ObfuscationAttribute(Feature = "all", ApplyToMembers = true)]
public class FuseboxxAppParameters : MonoBehaviour
{
	/// <summary>
	/// Seconds, counted down with RealTime.deltaTime.
	/// </summary>
	public float    timeoutForGameConfigDownload = 10.0f;
	public enum     ResourceToSkullsType { TIME = 0, GOLD = 1, RUM = 2 };

	private static bool                         isGameConfigLoaded = false;
	private static bool                         isTimedOut = false;
	private static bool                         isAdAvailable = false;
	private static Dictionary<string, string>   dicGameConfig;
    /// <summary>
    /// Starts at zero, so the first click is never held back by the wait.
    /// </summary>
    private static float                        nextAdShowTime;               
    private static int                          timeBetweenAds = 30;
    private static string                       zone = string.Empty;
	
    private static JALROTIA_JSONObject               cachedWatchAdReward;
    private static JALROTIA_JSONObject               cachedWatchAdShown;


	#region Properties

	public static bool IsGameConfigLoaded
    {
        get
        {
            return isGameConfigLoaded;
        }
    }

    public static bool IsTimedOut
    {
        get
        {
            return isTimedOut;
        }
    }

    public static bool IsAdAvailable
    {
        get
        {
            return isAdAvailable;
        }
    }

	#endregion


	#region Unity API

	void Awake()
    {
        isGameConfigLoaded = false;
        isAdAvailable = false;
		isTimedOut = false;
        // Paired with the removal in OnDestroy so a destroyed component receives no more clicks.
        GameManager.onWatchAdButtonClicked += OnPlayerWatchAd;
    }

    IEnumerator Start()
    {
        yield return StartCoroutine(WaitForGameConfig());
    }

    void OnDestroy()
    {
        GameManager.onWatchAdButtonClicked -= OnPlayerWatchAd;
    }

    #endregion


    #region Private API

    IEnumerator WaitForGameConfig()
    {
		Debug.LogWarning("FuseboxxAppParameters: WaitForGameConfig() BEGIN: " + Time.realtimeSinceStartup);
        float timeLeft = timeoutForGameConfigDownload;
        // With the default 10 seconds and no config loaded, the loop runs about 10 seconds of
        // frames and ends with timeLeft at or below zero, so isTimedOut becomes true; a load seen
        // earlier leaves it false.
        while (!IsGameConfigLoaded && timeLeft > 0.0f)
        {
            timeLeft -= RealTime.deltaTime;
            yield return null;
        }
        isTimedOut = timeLeft <= 0.0f;
		Debug.LogWarning("FuseboxxAppParameters: WaitForGameConfig() END: " + Time.realtimeSinceStartup);
    }

    public void OnPlayerWatchAd(string adZone) {
        bool showAd = isAdAvailable;
        // Example: an ad shown at 100 seconds sets nextAdShowTime to 130, so a click at 115 logs a
        // 15 second wait and shows nothing.
        if(showAd && Time.realtimeSinceStartup < nextAdShowTime) {
            Debug.Log("FUSE: We still need to wait " + (nextAdShowTime - Time.realtimeSinceStartup).ToString() + " seconds to show next Ad");
            showAd = false;
        } 
        // Logs the previously stored zone before it is replaced by adZone.
        Debug.Log("FUSEBOXX: OnPlayerWatchAd zone: " + zone + " adZone: " + adZone + " SHOW: " + showAd);
        zone = adZone;
        if(showAd) {
			nextAdShowTime = Time.realtimeSinceStartup + timeBetweenAds;
        }
        // Reached both when no ad is available and when the wait has not yet elapsed.
        if(!showAd && GameManager.onNoAdAvailable != null) {
            GameManager.onNoAdAvailable(zone);
        }
    }
    #endregion
}
