using UnityEngine;

/// <summary>
/// Parts of the mansion flag prefab: the alien overlay is shown over the country flag for the alien
/// faction.
/// </summary>
public class FlagPrefabInfo : MonoBehaviour
{
	public GameObject alienOverlay;

	public bool AlienOverlayShown { get; private set; }

	public void ShowAlienOverlay(bool show)
	{
		AlienOverlayShown = show;
		if (alienOverlay != null)
			alienOverlay.SetActive(show);
	}
}
