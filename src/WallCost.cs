using UnityEngine;

/// <summary>
/// Label near a wall being placed showing the gold its placement costs.
/// </summary>
public class WallCost : MonoBehaviour
{
	public UILabel costLabel;

	void Awake()
	{
		if (costLabel == null)
			costLabel = GetComponentInChildren<UILabel>();
	}

	public void SetGoldCost(int cost)
	{
		if (costLabel == null)
			costLabel = GetComponentInChildren<UILabel>();
		if (costLabel != null)
			costLabel.text = cost.ToString();
	}
}
