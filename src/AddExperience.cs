/*
 * Each click adds the fixed Amount to the game manager's XP.
 */
using UnityEngine;

public class AddExperience : MonoBehaviour
{
	public int Amount;
	
	void OnClick()
	{
		GameManager.Instance.XP += Amount;
	}
}
