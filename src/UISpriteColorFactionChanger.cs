using UnityEngine;

public class UISpriteColorFactionChanger : MonoBehaviour 
{
	public Color HumanColor;
	public Color AlienColor;

	// Use this for initialization
	void Start () 
	{
		// Any faction other than HUMANS gets AlienColor. The object must carry a UISprite.
		if(GameManager.Instance.Faction == Faction.HUMANS)
		{
			GetComponent<UISprite>().color = HumanColor;
		}
		else
		{
			GetComponent<UISprite>().color = AlienColor;
		}
	}
}
