/*
 * Shows this object only when the player has no Facebook id.
 */
using UnityEngine;

public class DisplaySocialInfoOnMap:MonoBehaviour
{
	void Start()
	{
		NGUITools.SetActive(gameObject, string.IsNullOrEmpty(GameManager.Instance.FacebookId));
	}
}
