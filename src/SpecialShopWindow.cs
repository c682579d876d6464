/*
 * Sets up the event shop window: it links up to three tabs to one tab group, opens the second tab,
 * and fills the title and the special currency label. OnDestroy shows the HUD again.
 */
using UnityEngine;

public class SpecialShopWindow : MonoBehaviour {
	
	public UITabGroup TabGroup;
	public UITab Tab1;
	public UITab Tab2;
	public UITab Tab3;
	
	public UILabel Tab1Label;
	public UILabel Tab2Label;
	public UILabel Tab3Label;
	
	public UILabel titleLabel;
	public UILabel currencyAmountLabel;
	
	void Awake()
	{
		// We need to be able to see the buildings
		HUDElement.HideHud( false );
		
		if ( Tab1 ) {
			Tab1.TabGroup = TabGroup;
			NGUITools.SetActive( Tab1.gameObject, true );
		}
		if ( Tab2 ) {
			Tab2.TabGroup = TabGroup;
			NGUITools.SetActive( Tab2.gameObject, true );
		}
		if ( Tab3 ) {
			Tab3.TabGroup = TabGroup;
			NGUITools.SetActive( Tab3.gameObject, true );
		}
		
		// The second tab opens by default, and ShowInfo switches to the first.
		TabGroup.Select(Tab2);
		
		// The title key is built from the current event's name, so VALENTINE looks up
		// VALENTINE_BUILDING_TITLE.
		titleLabel.text = Language.Get( DeltaDNA.Singleton<GameManager>.Instance.currentEvent.ToString().ToUpper() + "_BUILDING_TITLE", "Events" );		
		currencyAmountLabel.text = DeltaDNA.Singleton<GameManager>.Instance.SpecialCurrency.ToString();
	}
	
	void OnDestroy() {
		HUDElement.ShowHud();
	}
	
	/// <summary>
	/// Refreshes the special currency label
	/// </summary>
	public void Refresh() {
		// The currency label does not update by itself; it changes only when Refresh is called.
		currencyAmountLabel.text = DeltaDNA.Singleton<GameManager>.Instance.SpecialCurrency.ToString();
	}

	public void ShowInfo()
	{
		TabGroup.Select(Tab1);
	}
}
