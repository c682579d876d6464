using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs in edit mode too, so Start also fires in the editor where GameManager.Instance can be null.
/// </summary>
[ExecuteInEditMode]
public class UIItemFactionChanger : MonoBehaviour
{
	/// <summary>
	/// Assign in editor, used for GameManager.Faction == Faction.ALIENS
	/// </summary>
	public UIAtlas alienAtlas;

	public UISprite spriteComponent;

	/// <summary>
	/// Labels that get the alien text color
	/// </summary>
	public List<UILabel> needChangeColorTxts = new List<UILabel>();

	void Start () 
	{
		if(GameManager.Instance != null && GameManager.Instance.Faction == Faction.ALIENS)
		{
			if(alienAtlas != null)
			{
				if(spriteComponent != null)
				{
					spriteComponent.atlas = alienAtlas;
				}
			} else {
				Debug.LogWarning("alienAtlas NOT assigned to " + gameObject.name);
			}
		}

		// Like the atlas check above, this checks GameManager.Instance for null
		// first.
		if(GameManager.Instance != null && GameManager.Instance.Faction == Faction.ALIENS)
		{
			for(int i = 0; i < needChangeColorTxts.Count; i++)
			{
				UILabel tmpLable = needChangeColorTxts[i];
				if(tmpLable == null)
				{
					continue;
				}
				
				// Alien text colour, from RGB 101/210/209 on a 0-255 scale.
				tmpLable.color = new Color(101.0f/255.0f, 210.0f/255.0f, 209.0f/255.0f);
			}
		}

	}
}
