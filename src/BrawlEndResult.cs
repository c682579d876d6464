/*
 * Fills the brawl result screen from GameManager league state and pays out the pending skull
 * reward. Start compares the current and previous league level to pick a promote, demote or stay
 * message (green, red or white). It then shows the division, rank, reward and the trophy that
 * matches the level. Collect sends a request whose reply plays effects, adds the pending skulls to
 * the balance, zeroes them and refreshes the panel.
 */
using UnityEngine;

public class BrawlEndResult : MonoBehaviour 
{

  public ShowLeaguePanel panel;
  public UILabel header;
  public UILabel message;
  public UILabel tierLabel;
  public UISprite[] trophyLeft;
  public UISprite[] trophyRight;
  public UILabel rank;
  public UILabel rewardAmount;

	// Use this for initialization
	void Start () 
  {
    header.text = Language.Get("BRAWL_RESULTS_TITLE");

    if (GameManager.Instance.LeagueLevel > GameManager.Instance.LeaguePreviousLevel)
    {
      message.text = Language.Get("BRAWL_RESULTS_PROMOTE");
      message.color = Color.green;
    }
    else
    if (GameManager.Instance.LeagueLevel < GameManager.Instance.LeaguePreviousLevel)
    {
      message.text = Language.Get("BRAWL_RESULTS_DEMOTE");
      message.color = Color.red;
    }
    else
    {
      message.text = Language.Get("BRAWL_RESULTS_STAY");
      message.color = Color.white;
    }

    // LeagueLevel is zero-based while the text keys start at 1, so level 0 reads DIVISION_1_NAME.
    tierLabel.text = Language.Get("DIVISION_" + (GameManager.Instance.LeagueLevel + 1) + "_NAME");

    // The stored position is zero-based, so position 2 shows as rank 3.
    rank.text = Language.Get("BRAWL_RESULTS_RANK").Replace("{X}", (GameManager.Instance.LeaguePreviousPosition + 1).ToString());
    rewardAmount.text = "+" + GameManager.Instance.LeaguePendingSkulls.ToString();

    // trophyRight is indexed with trophyLeft's count, so it needs at least as many entries; only
    // the sprite at the LeagueLevel index stays active on each side.
    for (int i = 0; i < trophyLeft.Length; i++)
    {
      NGUITools.SetActive(trophyLeft[i].gameObject, (GameManager.Instance.LeagueLevel == i));
      NGUITools.SetActive(trophyRight[i].gameObject, (GameManager.Instance.LeagueLevel == i));
    }
	}

  public void Collect()
  {
    NetworkManager.Instance.SecureRequest(new CollectLeagueSkullRequest(OnSkullCollectReceived));
  }

  private void OnSkullCollectReceived(string data)
  {
    // Unity's overloaded equality is true once this component is destroyed, so a reply that
    // arrives after the screen has closed does nothing.
    if (this == null) return;

    // Spawn skull spray
    if (rewardAmount != null)
    {
      var skullSpray = Resources.Load("Particles/DailyMissions/CollectDailyMission");
      if (skullSpray)
      {
        var objOriginalPos = rewardAmount.cachedTransform.position;
        var objSpray = Instantiate(skullSpray, objOriginalPos, Quaternion.identity) as GameObject;

        if (objSpray != null)
        {
          if (rewardAmount.cachedTransform.parent && rewardAmount.cachedTransform.parent.parent)
          {
            objSpray.transform.parent = rewardAmount.cachedTransform.parent.parent;
          }

          objSpray.transform.position = objOriginalPos;
          objSpray.transform.localScale = Vector3.one;

          Destroy(objSpray, 4.0f);
        }
      }
    }

    // Play SFX
    AudioManager.sharedInstance.PlaySound("general_confirm");

    // Update skull balance
    GameManager.Instance.Skulls += GameManager.Instance.LeaguePendingSkulls;

    // This is read before the pending amount is zeroed below, so the reward event reports the
    // skulls just collected.
    int skullChange = GameManager.Instance.LeaguePendingSkulls;
    PirateEventCreator.CollectReward("TOURNAMENT", 0, 0, skullChange, 0, 0);

    GameManager.Instance.playerData.LeaguePendingSkulls = 0;
    
    // Refresh to update page
    if (panel) panel.ShowBrawl();

    GUIManager.Instance.HideBrawlIndicator();
  }
}
