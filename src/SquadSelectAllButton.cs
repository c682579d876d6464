using UnityEngine;

/// <summary>
/// Battle button that selects every squad on the field, so the next tap sends all of them.
/// </summary>
public class SquadSelectAllButton : MonoBehaviour
{
	void OnClick()
	{
		if (SquadManager.Instance == null || BattleControl.Instance == null)
		{
			return;
		}
		SquadManager.Instance.SelectAllSquads(true);
		BattleControl.Instance.OnSquadSelectAll();
		BattleControl.Instance.AllSquadCardsSelected = true;
	}
}
