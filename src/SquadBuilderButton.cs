using UnityEngine;

/// <summary>
/// Squad part of a unit or leader card in battle. Init stores the card's units in the builder;
/// activating the card plans them, so the next tap on the ground sends them there. Once spawned,
/// selecting the card selects the squad.
/// </summary>
public class SquadBuilderButton : MonoBehaviour
{
	public BattleCardButton buttonUI;
	public Squad m_Squad;

	private SquadBuilder _builder;

	public void Init(SquadBuilder builder, UnitTypes[] units)
	{
		_builder = builder;
		if (_builder == null || buttonUI == null)
		{
			return;
		}
		eCardName cardName = buttonUI.cardName;
		_builder.InitUnits(units, cardName);
		_builder.onSquadSpawnedDict[cardName] = OnSquadSpawned;
	}

	private void OnSquadSpawned(Squad squad)
	{
		m_Squad = squad;
		if (buttonUI != null)
		{
			buttonUI.ActivationFinished();
		}
	}

	public void AddUnits()
	{
		if (_builder == null || buttonUI == null || m_Squad != null)
		{
			return;
		}
		_builder.RemoveMembers();
		_builder.AddMembers(buttonUI.cardName);
	}

	public void OnCardSelected()
	{
		if (m_Squad != null && SquadManager.Instance != null)
		{
			SquadManager.Instance.SelectSquad(m_Squad);
		}
	}

	public void ResetQueue()
	{
		if (_builder != null && (buttonUI == null || _builder.squadCardName == buttonUI.cardName))
		{
			_builder.RemoveMembers();
		}
	}
}
