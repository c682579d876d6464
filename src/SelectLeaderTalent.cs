using UnityEngine;

/// <summary>
/// Talent button of the leaders' lounge: a tap adds a pending point to its talent group in the
/// LeaderTalents panel, unless the button is disabled.
/// </summary>
public class SelectLeaderTalent : MonoBehaviour
{
	public LeaderTalents.LeaderTalentGroup talentGroup;
	public TalentTypes talent;
	public bool disabled;

	void OnClick()
	{
		if (disabled)
		{
			return;
		}
		LeaderTalents lounge = NGUITools.FindInParents<LeaderTalents>(gameObject);
		if (lounge)
		{
			lounge.SkillSelected(talentGroup, talent);
		}
	}
}
