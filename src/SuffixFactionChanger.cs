/*
 * Switches chosen sprites to suffixed variants. Reset, an editor callback, collects child sprites
 * whose atlas name is listed and whose atlas has a sprite named with the suffix added. At runtime,
 * Update appends the suffix to each collected sprite until all carry it. Nothing is changed if
 * Awake finds the list empty or the faction is HUMANS.
 */
using UnityEngine;
using System.Collections.Generic;

public class SuffixFactionChanger : MonoBehaviour
{
    /// <summary>
    /// True means the work is finished, and Update returns at once.
    /// </summary>
    bool m_update = false;

    public string suffix = "_alien";
    public string[] updateAtlasNames = new string[] { "RadialAtlas_Replacement" };
    public List<UISprite> updateSprites = new List<UISprite>();

    protected void Reset ()
    {
        UISprite[] _sprites = this.gameObject.GetComponentsInChildren<UISprite>(true);

        foreach (UISprite _sprite in _sprites)
        {
            if(_sprite == null || _sprite.atlas == null)
            {
                continue;
            }

            for (int i = 0; i < updateAtlasNames.Length; i++)
            {
                if (_sprite.atlas.name == updateAtlasNames[i])
                {
                    if (_sprite.atlas.GetSprite(_sprite.spriteName + suffix) != null)
                    {
						Debug.LogError(_sprite.atlas.GetSprite(_sprite.spriteName + suffix).name);
                        updateSprites.Add(_sprite);
                    }
                }
            }
        }        
    }

    protected void Awake ()
    {
        if (updateSprites.Count == 0)
        {
            m_update = true;
        }
		else if(GameManager.Instance.Faction == Faction.HUMANS)
		{
			m_update = true;
		}
    }
	
    protected void Update ()
    {
        if (m_update)
        {
            return;
        }

        int count = 0;

        for (int i = 0; i < updateSprites.Count; i++)
        {
            // Contains matches the suffix anywhere in the name. A name that already holds it is
            // left alone and counted as done.
            if (!updateSprites[i].spriteName.Contains(suffix))
            {
                updateSprites[i].spriteName = updateSprites[i].spriteName + suffix;
            }
            else
            {
                count++;
            }
        }

        // Finishes only when a whole pass finds every sprite already suffixed, so the sprites
        // renamed in one frame are confirmed on the next.
        if(count == updateSprites.Count)
        {
            m_update = true;
        }
    }
}
