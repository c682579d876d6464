/*
 * Runs a raid on an enemy level from its start to the result panel. Start launches a coroutine
 * that waits for the game manager and the level's buildings, initializes the raid, then polls
 * every 0.1 seconds for new stars until the raid is finished. When it finishes, the coroutine
 * collects pickups, records the outcome, settles loot and stats, and makes ground units cheer.
 * After three seconds it stops the replay recording and fills the conquered panel. Air units are
 * skipped in that cheering and cheer instead when RaidManager raises RaidEnd, which this component
 * listens to only while enabled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DeltaDNA;
using System.Collections.Generic;

public class EnemyColony : MonoBehaviour {
    /// <summary>
    /// Highest star count already announced this raid. It is reset to 0 before polling begins and
    /// raised only when GetStarAmount returns more, so each increase is handled once.
    /// </summary>
    int _starAmount;

    void Start()
    {
        // Without a RaidManager no raid is initialized and CheckForWin never runs.
        if (!RaidManager.Instance)
        {
            Debug.LogWarning(name + " No raidmanager, no win checking");
            return;
        }

        if (ReplayManager.Instance.IsReplaying())
        {
            // Do not start the raid when a replay is already running; 
            // this object will be destroyed when the stopRecording function is called.
            return;
        }

        StartCoroutine(WaitToStartRaid());
    }

    void OnEnable()
    {
        RaidManager.RaidEnd += StartCheeringAirUnits;
    }

    void OnDisable()
    {
        // The event is static, so unsubscribing here stops it from calling into a disabled or
        // destroyed component.
        RaidManager.RaidEnd -= StartCheeringAirUnits;
    }



    void StartCheeringAirUnits(){
      // Unity overloads == so that a destroyed component compares equal to null; this stops a
      // handler that is still registered from touching a dead object.
      if (this == null) {return;}

      //make any airunit cheer because they are cowards and will not show it durring attack phase
      for(int i=0; i < BaseSoldierAI.PlayerInstances.Count; i++){
        BaseSoldierAI s = BaseSoldierAI.PlayerInstances[i];
        if(s is AirUnitAI){
          s.StartCheering();
        }
      }



    }

    IEnumerator WaitToStartRaid() {
        // Waiting one frame first lets the GameManager come into being; the loop then waits until
        // it also has a current level.
        yield return null; //wait for gamemanager
        while (Singleton<GameManager>.Instance == null || Singleton<GameManager>.Instance.CurrentLevel == null)
        {
            yield return null;
        }
        LevelType level = Singleton<GameManager>.Instance.CurrentLevel.LevelType;



        if (level == LevelType.EVIL_PIRATE_CAMP) {
            while (!BuildingManager.Instance.EvilCampBuildingsReceived) {
                yield return null;
            }
        } else if(level == LevelType.ENEMY_STRONGHOLD) {
            // The loop ends as soon as either the friend or the enemy buildings flag is set. Level
            // types other than these two start at once.
            while (!BuildingManager.Instance.FriendBuildingsReceived && !BuildingManager.Instance.EnemyBuildingsReceived) {
                yield return null;
            }
        }

        _starAmount = 0;
        // InitRaid must run before CheckForWin, which reads star counts and the finished state
        // from the initialized raid.
        RaidManager.Instance.InitRaid();

        StartCoroutine(CheckForWin());
    }


    IEnumerator CheckForWin() {

        //wait for objectives to spawn
        yield return null;
        yield return null;
        yield return null;

        // Reached only if the RaidManager is gone after the three waited frames; it then shows a
        // defeat panel and every player soldier, air units included, cheers.
        if (!RaidManager.Instance) {
          UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.COLONY_CONQUERED, false);

            if (panel) {
                PanelConquered script = panel.GetComponent<PanelConquered>();
                if (script) {
                    AudioManager.sharedInstance.PlaySound("defeat", false);
                    script.SetTitle(Language.Get("UI_DEFEAT", "Text"), Color.red);
                }
            }

            foreach(BaseSoldierAI soldier in BaseSoldierAI.PlayerInstances) 
            {
                soldier.StartCheering();
            }
        } else {

            bool finished = RaidManager.Instance.IsRaidFinished();
            // One WaitForSeconds instance is reused on every pass instead of allocating a new one
            // each loop.
            WaitForSeconds waitforit = new WaitForSeconds(0.1f);
            while (!finished) {
                int starAmount = RaidManager.Instance.GetStarAmount();
                if (starAmount > _starAmount) {
                    _starAmount = starAmount;
                    // The animation plays only when a TutorialsManager exists and allows the raid
                    // to end, and only below three stars. For example, going from 1 to 3 stars
                    // stores 3 but plays nothing, while going from 0 to 2 plays once with 2.
                    if(TutorialsManager.Instance != null && TutorialsManager.Instance.AllowRaidToEnd() && _starAmount < 3){ //winning the battle and getting star animation during tutorial doesnt look good
                        HUDPanel.instance.PlayStarGainedAnim(starAmount);
                    }
                }

                finished = RaidManager.Instance.IsRaidFinished();

                yield return waitforit;
            }

            // Remaining pickups are auto-collected before GiveLoot runs, so what is lying on the
            // field counts toward the loot.
            Pickup[] pickups = (Pickup[])FindObjectsOfType(typeof(Pickup));
            for (int i = 0; i < pickups.Length; i++) {
                pickups[i].AutoCollect();
            }
            Item.DisableAllItems();

            bool victory = RaidManager.Instance.CheckForVictory();
            RaidManager.Instance.CallDelegates(victory);
            if (victory) {
                PirateEventCreator.RecordBattleWin();
            }
            else {
                PirateEventCreator.RecordBattleLoss();
            }

            RaidManager.Instance.GiveLoot();
            RaidManager.Instance.UpdateStarsAndPercentages();
            RaidManager.Instance.CalculateNotoriety();
            RaidManager.Instance.CheckForConquer();

            bool isRetreated = RaidManager.Instance.Retreated;

            // After a retreat, no unit cheers here.
            if (!isRetreated) {
                for (int i = 0; i < BaseSoldierAI.PlayerInstances.Count; i++) {
                    BaseSoldierAI s = BaseSoldierAI.PlayerInstances[i];
                    //air units cheer when the raid ends
                    if (s is AirUnitAI) {
                        continue;
                    }

                    s.StartCheering();
                }
            }

            if(victory)
            {
                string sound = "victory_cheering";

                if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.Faction == Faction.ALIENS)
                {
                    sound = "victory_cheering_alien";
                }
                AudioManager.sharedInstance.PlaySound(sound, false);
            }


            RaidManager.Instance.IncrementMissionStats(victory);


            // Disable the HUD and related GUI Items:
            GUIManager.Instance.HideHUD();


            RaidManager.Instance.AfterAttack();


            // Wait a few seconds, give the opponents time to cheer:
            yield return new WaitForSeconds(3f);


            // This runs after the three-second pause, so the cheering is still being recorded.
            ReplayManager.Instance.StopRecording(victory);
            // The retreat flag is cleared for the next raid; isRetreated keeps its value for
            // SetVictory below.
            RaidManager.Instance.Retreated = false;

            UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.COLONY_CONQUERED, false);

            if (panel) {
                PanelConquered script = panel.GetComponent<PanelConquered>();
                if (script) {
                    // The panel shows collected gold plus gold from chests, e.g. 500 + 200 = 700.
                    int gold = (RaidManager.Instance.GetCollectedGold() + RaidManager.Instance.GetGoldFromChests());
                    int rum = RaidManager.Instance.GetCollectedRum();
                    LevelType levelType = Singleton<GameManager>.Instance.CurrentLevel.LevelType;

                    // Only strongholds show gained notoriety; goldflow is hidden in both branches.
                    if (levelType == LevelType.ENEMY_STRONGHOLD) {
                        int notoriety = RaidManager.Instance.GetGainedNotoriety();
                        script.ShowNotoriety(notoriety);
                        script.HideGoldflow();
                    }
                    else {
                        script.HideNotoriety();
                        script.HideGoldflow();
                    }

                    script.SetVictory(victory, isRetreated);
                    script.SetLoot(gold, rum);
                    if (victory) {
                        // Color takes 0–1 floats, so the 0–255 RGB values are divided by 255.
                        script.SetTitle(Language.Get("UI_VICTORY", "Text"), new Color(234f/255f, 189f/255f, 95f/255f));
                        AudioManager.sharedInstance.PlaySound("victory", false);
                    }
                    else {
                        script.SetTitle(Language.Get("UI_DEFEAT", "Text"), new Color(255f / 255f, 119f / 255f, 0f / 255f));
                        AudioManager.sharedInstance.PlaySound("defeat", false);
                    }
                }
            }

        }
    }
}
