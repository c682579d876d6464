/*
 * The leader tab. In Start it hooks the buttons and selects the current leader, falling back to
 * LEADER_WALKER_LE_PLANC when none is set. Selecting a leader fills the name, description, image
 * and stats, then sets the buttons from its buy state. Unlocking spends skulls, stores the
 * UNLOCKED state and saves it. Switching makes an owned leader the active one.
 */
using UnityEngine;

/// <summary>
/// Leader tab of the leaders' lounge: a button per leader; the selected one shows its name,
/// description and stats. A locked leader can be unlocked for skulls, an unlocked one made the
/// active leader.
/// </summary>
public class LeaderShopLeaderTab : LeaderStatsBase
{
	/// <summary>
	/// Paired by index with leaderButtons. The button at index i selects leaders[i].
	/// </summary>
	public UnitTypes[] leaders = new UnitTypes[0];
	public GameObject[] leaderButtons = new GameObject[0];

	public UILabel nameLabel;
	public UILabel descriptionLabel;
	public UILabel priceLabel;
	public GameObject unlockButton;
	public GameObject switchButton;
	public GameObject activeMarker;
	public LeaderStatsIndicator statsIndicator;

	public UnitTypes selectedLeader { get; private set; }

	void Start()
	{
		// Buttons past the end of either array get no handler.
		for (int i = 0; i < leaderButtons.Length && i < leaders.Length; i++)
		{
			if (leaderButtons[i])
			{
				UIEventListener.Get(leaderButtons[i]).onClick += OnLeaderButtonClicked;
			}
		}
		if (unlockButton)
		{
			UIEventListener.Get(unlockButton).onClick += OnUnlockClicked;
		}
		if (switchButton)
		{
			UIEventListener.Get(switchButton).onClick += OnSwitchClicked;
		}
		UnitTypes current = LeaderManager.Instance.Leader;
		SelectLeader(current != UnitTypes.NONE ? current : UnitTypes.LEADER_WALKER_LE_PLANC);
	}

	private void OnLeaderButtonClicked(GameObject go)
	{
		int index = System.Array.IndexOf(leaderButtons, go);
		if (index >= 0 && index < leaders.Length)
		{
			SelectLeader(leaders[index]);
		}
	}

	public void SelectLeader(UnitTypes leader)
	{
		selectedLeader = leader;
		SetLeaderImage(leader);
		if (nameLabel)
		{
			nameLabel.text = Language.Get(UnitLocalization.GetUnitName(leader), "Units");
		}
		if (descriptionLabel)
		{
			descriptionLabel.text = GetLeaderDescription(leader);
		}
		if (statsIndicator)
		{
			statsIndicator.Refresh(leader);
		}
		UpdateButtons();
	}

	private void UpdateButtons()
	{
		BuyStates state = LeaderManager.Instance.GetLeaderBuyState(selectedLeader);
		// A leader counts as owned in the UNLOCKED and BOUGHT states alike.
		bool owned = state == BuyStates.UNLOCKED || state == BuyStates.BOUGHT;
		bool active = LeaderManager.Instance.Leader == selectedLeader;
		if (unlockButton)
		{
			// The unlock button shows only for LOCKED leaders. Switch shows only for owned leaders
			// that are not active, and the marker only for the active one.
			NGUITools.SetActive(unlockButton, state == BuyStates.LOCKED);
		}
		if (priceLabel)
		{
			priceLabel.text = LeaderManager.Instance.GetLeaderUnlockPrice(selectedLeader).ToString();
		}
		if (switchButton)
		{
			NGUITools.SetActive(switchButton, owned && !active);
		}
		if (activeMarker)
		{
			NGUITools.SetActive(activeMarker, active);
		}
	}

	private void OnUnlockClicked(GameObject go)
	{
		// A second click after unlocking, or a click on an owned leader, does nothing.
		if (LeaderManager.Instance.GetLeaderBuyState(selectedLeader) != BuyStates.LOCKED)
		{
			return;
		}
		int price = LeaderManager.Instance.GetLeaderUnlockPrice(selectedLeader);
		if (GameManager.Instance.Skulls < price)
		{
			// The dialog gets the shortfall: a price of 50 with 30 skulls passes 20.
			GUIManager.Instance.ShowNotEnoughSkullsDialog(price - GameManager.Instance.Skulls);
			return;
		}
		// Skulls are taken before the state is set and saved. The switch button appears through
		// the refresh that follows.
		GameManager.Instance.Skulls -= price;
		LeaderManager.Instance.SetLeaderState(selectedLeader, BuyStates.UNLOCKED);
		LeaderManager.Instance.SaveLeaderData();
		UpdateButtons();
	}

	private void OnSwitchClicked(GameObject go)
	{
		BuyStates state = LeaderManager.Instance.GetLeaderBuyState(selectedLeader);
		if (state != BuyStates.UNLOCKED && state != BuyStates.BOUGHT)
		{
			return;
		}
		// Setting the leader saves it and tells the listeners.
		LeaderManager.Instance.Leader = selectedLeader;
		UpdateButtons();
	}
}
