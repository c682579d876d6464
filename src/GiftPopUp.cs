/*
 * A popup shows a received gift barrel's sender, message and gold, rum and skull amounts, and lets
 * the player collect it, open the sender's profile, send a gift back, or close it. Init copies the
 * barrel's values and, when a NetworkManager exists, asks the server whether a gift back to the
 * sender is allowed. OnCanGift stores that answer, greys the gift-back button on refusal, and
 * reveals the content in place of the rudder. The click handlers wired in Awake and removed in
 * OnDestroy then hide or remove the barrel; closing and opening the profile also destroy the
 * popup.
 */
using UnityEngine;

using System;

public class GiftPopUp : MonoBehaviour
{
    /// <summary>
    /// Kept hidden from Awake until OnCanGift runs, or until Init finds no NetworkManager, while
    /// the rudder is shown in its place.
    /// </summary>
    public GameObject _hidableGroup;

    public DisplayRudder _rudder;
	
    public UILabel _senderLabel;
	
    public UILabel _messageLabel;
    /// <summary>
    /// The amounts are kept apart from _gift so that Collect uses the values after Init has clamped
    /// them.
    /// </summary>
    private int _goldAmount = 0;

    public UILabel _goldAmountLabel;
    private int _rumAmount = 0;

    public UILabel _rumAmountLabel;
    private int _skullAmount = 0;

    public UILabel _skullAmountLabel;
	
    public GameObject _infoButton;
	
    public GameObject _giftBackButton;
	
    public GameObject _closeButton;
	
    public GameObject _background;
	
    public GameObject _okButton;
	
    public UISprite _giftBackSprite;
	
    public UILabel _giftBackLabel;
    private string _playerId;
    /// <summary>
    /// Starts false and stays false when no reply has arrived or the reply lacks "available", so
    /// GiftBack shows the one-per-day message in those cases.
    /// </summary>
    private bool _canGiftBack;

    public GiftBarrel _gift { get; set; }

    public void Awake() 
    {
        // The casts use Unity's object truth test, which is false for unassigned or destroyed
        // objects, so any missing reference is skipped.
        if ((UnityEngine.Object)_infoButton)
        {
            UIEventListener.Get(_infoButton).onClick += ShowProfile;
        }
        if ((UnityEngine.Object)_giftBackButton)
        {
            UIEventListener.Get(_giftBackButton).onClick += GiftBack;
        }
        if ((UnityEngine.Object)_closeButton)
        {
            UIEventListener.Get(_closeButton).onClick += Close;
        }
        if ((UnityEngine.Object)_background)
        {
            UIEventListener.Get(_background).onClick += Close;
        }
        if ((UnityEngine.Object)_okButton)
        {
            UIEventListener.Get(_okButton).onClick += Collect;
        }

        NGUITools.SetActive(_hidableGroup, false);
        if ((UnityEngine.Object)_rudder)
        {
            _rudder.Init(_rudder.gameObject);
            _rudder.SetActive(true);
        }
    }

    public void OnDestroy()
    {
        if ((UnityEngine.Object)_infoButton)
        {
            UIEventListener.Get(_infoButton).onClick -= ShowProfile;
        }
        if ((UnityEngine.Object)_giftBackButton)
        {
            UIEventListener.Get(_giftBackButton).onClick -= GiftBack;
        }
        if ((UnityEngine.Object)_okButton)
        {
            UIEventListener.Get(_okButton).onClick -= Collect;
        }
        if ((UnityEngine.Object)_closeButton)
        {
            UIEventListener.Get(_closeButton).onClick -= Close;
        }
        if ((UnityEngine.Object)_background)
        {
            UIEventListener.Get(_background).onClick -= Close;
        }
    }

    /// <summary>
    /// A null gift returns at once, which leaves the content hidden and the rudder active.
    /// </summary>
    public void Init(GiftBarrel gift)
    {
        if (!(UnityEngine.Object)gift)
        {
            return;
        }

        _gift = gift;
        if ((UnityEngine.Object)_senderLabel)
        {
            _senderLabel.text = Language.Get("TREASURE_CHEST_MESSAGE", "Text").Replace("{X}", gift.PlayerName);
        }
        if ((UnityEngine.Object)_messageLabel)
        {
            _messageLabel.text = gift.Message;
        }

        _goldAmount = gift.GoldAmount;
        // Negative amounts are clamped: for example, a GoldAmount of -5 shows "0", and Collect
        // adds nothing for it.
        if (_goldAmount < 0)
        {
            _goldAmount = 0;
        }
        if ((UnityEngine.Object)_goldAmountLabel)
        {
            _goldAmountLabel.text = _goldAmount.ToString();
        }

        _rumAmount = gift.RumAmount;
        if (_rumAmount < 0)
        {
            _rumAmount = 0;
        }
        if ((UnityEngine.Object)_rumAmountLabel)
        {
            _rumAmountLabel.text = _rumAmount.ToString();
        }

        _skullAmount = gift.SkullAmount;
        if (_skullAmount < 0)
        {
            _skullAmount = 0;
        }
        if ((UnityEngine.Object)_skullAmountLabel)
        {
            _skullAmountLabel.text = _skullAmount.ToString();
        }

        _playerId = gift.PlayerId;
        if ((UnityEngine.Object)NetworkManager.Instance)
        {
            // The local player's id goes in the path and the sender's id goes in as the recipient.
            string cmd = string.Format("/cangift/{0}?recipient={1}", DeltaDNA.Singleton<GameManager>.Instance.PlayerId, _playerId);
            NetworkManager.Instance.Request(new UrlRequest(cmd, null, OnCanGift, false, 0));
        }
        else
        {
            // With no NetworkManager, the content is revealed at once and _canGiftBack stays
            // false.
            NGUITools.SetActive(_hidableGroup, true);
            if ((UnityEngine.Object)_rudder)
            {
                _rudder.SetActive(false);
            }
        }
    }
	
    private void OnCanGift(string data)
    {
        // The reply can arrive after the popup was destroyed, and Unity's null comparison is then
        // true, so the method returns before it touches destroyed labels.
        if ((UnityEngine.Object)this == (UnityEngine.Object)null)
        {
            return;
        }

        JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, -2, false, false);
        // If parsing fails or the field is absent, the flag keeps its value but the content is
        // still revealed below.
        if (json && json.HasField("available"))
        {
            // Only the exact string "1" allows a gift back; any other value greys the button.
            _canGiftBack = (json["available"].str == "1");
            if (!_canGiftBack)
            {
                if ((UnityEngine.Object)_giftBackSprite)
                {
                    _giftBackSprite.color = Color.grey;
                }
                if ((UnityEngine.Object)_giftBackLabel)
                {
                    _giftBackLabel.color = Color.grey;
                }
            }
        }

        NGUITools.SetActive(_hidableGroup, true);

        if ((UnityEngine.Object)_rudder)
        {
            _rudder.SetActive(false);
        }
    }

    private void ShowProfile(GameObject go)
    {
        // Unity's Destroy is deferred to the end of the frame, so the profile request below still
        // runs after Close.
        Close();

        if ((UnityEngine.Object)_gift)
        {
            _gift.HideBarrel();
        }
        if ((UnityEngine.Object)GUIManager.Instance)
        {
            GUIManager.Instance.ShowProfile(_playerId, PanelContainer.ContainerID.PLAYERPROFILE);
        }
    }

    private void GiftBack(GameObject go)
    {
        // Without a positive server answer, the one-per-day message is shown instead of the send
        // dialog.
        if (_canGiftBack)
        {
            if ((UnityEngine.Object)_gift)
            {
                _gift.HideBarrel();
            }
            if ((UnityEngine.Object)GUIManager.Instance)
            {
                GUIManager.Instance.ShowSendGiftDialog(_playerId);
            }
        }
        else
        {
            if ((UnityEngine.Object)GUIManager.Instance)
            {
                string text = Language.Get("TREASURE_CHEST_ONE_PER_DAY", "Text");
                GUIManager.Instance.ShowImportantMessage(text, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
            }
        }
    }

    private void Collect(GameObject go)
    {
        bool goldSpace = true;
        bool rumSpace = true;
        // If there is no GameManager, the click does nothing at all.
        if ((UnityEngine.Object)DeltaDNA.Singleton<GameManager>.Instance)
        {
            // Example: gold 900, max 1000, gift 200 gives 1100 > 1000, so there is no space. An
            // amount of zero skips the check, and skulls are never checked against a cap.
            if (_goldAmount > 0 && DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmount() + _goldAmount > DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmountMax())
            {
                goldSpace = false;
            }
            if (_rumAmount > 0 && DeltaDNA.Singleton<GameManager>.Instance.GetRumAmount() + _rumAmount > DeltaDNA.Singleton<GameManager>.Instance.GetRumAmountMax())
            {
                rumSpace = false;
            }

            // The collect is all or nothing: if either resource lacks room, nothing is added and
            // the barrel is only hidden.
            if (goldSpace && rumSpace)
            {
                DeltaDNA.Singleton<GameManager>.Instance.AddGold(_goldAmount, false);
                DeltaDNA.Singleton<GameManager>.Instance.AddRum(_rumAmount, false);
                DeltaDNA.Singleton<GameManager>.Instance.Skulls += _skullAmount;

                if ((UnityEngine.Object)_gift)
                {
                    _gift.RemoveBarrel();
                }

                // The event is recorded only on a successful collect, using the clamped amounts.
                PirateEventCreator.GiftCollected(_playerId, _goldAmount, _rumAmount, _skullAmount);
            }
            else
            {
                if ((UnityEngine.Object)GUIManager.Instance)
                {
                    string text = Language.Get("UI_NOT_ENOUGH_STORAGE", "Text");
                    GUIManager.Instance.ShowImportantMessage(text, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
                }

                if ((UnityEngine.Object)_gift)
                {
                    _gift.HideBarrel();
                }
            }
        }
    }

    /// <summary>
    /// The optional parameter lets this method serve both as a click handler and as a direct call
    /// from ShowProfile.
    /// </summary>
    private void Close(GameObject go = null)
    {
        if ((UnityEngine.Object)_gift)
        {
            _gift.HideBarrel();
        }

        Destroy(gameObject);
    }
}
