using UnityEngine;

/// <summary>
/// The league window. ShowBrawl shows the result of the last league while its skulls wait to be
/// collected, otherwise the player's league group; ShowTopList shows the league top lists.
/// </summary>
public class ShowLeaguePanel : MonoBehaviour
{
	public BrawlEndResult endResult;
	public ShowMyLeagueGroup myGroup;
	public ShowLeagueTopListPanel topList;

	void Start()
	{
		ShowBrawl();
	}

	public void ShowBrawl()
	{
		bool pendingReward = GameManager.Instance != null && GameManager.Instance.LeaguePendingSkulls > 0;
		if (endResult)
		{
			NGUITools.SetActive(endResult.gameObject, pendingReward);
		}
		if (myGroup)
		{
			NGUITools.SetActive(myGroup.gameObject, !pendingReward);
		}
		if (topList)
		{
			NGUITools.SetActive(topList.gameObject, false);
		}
	}

	public void ShowTopList()
	{
		if (endResult)
		{
			NGUITools.SetActive(endResult.gameObject, false);
		}
		if (myGroup)
		{
			NGUITools.SetActive(myGroup.gameObject, false);
		}
		if (topList)
		{
			NGUITools.SetActive(topList.gameObject, true);
		}
	}
}
