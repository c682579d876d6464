using UnityEngine;

/// <summary>
/// Battle HUD effects played as clips of the layer's Animation: stars won, loot gained, low time,
/// leader spawned or killed, and a card's cooldown ending. Init shows no stars.
/// </summary>
public class BattleHudAnimation : MonoBehaviour
{
	public GameObject[] stars;

	public string StarGainedAnim = "Battle_Star_Gained_";
	public string GoldGainedAnim = "Battle_Gold_Gained";
	public string RumGainedAnim = "Battle_Rum_Gained";
	public string LowTimeAnim = "Battle_Low_Time";
	public string LeaderSpawnedAnim = "Battle_Leader_Spawned";
	public string LeaderKilledAnim = "Battle_Leader_Killed";

	private Animation _anim;

	void Awake()
	{
		_anim = GetComponent<Animation>();
	}

	public void Init()
	{
		if (stars != null)
		{
			for (int i = 0; i < stars.Length; i++)
			{
				if (stars[i])
				{
					NGUITools.SetActive(stars[i], false);
				}
			}
		}
	}

	/// <summary>
	/// Shows the first starAmount stars; the clip of the last one plays, e.g. "Battle_Star_Gained_2".
	/// </summary>
	public void PlayStarGained(int starAmount)
	{
		if (stars != null)
		{
			for (int i = 0; i < stars.Length; i++)
			{
				if (stars[i])
				{
					NGUITools.SetActive(stars[i], i < starAmount);
				}
			}
		}
		Play(StarGainedAnim + starAmount);
	}

	public void PlayGoldGained()
	{
		Play(GoldGainedAnim);
	}

	public void PlayRumGained()
	{
		Play(RumGainedAnim);
	}

	public void PlayLowTime()
	{
		Play(LowTimeAnim);
	}

	public void PlayLeaderSpawned()
	{
		Play(LeaderSpawnedAnim);
	}

	public void PlayLeaderKilled()
	{
		Play(LeaderKilledAnim);
	}

	public void PlayCooldownCompletedAnimation(string animName)
	{
		Play(animName);
	}

	private void Play(string clipName)
	{
		if (_anim == null)
		{
			_anim = GetComponent<Animation>();
		}
		if (_anim == null || string.IsNullOrEmpty(clipName) || _anim.GetClip(clipName) == null)
		{
			return;
		}
		_anim.Play(clipName);
	}
}
