/*
 * A button that asks AdController to show an ad for the configured reward type and daily mission.
 * It shows at most one ad per button and dims itself while unavailable.
 */
using UnityEngine;
using com.ootii.Messages;
using DeltaDNA;

public class WatchAdButton2 : MonoBehaviour
{
    public AdController.RewardType _reward;
    public DailyMissionItem _dailyMission;
    public UISprite background;

    bool adEnabled = true;

    void Start()
    {
        if(_reward == AdController.RewardType.BATTLE_END_BONUS)
        {
            int progress = RaidManager.Instance.RaidProgressPercent;

            // Battle-end bonus ads need at least 25% raid progress; at 24 the ad is disabled and
            // the background dims to 0.25 alpha.
            if (progress < 25)
                adEnabled = false;
        }

        if(background)
        {
            background.alpha = adEnabled ? 1.0f : 0.25f;
        }
    }

    void OnClick()
    {
        if (adEnabled)
            AdController.ShowAd(_reward, _dailyMission);

        // Disabled after any click, so a later click never shows a second ad.
        adEnabled = false;

        if (background)
        {
            background.alpha = 0.25f;
        }

        if(_reward == AdController.RewardType.BATTLE_END_BONUS)
        {
            PirateEventCreator.FirstTimeExperience(38);
        }
    }
}
