/*
 * For the ALIENS faction only, swaps the atlas of every sprite in the four lists to the matching
 * alien atlas from QualitySetter. It then loads the alien character texture into guiCharacter.
 * Each list is processed only when it has entries and its alien atlas is set. Because the
 * component runs in edit mode, Awake also fires in the editor.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Global script that changes all sprites in children GameObjects during runtime, based of player Faction == ALIENS
/// </summary>
[ExecuteInEditMode]
public class UIPanelFactionChanger : MonoBehaviour 
{
	[Tooltip("Add this manually, UISprites are set automatially when prefab is saved in Hierarchy")]
	public UITexture guiCharacter;

	[Tooltip("GuiNewAtlas sprites")]
	public List<UISprite> sprites = new List<UISprite>();
	public List<UISprite> buildingSprites = new List<UISprite>(); 	// BuildingsAtlas sprites

	public List<UISprite> renderAtlasSprites = new List<UISprite>();
	public List<UISprite> textureAtlasSprites = new List<UISprite>();

	// Change all material atlasses to Alien Atlasses on Launch
	void Awake () 
	{
		// Any other faction, or no GameManager instance, leaves every sprite and texture as
		// assigned.
		if(GameManager.Instance != null && GameManager.Instance.Faction == Faction.ALIENS)
		{
			// gui_atlas
			if( sprites != null && sprites.Count > 0 && QualitySetter.Instance.MainGUIReferenceAtlas_alien != null)
			{
				// change GUI_NEW sprites to iconsMaps big atlas
				for(int i = sprites.Count - 1; i >= 0; i--)
				{
					sprites[i].atlas = QualitySetter.Instance.MainGUIReferenceAtlas_alien;
				}
			}

			if(buildingSprites != null && buildingSprites.Count > 0 && QualitySetter.Instance.BuildingsReferenceAtlas_alien)
			{
				for(int i = buildingSprites.Count - 1; i >= 0; i--)
				{
					buildingSprites[i].atlas = QualitySetter.Instance.BuildingsReferenceAtlas_alien;
				}
			}

			if(renderAtlasSprites != null && renderAtlasSprites.Count > 0 && QualitySetter.Instance.RenderAtlas_alien != null)
			{
				for(int i = renderAtlasSprites.Count - 1; i >= 0; i--)
				{
					renderAtlasSprites[i].atlas = QualitySetter.Instance.RenderAtlas_alien;
				}
			}

			if(textureAtlasSprites != null && textureAtlasSprites.Count > 0 && QualitySetter.Instance.UITexturesAtlas_alien != null)
			{
				for(int i = textureAtlasSprites.Count - 1; i >= 0; i--)
				{
					textureAtlasSprites[i].atlas = QualitySetter.Instance.UITexturesAtlas_alien;
				}
			}

			// UI-Texture Character
			if(guiCharacter != null)
			{
				// Loads from a Resources folder. A failed load only logs a warning and leaves the
				// texture as it was.
				Texture2D charTex = Resources.Load("UICharacters/" + "tutorial_alien") as Texture2D;
				if(charTex == null)
				{
					Debug.LogWarning("Failed to load Character texture: tutorial_alien");
					return;
				}
				guiCharacter.mainTexture = charTex;
			}


		}
	}
}
