using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Squads joined to attack together: they share one colour, are selected together, and follow
/// the target of the first squad, the master.
/// </summary>
public class AttackGroup : MonoBehaviour
{
	private List<Squad> _squads = new List<Squad>();
	private Color _groupColor = Color.magenta;
	private bool _hasColor;

	public Color groupColor
	{
		get
		{
			if (!_hasColor && SquadManager.Instance != null)
			{
				_groupColor = SquadManager.Instance.InitializeGroupColor(this);
				_hasColor = true;
			}
			return _groupColor;
		}
	}

	/// <summary>
	/// The squad whose target the group follows; null for an empty group.
	/// </summary>
	public Squad masterSquad
	{
		get { return _squads.Count > 0 ? _squads[0] : null; }
	}

	public void AddSquad(Squad squad)
	{
		if (squad == null || _squads.Contains(squad))
		{
			return;
		}
		_squads.Add(squad);
		squad.attackGroup = this;
	}

	/// <summary>
	/// The next squad becomes master when the master leaves; a group left empty goes away.
	/// </summary>
	public void RemoveSquad(Squad squad)
	{
		_squads.Remove(squad);
		if (_squads.Count == 0)
		{
			Destroy(this);
		}
	}

	/// <summary>
	/// Selects every squad of the group.
	/// </summary>
	public void SetSelected()
	{
		if (SquadManager.Instance != null)
		{
			SquadManager.Instance.SelectSquads(_squads);
		}
	}

	private void OnDestroy()
	{
		if (_hasColor && SquadManager.Instance != null)
		{
			SquadManager.Instance.ReleaseGroupColor(this);
		}
	}
}
