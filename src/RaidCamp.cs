/*
 * Builds and keeps up to date the mission list of a raid camp building window. Start takes the
 * building from the current in-game BuildingPanel and calls PopulateMissions, which creates one
 * item per mission under the grid and styles it through UpdateMissionItem. The building's active
 * raid mission decides each item's state: in progress with a live bar, blocked by another raid,
 * locked by level, or available. StartRaid and CancelRaid change that active mission and then call
 * RefreshItems, which restyles the existing items by matching each mission's id. The
 * UpdateProgress coroutine drives the bar of the running mission and refreshes everything once
 * that mission stops being active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using P31RestKit;
using DeltaDNA;

public class RaidCamp : MonoBehaviour
{
    public GameObject RaidMissionItemObj;
    private Building building;

    public GameObject grid;
    public UIGrid uiGrid;

    public Building ParentBuilding 
    {
        get
        {
            return building;
        }

        set
        {
            if (building != value)
            {
                building = value;
            }
        }
    }

    /// <summary>
    /// If there is no GUIManager or no open window, nothing is populated. If the window has no
    /// BuildingPanel, building stays null and items show only static mission data.
    /// </summary>
    void Start()
    {
        if (!GUIManager.Instance)
        {
            return;
        }

        UIPanel panel = GUIManager.Instance.GetCurrentInGameWindow();
        if (panel == null)
        {
            return;
        }

        BuildingPanel buildingPanel = panel.GetComponent<BuildingPanel>();
        if (buildingPanel)
        {
            ParentBuilding = buildingPanel.ParentBuilding;
        }

        PopulateMissions();
    }

    void PopulateMissions()
    {
        var list = MissionManager.Instance.RaidCampMissions;
        if (list != null)
        {
            // List.Sort reorders MissionManager's own list in place, lowest level requirement
            // first, and that is the order the items are created in.
            list.Sort((MissionManager.RaidCampMission a, MissionManager.RaidCampMission b) => { return a.LevelRequirement.CompareTo(b.LevelRequirement); });
            int index = 0;
            foreach (var mission in list)
            {
                GameObject missionObj = Instantiate(RaidMissionItemObj) as GameObject;
                if (missionObj != null)
                {
                    RaidCampMissionItem missionScript = missionObj.GetComponent<RaidCampMissionItem>();
                    if (missionScript != null)
                    {
                        // The mission id stored on the item is what GetPanelWithId matches later,
                        // so RefreshItems depends on it.
                        missionScript.missionId = mission.Id;
                        missionScript.parentPanel = this;
                        missionScript.buttonScript = missionObj.GetComponentInChildren<StartRaidCampMission>();

                        // update the item
                        UpdateMissionItem(mission, missionScript);

                        // The item is reparented under the grid, then its local position and scale
                        // are reset so it is laid out at grid scale.
                        missionScript.gameObject.transform.parent = grid.transform;
                        missionScript.gameObject.transform.localPosition = Vector3.zero;
                        missionScript.gameObject.transform.localScale = Vector3.one;
                        index++;
                    }
                }

                // UIGrid lays out its children again on its next update once repositionNow is set.
                uiGrid.repositionNow = true;
            }
        }
    }

    void UpdateMissionItem(MissionManager.RaidCampMission mission, RaidCampMissionItem itemScript)
    {
        // Missions are compared with the building level, or with level 1 when no building is
        // known.
        int lvl = (building != null) ? building.Level : 1;   /// default to first level.

        // set mission name
        if (itemScript.nameLabel != null)
        {
            itemScript.nameLabel.text = Language.Get(mission.Name.ToString(), "Missions").ToUpper();
        }

        // initialize for a default re-activation
        if (building != null && building.Data != null)
        {
            if (building.Data.ActiveRaidMission != null)
            {
                if (building.Data.ActiveRaidMission.id == mission.Id)    // this is the active mission
                {
                    if (itemScript.durationLabel)
                    {
                        NGUITools.SetActive(itemScript.durationLabel.gameObject, false);    // hide the duration label
                    }

                    if (itemScript.queueBar)
                    {
                        NGUITools.SetActive(itemScript.queueBar, true);

                        // link the finish booster to this building
                        ConstructionBarFinish booster = itemScript.queueBar.GetComponentInChildren<ConstructionBarFinish>();
                        if (booster)
                        {
                            booster._building = building;
                        }

                        // A progress coroutine is started each time the active mission's item is
                        // styled, and it runs until that mission stops being active.
                        StartCoroutine(UpdateProgress(itemScript.queueBar, mission));
                    }

                    if (itemScript.buttonScript)
                    {
                        itemScript.buttonScript.InProgress = true;
                    }
                }
                else                                                    // something else is underneath this one
                {
                    // Another mission is running, so this one is disabled and its label shows the
                    // in-progress text in red.
                    itemScript.SetEnabled(false);

                    if (itemScript.durationLabel)
                    {
                        NGUITools.SetActive(itemScript.durationLabel.gameObject, true);    // show the duration label
                    }

                    if (itemScript.durationLabel)
                    {
                        itemScript.durationLabel.text = Language.Get("UI_RAID_IN_PROGRESS", "Text");
                        itemScript.durationLabel.color = Color.red;
                    }

                    if (itemScript.queueBar)
                    {
                        NGUITools.SetActive(itemScript.queueBar, false);
                    }

                    if (itemScript.buttonScript)
                    {
                        itemScript.buttonScript.InProgress = false;
                    }
                }
            }
            else                                                        // there is no active mission
            {
                if (itemScript.durationLabel)
                {
                    NGUITools.SetActive(itemScript.durationLabel.gameObject, true);    // show the duration label
                }

                if (itemScript.queueBar)
                {
                    NGUITools.SetActive(itemScript.queueBar, false);
                }

                if (itemScript.buttonScript)
                {
                    itemScript.buttonScript.InProgress = false;
                }

                // For example, a requirement of 3 with a level 2 building disables the item and
                // shows the requirement in red; at level 3 or higher it is enabled and shows the
                // duration.
                if (mission.LevelRequirement > lvl)
                {
                    itemScript.SetEnabled(false);

                    // show the level requirement
                    if (itemScript.durationLabel)
                    {
                        itemScript.durationLabel.text = Language.Get("UI_RAIDCAMP_LVL_REQUIRED", "Text").Replace("{X}", mission.LevelRequirement.ToString());
                        itemScript.durationLabel.color = Color.red;
                    }
                }
                else
                {
                    itemScript.SetEnabled(true);
                    // show the duration label
                    if (itemScript.durationLabel)
                    {
                        // The duration number is joined directly to the localized hour text, then
                        // that string replaces {X}; a Duration of 4 gives "4" followed by that
                        // text.
                        itemScript.durationLabel.text = Language.Get("UI_DURATION", "Text").Replace("{X}", mission.Duration + Language.Get("DURATION_HOUR", "Text"));
                        itemScript.durationLabel.color = Color.white;
                    }
                }
            }
        }

        // set mission sprite
        if (itemScript.awardSprite != null)
        {
            // Every mission uses the same award sprite.
            itemScript.awardSprite.spriteName = "mission_lv1";
        }

        // set mission rum
        if (itemScript.rumLabel != null)
        {
            itemScript.rumLabel.text = mission.Price.ToString();
        }

        // set mission gold
        if (itemScript.goldLabel != null)
        {
            itemScript.goldLabel.text = mission.Gold.ToString();
        }

        // set skull label
        bool skullVisible = mission.Skullmax > 0;
        if (itemScript.skullLabel)
        {
            NGUITools.SetActive(itemScript.skullLabel.gameObject, skullVisible);

            // A chance of 1 or more means the minimum is guaranteed, so min 2 and max 5 show
            // "2-5". Any lower chance shows the range from zero, such as "0-5".
            if (mission.Skullchance >= 1f)
            {
                itemScript.skullLabel.text = mission.Skullmin + "-" + mission.Skullmax;
            }
            else
            {
                itemScript.skullLabel.text = "0-" + mission.Skullmax;
            }
        }

        // set skull icon
        if (itemScript.skullIcon)
        {
            NGUITools.SetActive(itemScript.skullIcon.gameObject, skullVisible);
        }
    }

    /// <summary>
    /// Updates once per second while the building's active raid is still this mission. The loop
    /// dereferences building without a null check, and it is only started from the branch where
    /// building and its data exist.
    /// </summary>
    IEnumerator UpdateProgress(GameObject queuebar, MissionManager.RaidCampMission mission)
    {
        while (building.Data.ActiveRaidMission != null && building.Data.ActiveRaidMission.id == mission.Id)
        {
            // get the time left for today's mission
            System.TimeSpan timeLeftTotal = building.Data.GetRaidTimeLeft();
            System.TimeSpan timeTotal = building.Data.GetRaidTimeTotal(mission.Duration);

            UISlider slider = queuebar.GetComponent<UISlider>();
            if (slider)
            {
                float fTimeLeft = (float)timeLeftTotal.TotalSeconds;
                float fTimeTotal = (float)timeTotal.TotalSeconds;
                // Fill is the elapsed fraction, with negative time left treated as zero. For
                // example, 900 s left out of 3600 s gives 1 - 0.25 = 0.75.
                slider.value = Mathf.Clamp01(1f - (Mathf.Max(fTimeLeft, 0f) / fTimeTotal));
            }

            UILabel label = queuebar.GetComponentInChildren<UILabel>();
            if (label)
            {
                label.text = Language.Get("UI_TIME", "Text").Replace("{X}", ToolKit.GetTimeAsString(timeLeftTotal));
            }

            yield return new WaitForSeconds(1f);
        }

        // just refresh all the items
        RefreshItems();
    }

    internal void StartRaid(string missionId, RaidCampMissionItem missionScript)
    {
        StartCoroutine(RaidCoroutine(missionId, missionScript));
    }

    /// <summary>
    /// Runs as a coroutine so it can wait while the not-enough-resources dialog is open before
    /// checking the rum again.
    /// </summary>
    IEnumerator RaidCoroutine(string missionId, RaidCampMissionItem missionScript)
    {
        if (building == null || building.Data == null)
        {
            yield break;
        }

        // find the mission
        MissionManager.RaidCampMission mission = null;
        MissionManager missionManager = MissionManager.Instance;
        // Finds the mission by id with a linear search, skipping null entries; an unknown id ends
        // the coroutine without doing anything.
        for( int i = 0; i < missionManager.RaidCampMissions.Count; i++ )
        {
            MissionManager.RaidCampMission m = missionManager.RaidCampMissions[i];
            if( m == null )
                continue;

            if( m.Id == missionId )
            {
                mission = m;
                break;
            }
        }

        if( mission == null )
            yield break;

        // Do other checks
        int iPrice = mission.Price;
        int iAmount = GameManager.Instance.GetRumAmount();
        if( iAmount < iPrice )
        {
            // The dialog receives the missing amount, for example a price of 500 with 320 held
            // passes 180. The coroutine then polls each frame until the dialog closes and destroys
            // the dialog's panel.
            UIPanel panel = GUIManager.Instance.ShowNotEnoughResourcesDialog(0, (iPrice - iAmount));
            while (GUIManager.Instance.NotEnoughDialogOpen)
            {
                yield return null;
            }

            if (panel)
            {
                Destroy(panel.gameObject);
            }
        }

        // The amount is read again because the player may have gained rum through the dialog; if
        // it is still too low, an error message is shown and no raid starts.
        iAmount = GameManager.Instance.GetRumAmount();
        if (iAmount < iPrice)
        {
            string msg = Language.Get("ERROR_OUT_OF_PLASMA", "Errors");
            
            GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
            yield break;
        }

        // start the mission
        building.Data.StartRaidMission(mission);

        // All items are restyled so the chosen one shows its progress bar and the others show the
        // in-progress text.
        RefreshItems();
    }

    internal void CancelRaid(string missionId, RaidCampMissionItem missionScript)
    {
        if (building != null && building.Data != null)
        {
            // The mission id and item are not used here; cancelling clears whatever raid is active
            // on the building.
            building.Data.CancelRaidMission();

            // refresh all missions (in case one was completed while this one was waiting for user confirmation)
            RefreshItems();
        }
    }

    void RefreshItems()
    {
        var list = MissionManager.Instance.RaidCampMissions;
        if (list != null)
        {
            foreach (var mission in list)
            {
                // Each mission is paired with its existing item by id instead of list position, so
                // the order of the list does not matter here.
                UpdateMissionItem(mission, GetPanelWithId(mission.Id));
            }
        }
    }

    private RaidCampMissionItem GetPanelWithId(string id)
    {
        // Scans the grid's direct children and returns the first item whose missionId matches, or
        // null if none matches.
        foreach (Transform child in grid.transform)
        {
            RaidCampMissionItem panel = child.GetComponent<RaidCampMissionItem>();
            if (panel == null)
            {
                continue;
            }

            if (panel.missionId == id)
            {
                return panel;
            }
        }
        
        return null;
    }

}
