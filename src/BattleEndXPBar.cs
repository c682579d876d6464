/*
 * Animates the leader's XP bar on the battle-end screen, starting from the stored previous XP and
 * level and running up to the leader's current XP and level. Fill blanks the bar when there is no
 * leader. Otherwise it starts the FillXPBar coroutine, which plays particles and a looping sound,
 * pauses at each level-up and stops at the maximum level. The sound object is kept in fillAudio so
 * that OnDestroy can remove it if the animation is cut short.
 */
using UnityEngine;
using System.Collections;

public class BattleEndXPBar : MonoBehaviour 
{
	public UISlider	xpSlider;					//Slider
	public UILabel	xpLabel;					//Label
	public UILabel	xpLevel;					//Level label
	public Transform master;					//master object to attach particles to

	private GameObject fillAudio;				//looping fill sound object while the bar animates

	void OnDestroy()
	{
		if(fillAudio != null)
		{
			Destroy(fillAudio);
			fillAudio = null;
		}
	}

	public void Fill()
	{
		if(LeaderManager.Instance.Leader == UnitTypes.NONE)
		{
			xpSlider.value = 0;
			xpLabel.text = string.Empty;
			xpLevel.text = string.Empty;
		}
		else
		{
			StartCoroutine(FillXPBar());
		}
	}
	
	IEnumerator FillXPBar()
	{
		// The bar starts from the values saved before the battle, not from the current ones.
		float temp_xp = LeaderManager.Instance.previousXP;
		int temp_level = LeaderManager.Instance.previousLevel;

		if(temp_level == LeaderManager.LEADER_MAX_LEVEL)
		{
			xpSlider.value = 1;
			xpLevel.text = string.Empty + temp_level;
			xpLabel.text = Language.Get("LEADER_MAX_LEVEL", Language.Sections.Units);
			yield break;
		}

		float speed = 0.25f;
		int requiredxp1 = 0;
		int requiredxp2 = 0;
		LeaderXPLevelData data1;
		if(LeaderManager.Instance.leaderXPLevels.TryGetValue(temp_level, out data1))
		{
			requiredxp1 = data1.requiredxp;
		}
		LeaderXPLevelData data2;
		if(LeaderManager.Instance.leaderXPLevels.TryGetValue(temp_level+1, out data2))
		{
			requiredxp2 = data2.requiredxp;
		}
		// The bar shows progress inside the current level's band. If level 3 needs 100 and level 4
		// needs 250, currSize is 150, and a previousXP of 175 gives a value of 0.5 and the label
		// "175 / 250".
		int currSize = requiredxp2 - requiredxp1;
		xpSlider.value = (temp_xp - requiredxp1) / currSize;
		xpLabel.text = Mathf.CeilToInt(temp_xp) + " / " + requiredxp2;
		xpLevel.text = string.Empty + temp_level;

		float xpBarDelay = 3;
		yield return new WaitForSeconds(xpBarDelay);

		GameObject particle = Instantiate(Resources.Load("Particles/GUI/GainXpBarParticle")) as GameObject;
		particle.transform.parent = xpSlider.thumb.transform;
		particle.transform.localPosition = Vector3.zero;
		Transform origin = particle.transform.GetChild(0);
		origin.localPosition = new Vector3(origin.localPosition.x + 0.01f, origin.localPosition.y, origin.localPosition.z);


		GameObject audioObj = new GameObject();
		// Unity stops a MonoBehaviour's coroutines when its object is destroyed, so the cleanup at
		// the end would not run; keeping the object here lets OnDestroy remove it.
		fillAudio = audioObj;
		audioObj.transform.position = Vector3.zero;
		AudioSource source = audioObj.AddComponent<AudioSource>();
		source.clip = Resources.Load("SFX/gain_xp") as AudioClip;
		source.loop = true;
		source.Play();
		
		// The loop runs until both the shown XP reaches Leader_XP and the shown level reaches
		// Leader_XPLevel; either one lagging keeps it going.
		while(Mathf.CeilToInt(temp_xp) < LeaderManager.Instance.Leader_XP ||
		      temp_level < LeaderManager.Instance.Leader_XPLevel)
		{
			// Each second adds a quarter of the band, so one level takes about four seconds to
			// fill whatever its size.
			temp_xp += currSize * speed * Time.deltaTime;
			
			if(requiredxp2 <= temp_xp)
			{
				xpSlider.value = 1;
				xpLabel.text = requiredxp2 + " / " + requiredxp2;
				
				GameObject par1 = Instantiate(Resources.Load("Particles/GUI/LevelUpBarParticle")) as GameObject;
				par1.transform.parent = xpLevel.transform.parent;
				par1.transform.localPosition = Vector3.zero;
				GameObject par2 = Instantiate(Resources.Load("Particles/GUI/LevelUpHeroParticle")) as GameObject;
				par2.transform.parent = master;
				par2.transform.localPosition = Vector3.zero;
				AudioManager.sharedInstance.PlaySound("SFX/gain_level", true);
				
				// The loop sound stays paused through the two-second level-up wait and resumes
				// once the next band is set.
				source.Pause();
				
				yield return new WaitForSeconds(2);
				
				temp_level++;
				xpLevel.text = string.Empty + temp_level;

				// Reaching the maximum level ends the animation on a full bar, even if the loop
				// condition still holds.
				if(temp_level == LeaderManager.LEADER_MAX_LEVEL)
				{
					xpSlider.value = 1;
					break;
				}

				// The old target becomes the floor of the next band, and the band's new target is
				// read from leaderXPLevels.
				requiredxp1 = requiredxp2;
				if(LeaderManager.Instance.leaderXPLevels.TryGetValue(temp_level+1, out data2))
				{
					requiredxp2 = data2.requiredxp;
				}
				currSize = requiredxp2 - requiredxp1;
				
				source.Play();
			}
			
			// Clamping keeps the last frame from overshooting the real XP, so the final label
			// matches Leader_XP.
			temp_xp = Mathf.Clamp(temp_xp, 0, LeaderManager.Instance.Leader_XP);
			xpSlider.value = (temp_xp - (float)requiredxp1)/(float)currSize;
			xpLabel.text = Mathf.CeilToInt(temp_xp) + " / " + requiredxp2;
			
			yield return null;
		}
		
		Destroy(audioObj);
		Destroy(particle);
	}
}
