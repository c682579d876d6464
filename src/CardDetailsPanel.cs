using UnityEngine;

/// <summary>
/// Large view of one card (its art, rarity, level and progress), with a close and an upgrade
/// button (it upgrades the card shown), and the glow effects shown when a card is won.
/// </summary>
public class CardDetailsPanel : MonoBehaviour
{
	public CardUIBase CardBase;
	public UIButton closeButton;
	public UIButton _upgradeButton;
	public GameObject cardFx;
	public GameObject legendaryFx;

	private eCardName _card = eCardName.NONE;

	void Awake()
	{
		if (_upgradeButton)
		{
			UIEventListener.Get(_upgradeButton.gameObject).onClick += OnUpgradeClicked;
		}
	}

	public void Init(eCardName cardName)
	{
		_card = cardName;
		if (CardBase == null)
		{
			return;
		}
		CardBase.SetCardArt(cardName);
		CardBase.SetRarity(cardName);
		PlayerCard card = CardManager.GetPlayerCard(cardName);
		int level = card != null ? card.Level : 0;
		CardBase.SetLevel(level);
		CardBase.SetProgress(card != null ? card.Amount : 0, CardManager.GetNextLevelAmountRequirement(cardName));
	}

	/// <summary>
	/// Raises the card a level for its copies and price (refused without them); the card then shows its
	/// new level.
	/// </summary>
	private void OnUpgradeClicked(GameObject go)
	{
		CardManager.UpgradeCard(_card, upgraded =>
		{
			if (upgraded && this != null)
			{
				Init(_card);
			}
		});
	}

	public void VisibleCardFx()
	{
		if (cardFx)
		{
			NGUITools.SetActive(cardFx, true);
		}
	}

	/// <summary>
	/// The legendary glow appears after the given delay.
	/// </summary>
	public void AddLegendaryFx(float delay)
	{
		if (legendaryFx)
		{
			Invoke("ShowLegendaryFx", delay);
		}
	}

	private void ShowLegendaryFx()
	{
		NGUITools.SetActive(legendaryFx, true);
	}

	public void CloseClicked()
	{
		if (closeButton != null && !closeButton.enabled)
		{
			return;
		}
		Destroy(gameObject);
	}
}
