using UnityEngine;

/// <summary>
/// A card's upgrade button in the battle deck: opens the details window of the card it sits on, where
/// the card is upgraded.
/// </summary>
public class OpenCardDetails : MonoBehaviour
{
	void OnClick()
	{
		ProductItem item = NGUITools.FindInParents<ProductItem>(gameObject);
		if (item == null)
		{
			return;
		}
		eCardName card = item.cardName;
		UIPanel window = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.UNIT_INFO_SCREEN);
		if (window != null)
		{
			window.GetComponent<CardDetailsPanel>().Init(card);
		}
	}
}
