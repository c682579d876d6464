using UnityEngine;

/// <summary>
/// The offers window: the current offer's name, price and one OfferItem row a reward, and its buy
/// button. An offer priced in an in-game currency takes that price (a player short of it is offered
/// the rest, as other purchases are); an offer sold for money is bought through the store.
/// </summary>
public class OffersWindow : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel priceLabel;
	public UIGrid rewardGrid;
	public GameObject rewardPrefab;
	public GameObject buyButton;

	private OffersManager.Offer offer;

	void Start()
	{
		offer = OffersManager.Instance.GetOfferAt(0);
		if (offer == null)
		{
			return;
		}
		titleLabel.text = Language.Get(offer.LocalizationKey, "Text");
		priceLabel.text = offer.Price.ToString();
		for (int i = 0; i < offer.Rewards.Count; i++)
		{
			NGUITools.AddChild(rewardGrid.gameObject, rewardPrefab).GetComponent<OfferItem>().Init(offer.Rewards[i]);
		}
		rewardGrid.Reposition();
		UIEventListener.Get(buyButton).onClick += OnBuyClicked;
	}

	private void OnBuyClicked(GameObject go)
	{
		if (!offer.SoftCurrency)
		{
			PurchaseManager.Instance.PurchaseProduct(offer.StoreId);
			return;
		}
		PriceData price = new PriceData();
		price.Set(offer.Currency, offer.Price);
		if (!GameManager.Instance.CanAfford(price))
		{
			if (offer.Currency == InGameCurrency.SKULLS)
			{
				GUIManager.Instance.ShowNotEnoughSkullsDialog(offer.Price - GameManager.Instance.Skulls);
			}
			else
			{
				GUIManager.Instance.ShowNotEnoughDialog(price);
			}
			return;
		}
		GameManager.Instance.Pay(price);
		OffersManager.onOfferPurchasedWithSoftCurrency(offer);
	}
}
