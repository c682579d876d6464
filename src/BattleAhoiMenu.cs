/*
 * Creates the campaign mission buttons and sets their lock state. Awake builds the buttons, so
 * MapButtons is already filled when Start reads campaign progress for each one. Unlock state is
 * kept in PlayerPrefs so that a map plays its unlock animation only on the first visit after it
 * becomes unlocked.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleAhoiMenu : MonoBehaviour
{
    public GameObject _pvpButtonLocked;
    private int MISSION_NUM = 5;
    public GameObject MissionUnit;
    public UIGrid MissionGrid;
    public List<GameObject> MapButtons;

    private void Awake()
    {
        bool unlocked = !TutorialsManager.Instance.AnyMainTutorialsLeftToDo();

        if (unlocked)
            _pvpButtonLocked.SetActive(false);
        else
            _pvpButtonLocked.SetActive(true);		
        CreateMissions();

    }

    private void CreateMissions()
    {
        // If MapButtons already holds entries, for example ones set in the inspector, those are
        // used and none are created.
        if (MapButtons.Count != 0)//added prevent replace
            return;
        for (int i = 0; i < MISSION_NUM; i++)
        {
            GameObject go = GameObject.Instantiate(MissionUnit) as GameObject;
            OpenMap map = go.GetComponent<OpenMap>();
            map.Init(i);
            go.transform.SetParent(MissionGrid.transform);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            if (i != 0) //removing tutorial element on 2nd+ mission
            {
                TutorialElement te = go.GetComponent<TutorialElement>();
                if (te)
                    GameObject.Destroy(te);
            }
                
            MapButtons.Add(go);
        }
        // Lays out the grid only after every button has been added as its child.
        MissionGrid.Reposition();
    }

    private void Start()
    {
        InitCampaignButtons();
    }

    private void InitCampaignButtons()
    {
        CampaignMissions missions = GameManager.Instance.CampaignMissions;
        if (missions == null)
            return;

        // If no button is locked, the grid scrolls to the last button.
        int firstLockedButtonIndex = MapButtons.Count - 1;
        bool foundFirstLockedButton = false;
        for (int i = 0; i < MapButtons.Count; i++)
        {
            GameObject go = MapButtons[i];
            if (!go)
                continue;
            OpenMap map = go.GetComponent<OpenMap>();
            if (!map)
                NGUITools.SetActive(go, false);
            else
            {
                bool unlock = missions.IsCampaignUnlocked(map.CampaignName);

                // GetInt returns 0 for a missing key, so a map that is unlocked but not yet
                // recorded animates once; storing 1 below sends later visits to SetUnlock.
                int localPref = PlayerPrefs.GetInt("UnLock_" + map.CampaignName);
                map.SetState(unlock);
                if (localPref == 0 && unlock != false)
                    map.PlayUnlockAnimation();
                else
                    map.SetUnlock(unlock);

                if (unlock)
                    PlayerPrefs.SetInt("UnLock_" + map.CampaignName, 1);
                else
                    PlayerPrefs.SetInt("UnLock_" + map.CampaignName, 0);

                map.SetStars(missions.GetStarsGainedAndMax(map.CampaignName));

                if (!unlock && !foundFirstLockedButton)
                {
                    // Records the last unlocked button before the first locked one: with buttons 0
                    // to 2 unlocked and button 3 locked, this is 2, and the grid shifts left by
                    // two cell widths.
                    firstLockedButtonIndex = i - 1;
                    foundFirstLockedButton = true;
                }
            }
        }

        // An index of 0 or -1 (the first or second button is the first locked one) leaves the grid
        // where it is.
        if (firstLockedButtonIndex > 0)
        {
            MissionGrid.transform.localPosition -= new Vector3(MissionGrid.cellWidth * firstLockedButtonIndex, 0, 0);
        }
    }

   
}
