/*
 * Shows a gold-cost label in the UI that follows a wall piece across the screen. Start
 * instantiates the label panel under the GUI anchor and caches its WallCost component. SetCost
 * forwards values to that component, LateUpdate repositions the label each frame, and OnDestroy
 * removes it along with this object.
 */
using UnityEngine;

public class WallChecker : MonoBehaviour
{
	private GameObject WallCostPrefab;
	private WallCost WallCostScript;
	private Transform WallCostTransform;
	private Transform cachedTransform;

	private void Start()
	{
		cachedTransform = transform;
		// Despite its name, WallCostPrefab holds the live instance, which is why OnDestroy
		// destroys it.
		if (WallCostPrefab == null)
		{
			WallCostPrefab = (GameObject)Instantiate(Resources.Load("GUI/Panels/WallCost"));
			if (WallCostPrefab != null)
			{
				WallCostTransform = WallCostPrefab.transform;
				if (GUIManager.Instance.uiAnchor)
				{
					WallCostTransform.parent = GUIManager.Instance.uiAnchor.transform;
					WallCostTransform.localPosition = Vector3.zero;
					WallCostTransform.localScale = Vector3.one;
				}

				WallCostScript = WallCostPrefab.GetComponent<WallCost>();
			}
		}
	}

	public void SetCost(int cost) 
	{
		// Before Start has run, or if the panel failed to load, the cost is dropped.
		if (WallCostScript != null)
		{
			WallCostScript.SetGoldCost(cost);
		}
	}

	private void OnDestroy()
	{
		// Remove the wall cost display
		if (WallCostPrefab != null)
		{
			Destroy(WallCostPrefab);
		}
	}

	/// <summary>
	/// Runs in LateUpdate so the label tracks the wall after this frame's movement, 1.5 units above
	/// it.
	/// </summary>
	private void LateUpdate()
	{
		if (WallCostPrefab != null)
		{
			var position = ToolKit.GetPositionOnScreen(cachedTransform.position + Vector3.up * 1.5f);
			// Only the screen x and y are used, with z fixed at 0 inside the anchor.
			WallCostTransform.localPosition = new Vector3(position.x, position.y, 0f);
		}
	}
}
