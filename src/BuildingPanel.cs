/*
 * Holds a building's window: it hides the HUD while enabled and shows it again when disabled, sets
 * up to three tabs from the building's GUI prefab paths and picks the character picture.
 * ParentBuilding must be set before Init, since Init reads it to fill or hide each tab and to
 * choose the character. SetTitle only reaches labels that Init has found. After Init, the tab
 * helpers select and report tabs through the UITabGroup that Init located.
 */
using UnityEngine;

public class BuildingPanel : MonoBehaviour
{
    UITabGroup TabGroup;
    UILabel Title;
    UILabel InfoTitle;
    UITab Tab1;
    UITab Tab2;
    UITab Tab3;
    UITexture CharacterImage;

    Building building;
    public Building ParentBuilding
    {
        get { return building; }
        set { if (building != value) building = value; }
    }

    void OnEnable()
    {
        if (GUIManager.Instance)
            GUIManager.Instance.HideHUD();
    }

    void OnDisable()
    {
        if (GUIManager.Instance)
            GUIManager.Instance.ShowHUD();
    }

    /// <summary>
    /// tab picks the start tab: -1 tries Tab3, then Tab2, then Tab1; 3 tries Tab3 and otherwise
    /// falls to Tab1; 2 tries Tab2, then Tab1; any other value selects Tab1. A tab counts only if
    /// its object is active, so tab 3 with no third prefab path selects Tab1.
    /// </summary>
    public void Init(int tab = -1)
    {
        Transform tr = cachedTransform.FindChild("Building_Window_Group/Window/Tabs");
        if (tr)
            TabGroup = tr.GetComponent<UITabGroup>();

        tr = cachedTransform.FindChild("Building_Window_Group/Window/Title Label");
        if (tr != null && tr.gameObject != null)
        {
            Title = tr.gameObject.GetComponent<UILabel>();
        }
        tr = cachedTransform.FindChild("Building_Window_Group/BaseBackgroundScreen/Top/Label_Title");
        if (tr != null && tr.gameObject != null)
        {
            InfoTitle = tr.gameObject.GetComponent<UILabel>();
        }

        tr = cachedTransform.FindChild("Character/CharacterSprite");
        if (tr != null && tr.gameObject != null)
        {
            CharacterImage = tr.gameObject.GetComponent<UITexture>();
        }

        // Tab lookup goes through TabGroup, so the Tabs child with a UITabGroup must exist by this
        // point.
        tr = TabGroup.cachedTransform.FindChild("Tab1");
        if (tr != null && tr.gameObject != null)
        {
            // A tab object lacking a UITab gets one added so it can be initialized below.
            Tab1 = tr.gameObject.GetComponent<UITab>();
            if (Tab1 == null)
                Tab1 = tr.gameObject.AddComponent<UITab>();
        }
        tr = TabGroup.cachedTransform.FindChild("Tab2");
        if (tr != null && tr.gameObject != null)
        {
            Tab2 = tr.gameObject.GetComponent<UITab>();
            if (Tab2 == null)
                Tab2 = tr.gameObject.AddComponent<UITab>();
        }
        tr = TabGroup.cachedTransform.FindChild("Tab3");
        if (tr != null && tr.gameObject != null)
        {
            Tab3 = tr.gameObject.GetComponent<UITab>();
            if (Tab3 == null)
                Tab3 = tr.gameObject.AddComponent<UITab>();
        }
        
        if (building)
        {
            if (Tab1)
            {
                // A tab with an empty prefab path is hidden; otherwise its prefab is loaded and
                // bound to the group as the tab's content.
                if (!string.IsNullOrEmpty(building.guiPrefabPath1))
                {
                    GameObject go = ResourceManager.Load(building.guiPrefabPath1) as GameObject;
                    Tab1.Init(TabGroup, go);
                    NGUITools.SetActive(Tab1.gameObject, true);
                }
                else NGUITools.SetActive(Tab1.gameObject, false);
            }
            if (Tab2)
            {
                if (!string.IsNullOrEmpty(building.guiPrefabPath2))
                {
                    GameObject go = ResourceManager.Load(building.guiPrefabPath2) as GameObject;
                    Tab2.Init(TabGroup, go);
                    NGUITools.SetActive(Tab2.gameObject, true);
                }
                else NGUITools.SetActive(Tab2.gameObject, false);
            }
            if (Tab3)
            {
                if (!string.IsNullOrEmpty(building.guiPrefabPath3))
                {
                    GameObject go = ResourceManager.Load(building.guiPrefabPath3) as GameObject;
                    Tab3.Init(TabGroup, go);
                    NGUITools.SetActive(Tab3.gameObject, true);
                }
                else NGUITools.SetActive(Tab3.gameObject, false);
            }

            SetCharacter(building.buildingType);
        }

        // The tab visibility set above decides which tab opens.
        if (tab == -1 || tab == 3)
        {
            if (Tab3 && Tab3.gameObject.activeSelf)
            {
                TabGroup.Select(Tab3);
                return;
            }
        }
        if (tab == -1 || tab == 2)
        {
            if (Tab2 && Tab2.gameObject.activeSelf)
            {
                TabGroup.Select(Tab2);
                return;
            }
        }           
        if (Tab1) TabGroup.Select(Tab1);
    }

    public void SetTitle(string title)
    {
        // Both the window title and the info title show the text upper-cased; before Init both
        // labels are null and nothing changes.
        if (Title != null) Title.text = title.ToUpper();
        if (InfoTitle != null) InfoTitle.text = title.ToUpper();
    }

    /// <summary>
    /// Five building types get the human picture, and any type whose enum name contains _ALIEN gets
    /// the alien one, which overrides the switch. Other types keep the current texture, and x is
    /// set to 0 in every case.
    /// </summary>
    public void SetCharacter(eBuildingType type)
    {
        if (CharacterImage == null) return;

        string strCharacter = string.Empty;
        Vector3 pos = CharacterImage.transform.localPosition;
        switch (type)
        {
            case eBuildingType.MANSION:
            case eBuildingType.BLACKSMITH:
            case eBuildingType.LEADERS_LOUNGE:
            case eBuildingType.RAID_CAMP:
            case eBuildingType.BUFF_SHOP:
                strCharacter = "UICharacters/tutorial_human";
                pos.x = 0;
                break;
            default:
                pos.x = 0;
                break;
        }


        if (type.ToString().Contains("_ALIEN"))
        {
            strCharacter = "UICharacters/tutorial_alien";
            pos.x = 0;
        }
        CharacterImage.transform.localPosition = pos;

        // A missing texture logs a warning and leaves the old texture in place.
        if (strCharacter != string.Empty)
        {
            Texture2D charTexture = Resources.Load(strCharacter) as Texture2D;
            if (charTexture == null)
            {
                Debug.LogWarning("Failed to load Character texture: " + strCharacter);
                return;
            }
            CharacterImage.mainTexture = charTexture;
        }
    }

    /// <summary>
    /// Counts only Tab1 and Tab2, each when initialized, so the result is 0 to 2.
    /// </summary>
    public int GetTabCount()
    {
        int count = 0;
        if (Tab1 != null && Tab1.IsInitialized)
        {
            count += 1;
        }

        if (Tab2 != null && Tab2.IsInitialized)
        {
            count += 1;
        }

        return count;
    }

    public UITab SelectTab(int tab)
    {
        UITab selectedTab = null;
        // 1 picks Tab1 and every other value picks Tab2, so SelectTab(3) selects Tab2.
        if (tab == 1)
        {
            selectedTab = Tab1;
        }
        else
        {
            selectedTab = Tab2;
        }
        TabGroup.Select(selectedTab);

        return selectedTab;
    }

    public UITab GetSelectedTab()
    {
        return TabGroup.Selected;
    }

    public int GetSelectedTabIndex()
    {
        // Position of the selected tab in the group's tab list.
        return TabGroup.Tabs.IndexOf(TabGroup.Selected);
    }

    /// <summary>
    /// The transform is looked up on first use and reused afterwards.
    /// </summary>
    Transform mTrans;
    public Transform cachedTransform
    {
        get
        {
            if (mTrans == null)
            {
                mTrans = transform;
            }
            return mTrans;
        }
    }
}
