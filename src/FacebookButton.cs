/*
 * Drives a Facebook button that opens either a share dialog or an app-invite dialog, chosen by
 * ClickFunctionality. On enable it builds the localized share content when needed, shows or hides
 * the button depending on whether main tutorials remain, and subscribes to the FacebookManager
 * share-dialog events. On disable it unsubscribes. A click turns the collider off so repeat clicks
 * are ignored until the failure or success callback turns it back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

public class FacebookButton : MonoBehaviour
{
    public enum ButtonTypes
    {
        ShareDialog = 1,
        AppInviteDialog,
    }

    public BoxCollider buttonBoxCollider;
    public ButtonTypes ClickFunctionality = ButtonTypes.ShareDialog;
    /// <summary>
    /// The game objects which need to be deactivated when button is not available 
    /// </summary>
    [Tooltip("The game objects which need to be deactivated when button is not available")]
    public List<GameObject> HidableObjects = new List<GameObject>();

    public System.Action<string, UnityEngine.Object> MessageSent;

    /// <summary>
    /// Language in effect at the last OnEnable, compared with the current one to decide whether the
    /// share text must be rebuilt.
    /// </summary>
    LanguageCode previousLanguage = LanguageCode.ENGLISH;
    /// <summary>
    /// Share content handed to showFacebookShareDialog, filled by LocalizeShareDialog with
    /// description, title, contentURL and imageURL entries.
    /// </summary>
    Dictionary<string, System.Object> shareDialog = new Dictionary<string, System.Object>();
	
    private void OnEnable()
    {
        if (ClickFunctionality == ButtonTypes.ShareDialog)
        {
            // The text is rebuilt on the first enable, while the dictionary is still empty, or
            // when the language changed while the button was disabled; otherwise the cached text
            // is reused.
            if (shareDialog.Values.Count == 0 || ( Language.CurrentLanguage() != previousLanguage ))
                LocalizeShareDialog();
            CheckShareDialogVisibility();
            AttachShareDialogActions();
        }
        else if (ClickFunctionality == ButtonTypes.AppInviteDialog)
        {
            CheckShareDialogVisibility();
            // Both button types subscribe to the same share-dialog events, so invite results also
            // go through DialogFailed and DialogSucceeded.
            AttachShareDialogActions();
        }

        // Recorded after the comparison above so the next enable can detect a language change made
        // in between.
        previousLanguage = Language.CurrentLanguage();
    }

    private void OnDisable()
    {
        if (ClickFunctionality == ButtonTypes.ShareDialog)
        {
            // Each detach undoes the attach made in OnEnable, so handlers stop on a disabled
            // button and are not attached twice on the next enable.
            DetachShareDialogActions();
        }
        else if (ClickFunctionality == ButtonTypes.AppInviteDialog)
        {
            DetachShareDialogActions();
        }
    }

    private void OnClick()
    {
        if (buttonBoxCollider != null)
        {
            //If this is false or disabled then we do not allow player to share the content
            if (buttonBoxCollider.enabled == false)
                return;

            // Works as an in-flight lock: the collider stays off until DialogFailed or
            // DialogSucceeded turns it back on. With no collider assigned there is no lock, and
            // every click opens a dialog.
            buttonBoxCollider.enabled = false;
        }

        OnButtonPressed();
    }

    private void OnButtonPressed()
    {
        GameManager.skipRestartWhenReturning = true;

        if (ClickFunctionality == ButtonTypes.ShareDialog)
        {
            PirateEventCreator.FacebookShare("SHARE_OPENED");
            Prime31.FacebookCombo.showFacebookShareDialog(shareDialog);
        }
        else if (ClickFunctionality == ButtonTypes.AppInviteDialog)
        {
            // The invite URL and image are read from GameManager on every click, while the share
            // dialog uses the values cached at enable time.
            string appUrl = GameManager.Instance.FacebookFriendInviteUrl;
            string imageUrl = GameManager.Instance.FacebookFriendInviteImage;
			
            Debug.Log("Show facebook invite dialog with url: " + appUrl + " and image: " + imageUrl);
            Prime31.FacebookCombo.showAppInviteDialog(appUrl, imageUrl);
        }
    }

    private void DialogFailed(P31Error error)
    {
        if (buttonBoxCollider != null)
        {
            buttonBoxCollider.enabled = true;
        }

        // A null error only restores the collider and logs nothing.
        if (error != null)
        {
            Debug.LogWarning("Facebook dialog failed: " + error);
        }
    }

    private void DialogSucceeded(string postId)
    {
        // The collider is turned back on here regardless of the tutorial check in
        // CheckShareDialogVisibility.
        if (buttonBoxCollider != null)
        {
            buttonBoxCollider.enabled = true;
        }

        if (ClickFunctionality == ButtonTypes.ShareDialog)
        {
            ShareDialogSuccessEvent();
        }
        else if (ClickFunctionality == ButtonTypes.AppInviteDialog)
        {
            InviteDialogSuccessEvent();
        }

        Debug.LogWarning("Facebook APP dialog succeeded with postId: " + postId);
    }

    private void LocalizeShareDialog()
    {
        if (ClickFunctionality == ButtonTypes.ShareDialog)
        {
            // Cleared first because Dictionary.Add throws on a key that is already present.
            shareDialog.Clear();
            shareDialog.Add("description", Language.Get("FB_RECOMMEND_DESCRIPTION", "Text"));
            shareDialog.Add("title", Language.Get("FB_RECOMMEND_CAPTION", "Text"));
            shareDialog.Add("contentURL", GameManager.Instance.FacebookFriendInviteUrl);
            shareDialog.Add("imageURL", GameManager.Instance.FacebookFriendInviteImage);
        }
    }

    private void CheckShareDialogVisibility()
    {
        // While any main tutorial remains, the hidable objects are deactivated and the collider
        // disabled, so OnClick returns early. Once none remain, both are restored.
        if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo() == true)
        {
            if (HidableObjects.Count > 0)
            {
                for (int i = 0; i < HidableObjects.Count; i++)
                    NGUITools.SetActive(HidableObjects[i], false);
            }

            if (buttonBoxCollider != null)
            {
                buttonBoxCollider.enabled = false;
            }
        }
        else
        {
            if (HidableObjects.Count > 0)
            {
                for (int i = 0; i < HidableObjects.Count; i++)
                    NGUITools.SetActive(HidableObjects[i], true);
            }

            if (buttonBoxCollider != null)
            {
                buttonBoxCollider.enabled = true;
            }
        }
    }

    private void AttachShareDialogActions()
    {
        FacebookManager.shareDialogFailedEvent += DialogFailed;
        FacebookManager.shareDialogSucceededEvent += DialogSucceeded;
    }

    private void DetachShareDialogActions()
    {
        FacebookManager.shareDialogFailedEvent -= DialogFailed;
        FacebookManager.shareDialogSucceededEvent -= DialogSucceeded;
    }

    private void ShareDialogSuccessEvent()
    {
        // Gang Joined is true when TribeId is non-empty. Facebook is true only when FacebookId is
        // non-empty and the session is valid.
        Hashtable customParameters = new Hashtable();
        customParameters.Add("Mansion Level", GameManager.Instance.MansionLevel);
        customParameters.Add("Player Level", GameManager.Instance.XPLevel);
        if (GameManager.Instance.TribeId != string.Empty && GameManager.Instance.TribeId != String.Empty)
            customParameters.Add("Gang Joined", true);
        else
            customParameters.Add("Gang Joined", false);
        if (GameManager.Instance.FacebookId != string.Empty && Prime31.FacebookCombo.isSessionValid())
            customParameters.Add("Facebook", true);
        else
            customParameters.Add("Facebook", false);
		
        PirateEventCreator.FacebookShare("SHARE_DONE");
    }

    private void InviteDialogSuccessEvent()
    {
    }
}
