/*
 * Decides when to offer the store rating prompt, using PlayerPrefs keys. SaveData stamps the
 * current local time and a wait in days. The two checks then test either progress thresholds or
 * the elapsed wait. Both OnRateMe and OnCancel set the RateMe key, which makes every later check
 * return false.
 */
using System;
using DeltaDNA;
using UnityEngine;

public class RateMeData
{
    public const string URL = "https://play.google.com/store/apps/details?id=com.example.game";
    public const string KEY_RATE_ME = "RateMe";

    /// <summary>
    /// Each time part is stored under its own key, and CanShowRateMeWithTime rebuilds the date from
    /// these keys.
    /// </summary>
    public static void SaveData(int passDay = 14)
    {
        DateTime now = DateTime.Now;
        PlayerPrefs.SetInt("Year", now.Year);
        PlayerPrefs.SetInt("Month", now.Month);
        PlayerPrefs.SetInt("Day", now.Day);
        PlayerPrefs.SetInt("Hour", now.Hour);
        PlayerPrefs.SetInt("Minute", now.Minute);
        PlayerPrefs.SetInt("Second", now.Second);
        PlayerPrefs.SetInt("PassDay", passDay);
    }

    public static bool CanShowRateMe()
    {
        if (PlayerPrefs.HasKey(KEY_RATE_ME))
        {
            return false;
        }

        // Requires at least 6 completed levels in CAMPAIGN1 and at least 4 PVP wins.
        if (GameManager.Instance.CampaignMissions.GetCampaignCompleteLevelCount(GameManager.Instance.CampaignMissions.GetCampaign("CAMPAIGN1")) >= 6
            && AchievementManager.Instance.PVPWins >= 4)
        {
            return true;
        }

        return false;
    }

    public static bool CanShowRateMeWithTime()
    {
        // Returns false until SaveData has run at least once.
        if (!PlayerPrefs.HasKey("Year") || PlayerPrefs.HasKey(KEY_RATE_ME))
        {
            return false;
        }

        int year = PlayerPrefs.GetInt("Year");
        int month = PlayerPrefs.GetInt("Month");
        int day = PlayerPrefs.GetInt("Day");
        int hour = PlayerPrefs.GetInt("Hour");
        int minute = PlayerPrefs.GetInt("Minute");
        int second = PlayerPrefs.GetInt("Second");
        DateTime lastDate = new DateTime(year, month, day, hour, minute, second);

        TimeSpan timeDif = DateTime.Now.Subtract(lastDate);
        int passDay = PlayerPrefs.GetInt("PassDay");
        // Counts whole days only. For example, a stamp 13 days and 23 hours old gives 13, which
        // fails the default wait of 14.
        return timeDif.Days >= passDay;
    }

    public static void OnRateMe()
    {
        Application.OpenURL(URL);
        PlayerPrefs.SetInt(KEY_RATE_ME, 1);
        // Writes to disk immediately so the prompt stays suppressed even if the app exits before
        // PlayerPrefs flushes on its own.
        PlayerPrefs.Save();
    }

    public static void OnCancel()
    {
        PlayerPrefs.SetInt(KEY_RATE_ME, 1);
        PlayerPrefs.Save();
    }
}
