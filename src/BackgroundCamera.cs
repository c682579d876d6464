using UnityEngine;

/// <summary>
/// Camera drawing the backdrop behind the loading screen and menus; GUIManager turns it off while
/// the loading screen is up and GameManager turns it on again for a restart.
/// </summary>
public class BackgroundCamera : MonoBehaviour
{
	public static BackgroundCamera instance;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
