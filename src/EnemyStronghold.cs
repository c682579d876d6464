/*
 * Keeps a static reference to the stronghold screen while it is enabled. After the seventh mission
 * of the first campaign, it also shows a faction-specific tutorial guide once.
 */
using DeltaDNA;
using UnityEngine;

public class EnemyStronghold : MonoBehaviour
{
	public static EnemyStronghold instance;

	public UIProgressBar raidProgressBar;
	public UILabel raidProgressLabel;
	public UISprite raidProgressBarFilled;
	public UISprite raidProgressBarEmpty;

	public UILabel raidTime;

	public GameObject progressAward;
	public GameObject[] raidStars = new GameObject[3];

	public UILabel attackTargetLabel;

	public UISprite leaderHealthbar;

	public UIProgressBar lootGoldProgressBar;
	public UILabel lootGoldLabel;
	public UISprite lootGoldBar;
	public GameObject lootGold;

	public UIProgressBar lootRumProgressBar;
	public UILabel lootRumLabel;
	public UISprite lootRumBar;

	public UILabel lootBrawlLabel;
	public UISprite lootBrawlBar;

	public UIGrid squadButtons;
	public GameObject victoryEffect;

	void OnEnable()
	{
		instance = this;

		// The PlayerPrefs key is written before the guide is shown, so later enables skip the tip.
		if (RaidManager.LastCampaignId == "CAMPAIGN1_MISSION7" && !PlayerPrefs.HasKey("FTUE_LEVEL7_TIP"))
		{
			PlayerPrefs.SetInt("FTUE_LEVEL7_TIP", 1);
			var text = "HUMANS_LEVEL7_TIP";
			// Tip text and guide fall back to the human version when GameManager is missing.
			if (GameManager.Instance != null && GameManager.Instance.Faction == Faction.ALIENS)
				text = "ALIENS_LEVEL7_TIP";

			TutorialsManager.Instance.ShowTutorialGuide(GameManager.Instance != null && GameManager.Instance.IsAlien() ? eTutorialGuide.ALIEN_FACTION : eTutorialGuide.HUMAN_FACTION, text);
		}
	}

	void OnDisable()
	{
		// A newer instance may already hold the static slot, so it is cleared only if it still
		// points here.
		if (instance == this)
			instance = null;
	}
}
