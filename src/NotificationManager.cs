/*
 * Schedules Android local notifications for game events and registers the device for push
 * notifications once the player is past the first tutorial. A single persistent instance is kept;
 * duplicates destroy themselves before doing any work. When asked, AddScheduledNotifications
 * gathers timers from buildings, buffs, battle history and shield time. Each timer becomes a delay
 * in seconds for Schedule, which builds a one-shot notification with a fresh Android ID. Received
 * notifications are cleared from the tray whenever the application pauses or resumes. The push
 * token arrives asynchronously and is stored in a static field.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;

/// <summary>
/// Class to handle local and push notifications
/// </summary>
public class NotificationManager : MonoBehaviour
{
    /// <summary>
    /// The same format is used to write the battle timestamp in ResetBattleTimer and to parse it in
    /// CreateBattleNotification, so changing it leaves any stored value unparseable until the timer
    /// is reset.
    /// </summary>
    private string pattern = "MM/dd/yy H:mm:ss"; //UTC


    //The next time that a scheduled notification will be displayed for Unit Queue
    private static DateTime UnitQueueEndTime = NetworkManager.Now;


    /// <summary>
    /// Android notification system ID
    /// </summary>
    private static int _androidId = 0;

    // static singleton property
    private static NotificationManager s_Instance = null;
    /// <summary>
    /// Returns null until Awake has run on the first instance, and again after that instance is
    /// destroyed.
    /// </summary>
    public static NotificationManager Instance { get { return s_Instance; } }

    /// <summary>
    /// Empty until OnTokenReceived stores the push registration token.
    /// </summary>
    public static string m_NotificationToken = string.Empty;

    /// <summary>
    /// Returns false for any later copy so Awake stops before starting a second registration
    /// coroutine.
    /// </summary>
    private bool CreateSingleton()
    {
        //Singleton pattern
        if (null != s_Instance)
        {
            // The whole GameObject of the duplicate is destroyed, not only this component.
            Destroy(gameObject);
            return false;
        }
        ToolKit.DontDestroyOnLoad(gameObject);
        s_Instance = this;
        //////////////////////////////////////////////////////////////

        return true;
    }

    /// <summary>
    /// Unity game loop start
    /// </summary>
    private void Awake()
    {
        // Singleton setup must come first so only the surviving instance starts push registration.
        if (!CreateSingleton())
            return;

        StartCoroutine(RegisterForPushNotifications( ));
    }

    /// <summary>
    /// Update the notification schedule for come back notifications
    /// </summary>
    /// <param name="sessionCount">The session count for when this player last logged in</param>
    /// <param name="daysPassed">The number of whole days that have passed since the player last logged in</param>
    public void ScheduleComeBackNotifications(int sessionCount, int daysPassed)
    {         

    }

    /// <summary>
    /// Unity calls this both when pausing and when resuming; bPause is ignored, so the tray is
    /// cleared in both cases.
    /// </summary>
    private void OnApplicationPause(bool bPause)
    {
        ClearReceivedNotifications();
    }

    /// <summary>
    /// Calculates the number of seconds that will pass in the given number of days
    /// </summary>
    /// <param name="days">The number of days to find how many seconds</param>
    /// <returns>The number of seconds that will pass in the given number of days</returns>
    private int GetDaysInSeconds(float days)
    {
        // Casts after multiplying, so fractional days keep their seconds: 1 day gives 86400 and
        // 1.5 days gives 129600.
        return (int)(days * 24 /*hours*/ * 60 /*minutes*/ * 60 /*seconds*/);
    }

    /// <summary>
    /// Unity method to clean up when the Notification manager is destroyed
    /// </summary>
    private void OnDestroy()
    {
        // A destroyed duplicate must not clear the live instance or unhook its handler.
        if (this == s_Instance)
        {
            s_Instance = null;

            // Removes the handler in case the token never arrived, since OnTokenReceived would
            // otherwise have removed it itself.
            Prime31.GoogleCloudMessagingManager.registrationSucceededEvent -= OnTokenReceived;
        }
    }

    /// <summary>
    /// Schedules a localized notification.
    /// </summary>
    /// <param name="seconds">Time in seconds to display the notification from now.</param>
    /// <param name="text">Text of the notification.</param>
    /// <param name="group">The category of the notification.</param>
    public void Schedule(int seconds, string text, string group = "NONE", int badgecount = 1)
    {
        
        //All of the code below schedules a Localized notification in Android

        //Notification title
        string title = "JALROTIA";

        //Notification text
        string text2 = text;

        //Notification appear time
        System.TimeSpan time = new System.TimeSpan(0, 0, seconds);

        // The static counter gives each scheduled notification its own Android ID and advances on
        // every call, including calls made through another instance.
        var notificationBuilder = new Velnotia.Notifications.NotificationBuilder(_androidId++, title, text2);
        // The notification fires once after the delay and is dismissed when tapped; the group
        // argument appears only in the log line below.
        notificationBuilder.setTicker("New notification arrived!")
            .setDefaults(1)
            .setAlertOnlyOnce(true)
            .setDelay(time)
            .setRepeating(false)
            .setAutoCancel(true)
            .setLargeIcon("notify_icon_large");

        // Nothing is scheduled until build() is passed here, so builder settings after this call
        // would have no effect.
        Velnotia.Notifications.AndroidNotifications.scheduleNotification(notificationBuilder.build());

        Debug.Log("NOTIFICATION - Schedule notification: Scheduled notification " + seconds + "s from now. Group: " + group + ". Text: " + text);
    }

    private void ResetIconBadgeNumber()
    {
    }

    /// <summary>
    /// Cancels all scheduled notifications.
    /// </summary>
    public void CancelScheduledNotifications()
    {
        //On Android it only cancels all local notifications

        Velnotia.Notifications.AndroidNotifications.cancelAll();
    }

    /// <summary>
    /// Schedule a list of new notifications when the application is backgrounded and the player has basic resources in inventory
    /// </summary>
    public void AddScheduledNotifications()
    {
        // Nothing is scheduled before the tutorial manager exists or while any main tutorial is
        // still open.
        if (!TutorialsManager.Instance)
            return;

        if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
            return;

        // The player's per-category settings gate carpenter, resource, squad heal and immunity
        // notifications; buffs, come-back and battle reminders are always scheduled.
        if (NotifSettingPanel.GetBuildingCompleteNotif())
            CreateCarpenterNotification();

        CreateActiveBuffNotifications();

        CreatePlayerReturnNotifications();

        if (NotifSettingPanel.GetResourceCollectNotif())
        {
            // Both resource reminders are filed under the "CollectPlasma" group, so this single
            // group call is made before scheduling either of them.
            CancelScheduledNotificationsByGroup("CollectPlasma");
            CreateCollecPlasmatNotification();
            CreateCollectTitaniumNotification();
        }

        CreateBattleNotification();

        if (NotifSettingPanel.GetSquadHealNotif())
            CreateSquadHealNotification();

        if (NotifSettingPanel.GetImmunityNotif())
            CreateImmunityNotification();
    }

    /// <summary>
    /// Example: with NetworkManager.Now at 12:00 and a 10-minute queue, the end is 12:10; if the
    /// stored end is 12:05 it becomes 12:10 and a new reminder is scheduled, but a later call
    /// computing 12:08 schedules nothing.
    /// </summary>
    private void CreateUnitsLocalNotification()
    {
        // The barracks reference and its data are checked separately, because Data is read on both
        // later steps.
        if (!(BuildingManager.mainBarracks))
        {
            return;
        }

        if (!BuildingManager.mainBarracks.HasData)
        {
            return;
        }

        TimeSpan RemainingUnitTime = BuildingManager.mainBarracks.Data.GetTotalQueueTime();

        System.DateTime NextUnitQueueEndTime = NetworkManager.Now + RemainingUnitTime;

        if (NextUnitQueueEndTime  > UnitQueueEndTime)
        {
            UnitQueueEndTime = NextUnitQueueEndTime ;

            //Cancel prevsious Unit Queue Notifications
            CancelScheduledNotificationsByGroup("UnitQueue");

            //create schedule
            int sec = (int)BuildingManager.mainBarracks.Data.GetTotalQueueTimeLeft(false).TotalSeconds;

            // Queues with one second or less left get no reminder.
            if (sec > 1)
            {
                Instance.Schedule(sec, Language.Get("NOTIFICATION_TROOPS_READY", "Notifications"), "UnitQueue", 1);
            }

        }
        
    }


    private void CreateCollecPlasmatNotification()
    {
        // The faction selects which building type is searched; the loop then keeps the smallest
        // collect time among them.
        List<Building> buildingList = new List<Building>();
        if (GameManager.Instance.Faction == Faction.HUMANS)
        {
            buildingList = Building.GetAllBuildingsByType(eBuildingType.DISTILLERY);
        }
        else
        {
            buildingList = Building.GetAllBuildingsByType(eBuildingType.DISTILLERY_ALIEN);
        }


        float minTime = float.MaxValue;
        for (int i = 0; i < buildingList.Count; ++i)
        {
            ResourceBuilding building = (ResourceBuilding)buildingList[i];
            float p = building.CaculateWhenAvailbleCellect();
            if (p < minTime)
            {
                minTime = p;
            }
        }
        // Random.Range with integers excludes the upper bound, so the text key ends in 1, 2 or 3.
        int i2 = UnityEngine.Random.Range(1, 4);
        // Only a zero result skips the reminder.
        if (minTime != 0) // if not collect any, don't send notification
        {
            Instance.Schedule( (int)minTime, Language.Get("NOTIFICATION_COLLECT_PLASMA" + i2.ToString(), "Notifications"), "CollectPlasma", 1);
        }
    }

    private void CreateCollectTitaniumNotification()
    {
        List<Building> buildingList = new List<Building>();
        if (GameManager.Instance.Faction == Faction.HUMANS)
        {
            buildingList = Building.GetAllBuildingsByType(eBuildingType.RAID_CAMP);
        }
        else
        {
            buildingList = Building.GetAllBuildingsByType(eBuildingType.RAID_CAMP_ALIEN);
        }


        // Same soonest-collect search as the plasma reminder, over raid camps instead of
        // distilleries.
        float minTime = float.MaxValue;
        for (int i = 0; i < buildingList.Count; ++i)
        {
            ResourceBuilding building = (ResourceBuilding)buildingList[i];
            float p = building.CaculateWhenAvailbleCellect();
            if (p < minTime)
            {
                minTime = p;
            }
        }
        // Picks one of three text variants, 1 to 3, as for plasma.
        int i2 = UnityEngine.Random.Range(1, 4);
        if (minTime != 0) // if not collect any, don't send notification
        {
            Instance.Schedule((int)minTime, Language.Get("NOTIFICATION_COLLECT_TITANIUM" + i2.ToString(), "Notifications"), "CollectPlasma", 1);
        }
    }

    private void CreateSquadHealNotification()
    {
        TimeSpan squadTime = new TimeSpan();
        List<Building> buildingList = new List<Building>(); 
        if (GameManager.Instance.Faction == Faction.HUMANS)
        {
            buildingList = Building.GetAllBuildingsByType(eBuildingType.BASIC_BARRACKS);
        }
        else
        {
            buildingList = Building.GetAllBuildingsByType(eBuildingType
                .BASIC_BARRACKS_ALIEN);
        }

        // Every barracks of the player's faction is walked; each building's queue is timed on its
        // own, starting from zero.
        for (int i = 0; i < buildingList.Count; ++i)
        {
            Building building = buildingList[i];

            LinkedList<TrainingQueue.QueueItem> queue = building.Data.GetUnitQueue();

            if (queue == null)
                continue;
            int j = 0;
            // totalTime accumulates along the queue, so each squad's reminder fires when every
            // squad ahead of it has healed too.
            double totalTime = 0;
            foreach (TrainingQueue.QueueItem item in queue)
            {
                // The first item is partly in progress, so its time is the live remaining time of
                // the current unit plus full heal times for the rest of the amount.
                if (j == 0)
                {
                    squadTime = building.Data.GetCurrentQueueTimeLeft();

                    // If no time is left on the current unit, the extra amount is not added and
                    // the first reminder is scheduled at the running total, which is zero.
                    if (squadTime.TotalSeconds > 0)
                    {
                        totalTime += squadTime.TotalSeconds;

                        if (item.amount > 1)
                        {
                            // Example: 60 seconds left, amount 3, heal time 20 gives 60 + 20 × 2 =
                            // 100 seconds.
                            double leftTime = CardManager.GetHealingTime(item.type) * (item.amount - 1);
                            totalTime += leftTime > 0 ? leftTime : 0;
                        }
                    }

                    string notification = string.Format(Language.Get("NOTIFICATION_SQUAD_HEALED", "Notifications"), CardManager.GetCardName(item.type));
                    Instance.Schedule((int)totalTime, notification, "SquadHeal", 1);
                }
                else
                {
                    // Continuing the example, a next item with amount 2 and heal time 30 adds 60,
                    // so its reminder is at 160 seconds.
                    float CardHealTime = CardManager.GetHealingTime(item.type) * item.amount;
                    totalTime += CardHealTime > 0 ? CardHealTime : 0;

                    string notification = string.Format(Language.Get("NOTIFICATION_SQUAD_HEALED", "Notifications"), CardManager.GetCardName(item.type));
                    Instance.Schedule((int)totalTime, notification, "SquadHeal", 1);
                }
                j++;

            }
        }
    }

    private void CreateCarpenterNotification()
    {
        //cancel carpenter notifications
        CancelScheduledNotificationsByGroup("Carpenter");

        // Only buildTime is assigned in the loop.
        TimeSpan carpenterTime = TimeSpan.Zero;

        TimeSpan buildTime = TimeSpan.Zero;

        // Every building that is upgrading gets its own reminder at its remaining construction
        // time; null entries are skipped.
        for (int i = 0; i < Building.AllInstances.Count; ++i)
        {
            Building building = Building.AllInstances[i];

            if (building == null)
            {
                continue;
            }

            if (building.Upgrading)
            {
                buildTime = building.GetConstructionTimeLeft();
                // The building's localized name is inserted into the shared "carpenters free"
                // text.
                string localizeBuilding = Language.Get(BuildingLocalization.GetBuildingName(building.buildingType, true), "Buildings");
                string notification = string.Format(Language.Get("NOTIFICATION_CARPENTERS_FREE", "Notifications"), localizeBuilding);
                Instance.Schedule((int)buildTime.TotalSeconds, notification, "Carpenter", 1);

            }
        }
    }

    private void CreateActiveBuffNotifications()
    {
        ActiveBuffContainer buffContainer = BuffManager.Instance.GetPlayerActiveBuffs();
        List<ActiveBuff> activeBuffs = buffContainer._activeBuffs;
        for (int i = 0; i < activeBuffs.Count; ++i)
        {
            // Expired buffs are skipped, so timeLeft below is always positive.
            if (activeBuffs[i].endTime > NetworkManager.Now)
            {
                // Offer buffs get no running-out reminder.
                if (activeBuffs[i].staticBuff.category != BuffCategory.OFFERS)
                {
                    // Each buff uses its upper-cased ID as the group, and the same string is
                    // passed to Schedule below.
                    NotificationManager.Instance.CancelScheduledNotificationsByGroup(activeBuffs[i].staticBuff.ID.ToString().ToUpper());
                    TimeSpan timeLeft = activeBuffs[i].endTime.Subtract(NetworkManager.Now);
                    // {X} becomes the buff's localized name and {Y} the localized shop building
                    // name.
                    string text = Language.Get("BUFF_SHOP_BOOST_RUNNING_OUT", "Text").Replace("{X}", Language.Get(activeBuffs[i].staticBuff.localization, "Text")).Replace("{Y}", Language.Get("BUFF_SHOP", "Buildings"));
                    NotificationManager.Instance.Schedule((int)timeLeft.TotalSeconds, text, activeBuffs[i].staticBuff.ID.ToString().ToUpper());
                }
            }
        }
    }

    private void CreateBattleNotification()
    {
        // The timestamp is written by ResetBattleTimer; if it was never set, no battle reminder is
        // scheduled.
        string startTimestampText = PlayerPrefs.GetString("Notification_Battle_Time");
        if (!string.IsNullOrEmpty(startTimestampText))
        {
            DateTime dt1;
            // If parsing fails, dt1 stays DateTime.MinValue, the elapsed time is very large, and
            // neither branch below schedules anything.
            DateTime.TryParseExact(startTimestampText, pattern, null, System.Globalization.DateTimeStyles.None, out dt1);
            TimeSpan timeBetweenNow = DateTime.UtcNow.Subtract(dt1);

            // Both checks run, so up to two reminders are made; example: 90000 seconds elapsed
            // fails the 86400 check but passes the 129600 one, giving one reminder in 39600
            // seconds.
            if ((int)(timeBetweenNow.TotalSeconds) < GetDaysInSeconds(1f))
            {
                if (GameManager.Instance.Faction == Faction.HUMANS)
                {
                    Instance.Schedule(GetDaysInSeconds(1f) - (int)(timeBetweenNow.TotalSeconds), Language.Get("NOTIFICATION_BATTLE_1_HUMAN", "Notifications"),
                        "COME_BACK_BATTLE", 1);
                }
                else
                {
                    Instance.Schedule(GetDaysInSeconds(1f) - (int)(timeBetweenNow.TotalSeconds), Language.Get("NOTIFICATION_BATTLE_1_ALIEN", "Notifications"),
                       "COME_BACK_BATTLE", 1);
                }
            }
        
            if((int)(timeBetweenNow.TotalSeconds) < GetDaysInSeconds(1.5f))
            {
                if (GameManager.Instance.Faction == Faction.HUMANS)
                {
                    Instance.Schedule(GetDaysInSeconds(1.5f) - (int)(timeBetweenNow.TotalSeconds), Language.Get("NOTIFICATION_BATTLE_2_HUMAN", "Notifications"),
                        "COME_BACK_BATTLE",1);
                }
                else
                {
                    Instance.Schedule(GetDaysInSeconds(1.5f) - (int)(timeBetweenNow.TotalSeconds), Language.Get("NOTIFICATION_BATTLE_2_ALIEN", "Notifications"),
                       "COME_BACK_BATTLE",1);
                }
            }
        }
    }

    #region v1.3.1.2 - 180 IMMUNITY NOTIFICATIONS
    /// <summary>
    /// Create a notification accordingly with the player's immunity time
    /// </summary>
    private void CreateImmunityNotification()
    {
        //Time span for the player's immunity
        TimeSpan immunityTimeSpan =  DeltaDNA.Singleton<GameManager>.Instance.ShieldEnd - NetworkManager.Now;
        //If the player have immunity, add notification
        if (immunityTimeSpan > TimeSpan.Zero)
        {
            // The reminder is set 30 × 60 = 1800 seconds before the shield ends; for example, 2
            // hours of shield left gives 7200 − 1800 = 5400 seconds.
            if (GameManager.Instance.Faction == Faction.HUMANS)
            {
                Instance.Schedule((int)immunityTimeSpan.TotalSeconds - (30*60),
                                  Language.Get("NOTIFICATION_IMMUNITY_HUMAN", "Notifications"), "IMMUNITY", 1);
            }
            else
            {
                Instance.Schedule((int)immunityTimeSpan.TotalSeconds - (30 * 60),
                                  Language.Get("NOTIFICATION_IMMUNITY_ALIEN", "Notifications"), "IMMUNITY", 1);
            }   
        }
    }

    #endregion

    /// <summary>
    /// Resets the come back battle local notification timer. Call this when the player visits a battle screen.
    /// </summary>
    public void ResetBattleTimer()
    {
        // Stored as text in UTC with the shared pattern; CreateBattleNotification measures from it
        // against DateTime.UtcNow, not NetworkManager.Now.
        PlayerPrefs.SetString("Notification_Battle_Time", DateTime.UtcNow.ToString(pattern));
    }

    /// <summary>
    /// Schedules two come-back reminders at fixed delays of 1 day and 1.5 days from now, 86400 and
    /// 129600 seconds, whatever the player's state.
    /// </summary>
    private void CreatePlayerReturnNotifications()
    {
        // Get local string text
        if (GameManager.Instance.Faction == Faction.HUMANS)
        {
            Schedule(GetDaysInSeconds(1f), Language.Get("NOTIFICATION_COME_BACK_1_HUMAN", "Notifications"), "COME_BACK", 1);
            Schedule(GetDaysInSeconds(1.5f), Language.Get("NOTIFICATION_COME_BACK_2_HUMAN", "Notifications"), "COME_BACK", 1);
        }
        else
        {
            Schedule(GetDaysInSeconds(1f), Language.Get("NOTIFICATION_COME_BACK_1_HUMAN", "Notifications"), "COME_BACK", 1);
            Schedule(GetDaysInSeconds(1.5f), Language.Get("NOTIFICATION_COME_BACK_2_HUMAN", "Notifications"), "COME_BACK", 1);
        }
    }

    public void CancelScheduledNotificationsByGroup(string group)
    {
    }

    /// <summary>
    /// Removes all notifications that have been pushed to the system tray.
    /// </summary>
    public void ClearReceivedNotifications()
    {
        // The GameObject's name is included so the log shows which object cleared the tray.
        Debug.Log("NOTIFICATION - " + name + ": Clearing all received notifications");
        //Done in APP_PAUSE to be safe

        Velnotia.Notifications.AndroidNotifications.clearAll();

        Debug.Log("NOTIFICATION - " + name + ": Cleared all received notifications");
    }

    /// <summary>
    /// Checks once per second until both managers exist and the FTUE_End tutorial is complete; the
    /// loop has no timeout.
    /// </summary>
    private IEnumerator RegisterForPushNotifications( )
    {
        while( !TutorialsManager.Instance ||
              !GameDataManager.Instance ||
              !TutorialsManager.Instance.IsTutorialComplete( TutorialsManager.Tutorial.FTUE_End ) )
            yield return new WaitForSeconds( 1.0f );

        // Only players who pass the age check are registered; others never receive a token.
        if( GameDataManager.Instance.IsValidAge( ) )
        {
            // The handler is attached after the register call, inside the same frame.
            Prime31.GoogleCloudMessaging.register( Config.GcmSenderId );
            Prime31.GoogleCloudMessagingManager.registrationSucceededEvent += OnTokenReceived;
        }
    }

    private void OnTokenReceived(string token)
    {
        // The handler removes itself, so only the first token is kept.
        Prime31.GoogleCloudMessagingManager.registrationSucceededEvent -= OnTokenReceived;
        Debug.LogWarning("NOTIFICATION - ****** RECEIVED PUSH TOKEN: " + token);

        // Static, so the token survives this instance being destroyed.
        m_NotificationToken = token;
    }
}
