/*
 * Keeps the last game error in a singleton that persists across scene loads. SetError stores the
 * error, notifies onErrorOccured listeners and shows its localized text, while GetLastError
 * returns it once and resets it to ERROR_NONE.
 */
using System;
using UnityEngine;

public class GameErrors : MonoBehaviour
{
    public eGameError LastError;

    private static GameErrors s_Instance;
    public static GameErrors Instance
    {
        get
        {
            return s_Instance;
        }
    }

    public static Action<eGameError> onErrorOccured;

    private void CreateSingleton()
    {
        // A second instance destroys its own GameObject, so only the first one created survives
        // scene loads.
        if (s_Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        ToolKit.DontDestroyOnLoad(gameObject);
        s_Instance = this;
    }

    private void Awake()
    {
        CreateSingleton();
    }

    public void SetError(eGameError error)
    {
        LastError = error;

        if (onErrorOccured != null)
            onErrorOccured(error);

        string msg = GetErrorText(error);
        GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
    }

    public eGameError GetLastError()
    {
        eGameError tmpError = LastError;
        LastError = eGameError.ERROR_NONE;
        return tmpError;
    }

    public string GetErrorText(eGameError error)
    {
        // The enum name is the lookup key in the Errors section.
        return Language.Get(error.ToString(), "Errors");
    }
}
