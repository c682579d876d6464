/*
 * Builds a row of PageCount small round sprites under the UIGrid on the same object and marks the
 * one whose index equals Page. Start finds the grid and calls Init, which loads the atlas, shifts
 * the grid left by half the row width, replaces any old cells with new ones and then calls
 * Refresh. Setting Page calls Refresh, which rebuilds the cells through Init(false) if their count
 * no longer matches PageCount, then assigns the white or black sprite name to each cell.
 */
using UnityEngine;
using System.Collections.Generic;

public class PebbleBar : MonoBehaviour
{
    public int PageCount = 5;
    private int _page;

    List<UISprite> SpriteList = new List<UISprite>();
    UIGrid Grid;

    public int Page
    {
        get { return _page; }
        // If Page is set before Start has found the grid, Init returns early, so the list stays
        // empty and no cell is drawn.
        set { _page = value; Refresh(); }
    }

    void Start ()
    {
        Grid = GetComponent<UIGrid>();
        Init();
    }

    void Init (bool refresh = true)
    {
        UIAtlas mAtlas = Resources.Load("Atlas/MiscAtlas", typeof(UIAtlas)) as UIAtlas;
        if (!mAtlas)
        {
            return;
        }

        int layer = gameObject.layer;
        GameObject container = null;
        if (Grid == null)
        {
            return;
        }
        container = Grid.gameObject;

        Vector3 localPos = Grid.transform.localPosition;
        // Each cell takes 24 units, so the grid moves left by half the row: with PageCount 5 it
        // moves 5 * 24 * 0.5 = 60 units.
        localPos.x -= (((float)PageCount) * 24f) * 0.5f;;
        Grid.transform.localPosition = localPos;
        

        for (int i = 0; i < SpriteList.Count; i++)
            DestroyImmediate(SpriteList[i].gameObject);
        SpriteList.Clear();

        for (int i = 0; i < PageCount; i++)
        {
            GameObject o = new GameObject("LevelBar cell " + i);
            o.layer = layer;
            o.transform.parent = container.transform;
            o.transform.position = Vector3.zero;
            o.transform.localScale = Vector3.one;

            UISprite sprite = o.AddComponent<UISprite>();
            // Depth rises with the index, so a later cell draws over an earlier one where they
            // overlap.
            sprite.depth = 6 + i;
            sprite.atlas = mAtlas;
            sprite.pivot = UIWidget.Pivot.BottomLeft;
            sprite.type = UIBasicSprite.Type.Simple;

            SpriteList.Add(sprite);
        }

        Grid.repositionNow = true;
        
        if (refresh)
            Refresh();
    }

    /// <summary>
    /// Init is called with refresh false here so that Init does not call back into Refresh.
    /// </summary>
    void Refresh ()
    {
        // If the inited count is wrong, redo everything
        if (SpriteList.Count != PageCount)
            Init(false);

        // Notify grid it needs to reposition its items

        if (Grid)
        {
            Grid.repositionNow = true;
        }

        // A Page outside 0 to PageCount - 1 matches no index, so every cell gets the black sprite.
        for (int i = 0; i < SpriteList.Count; i++)
        {
            UISprite sprite = SpriteList[i];
            if (sprite == null)
                continue;
            sprite.width = 16;
            sprite.height = 16;

            // If this is the selected cell, change the sprite
            if (i == Page)
            {
                sprite.spriteName = "Page_Circle_White";
            }
            else
            {
                sprite.spriteName = "Page_Circle_Black";
            }
        }
    }
}
