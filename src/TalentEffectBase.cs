using UnityEngine;

/// <summary>
/// Base of a leader's active talent. Each talent sits on its own object and acts through
/// ActualAction for the leader that used it.
/// </summary>
public abstract class TalentEffectBase : MonoBehaviour
{
	/// <summary>
	/// The leader's object that used the talent.
	/// </summary>
	protected GameObject m_instigator;
	/// <summary>
	/// The leader's AI, set by CheckSquad.
	/// </summary>
	protected SquadMemberAI m_squadAI;

	/// <summary>
	/// The leader's transform, which the talent turns to its target; its own before a leader is
	/// known.
	/// </summary>
	protected Transform cachedTransform
	{
		get { return m_instigator != null ? m_instigator.transform : transform; }
	}

	public abstract void ActualAction(GameObject instigator, Vector3 targetPos, LeaderTalentValues values);

	/// <summary>
	/// Finds the leader's AI on the instigator; true only when it is still in a squad.
	/// </summary>
	protected bool CheckSquad()
	{
		m_squadAI = m_instigator != null ? m_instigator.GetComponent<SquadMemberAI>() : null;
		return m_squadAI != null && m_squadAI.GetSquad() != null;
	}
}
