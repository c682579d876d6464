/*
 * Colors a gang emblem, with optional banners and a name label, using either the player's own gang
 * profile or tribe info fetched for another gang id. Start sizes the edge and symbol layers to the
 * background. For the own gang it then draws from GangProfile and subscribes to
 * GameManager.OnGangUpdated to redraw. For another gang, SetID stores the id, and UpdateIcon sends
 * a GetTribeInfoRequest whose reply OnTribeReceived parses before calling SetLogo. With
 * autoDisplay set, SetActive shows or hides the child widgets depending on whether a gang id is
 * known.
 */
using System;
using UnityEngine;

public class GangLogo : MonoBehaviour
{
	public bool autoDisplay = false;		// if set to true, this logo disappears when the GM has no valid TribeID and vice versa
	public bool isOwnGang = false;			// used to force rendering of the own gang's logo even if the GM doesn't know the TribeID, yet
											// also used for enemies of the player which have no gang ID set

	// references
	public UISprite iconBackground;
	public UISprite iconEdge;
	public UISprite iconSymbol;
	public UISprite bannerLeft;
	public UISprite bannerRight;
	public UISprite bannerCenter;
	public UILabel nameLabel;
	
	string gangId = string.Empty;						// Id of the gang to display. Only type used for other gangs than the player's own right now					
	
	Vector3 SymbolPositionOffset
	{
		get
		{
			if(iconBackground)
			    return new Vector3(0, (float)(iconBackground.height / 218 * 10), 0);
			else
				return Vector3.zero;
		}
	}
	
	/// <summary>
	/// Multiplication first, e.g. height 360 gives 360*120/180 = 240 and 179 gives 119.
	/// </summary>
	int SymbolWidth
	{
		get
		{
			if(iconBackground)
			    return iconBackground.height * 120 / 180;
			else
				return 0;
		}
	}
	
	/// <summary>
	/// With a 218 high background the symbol is 218*130/218 = 130 high; a 436 high background gives
	/// 260.
	/// </summary>
	int SymbolHeight
	{
		get
		{
			if(iconBackground)
			    return iconBackground.height * 130 / 218;
			else
				return 0;
		}
	}
	
	/// <summary>
	/// An empty gangId never matches, because an empty TribeId makes the check false first.
	/// </summary>
	bool IsOwnGang
	{
		get
		{
			if(isOwnGang)
				return true;
			
			return (GameManager.Instance && !String.IsNullOrEmpty(GameManager.Instance.TribeId) && 	GameManager.Instance.TribeId == gangId);
		}
	}
		
	void Start()
	{
		// IsOwnGang is checked only here for the subscription. An id set later through SetID that
		// matches the player's tribe still draws through UpdateIcon but is not subscribed.
		Reposition();
		
		if(IsOwnGang)
		{
			UpdateIcon();
			
			GameManager.OnGangUpdated += UpdateIcon;
		}
	}
	
	void Reposition()
	{
		if(iconBackground)
		{
			// For example, an atlas sprite of 180x218 with a widget height of 109 gives a ratio of
			// 0.5 and a width of 90.
			UISpriteData iconData = iconBackground.GetAtlasSprite();
			// Need to adapt the width of the icon background by the ratio between it's height and the atlas sprite's height
			// as all GangIcons use the same dimensions
			if(iconData != null && iconData.height != 0)
			{
				float backRatio = (float)iconBackground.height / iconData.height;
				iconBackground.width = (int)((float)iconData.width * backRatio);
			}
			
			if(iconEdge)
			{
				// The edge and symbol copy the background's world position and rotation so the
				// three layers stack. The edge takes the same size as the background, and the
				// symbol takes the smaller derived size.
				iconEdge.transform.position = iconBackground.transform.position;
				iconEdge.transform.eulerAngles = iconBackground.transform.eulerAngles;
				
				iconEdge.width = iconBackground.width;
				iconEdge.height = iconBackground.height;
			}
			
			if(iconSymbol)
			{
				iconSymbol.transform.position = iconBackground.transform.position;
				iconSymbol.transform.eulerAngles = iconBackground.transform.eulerAngles;
				
				iconSymbol.width = SymbolWidth;
				iconSymbol.height = SymbolHeight;
			}
		}	
	}
	
	void OnDestroy()
	{
		// Removing a handler that was never added does nothing, so this runs for other gangs too.
		GameManager.OnGangUpdated -= UpdateIcon;
	}
	
	public void SetActive(bool active)
	{
		// True activates this root object as well, but false hides only the listed widgets and
		// leaves the root active.
		if(active) NGUITools.SetActive(gameObject, true);
		
		if(bannerLeft) NGUITools.SetActive(bannerLeft.gameObject, active);
		if(bannerRight) NGUITools.SetActive(bannerRight.gameObject, active);
		if(bannerCenter) NGUITools.SetActive(bannerCenter.gameObject, active);
		
		if(nameLabel) NGUITools.SetActive(nameLabel.gameObject, active);
		
		if(iconBackground) NGUITools.SetActive(iconBackground.gameObject, active);
		if(iconEdge) NGUITools.SetActive(iconEdge.gameObject, active);
		if(iconSymbol) NGUITools.SetActive(iconSymbol.gameObject, active);
	}
	
	public void UpdateIcon()
	{
		if(IsOwnGang)
		{
			if(GameManager.Instance && !String.IsNullOrEmpty(GameManager.Instance.TribeId))
			{
				if(autoDisplay)
					SetActive(true);
				
				// A known TribeId draws from GangProfile. Otherwise the logo falls back to a
				// silver placeholder with emblem 1 and the localized NO_GANG name.
				SetLogo(GangProfile.PrimaryColor, GangProfile.SecondaryColor, GangProfile.Emblem, GangProfile.GangName);
			}
			else
			{
				if(autoDisplay)
	    			SetActive(false);
				
				SetLogo(BaseTribePanel.EmblemColor.Silver, BaseTribePanel.EmblemColor.Silver, 1, Language.Get("NO_GANG", "Text"));
			}
		}
		else
		{
			if(NetworkManager.Instance && !String.IsNullOrEmpty(gangId))
			{
				// The reply arrives later in OnTribeReceived, which then calls SetLogo.
				NetworkManager.Instance.Request(new GetTribeInfoRequest(gangId, false, OnTribeReceived));	
			}
			else if(nameLabel)
			{
				// Without an id or a NetworkManager only the label changes, and the colors and
				// emblem stay as they were.
				nameLabel.text = Language.Get("NO_GANG", "Text");
			}			
		}
	}
	
	void OnTribeReceived(string data)
	{
		// Unity's overloaded equality is true once this component is destroyed. This guard stops a
		// late network reply from touching destroyed widgets.
		if(this == null) return;
		
		JALROTIA_JSONObject tribeObj = new JALROTIA_JSONObject(data);
	
		// Missing fields fall back to silver colors and emblem 1, matching UpdateIcon's
		// placeholder, but with an empty name.
		BaseTribePanel.EmblemColor primCol = BaseTribePanel.EmblemColor.Silver;
		BaseTribePanel.EmblemColor secCol = BaseTribePanel.EmblemColor.Silver;
		int emblem = 1;
		String tribeName = String.Empty;
		
		if(tribeObj.HasField("primary_color")) ToolKit.TryParseEnum<BaseTribePanel.EmblemColor>(ref primCol, tribeObj["primary_color"].str);	
		if(tribeObj.HasField("secondary_color")) ToolKit.TryParseEnum<BaseTribePanel.EmblemColor>(ref secCol, tribeObj["secondary_color"].str);
		if(tribeObj.HasField("symbol")) emblem = (int)tribeObj["symbol"].n;
		if(tribeObj.HasField("name")) tribeName = NetworkManager.SanitizeGangName(tribeObj["name"].str);
		
		SetLogo(primCol, secCol, emblem, tribeName);		
	}
	
	public void SetLogo(BaseTribePanel.EmblemColor primaryColor, BaseTribePanel.EmblemColor secondaryColor, int emblem, string name)
	{
		// The primary color tints the banners and background, and the secondary tints the edge and
		// symbol; for example, emblem 4 selects "Emblem_symbol_4". Unassigned widgets are skipped.
		Color color1 = BaseTribePanel.EnumToColor(primaryColor);
		Color color2 = BaseTribePanel.EnumToColor(secondaryColor);
		          
		string spriteName = "Emblem_symbol_" + emblem.ToString();

		if(bannerLeft)
			bannerLeft.color = color1;
		
		if(bannerRight)
			bannerRight.color = color1;
		
		if(bannerCenter)
			bannerCenter.color = color1;
		
		if(iconBackground)
			iconBackground.color = color1;
		
		if(iconEdge)
			iconEdge.color = color2;
		
		if(iconSymbol)
		{
			iconSymbol.color = color2;
			iconSymbol.spriteName = spriteName;
		}
		
		if(nameLabel)
		{
			nameLabel.text = name;
		}
	}
	
	public void SetID(string id, bool update = false)
	{
		gangId = id;
		
		// UpdateIcon runs only when update is true and the id is non-empty. Clearing the id leaves
		// the drawn logo in place, though autoDisplay then hides it.
		if(update && !String.IsNullOrEmpty(gangId))
		{
			UpdateIcon();
		}    
		
		if(autoDisplay) SetActive(!String.IsNullOrEmpty(gangId));
	}
}
