/*
 * A yes/no dialog whose title, body and button texts are set by the caller. Clicking either button
 * raises OnYesNoClicked with true or false and then destroys the dialog. The setters skip any
 * label that is not assigned.
 */
using System;
using UnityEngine;

public class TutorialFacebook : MonoBehaviour
{
    public UILabel titleTextLabel;

    public UILabel textLabel;

    public UILabel yesLabel;

    public UILabel noLabel;

    public event Action<bool> OnYesNoClicked;

    public void SetTitleText(string text)
    {
        if (titleTextLabel)
            titleTextLabel.text = text;
    }

    public void SetText(string text)
    {
        if (textLabel)
            textLabel.text = text;
    }

    public void SetYesText(string text)
    {
        if (yesLabel)
            yesLabel.text = text;
    }

    public void SetNoText(string text)
    {
        if (noLabel)
            noLabel.text = text;
    }

    public void YesClicked()
    {
        if (OnYesNoClicked != null)
        {
            OnYesNoClicked(true);
        }
        // The dialog is destroyed after the event, whether or not anything subscribed.
        Destroy(gameObject);
    }

    public void NoClicked()
    {
        if (OnYesNoClicked != null)
        {
            OnYesNoClicked(false);
        }
        Destroy(gameObject);
    }
}
