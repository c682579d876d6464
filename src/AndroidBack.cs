/*
 * Ties a UI object to the back-button event of its AndroidBackType and sends BackFunName to it
 * when that event fires.
 */
using UnityEngine;

/// <summary>
/// Registers this object with the GUIManager back-button event of its type and,
/// when back is pressed, sends BackFunName to the object.
/// </summary>
public class AndroidBack : MonoBehaviour
{
    public AndroidBackType androidBackState;
    public string BackFunName = "OnClick";
    public UnityEngine.BoxCollider boxCollider;

    public bool ForceBack = false;

    /// <summary>
    /// Shared by all instances. Once an instance with a box collider has registered, other
    /// non-popup instances skip registration until UnlockBackDelegate clears the flag, which
    /// happens on any disable or close. Popups always clear it first, so they always register.
    /// </summary>
    static bool closeAlreadySet = false;

    /// <summary>
    /// Both public wrappers run the same code as the Unity enable and disable callbacks, for
    /// registering without toggling the object.
    /// </summary>
    public void RegisterCallBack()
    {
        OnEnable();
    }

    public void UnRegisterCallBack()
    {
        OnDisable();
    }

    void OnEnable()
    {
        if (boxCollider == null)
            boxCollider = GetComponent<UnityEngine.BoxCollider>();

        if (androidBackState == AndroidBackType.POP_UP)
            closeAlreadySet = false;

        if (!closeAlreadySet)
        {
            switch (androidBackState)
            {
                case AndroidBackType.POP_UP:
                    GUIManager.CloseButton_PopUp += Close;
                    break;
                case AndroidBackType.DIALOG:
                    GUIManager.CloseButton_Dialog += Close;
                    break;
                case AndroidBackType.TAB:
                    GUIManager.CloseButton_Tab += Close;
                    break;
                case AndroidBackType.WINDOW:
                    GUIManager.CloseButton_Window += Close;
                    break;
                case AndroidBackType.SCREEN:
                    GUIManager.CloseButton_Screen += Close;
                    break;
            }

            // Only objects that have a collider lock registration for later instances.
            if (boxCollider != null)
                closeAlreadySet = true;
        }
    }

    void OnDisable()
    {
        switch (androidBackState)
        {
            case AndroidBackType.POP_UP:
                GUIManager.CloseButton_PopUp -= Close;
                break;
            case AndroidBackType.DIALOG:
                GUIManager.CloseButton_Dialog -= Close;
                break;
            case AndroidBackType.TAB:
                GUIManager.CloseButton_Tab -= Close;
                break;
            case AndroidBackType.WINDOW:
                GUIManager.CloseButton_Window -= Close;
                break;
            case AndroidBackType.SCREEN:
                GUIManager.CloseButton_Screen -= Close;
                break;
        }

        UnlockBackDelegate();
    }

    void Close()
    {
        // The lock is released before the check, so a close frees registration even when the
        // message is not sent.
        UnlockBackDelegate();
        if (boxCollider == null || boxCollider.enabled == true)
        {
            // The message is sent when ForceBack is set, or when a tutorial manager exists and the
            // current running tutorial is 0. A disabled collider blocks the message.
            if (ForceBack || (TutorialsManager.Instance != null && TutorialsManager.Instance.GetCurrentRunningTutorial() == 0))
                SendMessage(BackFunName);
        }

    }

    public static void UnlockBackDelegate()
    {
        closeAlreadySet = false;
    }
}
