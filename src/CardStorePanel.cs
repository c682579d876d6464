using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Card store: offers a blueprint pack (a store product bringing a chest). Buying goes through the
/// billing store; canBuy stays off while a purchase or the reward panel of one is under way.
/// packNumber picks the pack shown (the HUD button shows the same one).
/// </summary>
public class CardStorePanel : MonoBehaviour
{
	public static bool canBuy = true;
	public static int packNumber = 1;

	public UISprite packSprite;
	public UILabel nameLabel;
	public UILabel priceLabel;
	public GameObject buyButton;

	private StoreData _pack;

	void Start()
	{
		_pack = FindPack();
		if (packSprite)
		{
			packSprite.spriteName = "HUD_Icon_Blueprint_H" + packNumber;
		}
		if (_pack != null)
		{
			if (nameLabel)
			{
				nameLabel.text = Language.Get(_pack.localizationKey, "Store");
			}
			if (priceLabel)
			{
				priceLabel.text = _pack.formattedPrice;
			}
		}
		if (buyButton)
		{
			NGUITools.SetActive(buyButton, _pack != null);
			UIEventListener.Get(buyButton).onClick += OnBuyClicked;
		}
	}

	void Update()
	{
		// A purchase that ended without a reward panel (failed or cancelled) allows buying again.
		if (!canBuy && !PurchaseManager.purchaseInProgress && FindObjectOfType<RewardPanel>() == null)
		{
			canBuy = true;
		}
	}

	/// <summary>
	/// The packNumber-th shown product with a chest, or the last one when there are fewer.
	/// </summary>
	private StoreData FindPack()
	{
		List<StoreData> items;
		if (GameManager.Instance == null || !GameManager.Instance.StoreDatas.TryGetValue(StoreCategory.PREMIUM_CURRENCY, out items))
		{
			return null;
		}
		StoreData found = null;
		int count = 0;
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i] == null || string.IsNullOrEmpty(items[i].chest) || !items[i].showInStore)
			{
				continue;
			}
			found = items[i];
			count++;
			if (count == packNumber)
			{
				break;
			}
		}
		return found;
	}

	private void OnBuyClicked(GameObject go)
	{
		if (!canBuy || _pack == null || PurchaseManager.Instance == null)
		{
			return;
		}
		canBuy = false;
		PurchaseManager.Instance.PurchaseProduct(_pack.productId);
	}
}
