/*
 * Guides the player from the battle menu through a random PvP match into a friend's stronghold and
 * then to picking a gift from the barrel. Steps alternate between placing a highlight and polling
 * GUIManager's current panel. Each polling step tolerates only the panel it expects or the one it
 * came from, and aborts on any other. The random battle screen is checked through its
 * RandomBattleMenu component and the active state of its opponent info object.
 */
using UnityEngine;

public class ShowMeHowGiveGifts : ShowMeHowBase
{
	public ShowMeHowGiveGifts()
	{

	}

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.GiveGifts;
	}

	public override bool ShouldAbort()
	{
		if(TutorialsManager.Instance == null ||
			GUIManager.Instance == null ||
			HUDPanel.instance == null)
			return true;

		return false;
	}

	public override void Run()
	{
		if(Time.time < _allowRunFromTime)
			return;

		if(ShouldAbort())
		{
			Abort();
			return;
		}

		switch(_step)
		{
			case 0: //make the player open the battle window
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BATTLE_MENU_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
			break;

			case 1: //is the battle window open?
				// Waiting with no panel open is allowed; any panel other than the battle menu
				// aborts.
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BATTLE_MENU)
				{
					ClearHighlights();
					AdvanceStep();
				}
				else
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
				{
					Abort();
				}
			break;

			case 2: //highlight 'attack player' button
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.ATTACK_PLAYER;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				AdvanceStep();
			break;

			case 3: //did the player select the pvp random button?
				// The battle menu itself stays acceptable while the player has not yet moved on to
				// the random PvP screen.
				if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RANDOM_PVP_BATTLE)
				{
					ClearHighlights();
					AdvanceStep();
				}
				else
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BATTLE_MENU)
				{
					Abort();
				}
			break;

			case 4: //did the player request a random opponent?
			{
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RANDOM_PVP_BATTLE)
				{
					Abort();
				}
				else
				{
					UIPanel panel = GUIManager.Instance.GetCurrentInGameWindow();
					if (!panel)
					{
						Abort();
						return;
					}

					RandomBattleMenu battleMenu = panel.GetComponent<RandomBattleMenu>();
					if (!battleMenu)
					{
						Abort();
						return;
					}

					GameObject  opponentInfo = battleMenu._opponentInfo;
					if(!opponentInfo)
					{
						Abort();
						return;
					}

					// Advances only while the opponent info object is active in the hierarchy,
					// meaning it and all its parents are active; otherwise the step keeps waiting.
					if(opponentInfo.activeInHierarchy)
						AdvanceStep();
				}
			}
			break;

			case 5: //highlight 'attack player' button
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.ATTACK_PLAYER;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				AdvanceStep();
			break;

			case 6: //did the player attack?
			{
				// No panel open after the random PvP screen is taken as the player having started
				// the attack.
				if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
				{
					ClearHighlights();
					AdvanceStep();
				}
				else
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RANDOM_PVP_BATTLE)
				{
					Abort();
				}
				else
				{
					UIPanel panel = GUIManager.Instance.GetCurrentInGameWindow();
					if (!panel)
					{
						Abort();
						return;
					}

					RandomBattleMenu battleMenu = panel.GetComponent<RandomBattleMenu>();
					if (!battleMenu)
					{
						Abort();
						return;
					}

					GameObject  opponentInfo = battleMenu._opponentInfo;
					if(!opponentInfo)
					{
						Abort();
						return;
					}

					// Staying on the random PvP screen with the opponent info hidden again aborts
					// the guide.
					if(!opponentInfo.activeInHierarchy)
					{
						Abort();
					}
				}
			}
			break;

			case 7: //check if in some player stronghold
				// Waits while the loading screen is on, so the gift barrel is highlighted only
				// after the loading screen is gone.
				if(TutorialsManager.Instance.InFriendStronghold() && !GUIManager.Instance.loadingSreenIsOn)
				{
					AdvanceStep();
				}
				else
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
				{
					Abort();
				}
			break;

			case 8: //highlight gifts barrel
			{
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.GIFT;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				AdvanceStep();
			}
			break;

			case 9: //check if the player selected a gift
			{
				// Opening any panel or leaving the friend's stronghold also ends this step by
				// advancing, not by aborting.
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE ||
				   !TutorialsManager.Instance.InFriendStronghold())
				{
					ClearHighlights();
					AdvanceStep();
				}
				else
				if(HUDPanel.instance)
				{
					GiftBarrelItem giftItem = HUDPanel.instance.GetComponentInChildren<GiftBarrelItem>();
					// A gift counts as selected when the first GiftBarrelItem found under the HUD
					// has its selected sprite object active; each link in that chain is
					// null-checked first.
					if(giftItem && giftItem.m_SelectedSprite && giftItem.m_SelectedSprite.gameObject && giftItem.m_SelectedSprite.gameObject.activeSelf)
					{
						ClearHighlights();
						AdvanceStep();
					}
				}
			}
			break;


			default:
				Abort();
			break;
		}
	}
}
