using UnityEngine;

/// <summary>
/// Same as AndroidBack but only for click on back button
/// </summary>
public class AndroidBackRetreat : MonoBehaviour
{
    public FinishRaid buttonScript;

    void OnEnable()
    {
        if (!buttonScript)
            buttonScript = GetComponent<FinishRaid>();

        // Subscribes without AndroidBack's shared lock, so it reacts to every screen-level back
        // event while enabled.
        GUIManager.CloseButton_Screen += Close;
    }

    void OnDisable()
    {
        GUIManager.CloseButton_Screen -= Close;
    }

    void Close()
    {
        if (buttonScript)
        {
            buttonScript.OnClick();
        }
    }
}
