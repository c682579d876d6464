using UnityEngine;

/// <summary>
/// Label near a wall being placed showing the gold its placement costs.
/// </summary>
public class WallCost : MonoBehaviour
{
	public UILabel costLabel;

	private int goldCost;

	public int GoldCost
	{
		get { return goldCost; }
	}

	void Awake()
	{
		if (costLabel == null)
			costLabel = GetComponentInChildren<UILabel>();
	}

	public void SetGoldCost(int cost)
	{
		goldCost = cost;
		if (costLabel == null)
			costLabel = GetComponentInChildren<UILabel>();
		if (costLabel != null)
			costLabel.text = cost.ToString();
	}
}
