/*
 * Gates play behind an age prompt. The continue button is enabled only while the check label is
 * shown and a valid age has been typed. Each edit to the age text parses it and clamps it to
 * 1..120, and Update re-evaluates the button every frame. Continue stores the age, records that
 * the check was shown, clears DialogOpen and destroys the dialog.
 */
using UnityEngine;
using DeltaDNA;

public class AgeGatingUI : MonoBehaviour
{
    public GameObject CheckLabel;
    public UILabel AgeText;

    public UIButton ContinueBtn;
    public UISprite ContinueBtnImg;

    public UIInput labelInput;

    public AudioClip confirmSound;

    private int ageNum = 0;
    private bool isAgeTextInput = false;

    /// <summary>
    /// Static, so other code can tell whether the age dialog is still up. It is cleared only in
    /// OnClickContinue.
    /// </summary>
    public static bool DialogOpen = true;

    void Awake()
    {
        SetBtnEnable(false);
    }

    void SetBtnEnable(bool isEnable)
    {
        // The early return keeps the per-frame calls from Update from reapplying the same state
        // and color.
        if (ContinueBtn.isEnabled == isEnable)
            return;

        ContinueBtn.isEnabled = isEnable;
        ContinueBtnImg.color = !isEnable ? Color.gray : Color.white;
    }

    public void OnClickCheckLabel()
    {
        CheckLabel.SetActive(!CheckLabel.activeSelf);
    }

    public void OnAgeTextChange()
    {
        // An empty or unparsable entry leaves this false, which keeps Continue disabled.
        isAgeTextInput = false;
        if (AgeText.text != string.Empty)
        {
            bool isSuccess = int.TryParse(AgeText.text, out ageNum);
            // Non-numeric text is wiped from both the label and the input field.
            if (!isSuccess)
            {
                AgeText.text = string.Empty;
                labelInput.value = string.Empty;
                return;
            }

            // Out-of-range values are clamped and written back to the field. For example, "150"
            // becomes 120 and "0" becomes 1.
            if (ageNum < 1)
            {
                AgeText.text = "1";
                ageNum = 1;
                labelInput.value = "1";
            }

            if (ageNum > 120)
            {
                AgeText.text = "120";
                ageNum = 120;
                labelInput.value = "120";
            }

            isAgeTextInput = true;
        }
    }

    public void OnClickContinue()
    {
        NGUITools.PlaySound(confirmSound);
        DialogOpen = false;
        GameManager.Instance.SetAgeData(ageNum);
        GameDataManager.Instance.AgeCheckShown();
        GameObject.Destroy(gameObject);
    }

    void Update()
    {
        if (CheckLabel.activeSelf && isAgeTextInput)
            SetBtnEnable(true);
        else
            SetBtnEnable(false);
    }
}
