/*
 * Sets up the game on a fresh launch, then loads the management scene and holds a loading state
 * until the network layer reports authentication. Start runs the setup only when
 * GameDataManager.Instance is absent: it records the startup time, hooks the log so that any
 * exception quits the app, keeps the screen awake and logs a device report. It then calls
 * OnAgeVerificationCriteriaMet, which starts the LoadGame coroutine unless the static Running flag
 * is already set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using UnityEngine;

public class Loader : MonoBehaviour
{
    public static float StartupTime;
    public static bool Running;

    private static bool isExceptionHandlingSetup;

    public static void SetupExceptionHandling()
    {
        // The flag keeps the handler subscribed at most once; a second subscription would run it
        // twice per log message.
        if(!isExceptionHandlingSetup)
        {
            isExceptionHandlingSetup = true;
            Application.logMessageReceived += HandleException;
        }
    }

    private static void HandleException(string condition, string stackTrace, LogType type)
    {
        // Only exception entries lead to a quit; errors and warnings are ignored.
        if(type == LogType.Exception)
        {
            Debug.LogError("LOG_ERROR " + condition + "\n" + stackTrace, 0);
            Application.Quit();
        }
    }

    private void Start()
    {
        if(!GameDataManager.Instance)
        {
            StartupTime = Time.realtimeSinceStartup;
            Loader.SetupExceptionHandling();
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;

            StringBuilder report = new StringBuilder(256);
            report.Append("LOG_INFO ");
            report.Append("*** Gang of Pirates ***");
            report.Append("\nDevice name: ").Append(SystemInfo.deviceName);
            report.Append("\nDevice model: ").Append(SystemInfo.deviceModel);
            report.Append("\nDevice type: ").Append(SystemInfo.deviceType);
            report.Append("\nDevice unique id: ").Append(NetworkManager.GetUniqueDeviceID());
            report.Append("\nDevice OS: ").Append(SystemInfo.operatingSystem);
            report.Append("\nDevice GPU name: ").Append(SystemInfo.graphicsDeviceName);
            report.Append("\nDevice GPU vendor: ").Append(SystemInfo.graphicsDeviceVendor);
            Debug.Log(report.ToString());

            // Running is cleared before the call below so its guard lets loading begin.
            Loader.Running = false;
            Debug.Log("*** Loader: Waiting for Age Verification");
            this.OnAgeVerificationCriteriaMet();
        }
        else
        {
            Debug.Log("*** Loader: Game running.");
        }
    }

    [Obfuscation(Feature = "renaming")]
    private void OnAgeVerificationCriteriaMet()
    {
        Debug.Log("*** Loader: OnAgeVerificationCriteriaMet()");
        // Running makes repeated calls start at most one LoadGame.
        if(Loader.Running)
        {
            Debug.Log("*** Loader: OnAgeVerificationCriteriaMet() Abort, already accepted.");
            return;
        }
        StartCoroutine(LoadGame());
    }

    private IEnumerator LoadGame()
    {
        GameManager.isLoadingLevel = true;
        Loader.Running = true;
        GUIManager.Instance.ShowLoadingScreen();

        if(EventManager.Instance != null)
        {
        }

        Debug.Log("*** Loader: Starting the game.");
        Stopwatch watch = Stopwatch.StartNew();
        Application.LoadLevelAdditive("Management");
        // Milliseconds times 0.001 gives seconds; for example, 1500 ms prints 1.5.
        Debug.Log("Loaded management scene in " + watch.ElapsedMilliseconds * 0.001 + " seconds");

        // Checks once per frame with no timeout, so isLoadingLevel stays true until authentication
        // succeeds.
        while(!NetworkManager.authenticated)
        {
            yield return null;
        }

        yield return null;
        GameManager.isLoadingLevel = false;
    }
}
