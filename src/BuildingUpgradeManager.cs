/*
 * Keeps a queue of buildings awaiting construction, sorted so the soonest ConstructionReady value
 * is at index 0, and lets Update handle only that front building. Nothing runs until
 * LoadBuildingComplete is set true. On the first pass after login, Update shows an important
 * message naming the building and starts UpdateConstruction from the dialog callback; later passes
 * call UpdateConstruction directly. After a building is handled, callers must call
 * RemoveUpgradeBuilding so that Update moves on to the next one.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingUpgradeManager : SimpleSingleton<BuildingUpgradeManager>
{
    public bool LoadBuildingComplete
    {
        set
        {
            m_loadBuildingComplete = value;
        }
    }

    /// <summary>
    /// On first access, creates a GameObject, adds this component to it and passes it to
    /// ToolKit.DontDestroyOnLoad; later accesses return that same component.
    /// </summary>
    public static BuildingUpgradeManager Instance
    {
        get
        {
            if(m_instance == null)
            {
                GameObject go = new GameObject();
                m_instance = go.AddComponent<BuildingUpgradeManager>();
                go.name = "BuildingUpdradeManager";
                ToolKit.DontDestroyOnLoad(go);
                return m_instance;
            }
            else
            {
                return m_instance;
            }
        }
    }

    /// <summary>
    /// m_firstLogin is cleared only when the queue is seen empty. If two buildings are queued at
    /// login, both get the message one after the other.
    /// </summary>
    void Update()
    {
        if(!m_loadBuildingComplete)
        {
            return;
        }
        if(m_upgradeBuildings.Count == 0)
        {
            m_firstLogin = false;
            return;
        }
        // Returns while the front building is still the one already handled. A new Add that sorts
        // an earlier building to the front makes Update handle that building as well.
        if(m_currentUpgradeBuilding == m_upgradeBuildings[0])
        {
            return;
        }
        m_currentUpgradeBuilding = m_upgradeBuildings[0];
        if(m_firstLogin)
        {
            GUIManager.Instance.ShowImportantMessage(Language.Get("NOTIFICATION_MESSAGE","Text").Replace("{0}",m_currentUpgradeBuilding.GetBuildingName().ToUpper()),DisplayDialogCallback);
            return;
        }
        m_currentUpgradeBuilding.UpdateConstruction();
    }

    /// <summary>
    /// The dialog object is ignored. The null check covers RemoveUpgradeBuilding clearing the
    /// current building before the dialog closes.
    /// </summary>
    void DisplayDialogCallback(GameObject go)
    {
        if(m_currentUpgradeBuilding != null)
        {
            m_currentUpgradeBuilding.UpdateConstruction();
        }
    }

    /// <summary>
    /// A building already in the queue is ignored. After each add the list is re-sorted, so a
    /// building ready sooner than the current front takes index 0.
    /// </summary>
    public void AddUpgradeBuilding(Building building)
    {
        if(m_upgradeBuildings.Contains(building))
        {
            return;
        }
        m_upgradeBuildings.Add(building);
        m_upgradeBuildings.Sort( (x,y) =>{
            return x.ConstructionReady.CompareTo(y.ConstructionReady);
        });
    }

    /// <summary>
    /// Drops whatever is at index 0, whichever building finished. Clearing m_currentUpgradeBuilding
    /// lets the next Update handle the new front.
    /// </summary>
    public void RemoveUpgradeBuilding()
    {
        if(m_upgradeBuildings.Count != 0)
        {
            m_upgradeBuildings.RemoveAt(0);
        }
        m_currentUpgradeBuilding = null;
    }

    private static BuildingUpgradeManager m_instance;
    private List<Building> m_upgradeBuildings = new List<Building>();
    private Building m_currentUpgradeBuilding;
    private bool m_loadBuildingComplete;
    private bool m_firstLogin = true;
}
