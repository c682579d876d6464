using UnityEngine;

/// <summary>
/// A tutorial run in the player's own stronghold: it waits for the stronghold with no in-game
/// panel open, and its guide speaks lines keyed by the player's faction.
/// </summary>
public abstract class StrongholdTutorial : TutorialBase
{
	/// <summary>
	/// True in the player's stronghold while no in-game panel is open.
	/// </summary>
	protected static bool IsStrongholdIdle()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null)
			return false;

		if (!TutorialsManager.Instance.InPlayerStronghold())
			return false;

		return GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE;
	}

	/// <summary>
	/// The text key for the player's faction: "HUMAN" or "ALIEN" before the key.
	/// </summary>
	protected static string FactionKey(string key)
	{
		return (GameManager.Instance.Faction == Faction.HUMANS ? "HUMAN" : "ALIEN") + key;
	}

	/// <summary>
	/// The faction's guide speaks the faction's line for the key.
	/// </summary>
	protected void Speak(string key)
	{
		ShowSpeechBubble(FactionKey(key), false, null, TutorialGuideBase.GetFactionTutorialType(), false);
	}

	/// <summary>
	/// Starts from the first step half a second from now.
	/// </summary>
	public override void PrepareFirstRun()
	{
		StartDelay = 0.5f;
		StartTime = Time.time;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
	}

	/// <summary>
	/// Checks for an abort; true once the start delay is over.
	/// </summary>
	protected bool ReadyToRun()
	{
		CheckForAbort();
		return Time.time >= AllowRunFromTime;
	}

	/// <summary>
	/// Highlights the element.
	/// </summary>
	protected void Highlight(eHLElement element)
	{
		toHighlight.Clear();
		toHighlight.element = element;
		TutorialsManager.Instance.HighlightElement(ref toHighlight);
	}

	/// <summary>
	/// Highlights the building of the type and moves the camera to it.
	/// </summary>
	protected void HighlightBuilding(eBuildingType type)
	{
		toHighlight.Clear();
		toHighlight.element = eHLElement.BUILDING;
		toHighlight.buildingType = type;
		TutorialsManager.Instance.HighlightElement(ref toHighlight);
		if (RtsCamera.instance)
		{
			Building building = Building.GetBuilding(type);
			if (building)
				RtsCamera.instance.JumpTo(building.cachedTransform.position);
		}
	}

	/// <summary>
	/// Aborts once the player has left the stronghold; true when it did.
	/// </summary>
	protected bool AbortOutsideStronghold()
	{
		if (TutorialsManager.Instance.InPlayerStronghold())
			return false;

		Abort();
		return true;
	}
}
