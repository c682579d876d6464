using UnityEngine;

/// <summary>
/// Visit or fight button for another player's stronghold: sets that player as the PvP target of
/// the squad selection screen and opens it; the screen checks the target and loads the stronghold.
/// </summary>
public class LoadFriendStronghold : MonoBehaviour
{
	private string playerId = string.Empty;
	private string playerName = string.Empty;
	// A league (brawl) match rather than a plain PvP battle.
	private bool brawl;
	private PirateEventCreator.VisitSource source = PirateEventCreator.VisitSource.Unknown;

	internal void SetData(string id, string name, bool isBrawl = false)
	{
		playerId = id;
		playerName = name;
		brawl = isBrawl;
	}

	internal void SetName(string name)
	{
		playerName = name;
	}

	internal void SetSource(PirateEventCreator.VisitSource visitSource)
	{
		source = visitSource;
	}

	void OnClick()
	{
		if (!NetworkManager.IsObjectId(playerId) || GameManager.Instance == null || GameManager.Instance.IsCurrentPlayer(playerId))
		{
			return;
		}
		PirateEventCreator.HowPlayerEndedHere = source;
		SquadSelectionScreen.isPvp = true;
		SquadSelectionScreen.pvpTarget = playerId;
		SquadSelectionScreen.pvpPlayerName = playerName;
		SquadSelectionScreen.isPvpABrawl = brawl;
		GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SQUAD_SELECTION_SCREEN);
	}
}
