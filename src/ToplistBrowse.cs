/*
 * Browse arrow that, on click, swaps itself for a loading indicator and asks the TopLists panel to
 * page the nearby players up or down.
 */
using UnityEngine;

public class ToplistBrowse : MonoBehaviour
{	
	public TopLists parentPanel;
	
	public bool browseUp;
	
	public DisplayRudder loadingRudder;

	public UISprite arrow;
	public BoxCollider arrowCollider;
	
	void OnEnable()
	{
		if (loadingRudder != null && loadingRudder.gameObject) {
			loadingRudder.Init(loadingRudder.gameObject, Vector3.zero, Vector3.one*0.5f);
		}
	}
	
	void OnClick()
	{
		if (parentPanel != null) {
			ShowRudder(true);
			
			if (browseUp) {
				parentPanel.BrowseUpNearbyPlayers();
			}
			else {
				parentPanel.BrowseDownNearbyPlayers();
			}
		}
	}

	public void ShowRudder(bool state)
	{
		if (arrow) arrow.enabled = !state;
		// Disabling the collider stops further clicks while the indicator shows.
		if (arrowCollider) arrowCollider.enabled = !state;
		if (loadingRudder) loadingRudder.SetActive(state);
	}
}
