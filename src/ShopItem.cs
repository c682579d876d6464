/*
 * Holds the labels, sprites and store data of one card: the owning menu fills the fields and
 * properties, then BuyPowerup spends the matching currency and calls RefreshButton. Gold and rum
 * packs are sized from the player's storage when they are used, and their skull price comes from
 * that size, so CalculateAmount and CalculatePrice change as storage fills. MONEY items go to
 * PurchaseManager by productId, SPECIAL items spend special currency on a production buff, and all
 * other items spend skulls.
 */
using UnityEngine;

/// <summary>
/// One card of the build menu or the black market: a building to place, or a store item (skulls
/// for money, gold or rum for skulls, a shield, an event boost). The menu fills its labels and data;
/// BuyPowerup buys the store item with its currency, RefreshButton marks what cannot be paid.
/// </summary>
public class ShopItem : MonoBehaviour
{
	public BuildingMenu buildingMenu;

	public UILabel _name;
	public UILabel _info;
	public UILabel _amount;
	public UILabel _price;
	public UILabel _constructionTimeLabel;
	public UILabel _AbName;
	public UILabel _blackMarketAmount;
	public UILabel _bonusLabel;
	public UILabel _durationLabel;
	public UILabel _stupidRequirementLabel;
	public UILabel Free;
	public UILabel CooldownRemaining;
	public UILabel ImmunityRemaining;

	public UISprite _icon;
	public UISprite _icon_highlight;
	public UISprite _currencyIcon;
	public UISprite _buttonBG;
	public UISprite _disabled;
	public UISprite _immunityLevel;

	public GameObject _durationContainer;
	public GameObject _buildButton;
	public GameObject _defensivePointIcon;
	public GameObject _bonus;
	public GameObject ImmunityContainer;
	public GameObject HighLightMask;
	public UITable _table;

	public eBuildingType _buildingType = eBuildingType.NONE;
	public string _nameText = string.Empty;
	public string _infoText = string.Empty;
	public string _constructionTimeText = string.Empty;

	public StoreCategory category;
	public int yield;
	public StoreCurrency currency;
	public InGameCurrency yieldtype;
	public float price;
	public string formattedPrice = string.Empty;
	public string localizationKey = string.Empty;
	public string productId = string.Empty;

	public UILabel Price
	{
		get { return _price; }
	}

	public string Name
	{
		get { return _nameText; }
		set
		{
			// Null becomes an empty string so the getter never returns null, and the label is
			// written only when one is assigned.
			_nameText = value ?? string.Empty;
			if (_name)
			{
				_name.text = _nameText;
			}
		}
	}

	public string Info
	{
		get { return _infoText; }
		set
		{
			_infoText = value ?? string.Empty;
			if (_info)
			{
				_info.text = _infoText;
			}
		}
	}

	public string Amount
	{
		set
		{
			if (_amount)
			{
				_amount.text = value;
			}
		}
	}

	public string Requirement
	{
		set
		{
			if (_stupidRequirementLabel)
			{
				_stupidRequirementLabel.text = value;
			}
		}
	}

	public string ConstructionTimeLabel
	{
		get { return _constructionTimeText; }
		set
		{
			_constructionTimeText = value ?? string.Empty;
			if (_constructionTimeLabel)
			{
				_constructionTimeLabel.text = _constructionTimeText;
			}
		}
	}

	public void SetIconSprite(string spriteName)
	{
		if (_icon)
		{
			_icon.spriteName = spriteName;
		}
	}

	/// <summary>
	/// Gold and rum packs hold yield percent of the storage, at most what still fits; other items
	/// give their yield.
	/// </summary>
	public int CalculateAmount()
	{
		if (category == StoreCategory.SOFT_CURRENCY && GameManager.Instance != null)
		{
			if (yieldtype == InGameCurrency.GOLD)
			{
				return StorageShare(GameManager.Instance.GetGoldAmountMax(), GameManager.Instance.GetGoldAmount());
			}
			if (yieldtype == InGameCurrency.RUM)
			{
				return StorageShare(GameManager.Instance.GetRumAmountMax(), GameManager.Instance.GetRumAmount());
			}
		}
		return yield;
	}

	/// <summary>
	/// Example: max 10000, yield 20 and current 9000 give a share of 2000, which is capped to the
	/// 1000 still free; a full or overfull store gives 0.
	/// </summary>
	private int StorageShare(int max, int current)
	{
		int share = Mathf.FloorToInt(max * yield / 100f);
		return Mathf.Max(0, Mathf.Min(share, max - current));
	}

	/// <summary>
	/// Gold and rum packs cost the skulls their amount is worth; other items cost their price.
	/// </summary>
	public float CalculatePrice()
	{
		// Without NetworkManager even gold and rum packs fall back to the fixed price.
		if (category == StoreCategory.SOFT_CURRENCY && NetworkManager.Instance != null)
		{
			if (yieldtype == InGameCurrency.GOLD)
			{
				return NetworkManager.Instance.GoldToSkulls(CalculateAmount());
			}
			if (yieldtype == InGameCurrency.RUM)
			{
				return NetworkManager.Instance.RumToSkulls(CalculateAmount());
			}
		}
		return price;
	}

	public void BuyPowerup()
	{
		GameManager game = GameManager.Instance;
		// Without GameManager nothing is bought and the button is not refreshed.
		if (game == null)
		{
			return;
		}
		switch (currency)
		{
			case StoreCurrency.MONEY:
				if (PurchaseManager.Instance != null)
				{
					PurchaseManager.Instance.PurchaseProduct(productId);
				}
				break;

			case StoreCurrency.SPECIAL:
				// A shortfall only shows a message and nothing is charged. The float price is cut
				// to an int when it is subtracted, so a price of 2.9 costs 2.
				if (game.SpecialCurrency < price)
				{
					GUIManager.Instance.ShowImportantMessage(Language.Get("NOT_ENOUGH_SPECIAL_CURRENCY", "Store"), ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
					return;
				}
				game.SpecialCurrency -= (int)price;
				if (yieldtype == InGameCurrency.GOLD)
				{
					game.SetSpecialGoldProductionBuff(yield);
				}
				else if (yieldtype == InGameCurrency.RUM)
				{
					game.SetSpecialRumProductionBuff(yield);
				}
				break;

			default:
				// The price is truncated before the check, so the check and the charge use the
				// same whole number of skulls.
				int cost = (int)CalculatePrice();
				if (game.Skulls < cost)
				{
					// The dialog receives the missing skulls: a cost of 50 with 30 skulls passes
					// 20.
					GUIManager.Instance.ShowNotEnoughSkullsDialog(cost - game.Skulls);
					return;
				}
				if (category == StoreCategory.SHIELD)
				{
					// A shield still on cooldown is refused before any skulls are taken.
					if (game.IsImmunityOnCooldown(yield))
					{
						return;
					}
					game.Skulls -= cost;
					game.AddShield(yield, false, cost);
				}
				else if (yieldtype == InGameCurrency.GOLD || yieldtype == InGameCurrency.RUM)
				{
					int amount = CalculateAmount();
					// When storage is already full the pack would give nothing, so the purchase
					// stops before charging.
					if (amount <= 0)
					{
						return;
					}
					game.Skulls -= cost;
					if (yieldtype == InGameCurrency.GOLD)
					{
						game.AddGold(amount, false);
						game.GoldPurchased += amount;
					}
					else
					{
						game.AddRum(amount, false);
						game.RumPurchased += amount;
					}
				}
				break;
		}
		// The early returns above skip this refresh, so only completed or forwarded purchases
		// recolour the price.
		RefreshButton();
	}

	/// <summary>
	/// The price turns red when the player cannot pay it.
	/// </summary>
	public void RefreshButton()
	{
		if (_price == null || GameManager.Instance == null)
		{
			return;
		}
		// MONEY items always stay white, and so do building cards paid in skulls (any
		// _buildingType other than NONE).
		bool affordable = true;
		if (currency == StoreCurrency.SPECIAL)
		{
			affordable = GameManager.Instance.SpecialCurrency >= price;
		}
		else if (currency != StoreCurrency.MONEY && _buildingType == eBuildingType.NONE)
		{
			affordable = GameManager.Instance.Skulls >= (int)CalculatePrice();
		}
		_price.color = affordable ? Color.white : Color.red;
	}
}
