using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// HUD button of a squad in battle: in the squad's colour, with the number of units it still has.
/// It shows once the squad has spawned; a tap selects the squad, the clear button takes the squad
/// out of its attack group.
/// </summary>
public class SquadButton : MonoBehaviour
{
	public UISprite background;
	public UILabel countLabel;
	public UISprite m_ClearAttackGroupButton;
	public Squad m_Squad;

	private Dictionary<UnitTypes, int> _units = new Dictionary<UnitTypes, int>();

	void Start()
	{
		if (m_ClearAttackGroupButton)
		{
			UIEventListener.Get(m_ClearAttackGroupButton.gameObject).onClick += OnClearAttackGroupClicked;
			NGUITools.SetActive(m_ClearAttackGroupButton.gameObject, m_Squad != null && m_Squad.attackGroup != null);
		}
	}

	public void SquadCreated()
	{
		NGUITools.SetActive(gameObject, true);
		UpdateLabel();
	}

	void OnClick()
	{
		if (m_Squad != null && SquadManager.Instance != null)
		{
			SquadManager.Instance.SelectSquad(m_Squad);
		}
	}

	private void OnClearAttackGroupClicked(GameObject go)
	{
		if (m_Squad != null)
		{
			m_Squad.attackGroup = null;
		}
	}

	public void SetSquadColor(Color color)
	{
		if (background)
		{
			background.color = color;
		}
	}

	public void AddUnit(UnitTypes type)
	{
		int count;
		_units.TryGetValue(type, out count);
		_units[type] = count + 1;
		UpdateLabel();
	}

	public void RemoveUnit(UnitTypes type)
	{
		int count;
		if (_units.TryGetValue(type, out count))
		{
			if (count <= 1)
			{
				_units.Remove(type);
			}
			else
			{
				_units[type] = count - 1;
			}
		}
		UpdateLabel();
	}

	private void UpdateLabel()
	{
		int total = 0;
		foreach (int count in _units.Values)
		{
			total += count;
		}
		if (countLabel)
		{
			countLabel.text = total.ToString();
		}
	}
}
