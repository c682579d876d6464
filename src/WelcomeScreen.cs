using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Notice shown on return when the base was attacked meanwhile: how many attacks, how many were
/// defended, and the gold and rum the attackers took. The battle log button opens the full log.
/// </summary>
public class WelcomeScreen : MonoBehaviour
{
	public UILabel attacksLabel;
	public UILabel defendedLabel;
	public UILabel goldLostLabel;
	public UILabel rumLostLabel;
	public GameObject battleLogButton;

	internal int attackCount;
	internal int defendedCount;
	internal int goldLost;
	internal int rumLost;

	void Start()
	{
		if (battleLogButton)
		{
			UIEventListener.Get(battleLogButton).onClick += OnBattleLogClicked;
		}
	}

	/// <summary>
	/// An attack without stars counts as defended.
	/// </summary>
	public void Init(List<JALROTIA_JSONObject> attacks)
	{
		attackCount = 0;
		defendedCount = 0;
		goldLost = 0;
		rumLost = 0;
		if (attacks != null)
		{
			for (int i = 0; i < attacks.Count; i++)
			{
				JALROTIA_JSONObject attack = attacks[i];
				if (attack == null)
				{
					continue;
				}
				attackCount++;
				if (attack.GetInt("stars", 0) < 1)
				{
					defendedCount++;
				}
				goldLost += attack.GetInt("gold", 0);
				rumLost += attack.GetInt("rum", 0);
			}
		}
		SetLabel(attacksLabel, attackCount.ToString());
		SetLabel(defendedLabel, defendedCount.ToString());
		SetLabel(goldLostLabel, NumberFormat.ToThousandFormat(goldLost));
		SetLabel(rumLostLabel, NumberFormat.ToThousandFormat(rumLost));
	}

	private void OnBattleLogClicked(GameObject go)
	{
		UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SOCIAL_HUB, true);
		MenuWindow menu = panel != null ? panel.GetComponent<MenuWindow>() : null;
		if (menu != null)
		{
			menu.Init(MenuWindow.WindowTypes.COMMUNITY_OVERVIEW);
		}
	}

	public void CloseClicked()
	{
		GUIManager.Instance.HideCurrentInGamePanel();
	}

	private static void SetLabel(UILabel label, string text)
	{
		if (label)
		{
			label.text = text;
		}
	}
}
