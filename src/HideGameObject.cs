/*
 * Deactivates its own GameObject on the first frame it is active.
 */
using UnityEngine;

public class HideGameObject : MonoBehaviour 
{
	void Update()
	{
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
		}
	}
}
