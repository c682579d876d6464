/*
 * Shows one buff for sale in the buff shop. Init reads the buff's stats from BuffManager and fills
 * the labels and purchase button. It greys the item out if the shop building's level is too low.
 * The item listens to BuffManager.OnRefresh, so a buff being turned on or off switches it between
 * the purchasable state and an active state. In the active state a coroutine counts down the
 * remaining time once per second.
 */
using System;
using System.Collections;
using UnityEngine;

public class BuffShopItem : MonoBehaviour
{
	internal BuffShop _parentPanel;

	public BuyBuffButton _buttonScript;

	public BuffID _buffID;

	public UISprite _buffSprite;

	public UISprite _buffSpriteSmall;

	public UILabel _nameLabel;

	public UILabel _descriptionLabel;

	public UILabel _yieldAmountLabel;

	public UILabel _durationLabel;

	public GameObject _grayOutLayer;

	public UISprite _fillBar;

	public UISprite _emptyBar;

	public UISprite _specularBar;

	/// <summary>
	/// These defaults are replaced by Init once the buff's stats are found.
	/// </summary>
	protected InGameCurrency _currency = InGameCurrency.RUM;

	protected int _currencyAmount;

	protected BuffCategory _category;

	protected buffYieldType _yieldType;

	protected string _nameLocalization = string.Empty;

	protected int _yield;

	protected int _priority;

	protected int _duration;

	protected int _levelRequirement;

	protected bool _inUse = true;

	public GameObject _durationBar;

	public UISlider _durationBarSlider;

	private bool _disabled;

	public Color _grayOutColor = new Color32(180, 180, 180, byte.MaxValue);

	/// <summary>
	/// A single wait object is reused by the countdown loop, so each tick polls once per second.
	/// </summary>
	private WaitForSeconds pollDelay = new WaitForSeconds(1f);

	private Coroutine _barRoutine;

	private void Awake()
	{
		// Subscribed here and unsubscribed in OnDestroy, so the static event does not keep calling
		// into a destroyed item.
		BuffManager.OnRefresh += OnBuffRefresh;
	}

	private void OnDestroy()
	{
		BuffManager.OnRefresh -= OnBuffRefresh;
		StopCoroutine(UpdateBarProgress());
	}

	/// <summary>
	/// The GameObject is destroyed if the ID is NONE, if BuffManager is missing, or if no stats
	/// exist for the ID. Otherwise the visuals are set, the item is locked when its level
	/// requirement is above the shop level, and it ends up purchasable only if the buff is not in
	/// use.
	/// </summary>
	internal void Init(BuffID buffID)
	{
		_buffID = buffID;
		if (buffID == BuffID.NONE)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		StaticBuff staticBuff = default(StaticBuff);
		staticBuff.Init();
		if (BuffManager.Instance)
		{
			_inUse = BuffManager.Instance.GetBuffStatusByID(inPlayer: true, _buffID);
			if (BuffManager.Instance.GetBuffStat(_buffID, ref staticBuff))
			{
				_currency = staticBuff.currency;
				_duration = (int)staticBuff.duration;
				_levelRequirement = (int)staticBuff.levelRequirement;
				_nameLocalization = staticBuff.localization;
				_currencyAmount = (int)staticBuff.price;
				_priority = staticBuff.priority;
				_yield = (int)staticBuff.yield;
				_yieldType = staticBuff.yieldType;
				_category = staticBuff.category;
			}
			else
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		if (_buttonScript != null)
		{
			_buttonScript.Init(this, _buffID, _currency, _currencyAmount);
		}
		if (_nameLabel != null)
		{
			_nameLabel.text = Language.Get(_nameLocalization);
		}
		if (BuffManager.Instance)
		{
			BuffManager.Instance.SetBuffShopIcon(_yieldType, _buffSprite);
			BuffManager.Instance.SetBuffShopIcon(_yieldType, _buffSpriteSmall, setSmallSprite: false);
		}
		if (_yieldAmountLabel != null)
		{
			// A "+" is added unless the yield is negative, and Mathf.Sign(0) is 1, so 0 shows
			// "+0%". A yield of -10 shows "-10%" because the minus comes from the number itself.
			string text = ((!(Mathf.Sign(_yield) != -1f)) ? string.Empty : "+");
			_yieldAmountLabel.text = text + _yield + "%";
		}
		if (_descriptionLabel != null && _yieldAmountLabel != null)
		{
			// The description key is the buff ID's enum name followed by _DESC, with {X} replaced
			// by the duration value.
			_descriptionLabel.text = Language.Get(_buffID + "_DESC").Replace("{X}", _duration.ToString());
		}
		// Unlike the calls above, this one uses BuildingManager.Instance without a check.
		int buildingLevel = BuildingManager.Instance.GetBuildingLevel(eBuildingType.BUFF_SHOP);
		if (_levelRequirement > buildingLevel)
		{
			DisableBuffShopItem();
		}
		SetEnabled(!_inUse);
	}

	private void OnBuffRefresh(BuffID buffID, bool enabled, bool isEnemy)
	{
		// Ignores other buffs, the NONE ID and enemy buffs. The this == null check catches an item
		// Unity has already destroyed while still subscribed.
		if (!(this == null) && !(buffID != _buffID) && _buffID != 0 && !isEnemy)
		{
			SetEnabled(!enabled);
		}
	}

	/// <summary>
	/// Sets _disabled for good, so later SetEnabled calls have no effect. The item stays greyed out
	/// and shows the level it needs.
	/// </summary>
	private void DisableBuffShopItem()
	{
		_disabled = true;
		if (_buttonScript)
		{
			_buttonScript.SetDisabled();
		}
		if (_nameLabel)
		{
			_nameLabel.color = _grayOutColor;
		}
		if (_buffSprite)
		{
			_buffSprite.color = _grayOutColor;
		}
		if (_buffSpriteSmall)
		{
			_buffSpriteSmall.color = _grayOutColor;
		}
		if (_descriptionLabel)
		{
			_descriptionLabel.color = _grayOutColor;
		}
		if (_durationLabel)
		{
			_durationLabel.color = _grayOutColor;
		}
		if (_fillBar)
		{
			_fillBar.color = _grayOutColor;
		}
		if (_emptyBar)
		{
			_emptyBar.color = _grayOutColor;
		}
		if (_specularBar)
		{
			_specularBar.color = _grayOutColor;
		}
		if (_yieldAmountLabel)
		{
			_yieldAmountLabel.color = _grayOutColor;
		}
		NGUITools.SetActive(_grayOutLayer, state: true);
		_descriptionLabel.text = Language.Get("CONSUMABLE_LOCKED").Replace("{X}", _levelRequirement.ToString());
		NGUITools.SetActive(_durationBar, state: false);
		NGUITools.SetActive(_descriptionLabel.gameObject, state: true);
	}

	/// <summary>
	/// With enabled true, the item shows its description and hides the duration bar, and any
	/// running countdown stops. With enabled false, meaning the buff is active, it shows the bar
	/// and starts a new countdown.
	/// </summary>
	public void SetEnabled(bool enabled)
	{
		if (!_disabled)
		{
			if (_buttonScript)
			{
				_buttonScript.SetEnabled(enabled);
			}
			NGUITools.SetActive(_durationBar, !enabled);
			NGUITools.SetActive(_descriptionLabel.gameObject, enabled);
			if (!enabled)
			{
				_barRoutine = StartCoroutine(UpdateBarProgress());
			}
			else if (_barRoutine != null)
			{
				StopCoroutine(_barRoutine);
				_barRoutine = null;
			}
		}
	}

	private IEnumerator UpdateBarProgress()
	{
		if (this == null || _buffID == BuffID.NONE)
		{
			yield break;
		}
		TimeSpan timeLeft = new TimeSpan(0, 0, 0);
		TimeSpan timeTotal = new TimeSpan(0, 0, 0);
		float fTimeLeft = 0f;
		float fTimeTotal = 0f;
		ActiveBuff activeBuff = default(ActiveBuff);
		activeBuff.Init();
		if (BuffManager.Instance)
		{
			activeBuff = BuffManager.Instance.GetActiveBuffByID(inPlayer: true, _buffID);
		}
		// Stops if the returned active buff is not this buff, which would mean no matching active
		// buff was found.
		if (activeBuff.staticBuff.ID != _buffID)
		{
			yield break;
		}
		// The buff duration is treated as hours here.
		timeTotal = new TimeSpan((int)activeBuff.staticBuff.duration, 0, 0);
		fTimeTotal = (float)timeTotal.TotalSeconds;
		string timeText = Language.Get("UI_TIME");
		// The loop ends once the duration bar is deactivated, which happens when SetEnabled(true)
		// runs.
		while (_durationBar.activeSelf)
		{
			timeLeft = activeBuff.endTime.Subtract(NetworkManager.Now);
			if (_durationBarSlider)
			{
				fTimeLeft = (float)timeLeft.TotalSeconds;
				// Example: a 2-hour buff has 7200 s in total, so 1800 s left gives 1 - 1800/7200 =
				// 0.75. Once time runs out, the negative remainder is raised to 0 and the bar
				// shows 1.
				_durationBarSlider.value = Mathf.Clamp01(1f - Mathf.Max(fTimeLeft, 0f) / fTimeTotal);
			}
			if (_durationLabel)
			{
				_durationLabel.text = timeText.Replace("{X}", ToolKit.GetTimeAsString(timeLeft));
			}
			yield return pollDelay;
		}
	}
}
