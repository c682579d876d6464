/*
 * Holds the widgets for one surviving unit's entry and sizes its rarity sprite from the card's
 * rarity.
 */
using UnityEngine;

public class RaidSurvivorUnit : MonoBehaviour
{
	public UILabel unitCurCount;

	public UISprite unitImg;

	public GameObject unitLevel;

	public UILabel unitMaxCount;

	public GameObject healObj;

	public UISprite healBar;

	public UISprite unitRarity;

	public void SetRarity(eCardName cardName)
	{
		CardData cardData = CardManager.GetCardData(cardName);
		// Width grows by 40 for each step of the rarity value, so a value of 3 gives 120.
		unitRarity.width = 40 * (int)cardData.Rarity;
	}
}
