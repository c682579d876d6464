/*
 * Finds another player's base to raid and loads it. A click disables this button and the attack
 * button. A coroutine then checks rum against priceForNext, waiting on a shortage dialog if
 * needed. With enough rum, a target is requested according to the attack type and confirmed as an
 * active player. That player's faction then picks the stronghold scene. A reply without a target,
 * or brawl combat being disabled, re-enables both buttons.
 */
using System;
using System.Collections;
using UnityEngine;
using DeltaDNA;

public class NextButton : MonoBehaviour
{
	public UIButton _attackButton;

	public BeginAttack _attackScript;

	public int priceForNext;

	/// <summary>
	/// Ids of in-flight requests that OnDisable cancels. _requestId covers the active-player and
	/// player-info steps; _targetReqId covers the target search.
	/// </summary>
	private int _requestId = -1;

	private string target = string.Empty;

	private GameObject _nextButton;

	/// <summary>
	/// Static, so the last found player's name is shared by every NextButton and passed to
	/// LoadLevel.
	/// </summary>
	private static string playerName = string.Empty;

	private UILabel priceLabel;

	private int _targetReqId;

	/// <summary>
	/// Counts targets rejected for being the current player. It is not reset here and is reported
	/// when a base loads.
	/// </summary>
	private int failedSearches;

	private void Awake()
	{
		// The price is zero after every Awake, so any cost has to be set on the component later.
		this.priceForNext = 0;
		this._nextButton = base.gameObject;
	}

	private void OnEnable()
	{
		// Each enable re-adds the click handler and re-enables both buttons, clearing a disabled
		// state left by an earlier search.
		UIEventListener.Get(this._nextButton).onClick = (UIEventListener.VoidDelegate)Delegate.Combine(UIEventListener.Get(this._nextButton).onClick, new UIEventListener.VoidDelegate(this.NextClicked));
		this.UpdateNextButtonState();
	}

	private void OnDisable()
	{
		// Disabling cancels both pending requests and drops the click handler.
		if (NetworkManager.Instance)
		{
			NetworkManager.Instance.CancelRequest(this._targetReqId);
			NetworkManager.Instance.CancelRequest(this._requestId);
		}
		if (this._nextButton != null)
		{
			UIEventListener.Get(this._nextButton).onClick = (UIEventListener.VoidDelegate)Delegate.Remove(UIEventListener.Get(this._nextButton).onClick, new UIEventListener.VoidDelegate(this.NextClicked));
		}
	}

	private void NextClicked(GameObject go)
	{
		// Clicks are ignored while the attack script has clicking disabled or while a building is
		// being moved.
		if (this._attackScript != null && !this._attackScript.ClickEnabled)
		{
			return;
		}
		if (BuildingManager.Instance.IsBuildingBeingMoved())
		{
			return;
		}
		if (!NetworkManager.MatchmakingEnabled)
		{
			string msg = Language.Get("ERROR_DISABLED","Errors");
			GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			return;
		}
		// Both buttons are disabled until the search fails, which prevents a second search from
		// repeated clicks.
		UIButton component = base.GetComponent<UIButton>();
		if (component != null)
		{
			component.isEnabled = false;
		}
		if (this._attackButton)
		{
			this._attackButton.isEnabled = false;
		}
		base.StartCoroutine(this.RumCheckCoroutine());
		GameManager.Instance.regift = false;
	}

	private void UpdateNextButtonState()
	{
		if (this._nextButton != null)
		{
			UIButton component = this._nextButton.GetComponent<UIButton>();
			if (component)
			{
				component.isEnabled = true;
				((UIButtonColor)component).UpdateColor(false);
			}
		}
		if (this._attackButton)
		{
			this._attackButton.isEnabled = true;
		}
	}

	private IEnumerator RumCheckCoroutine()
	{
		int iAmount = GameManager.Instance.GetRumAmount();
		// A shortage dialog is given the missing amount: price 50 with 30 owned asks for 20. The
		// coroutine yields every frame until the dialog closes, then destroys its panel.
		if (iAmount < this.priceForNext)
		{
			UIPanel panel = GUIManager.Instance.ShowNotEnoughResourcesDialog(0, this.priceForNext - iAmount);
			while (GUIManager.Instance.NotEnoughDialogOpen)
			{
				yield return null;
			}
			if (panel)
			{
				UnityEngine.Object.Destroy(panel.gameObject);
			}
		}
		iAmount = GameManager.Instance.GetRumAmount();
		// The recheck after the dialog decides between searching and re-enabling the buttons. The
		// price is paid once, in LoadScene, when a base is found.
		if (iAmount < this.priceForNext)
		{
			string msg = Language.Get("ERROR_OUT_OF_PLASMA", "Errors");
			GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			this.UpdateNextButtonState();
			yield break;
		}
		else
		{
			this.GetNewTarget();
			yield break;
		}
	}

	private void GetNewTarget()
	{
		if (RaidManager.Instance._attackType == RaidManager.AttackType.REGULAR_PVP_BATTLE)
		{
			// Regular PvP asks the server for a target for this player. A brawl match first checks
			// the BRAWL_COMBAT_ENABLED parameter. Other attack types send no request.
			this._targetReqId = NetworkManager.Instance.SecureRequest(new UrlRequest("/target/" + GameManager.Instance.PlayerId, null, new Action<string>(this.OnRandomTargetReceived), false, 0));
		}
		else if (RaidManager.Instance._attackType == RaidManager.AttackType.BRAWL_MATCH)
		{
			NetworkManager.Instance.Request(new GameParameterRequest("BRAWL_COMBAT_ENABLED", new Action<string>(this.CombatEnabledChecked), false));
		}
	}

	private void CombatEnabledChecked(string data)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		// When combat is disabled no request is sent, and the buttons are enabled again.
		if (json["value"].b)
		{
			this._targetReqId = NetworkManager.Instance.SecureRequest(new GetLeagueTarget(new Action<string>(this.OnRandomTargetReceived), null));
		}
		else
		{
			this.UpdateNextButtonState();
		}
	}

	private void OnRandomTargetReceived(string data)
	{
		// The target request has completed, so its id is cleared before the reply is parsed.
		this._targetReqId = -1;
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		if (!json.HasField("target"))
		{
			GUIManager.Instance.ShowNoPlayersAvailableDialog();
			this.UpdateNextButtonState();
			return;
		}
		if (!json.HasField("name"))
		{
			NextButton.playerName = string.Empty;
		}
		else
		{
			NextButton.playerName = json["name"].str;
		}
		Debug.Log("Player: " + NextButton.playerName);
		this.target = json["target"].str;
		// Drawing the player's own base counts as a failed search and immediately asks for a new
		// target.
		if (GameManager.Instance.IsCurrentPlayer(this.target))
		{
			Debug.LogError(base.name + ": Can't visit self!");
			this.failedSearches++;
			this.GetNewTarget();
			return;
		}
		// A target that isn't a valid object id is logged, and no further request follows.
		if (!NetworkManager.IsObjectId(this.target))
		{
			Debug.LogError(string.Concat(new string[]
			{
				base.name,
				": Target '",
				this.target,
				"' is not valid object id!"
			}));
			return;
		}
		// The playeractive reply body is not read; any reply leads to the player-info request.
		this._requestId = NetworkManager.Instance.SecureRequest(new UrlRequest("/playeractive/" + this.target, null, new Action<string>(this.OnPlayerReadyReceived), false, 0));
	}

	private void OnPlayerReadyReceived(string data)
	{
		this._requestId = NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(this.target, true, new Action<string>(this.OnPlayerReceived)));
	}

	private void OnPlayerReceived(string data)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		Faction faction = Faction.HUMANS;
		// The faction defaults to HUMANS when the field is missing, so only an explicit other
		// faction loads Alien_Stronghold.
		json.GetFieldEnum("faction", ref faction, Faction.HUMANS);
		string scene = string.Empty;
		if (faction == Faction.HUMANS)
		{
			scene = "Human_Stronghold";
		}
		else
		{
			scene = "Alien_Stronghold";
		}
		this.LoadScene(scene);
	}

	private void LoadScene(string scene)
	{
		GameManager.Instance.RemoveRum(this.priceForNext);
		// The search is reported with the number of self-hits, and the visit source is set after
		// the load call.
		PirateEventCreator.SearchPvPAny(this.failedSearches);
		GUIManager.Instance.CloseMap();
		GUIManager.Instance.HideHUD();
		GUIManager.Instance.HideCurrentInGamePanel();
		GameManager.Instance.LoadLevel(scene, LevelType.FRIEND_STRONGHOLD, this.target, NextButton.playerName);
		MissionManager.Instance.IncStat(MissionManager.StatsTypes.PLAYERS_VISITED, 1);
		PirateEventCreator.HowPlayerEndedHere = PirateEventCreator.VisitSource.NextButton;
	}
}
