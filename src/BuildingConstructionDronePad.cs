using UnityEngine;

/// <summary>
/// Carpenter building whose drone flies to a building under construction and hovers over it until
/// the work is done, then flies home and sleeps on its pad.
/// </summary>
public class BuildingConstructionDronePad : Building
{
	public GameObject drone;
	public float droneSpeed = 8f;
	public float hoverHeight = 6f;

	private GameObject currentTarget;
	private bool constructing;

	/// <summary>
	/// Finds the drone among the model's children when none was assigned.
	/// </summary>
	public void FindMyDrone()
	{
		if (drone != null)
			return;

		foreach (Transform t in GetComponentsInChildren<Transform>(true))
		{
			if (t != cachedTransform && t.name.ToLowerInvariant().Contains("drone"))
			{
				drone = t.gameObject;
				return;
			}
		}
	}

	public void SetDroneParent(Transform parent)
	{
		FindMyDrone();
		if (drone != null && parent != null)
			drone.transform.parent = parent;
	}

	public bool IsConstructing()
	{
		return constructing;
	}

	public GameObject GetCurrentTarget()
	{
		return currentTarget;
	}

	public void StartConstructing(GameObject target)
	{
		if (target == null)
			return;

		FindMyDrone();
		currentTarget = target;
		constructing = true;

		CarpenterSleepingParticle sleep = GetComponentInChildren<CarpenterSleepingParticle>();
		if (sleep != null)
			sleep.StopSleep();
	}

	protected override void Update()
	{
		base.Update();

		if (!constructing)
			return;

		Building building = currentTarget != null ? currentTarget.GetComponent<Building>() : null;
		if (building == null || !building.Upgrading)
		{
			ReturnHome();
			return;
		}

		if (drone != null)
		{
			Vector3 to = building.cachedTransform.position + Vector3.up * hoverHeight;
			drone.transform.position = Vector3.MoveTowards(drone.transform.position, to, droneSpeed * Time.deltaTime);
		}
	}

	private void ReturnHome()
	{
		constructing = false;
		currentTarget = null;

		if (drone != null)
			drone.transform.localPosition = Vector3.zero;

		CarpenterSleepingParticle sleep = GetComponentInChildren<CarpenterSleepingParticle>();
		if (sleep != null)
			sleep.StartSleep();
	}
}
