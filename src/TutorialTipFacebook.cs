/*
 * Offers a Facebook login tip once a fixed level is conquered, provided the player is in the
 * stronghold with no panel open, no session is valid and the tip is not already complete. Run
 * shows guide TIP_FACEBOOK_01, then a FACEBOOKLOGIN panel whose yes or no answer reaches
 * YesNoClicked. Declining, or a failed login, calls AdvanceStep(1), while a successful login
 * forces step 6. Later steps show TIP_FACEBOOK_02, highlight the settings button and show
 * TIP_FACEBOOK_03. IsComplete needs both step counters at 6 while in the stronghold.
 */
using System;

public class TutorialTipFacebook : TutorialBase
{
	public override int GetPriority()
	{
		return 3;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.TipFacebook;
	}

	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null || BuildingManager.Instance == null)
		{
			return false;
		}
		if (!TutorialsManager.Instance.InPlayerStronghold())
		{
			return false;
		}
		if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
		{
			return false;
		}
		// The level is named by a fixed id string; until that level is conquered, the tip stays
		// not ready.
		if (!DeltaDNA.Singleton<GameManager>.Instance.IsLevelConquered("87407497-3755-4106-9763-90dc6b671820"))
		{
			return false;
		}
		bool flag = false;
		flag = Prime31.FacebookCombo.isSessionValid();
		// A valid session already exists, so the tip is not offered.
		return !flag && !TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.TipFacebook);
	}

	public override bool IsComplete()
	{
		return TutorialsManager.Instance != null && (TutorialsManager.Instance.InPlayerStronghold() && this.CurrentTutorialStep >= 6 && this.CurrentDisplayedStep >= 6);
	}

	public override void PrepareFirstRun()
	{
		this.StartDelay = 1f;
		this.StartTime = UnityEngine.Time.time;
		this.ShouldAbort = false;
		this.CurrentTutorialStep = 0;
	}

	public override void CheckForAbort()
	{
		if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(this.GetPriority()))
		{
			this.Abort();
		}
	}

	public override void Run()
	{
		this.CheckForAbort();
		if (UnityEngine.Time.time < this.AllowRunFromTime)
		{
			return;
		}
		switch (this.CurrentTutorialStep)
		{
		case 0:
			this.AdvanceStep(1);
			break;
		case 1:
			if (TutorialsManager.Instance.InPlayerStronghold())
			{
				this.toCheckAdvancement.Clear();
				this.toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref this.toCheckAdvancement))
				{
					this.AdvanceStep(1);
				}
				else if (!TutorialsManager.Instance.InPlayerStronghold())
				{
					this.BacktrackStep(1);
				}
				else if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
				{
					TutorialsManager.Instance.ShowTutorialGuide("TIP_FACEBOOK_01", false, null, false);
					this.CurrentDisplayedStep = this.CurrentTutorialStep;
				}
			}
			break;
		case 2:
			if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
			{
				// The panel is shown and wired up once. Run never advances step 2 itself, so the
				// step waits for YesNoClicked.
				UIPanel uIPanel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.FACEBOOKLOGIN, true);
				if (uIPanel)
				{
					TutorialFacebook component = uIPanel.GetComponent<TutorialFacebook>();
					if (component)
					{
						component.SetTitleText(Language.Get("TIP_FACEBOOK_LOGIN_TITLE", "Tutorial"));
						component.SetText(Language.Get("TIP_FACEBOOK_LOGIN_TEXT", "Tutorial"));
						component.SetYesText(Language.Get("UI_CONFIRM", "Text"));
						component.SetNoText(Language.Get("UI_CANCEL", "Text"));
						component.OnYesNoClicked += new Action<bool>(this.YesNoClicked);
					}
				}
				this.CurrentDisplayedStep = this.CurrentTutorialStep;
			}
			break;
		case 3:
			if (TutorialsManager.Instance.InPlayerStronghold())
			{
				this.toCheckAdvancement.Clear();
				this.toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref this.toCheckAdvancement))
				{
					// The displayed step is set right after AdvanceStep(3), so the next step
					// counts as already shown and its display branch is skipped.
					this.AdvanceStep(3);
					this.CurrentDisplayedStep = this.CurrentTutorialStep;
				}
				else if (!TutorialsManager.Instance.InPlayerStronghold())
				{
					this.BacktrackStep(1);
				}
				else if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
				{
					TutorialsManager.Instance.ShowTutorialGuide("TIP_FACEBOOK_02", false, null, false);
					this.CurrentDisplayedStep = this.CurrentTutorialStep;
				}
			}
			break;
		case 4:
			if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SETTINGS)
			{
				this.AdvanceStep(1);
			}
			else if (!TutorialsManager.Instance.InPlayerStronghold())
			{
				this.BacktrackStep(1);
			}
			else if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
			{
				this.toHighlight.Clear();
				this.toHighlight.element = eHLElement.SETTINGS_BUTTON;
				// The settings element is unlocked and shown before it is highlighted, so the
				// highlight has a visible button to point at.
				HUDElement.Unlock(eHUDElement.SETTINGS, true);
				HUDElement.ShowElement(eHUDElement.SETTINGS, true);
				TutorialsManager.Instance.HighlightElement(ref this.toHighlight, true);
				this.CurrentDisplayedStep = this.CurrentTutorialStep;
			}
			break;
		case 5:
			this.toCheckAdvancement.Clear();
			this.toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
			if (TutorialsManager.Instance.IsElementClicked(ref this.toCheckAdvancement))
			{
				this.AdvanceStep(1);
			}
			else if (!TutorialsManager.Instance.InPlayerStronghold())
			{
				this.BacktrackStep(1);
			}
			else if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
			{
				TutorialsManager.Instance.ShowTutorialGuide("TIP_FACEBOOK_03", false, null, false);
				this.CurrentDisplayedStep = this.CurrentTutorialStep;
			}
			break;
		case 6:
			// Copying the step into the displayed step here, while the player is in the
			// stronghold, satisfies IsComplete.
			this.CurrentDisplayedStep = this.CurrentTutorialStep;
			break;
		}
	}

	private void YesNoClicked(bool status)
	{
		// false (No) moves on one step without logging in; true subscribes to the session-opened
		// and login-failed events and then starts the login.
		if (!status)
		{
			this.AdvanceStep(1);
			return;
		}
		Prime31.FacebookManager.sessionOpenedEvent += new Action(this.sessionOpenedEvent);
		Prime31.FacebookManager.loginFailedEvent += new Action<Prime31.P31Error>(this.loginFailedEvent);
		Prime31.FacebookCombo.login();
	}

	private void sessionOpenedEvent()
	{
		this.AdvanceStep(1);
		// 30 Skulls are added only when the stored FacebookId is still empty, checked before
		// OnFacebookLoginSucceeded runs.
		if (DeltaDNA.Singleton<GameManager>.Instance.FacebookId == string.Empty)
		{
			DeltaDNA.Singleton<GameManager>.Instance.Skulls += 30;
		}
		DeltaDNA.Singleton<GameManager>.Instance.OnFacebookLoginSucceeded();
		// Whatever AdvanceStep(1) set, the step is forced to 6 and marked displayed, which meets
		// IsComplete's counters at once.
		this.CurrentTutorialStep = 6;
		this.CurrentDisplayedStep = this.CurrentTutorialStep;
		PirateEventCreator.FacebookLogin(true);
	}

	private void loginFailedEvent(Prime31.P31Error error)
	{
		// A failed login moves on one step, as declining does, and reports false to FacebookLogin.
		this.AdvanceStep(1);
		PirateEventCreator.FacebookLogin(false);
	}
}
