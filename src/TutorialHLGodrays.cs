/*
 * Shows or hides an on-screen pointer texture for a highlighted object by setting its alpha every
 * frame according to hlBehaviour. Update sets alpha to 0 when the behaviour's condition calls for
 * hiding, and otherwise sets DoRefresh if the pointer is hidden. Refresh, run at the start of the
 * next Update or when ToHighlight is assigned, then restores alpha to 1 and clears the flag.
 */
using UnityEngine;

public class TutorialHLGodrays : MonoBehaviour 
{
	private GameObject		toHighlight;
	private Vector3			prevHighlightPos 	= Vector3.zero;
	public bool				isGUIElement;
	public UITexture		OnScreenPointer;
	public eHighlightBehaviour hlBehaviour;
	
	/// <summary>
	/// Set by Update when the pointer is hidden but should show again; Refresh consumes it.
	/// </summary>
	private bool DoRefresh;
	
	public GameObject ToHighlight
	{
		get
		{
			return toHighlight;
		}
		
		set
		{
			toHighlight = value;
			if (value != null) 
			{
				Refresh();
			}
		}
	}

	void Awake()
	{
		
	}
	
	void Refresh()
	{
		if (toHighlight != null)
		{
			Vector3 pos = toHighlight.transform.position;
			// Depth is ignored, so only x and y movement counts as a change of position.
			pos.z = 0;
			if (prevHighlightPos != pos || DoRefresh)
			{ // if the pos changed or somebody needs us to do the refresh
				if (DoRefresh && OnScreenPointer != null) OnScreenPointer.alpha = 1f;
				DoRefresh = false;
			}
			prevHighlightPos = pos;
		}
	}
	
	void Update () 
	{
		Refresh();
		
		// Make this go away if have clicked...
		if(OnScreenPointer != null && OnScreenPointer.gameObject != null)
		{		
			switch(hlBehaviour)
			{
				case eHighlightBehaviour.DEFAULT:					
					if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SETTINGS)
					{
						if(OnScreenPointer.alpha > 0)OnScreenPointer.alpha = 0;
					}
					else
					{
						if(OnScreenPointer.alpha <= 0) DoRefresh = true;
					}
				break;
				case eHighlightBehaviour.ONLY_IF_NO_WINDOW_VISIBLE:	
					if( GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE )
					{
						if(OnScreenPointer.alpha > 0)OnScreenPointer.alpha = 0;
					}
					else
					{
						if(OnScreenPointer.alpha <= 0) DoRefresh = true;
					}
				break;
				// Hides the pointer while the highlighted BuildMenuCategory is selected; objects
				// with neither component leave the pointer as it is.
				case eHighlightBehaviour.ONLY_IF_NOT_SELECTED:					
					if(toHighlight != null)
					{							
						if( toHighlight.GetComponent<BuildMenuCategory>() )
						{
							BuildMenuCategory item = toHighlight.GetComponent<BuildMenuCategory>();
							if(item != null)
							{
								if(item.Selected)
								{
									if(OnScreenPointer.alpha > 0)OnScreenPointer.alpha = 0;
								}
								else
								{
									if(OnScreenPointer.alpha <= 0) DoRefresh = true;
								}
							}
						}
						else if( toHighlight.GetComponent<ShopItem>() )
						{
							BuildMenuCategory item = toHighlight.GetComponent<BuildMenuCategory>();
							if(item != null)
							{
								if(item.Selected)
								{
									if(OnScreenPointer.alpha > 0)OnScreenPointer.alpha = 0;
								}
								else
								{
									if(OnScreenPointer.alpha <= 0) DoRefresh = true;
								}
							}
						}
					}				
				break;
			}
		}
	}
}
