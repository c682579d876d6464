using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Marker over an unblocked area telling the player the forest can be regrown there. It floats at
/// the given height above the area and removes itself after its lifetime.
/// </summary>
public class ForestIndicator : MonoBehaviour
{
	private static List<ForestIndicator> allIndicators = new List<ForestIndicator>();

	public GridBlocker Blocker { get; private set; }
	public float TimeLeft { get; private set; }

	public static int Count
	{
		get { return allIndicators.Count; }
	}

	public static ForestIndicator Create(GridBlocker blocker, float lifetime, float height)
	{
		GameObject go = null;
		Object res = Resources.Load("Misc/ForestIndicator");
		if (res != null)
			go = Instantiate(res) as GameObject;
		if (go == null)
			go = new GameObject("ForestIndicator");

		ForestIndicator indicator = go.GetComponent<ForestIndicator>();
		if (indicator == null)
			indicator = go.AddComponent<ForestIndicator>();

		indicator.Blocker = blocker;
		indicator.TimeLeft = lifetime;
		if (blocker != null)
			go.transform.position = blocker.transform.position + Vector3.up * height;
		allIndicators.Add(indicator);
		return indicator;
	}

	public static void RemoveAllIndicators()
	{
		List<ForestIndicator> copy = new List<ForestIndicator>(allIndicators);
		foreach (ForestIndicator indicator in copy)
		{
			if (indicator != null)
				indicator.Remove();
		}
		allIndicators.Clear();
	}

	/// <summary>
	/// Removes this marker and clears the blocker's reference to it.
	/// </summary>
	public void Remove()
	{
		allIndicators.Remove(this);
		if (Blocker != null && Blocker.indicator == this)
			Blocker.indicator = null;
		Destroy(gameObject);
	}

	void Update()
	{
		TimeLeft -= Time.deltaTime;
		if (TimeLeft <= 0f)
			Remove();
	}

	void OnDestroy()
	{
		allIndicators.Remove(this);
	}
}
