using UnityEngine;

/// <summary>
/// A consumable that works on an area for a while: it shows its area particle at the placed
/// position for the effect duration and plays the placement sound.
/// </summary>
public abstract class AreaPlaceableItem : PlaceableItem
{
	protected void ShowArea(string particlePath, Vector3 position, float duration)
	{
		Object particleResource = Resources.Load(particlePath);
		if (particleResource)
		{
			GameObject particle = Instantiate(particleResource, position, Quaternion.identity) as GameObject;
			if (particle)
				Destroy(particle, duration);
		}

		if (!string.IsNullOrEmpty(_placementSound) && AudioManager.sharedInstance != null)
			AudioManager.sharedInstance.PlaySound(_placementSound, true);
	}
}
