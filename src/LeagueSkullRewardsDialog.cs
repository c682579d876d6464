/*
 * Exposes reward rows that a caller fills with rank and skull text, and destroys its own object
 * when closed.
 */
using UnityEngine;

public class LeagueSkullRewardsDialog : MonoBehaviour
{
	[System.Serializable]
	public class Container
	{
		public GameObject gameObject;
		public UILabel skulls;
		public UILabel rank;
	}

	public UIGrid grid;
	public Container[] containers;

	public void CloseClicked()
	{
		Destroy(this.gameObject);
	}
}
