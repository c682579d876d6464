using UnityEngine;

public class UISpriteColorFactionChanger : MonoBehaviour 
{
	public Color HumanColor;
	public Color AlienColor;

	// Use this for initialization
	void Start () 
	{
		// Any faction other than DEFENDERS gets AlienColor. The object must carry a UISprite.
		if(GameManager.Instance.Faction == Faction.DEFENDERS)
		{
			GetComponent<UISprite>().color = HumanColor;
		}
		else
		{
			GetComponent<UISprite>().color = AlienColor;
		}
	}
}
