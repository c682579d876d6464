/*
 * Builds the construction shop window, with a category button for each shop-category enum name on
 * the left grid and a panel for each building of the chosen category on the right. Start looks up
 * the in-game BuildingPanel. Init then finds both grids and calls InitCategories, which sets each
 * button's lock state, level requirement and count of still-buildable buildings before selecting a
 * start category. SelectCategory fills the right grid: it marks the matching button, destroys the
 * panels kept in BuildingList and spawns new ones. Decorative buildings use a premium prefab and
 * the others are sorted by SortByPriority.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BuildBuildingWindow : MonoBehaviour
{
    /// <summary>
    /// Taken from the current in-game window in Start and used to set the window title; it may stay
    /// null, which Init checks before use.
    /// </summary>
    public BuildingPanel Panel;

    GameObject LeftGrid;
    UIGrid LeftUIGrid;
    GameObject RightGrid;
    UIGrid RightUIGrid;
    UIScrollView RightScroll;

    /// <summary>
    /// Holds the right-hand panels spawned for the current category; SelectCategory destroys and
    /// clears them before spawning the next set.
    /// </summary>
    List<GameObject> BuildingList = new List<GameObject>();
    /// <summary>
    /// Gets one entry per enum name, in enum order, from InitCategories. An entry is null when a
    /// button prefab lacks CategorySelection, so readers skip nulls.
    /// </summary>
    List<CategorySelection> CategoryButtons = new List<CategorySelection>();

    /// <summary>
    /// Left at NONE, InitCategories opens its computed default category; any other value is opened
    /// instead.
    /// </summary>
    public eBuildingShopCategory forceStartUpCategory = eBuildingShopCategory.NONE;

    void Start()
    {
        // Without a GUIManager or a current window the shop stays empty, since Init is never
        // reached.
        if (GUIManager.Instance == null) return;

        UIPanel panel = GUIManager.Instance.GetCurrentInGameWindow();
        if (panel == null) return;
        Panel = panel.GetComponent<BuildingPanel>();

        GameObject go = transform.FindChild("Background").gameObject;
        if (go != null)
        {
            // Turning Background off and back on makes it and its children run their disable and
            // enable callbacks again.
            go.SetActive(false);
            go.SetActive(true);
        }

        Init();
    }

    void Init()
    {
        Transform tr = transform.FindChild("Left/PanelLeft/Grid");
        if (tr != null) LeftGrid = tr.gameObject;

        tr = transform.FindChild("Right/PanelRight/Grid");
        if (tr != null) RightGrid = tr.gameObject;

        // Both grids are needed to spawn buttons and panels, so a missing one stops setup before
        // any category is built.
        if (LeftGrid == null || RightGrid == null)
        {
            Debug.LogError("Error initializing grids!");
            return;
        }

        // The scroll view sits on the right grid object itself, while each UIGrid may be on that
        // object or on a child.
        RightScroll = RightGrid.GetComponent<UIScrollView>();
        LeftUIGrid = LeftGrid.GetComponentInChildren<UIGrid>();
        RightUIGrid = RightGrid.GetComponentInChildren<UIGrid>();

        if (Panel)
            Panel.SetTitle(Language.Get("CONSTRUCTION_MENU", "Buildings"));

        InitCategories();
    }

    void InitCategories()
    {
        UnityEngine.Object backButtonPrefab = Resources.Load("GUI/Buttons/CategorySelectionButton");

        // Every enum name gets a button, NONE included, in declaration order.
        string[] names = Enum.GetNames(typeof(eBuildingShopCategory));
        // ATTACK opens first unless the PRODUCTION check below moves the default.
        eBuildingShopCategory defaultCategory = eBuildingShopCategory.ATTACK;
        for (int i = 0; i < names.Length; ++i)
        {
            GameObject go = Instantiate(backButtonPrefab, LeftGrid.transform.position, Quaternion.identity) as GameObject;
            // Reparenting keeps the world scale, so local scale is reset to one to match the grid.
            go.transform.parent = LeftGrid.transform;
            go.transform.localScale = Vector3.one;

            Transform tr = go.transform.FindChild("Label");
            UILabel label = tr != null ? tr.GetComponent<UILabel>() : null;
            if (label != null)
            {
                label.text = Language.Get("CATEGORY_" + names[i], "Buildings");
            }

            // This flag means locked: true greys the icon, shows the Lock child and sets
            // item.Unlocked to false. SUPPORT starts open and every other name starts locked until
            // its check below passes. lvl is the level shown as the requirement, 1 unless
            // DECORATIVE sets 2.
            bool unlocked = names[i] != "SUPPORT";
            int lvl = 1;
            // Mansion level 1 or more opens PRODUCTION and makes it the default start category; at
            // level 0 it stays locked and ATTACK stays the default.
            if (names[i] == "PRODUCTION")
            {
                if (BuildingManager.Instance.GetMansionLevel() >= 1)
                {
                    unlocked = false;
                    defaultCategory = eBuildingShopCategory.PRODUCTION;
                }
                else
                    lvl = 1;
            }

            if (names[i] == "DEFENSE")
            {
                if (BuildingManager.Instance.GetMansionLevel() >= 1)
                    unlocked = false;
                else
                    lvl = 1;
            }
            // ATTACK opens once the distillery is at level 1 or more.
            if (names[i] == "ATTACK")
            {
                if (BuildingManager.Instance.GetBuildingLevel(eBuildingType.DISTILLERY) >= 1)
                    unlocked = false;
            }

            // DECORATIVE needs player XP level 2; below that it stays locked with a level
            // requirement of 2.
            if (names[i] == "DECORATIVE")
            {
                if (DeltaDNA.Singleton<GameManager>.Instance.XPLevel >= 2)
                    unlocked = false;
                else
                    lvl = 2;
            }


            tr = go.transform.FindChild("Image");
            if (tr != null && tr.gameObject != null)
            {
                // A name with no match below keeps an empty sprite name.
                string imgName = string.Empty;
                if (names[i] == "PRODUCTION")
                {
                    imgName = "economy_icon";
                }
                else
                if (names[i] == "ATTACK")
                {
                    imgName = "damage_icon";
                }
                else
                if (names[i] == "DECORATIVE")
                {
                    imgName = "decorative_icon";
                }
                else
                    if (names[i] == "DEFENSE")
                    {
                        imgName = "defensive_buildings_icon";
                    }
                    else
                        if (names[i] == "SUPPORT")
                        {
                            imgName = "support_icon";
                        }

                UISprite sprite = tr.gameObject.GetComponent<UISprite>();
                if (sprite != null && sprite.atlas != null)
                {
                    sprite.spriteName = imgName;
                    // Locked buttons are drawn half-grey and half-transparent, and open ones in
                    // full white.
                    sprite.color = unlocked ? new Color(0.5f, 0.5f, 0.5f, 0.5f) : Color.white;
                }
            }

            tr = go.transform.FindChild("Lock");
            if (tr != null && tr.gameObject != null)
            {
                NGUITools.SetActive(tr.gameObject, unlocked);
            }

            CategorySelection item = go.GetComponent<CategorySelection>();
            if (item != null)
            {
                eBuildingShopCategory cat = eBuildingShopCategory.NONE;
                // cat starts as NONE and is passed by ref to receive the value parsed from the
                // name.
                ToolKit.TryParseEnum(ref cat, names[i]);
                item.ParentPanel = this;
                item.category = cat;

                // The indicator counts buildings in this category that are still below their max
                // amount; for example, three buildings with two at their cap give 1.
                int count = 0;
                List<BuildingBaseData> buildings = new List<BuildingBaseData>();
                BuildingManager.Instance.GetBuildingsByShopCategory(ref buildings, cat);
                for (int j = 0; j < buildings.Count; ++j)
                {
                    BuildingBaseData building = buildings[j];
                    if (building == null) continue;
                    int amount = BuildingManager.Instance.GetAmountOfBuilding(building.BuildingType);
                    int maxAmount = BuildingManager.Instance.GetMaxAmountOfBuilding(building.BuildingType);
                    if (amount < maxAmount)
                    {
                        count += 1;
                    }
                }
                item.SetIndicatorAmount(count);
                // Inverted because the local flag marks a locked category.
                item.Unlocked = !unlocked;
                item.LevelReq = lvl;
            }

            // Added even when null, so list order matches enum order; lookups skip null entries.
            CategoryButtons.Add(item);
        }

        if (LeftUIGrid)
        {
            // Asks the grid to lay out the new buttons and scrolls the drag panel back to its
            // start.
            LeftUIGrid.repositionNow = true;
            UIDraggablePanel dragPanel = NGUITools.FindInParents<UIDraggablePanel>(LeftUIGrid.gameObject);
            if (dragPanel)
            {
                dragPanel.ResetPosition();
            }
        }

        if (forceStartUpCategory == eBuildingShopCategory.NONE)
            SelectCategory(defaultCategory);
        else
            SelectCategory(forceStartUpCategory);
    }

    /// <summary>
    /// Returns the category of the first selected button, or NONE when no button is selected or the
    /// list is empty.
    /// </summary>
    public eBuildingShopCategory GetSelectedCategory()
    {
        foreach (CategorySelection item in CategoryButtons)
        {
            if (item != null && item.Selected)
            {
                return item.category;
            }
        }

        return eBuildingShopCategory.NONE;
    }

    public void SelectCategory(eBuildingShopCategory category)
    {
        // NONE selects nothing and leaves the current panels in place.
        if (category == eBuildingShopCategory.NONE) return;

        foreach (CategorySelection item in CategoryButtons)
        {
            if (item != null)
            {
                // Only buttons whose category equals the requested one become selected; all others
                // are deselected.
                item.Selected = item.category == category;
            }
        }

        for (int i = 0; i < BuildingList.Count; i++)
        {
            // DestroyImmediate removes the old panels at once instead of at frame end, so the grid
            // holds only the new set when it is repositioned.
            DestroyImmediate(BuildingList[i]);
        }
        BuildingList.Clear();

        // Decorative buildings use the premium prefab and keep the manager's order; all other
        // categories are sorted.
        if (category == eBuildingShopCategory.DECORATIVE)
            ShowPremiumBuildings();
        else
            ShowNormalBuildings(category);

        if (RightUIGrid)
        {
            RightUIGrid.repositionNow = true;
        }

        if (RightScroll)
        {
            RightScroll.ResetPosition();
        }
    }

    void ShowPremiumBuildings()
    {
        // Null entries from the manager are skipped; each panel gets the building data, then Init,
        // then Refresh.
        UnityEngine.Object buildingPanelPrefab = Resources.Load("GUI/Buttons/StorePremiumBuilding");
        int i = 0;

        List<BuildingBaseData> buildings = new List<BuildingBaseData>();
        BuildingManager.Instance.GetBuildingsByShopCategory(ref buildings, eBuildingShopCategory.DECORATIVE);
        for (int j = 0;j < buildings.Count; ++j)
        {
            BuildingBaseData buildingBase = buildings[j];
            if (buildingBase == null) continue;

            GameObject go = Instantiate(buildingPanelPrefab, RightGrid.transform.position, Quaternion.identity) as GameObject;
            // i counts only spawned panels, so skipped nulls leave no gaps in the names.
            go.name = "BuildingPanel " + i++;
            go.transform.parent = RightGrid.transform;
            go.transform.localScale = Vector3.one;

            BuildBuildingPanel panel = go.GetComponent<BuildBuildingPanel>();
            if (panel)
            {
                panel.buildingBase = buildingBase;
                panel.Init();
                panel.Refresh();
            }

            BuildingList.Add(go);
        }
    }

    void ShowNormalBuildings(eBuildingShopCategory category)
    {
        UnityEngine.Object buildingPanelPrefab = Resources.Load("GUI/Buttons/Building_Item");
        // Without the prefab no panels are made, and the grid stays empty after the earlier clear.
        if (buildingPanelPrefab == null)
        {
            return;
        }

        int i = 0;

        List<BuildingBaseData> buildings = new List<BuildingBaseData>();
        BuildingManager.Instance.GetBuildingsByShopCategory(ref buildings, category);

        buildings.Sort(SortByPriority);

        for (int j = 0; j < buildings.Count; ++j)
        {
            BuildingBaseData buildingBase = buildings[j];

            GameObject go = Instantiate(buildingPanelPrefab, RightGrid.transform.position, Quaternion.identity) as GameObject;
            go.name = "Upgrade Panel " + i++;
            go.transform.parent = RightGrid.transform;
            go.transform.localScale = Vector3.one;

            BuildBuildingPanel panel = go.GetComponent<BuildBuildingPanel>();
            if (panel)
            {
                panel.buildingBase = buildingBase;
                panel.Init();
                panel.Refresh();
            }

            BuildingList.Add(go);
        }
    }

    /// <summary>
    /// Comparison for List.Sort: buildings that CanBuild with argument 0 come before those that
    /// cannot, and within each group lower Priority comes first. For example, X buildable with
    /// Priority 5 and Y not buildable with Priority 1 returns -1, so X comes first; two buildable
    /// ones with Priority 3 and 7 return -4. The sort is not stable, so equal entries may land in
    /// any order.
    /// </summary>
    int SortByPriority(BuildingBaseData x, BuildingBaseData y)
    {
        bool canBuildX = BuildingManager.Instance.CanBuild(x.BuildingType, 0);
        bool canBuildY = BuildingManager.Instance.CanBuild(y.BuildingType, 0);
        if (canBuildX == canBuildY)
            return x.Priority - y.Priority;
        else if (!canBuildX)
            return 1;
        else
            return -1;
    }
}
