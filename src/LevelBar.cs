/*
 * Draws a horizontal segmented progress bar: one sliced sprite per level, laid out by a generated
 * UIGrid. Cells below Level show as filled and the rest as empty. Init builds or rebuilds the grid
 * and cells, and Refresh sizes and skins them. Setting LevelCount, Level or the old count calls
 * Refresh, which rebuilds first when the cell count no longer matches. HighlightNextLevel runs a
 * coroutine that pulses the cell at CurrentLevel until the flag is cleared, then restores the
 * normal look.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelBar : MonoBehaviour
{
    /// <summary>
    /// Found lazily in Init as the first UILabel among the children; Refresh skips the text when
    /// none exists.
    /// </summary>
    UILabel Label;
    UIGrid Grid;

    public float Width = 1000;
    public float Height = 40;

    public int CurrentLevel = 0;

    /// <summary>
    /// Number of cells treated as reached before; -1 means none, so TintOld tints nothing until
    /// SetOldCount is called.
    /// </summary>
    int oldCount = -1;

    public bool TintOld = false;
    /// <summary>
    /// Used both for old filled cells and as the far end of the pulse in Highlight.
    /// </summary>
    Color lockedColor = new Color(0.05490196f, 0.85490197f, 0.05490196f);

    int iLevelCount = 10;
    public int LevelCount
    {
        get { return iLevelCount; }
        set
        {
            if (value != iLevelCount)
            {
                iLevelCount = value;
                Refresh();
            }
        }
    }

    #region Level
    /// <summary>
    /// Starts at -1 so that the first assignment, even of 0, counts as a change and triggers
    /// Refresh.
    /// </summary>
    int iLevel = -1;
    public int Level
    {
        get { return iLevel; }
        set
        {
            if (iLevel != value)
            {
                iLevel = value;
                // Keeps CurrentLevel in step so Highlight pulses the first cell not yet filled;
                // for example, Level 3 pulses cell index 3.
                CurrentLevel = iLevel;
                Refresh();
            }
        }
    }
    #endregion

    List<UISprite> SpriteList = new List<UISprite>();

    void Start()
    {
        Init();
    }

    void Init(bool refresh = true)
    {
        // Without the atlas, Init returns before creating the grid or any cells, leaving
        // SpriteList empty.
        UIAtlas atlas = Resources.Load("Atlas/GuiAtlasNew", typeof(UIAtlas)) as UIAtlas;
        if (!atlas)
        {
            return;
        }

        //label
        if (Label == null)
        {
            Label = GetComponentInChildren<UILabel>();
        }

        //sprite cell size
        float NormalizedWidth = Mathf.CeilToInt(Width / LevelCount);
        // The cell width above rounds up: Width 1000 over 3 levels gives 333.33, stored as 334, so
        // the cells together can slightly exceed Width.
        float NormalizedHeight = Height;

        int layer = gameObject.layer;

        GameObject goGrid = null;
        // The grid object is created once and reused on later rebuilds.
        if (Grid == null)
        {
            goGrid = new GameObject("Grid");
            goGrid.layer = layer;
            goGrid.transform.parent = transform;
            goGrid.transform.localPosition = Vector3.zero;
            goGrid.transform.localScale = Vector3.one;

            Grid = goGrid.AddComponent<UIGrid>();
            Grid.sorting = UIGrid.Sorting.Alphabetic;
        }
        else
        {
            goGrid = Grid.gameObject;
        }

        // Old cells are destroyed at once rather than at frame end, so they are gone before the
        // new cells are added and the grid repositions.
        for (int i = 0; i < SpriteList.Count; ++i )
            DestroyImmediate(SpriteList[i].gameObject);

        SpriteList.Clear();
        for (int i = 0; i < LevelCount; ++i)
        {
            //sprite
            GameObject go = new GameObject("LevelBar cell " + i);
            go.layer = layer;
            go.transform.parent = goGrid.transform;
            go.transform.position = Vector3.zero;
            go.transform.localScale = Vector3.one;

            UISprite sprite = go.AddComponent<UISprite>() as UISprite;
            // Each cell draws above the previous one, starting at depth 6.
            sprite.depth = 6 + i;
            sprite.atlas = atlas;
            sprite.pivot = UIWidget.Pivot.BottomLeft;
            sprite.type = UIBasicSprite.Type.Sliced;

            SpriteList.Add(sprite);
        }

        //grid
        Grid.arrangement = UIGrid.Arrangement.Horizontal;
        Grid.cellWidth = NormalizedWidth;
        Grid.cellHeight = NormalizedHeight;
        Grid.repositionNow = true;

        // Refresh itself calls Init(false), so passing false there stops the two from calling each
        // other again.
        if(refresh)
            Refresh();
    }

    /// <summary>
    /// Rebuilds the cells first when LevelCount changed since the last Init, then reapplies grid
    /// size, label text and each cell's sprite and colour. If the atlas failed to load, only the
    /// label is updated.
    /// </summary>
    void Refresh()
    {
        //check.
        if (SpriteList.Count != LevelCount)
            Init(false);

        //sprite cell size
        float NormalizedWidth = Mathf.CeilToInt(Width / LevelCount);
        float NormalizedHeight = Height;

        //grid
        if (Grid)
        {
            Grid.arrangement = UIGrid.Arrangement.Horizontal;
            Grid.cellWidth = NormalizedWidth;
            Grid.cellHeight = NormalizedHeight;
            Grid.repositionNow = true;
        }

        //label
        if (Label)
        {
            // The label shows Level, not CurrentLevel, after the localized prefix.
            Label.text = Language.Get("CURRENT_BLACKSMITH_LEVEL", "Sheet1") + " " + Level.ToString();
        }

        //sprites
        for (int i = 0; i < SpriteList.Count; ++i)
        {
            UISprite sprite = SpriteList[i];
            if (sprite == null) continue;

            sprite.width = (int)NormalizedWidth;
            sprite.height = (int)NormalizedHeight;

            // Filled cells use the on artwork, with the first and last cells taking the left and
            // right end pieces.
            if (i < Level)
            {
                if (i == 0)
                {
                    sprite.spriteName = "level_bar_left_on";
                }
                else if (i == LevelCount - 1)
                {
                    sprite.spriteName = "level_bar_right_on";
                }
                else
                {
                    sprite.spriteName = "level_bar_center_on";
                }

                // With TintOld set, filled cells below oldCount are coloured and skip the rest of
                // the loop; other filled cells keep their current colour, and only empty cells are
                // reset to white.
                if (TintOld && i < oldCount)
                {
                    sprite.color = lockedColor;
                    continue;
                }
            }
            else
            {
                if (i == 0)
                {
                    sprite.spriteName = "level_bar_left_off";
                }
                else if (i == LevelCount - 1)
                {
                    sprite.spriteName = "level_bar_right_off";
                }
                else
                {
                    sprite.spriteName = "level_bar_center_off";
                }

                sprite.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Records how many cells count as old and redraws so TintOld can colour them.
    /// </summary>
    public void SetOldCount(int count)
    {
        oldCount = count;
        Refresh();
    }

    #region HighlightNextLevel

    bool _HighlightNextLevel = false;
    /// <summary>
    /// Setting true starts a new pulse coroutine; setting false lets the running one finish its
    /// current wait and exit.
    /// </summary>
    public bool HighlightNextLevel
    {
        get { return _HighlightNextLevel; }
        set
        {
            _HighlightNextLevel = value;
            if (_HighlightNextLevel)
            {
                StartCoroutine(Highlight());
            }
        }
    }

    float sine = 0.0f;
    System.Collections.IEnumerator Highlight()
    {
        while (HighlightNextLevel)
        {
            int iIndex = CurrentLevel;
            // Stops when CurrentLevel is past the last cell, as with a full bar that has no next
            // cell.
            if (iIndex >= SpriteList.Count)
                break;

            UISprite sprite = SpriteList[iIndex];

            // Advancing pi/16 every 0.05 s gives a full pulse in 32 steps, about 1.6 s, with t
            // swinging between 0 and 1.
            sine += Mathf.PI / 16;
            float t = (Mathf.Sin(sine) + 1.0f) * 0.5f;
            sprite.color = Color.Lerp(Color.white, lockedColor, t);

            if (iIndex == 0)
            {
                sprite.spriteName = "level_bar_left_on";
            }
            else if (iIndex == LevelCount - 1)
            {
                sprite.spriteName = "level_bar_right_on";
            }
            else
            {
                sprite.spriteName = "level_bar_center_on";
            }

            yield return new WaitForSeconds(0.05f);
        }

        // Clears the tint on the cell before CurrentLevel. When CurrentLevel equals Level, the
        // pulsed cell is an empty one, so Refresh turns it back to off artwork in white.
        int previousLevel = CurrentLevel - 1;
        if (previousLevel < SpriteList.Count && previousLevel >= 0)
        {
            UISprite sprite = SpriteList[previousLevel];
            sprite.color = Color.white;
        }

        Refresh();
    }
    #endregion
}
