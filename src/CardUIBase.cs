/*
 * Drives the widgets of one card prefab instance, where every widget is an optional serialized
 * reference that each setter null-checks before touching. Callers build the card's look by calling
 * independent setters for level, progress, art, health, rarity, lock, highlight, counters and
 * weapon slots, in any order. SetHealth can switch the whole card into a dead look through
 * ShowDeadMask, which overrides sprites and colors that other setters set, so a later SetCardArt
 * or ShowDeadMask(false) restores them. Upgrade and flash effects run over time through a
 * coroutine and iTween tied to this GameObject.
 */
using UnityEngine;
using System.Collections;


/// <summary>
/// Use to controll objects for an instantiated card ui prefab
/// </summary>
public class CardUIBase : MonoBehaviour
{
    [SerializeField]
    UILabel LevelLabel;
    [SerializeField]
    GameObject LevelRoot;
    [SerializeField]
    UIButton UseButton;
    [SerializeField]
    UIButton UpgradeButton;
    [SerializeField]
    UILabel CurrentProgress;
    [SerializeField]
    UILabel TotalProgress;
    [SerializeField]
    UIProgressBar LevelProgressBar;
    [SerializeField]
    GameObject ProgressPanel;
    [SerializeField]
    GameObject ProgressMax;
    [SerializeField]
    UISprite CardArt;
    [SerializeField]
    GameObject HealthPanel;
    [SerializeField]
    UIProgressBar HealthProgressBar;
    [SerializeField]
    UISprite HealthProgressForground;
    [SerializeField]
    UISprite Rarity;
    [SerializeField]
    GameObject LockIcon;
    [SerializeField]
    UISprite Highlight;
    [SerializeField]
    TutorialElement TutorialElement;
    [SerializeField]
    GameObject CountingPanel;
    [SerializeField]
    UILabel CountingLabel;

    [SerializeField]
    GameObject WeaponCountPanel;
    [SerializeField]
    UISprite[] WeaponCount;
    [SerializeField]
    GameObject Multplier;
    [SerializeField]
    UILabel MultiNumber;

    [SerializeField]
    UISprite ProgressBg;
    [SerializeField]
    UISprite ProgressFill;
    [SerializeField]
    UISprite LeveIcon;
    [SerializeField]
    UISprite RarityBackground;
    [SerializeField]
    UISprite Card_BG_Battle;

    [SerializeField]
    PanelAnimation PanelAnim;
    public void PlayPanelAnim()
    {
        if (PanelAnim)
        {
            PanelAnim.PlayAnimations();
        }
    }
    /// <summary>
    /// Shows the level root only for levels above zero, and shows the max-progress marker only when
    /// the level is exactly 10.
    /// </summary>
    public void SetLevel(int level)
    {
        if (LevelLabel != null)
        {
            LevelRoot.SetActive(level > 0);
            LevelLabel.text = level.ToString();
        }

        if (ProgressMax)
        {
            if (level == 10)
            {
                ProgressMax.SetActive(true);
            }
            else
            {
                ProgressMax.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs on this component's coroutine, so disabling or destroying the card before the 0.4
    /// second delay ends cancels the effect.
    /// </summary>
    public void PlayUpgradeLevelAnim()
    {
        StartCoroutine(StartUpgradeLevelAnim());
    }

    IEnumerator StartUpgradeLevelAnim()
    {
        yield return new WaitForSeconds(0.4f);

        // The effect is parented to the level root and placed at the label's local position, so it
        // appears over the level number at the card's scale.
        GameObject effectObj = BtnEffectManager.Instance.CreateEffect(UIButtonClickEffect.BtnEffectType.Green);
        effectObj.transform.parent = LevelRoot.transform;
        effectObj.transform.localPosition = LevelLabel.gameObject.transform.localPosition;
        effectObj.transform.localScale = Vector3.one;

        // The scale tween is optional on the label; the green tint is applied whether or not it
        // exists.
        TweenScale scaleObj = LevelLabel.GetComponent<TweenScale>();
        if (scaleObj != null)
        {
            scaleObj.enabled = true;
            scaleObj.PlayForward();
        }
        LevelLabel.color = Color.green;
    }

    /// <summary>
    /// Each call with show true and a delegate adds that delegate to the button again, and
    /// delegates from earlier calls stay attached.
    /// </summary>
    public void ShowUseButton(bool show, EventDelegate onClick = null)
    {
        if (UseButton == null)
            return;

        UseButton.gameObject.SetActive(show);
        if (show && onClick != null)
        {
            UseButton.onClick.Add(onClick);
        }
    }

    /// <summary>
    /// Defaults the button tint to white.
    /// </summary>
    public void ShowUpgradeButton(bool show, EventDelegate onClick = null)
    {
        ShowUpgradeButton(show, Color.white, onClick);
    }

    /// <summary>
    /// The tint goes on the button's own UISprite, if it has one, and only when the button is
    /// shown.
    /// </summary>
    public void ShowUpgradeButton(bool show, Color color, EventDelegate onClick = null)
    {
        if (UpgradeButton == null)
            return;

        UpgradeButton.gameObject.SetActive(show);
        if (show)
        {
            if (onClick != null)
            {
                UpgradeButton.onClick.Add(onClick);
            }

            UISprite sprite = UpgradeButton.gameObject.GetComponent<UISprite>();
            if (sprite != null)
            {
                sprite.color = color;
            }
        }
    }

    /// <summary>
    /// Fills the bar with current divided by total, clamped to 0..1: 3 of 4 gives 0.75, and 5 of 4
    /// gives 1. A total of 0 gives an empty bar.
    /// </summary>
    public void SetProgress(int current, int total)
    {
        if (total != 0)
        {
            SetProgress(current, total, Mathf.Clamp01((float)current / total));
        }
        else
        {
            SetProgress(current, total, 0);
        }
    }
    /// <summary>
    /// Always makes the progress panel visible first, so calling either overload also shows the
    /// panel.
    /// </summary>
    public void SetProgress(int current, int total, float forcedPercent)
    {
        ShowProgressPanel(true);
        if (CurrentProgress != null)
        {
            CurrentProgress.text = current.ToString();
        }
        if (TotalProgress != null)
        {
            TotalProgress.text = total.ToString();
        }
        // The bar always shows the given percent, whatever the total is.
        if (LevelProgressBar != null)
        {
            LevelProgressBar.value = forcedPercent;
        }
    }

    /// <summary>
    /// A positive time makes the bar's alpha swing between 1 and 0.2, taking that many seconds each
    /// way and repeating until stopped. Zero or less stops the flash and restores full alpha.
    /// </summary>
    public void FlashProgressBar(float sec)
    {
        if(LevelProgressBar != null)
        {
            if(sec <= 0)
            {
                // iTween.Stop on this GameObject stops every iTween running on it, not only the
                // flash.
                iTween.Stop(gameObject);
                LevelProgressBar.alpha = 1;
                return;
            }

            Hashtable hash = new Hashtable();
            hash.Add("time", sec);
            hash.Add("from", 1);
            hash.Add("to", 0.2f);
            hash.Add("loopType", iTween.LoopType.pingPong);
            // iTween calls the method named in "onupdate" on this GameObject with each tweened
            // value, so that method's name must match this string.
            hash.Add("onupdate", "OnFlashProgressBar");

            iTween.ValueTo(gameObject, hash);
        }
    }

    [System.Reflection.Obfuscation(Feature = "renaming")]
    void OnFlashProgressBar(float value)
    {
        if(LevelProgressBar != null)
        {
            LevelProgressBar.alpha = value;
        }
    }

    public void ShowProgressPanel(bool show)
    {
        if (ProgressPanel != null)
        {
            ProgressPanel.SetActive(show);
        }
    }
    public void SetCardArt(eCardName card)
    {
        SetCardArt(card, Color.white);
    }
    public void SetCardArt(eCardName card, Color color)
    {
        if (CardArt == null)
            return;

        CardManager.SetCardSprite(card, CardArt);
        CardArt.color = color;
        CardArt.MakePixelPerfect();
    }
    /// <summary>
    /// Full health or more shows the health panel only in a hostile level. Lower values show the
    /// bar clamped to 0..1.
    /// </summary>
    public void SetHealth(float percent)
    {
        if (HealthPanel == null)
            return;

        if (percent >= 1)
        {
            HealthPanel.SetActive(GameManager.Instance.CurrentLevel.IsHostile());
        }
        else
        {
            ShowHealthPanel(true);
            if (HealthProgressBar != null)
            {
                HealthProgressBar.value = Mathf.Clamp01(percent);

                // The dead look is applied only in hostile levels or on the squad selection and
                // production screens. Elsewhere a card at zero health keeps its normal look.
                if (GameManager.Instance.CurrentLevel.IsHostile()
                        ||
                    GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SQUAD_SELECTION_SCREEN
                       ||
                    GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.PRODUCTION_SCREEN
                    )
                {
                    ShowDeadMask(HealthProgressBar.value == 0);

                }
            }
        }
    }

    public void ShowHealthPanel(bool show)
    {
        if (HealthPanel != null)
        {
            HealthPanel.SetActive(show);
        }
    }
    /// <summary>
    /// Rarity is drawn by widening the sprite 33 pixels per step of the rarity enum's integer
    /// value, so a value of 3 gives a width of 99.
    /// </summary>
    public void SetRarity(eCardName cardName)
    {
        CardData cardData = CardManager.GetCardData(cardName);
        if (Rarity != null && cardData != null)
        {
            Rarity.width = 33 * (int)cardData.Rarity;

        }
    }
    public void ShowLock(bool show)
    {
        if (LockIcon != null)
        {
            LockIcon.SetActive(show);
        }
    }

    public void ShowHighlight(bool show)
    {
        ShowHighlight(show, Color.white);
    }
    public void ShowHighlight(bool show, Color color)
    {
        if (Highlight != null)
        {
            Highlight.gameObject.SetActive(show);
            Highlight.color = color;
        }
    }

    public TutorialElement GetTutorialElement()
    {
        return TutorialElement;
    }

    /// <summary>
    /// Dims nothing when dead. The card widget's alpha is 1 when dead and 0.85 otherwise, and a
    /// dead card's health bar is set to full so the red dead fill covers it completely. A UIWidget
    /// is required on this GameObject.
    /// </summary>
    public void ShowDeadMask(bool isShow)
    {
        GetComponent<UIWidget>().alpha = isShow ? 1f : 0.85f;
        if (isShow)
            HealthProgressBar.value = 1f;

        if (ProgressBg != null)
            ProgressBg.spriteName = isShow ? "Upgrade_Bar_BG_DEAD" : "Upgrade_Bar_BG";
        if (ProgressFill != null)
            ProgressFill.spriteName = isShow ? "Upgrade_Bar_Fill_DEAD" : "Upgrade_Bar_Fill";
        if (LeveIcon != null)
            LeveIcon.spriteName = isShow ? "Level_Dead" : "Level_Icon";
        if (RarityBackground != null)
            RarityBackground.spriteName = isShow ? "Rating_BG_Dead" : "Stars_Holder";
        // Resets the art to white when not dead, which replaces any color given to SetCardArt.
        if (CardArt != null)
            CardArt.color = isShow ? new Color(0.5f, 0.5f, 0.5f, 0.5f) : Color.white;
        if (Card_BG_Battle != null)
            Card_BG_Battle.color = isShow ? Color.gray : Color.white;
        if (HealthProgressForground != null)
        {
            HealthProgressForground.color = isShow ? Color.red : Color.white;
            HealthProgressForground.spriteName = isShow ? "Health_bar_DEAD" : "health_bar";
        }
    }

    public void ShowCountingPanel(bool isShow)
    {
        if (CountingPanel != null)
        {
            CountingPanel.SetActive(isShow);
        }
    }

    public void SetCountingLabel(int number)
    {
        if (CountingLabel != null)
        {
            CountingLabel.text = number.ToString();
        }
    }

    public void SetWeaponCountPanel(bool b)
    {
        if (WeaponCountPanel != null)
        {
            WeaponCountPanel.SetActive(b);
        }
    }

    /// <summary>
    /// Activates the first count slots and hides the rest. With four slots, a count of 2 shows
    /// slots 0 and 1 and hides 2 and 3, and a count of 0 or less hides all of them.
    /// </summary>
    public void SetWeaponMaxCount(int count)
    {
        for (int i = 0; i < WeaponCount.Length; i++)
        {
            if (i > count - 1)
            {
                WeaponCount[i].gameObject.SetActive(false);
            }
            else
            {
                WeaponCount[i].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Uses the same index rule as SetWeaponMaxCount but switches sprites instead of visibility, so
    /// the first count slots read as on.
    /// </summary>
    public void SetWeaponRestCount(int count)
    {
        for (int i = 0; i < WeaponCount.Length; i++)
        {
            if (i > count - 1)
            {
                WeaponCount[i].spriteName = "Weapons_Gauge_OFF";
            }
            else
            {
                WeaponCount[i].spriteName = "Weapons_Gauge_ON";
            }
        }
    }

    public void SetMultplier(bool b)
    {
        if (Multplier)
        {
            Multplier.SetActive(b);
        }
    }

    /// <summary>
    /// Shows the number with an "x" prefix, for example 3 becomes "x3".
    /// </summary>
    public void SetMutiplierNumber(int num)
    {

        if (MultiNumber)
        {
            MultiNumber.text = "x" + num.ToString();
        }
    }

}
