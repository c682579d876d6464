/*
 * Saves the blocker id under key B. On playback it finds the GridBlocker with that id and unblocks
 * it, and an unknown id is logged and skipped.
 */
using UnityEngine;

/// <summary>
/// Recorded unlocking of a forest area, by the blocker's unique id.
/// </summary>
public class UnBlockEvent : ReplayEvent
{
	private string m_BlockerId = string.Empty;

	public UnBlockEvent(string blockerId)
	{
		m_BlockerId = blockerId;
	}

	public UnBlockEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		GridBlocker blocker = GridBlocker.GetBlocker(m_BlockerId);
		if (blocker == null)
		{
			Debug.LogWarning(GetType() + ": No blocker with id " + m_BlockerId + "!");
			return;
		}

		blocker.UnBlock();
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();
		obj.AddField("B", m_BlockerId);
		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		// A missing id loads as empty and Load still succeeds, so Execute reports the failed
		// lookup.
		m_BlockerId = obj.HasField("B") ? obj["B"].str : string.Empty;
		return true;
	}

	public override string DebugPrint()
	{
		return GetType() + " Blocker " + m_BlockerId;
	}
}
