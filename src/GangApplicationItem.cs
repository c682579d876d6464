/*
 * Shows one gang row from a tribe panel's list, in either invitation mode or pending-approval
 * mode. Init reads the tribe's JSON for its id, name, colors and emblem. ShowInvitation or
 * ShowPendingApproval then picks which button group and description are visible. The click
 * handlers hooked up in Awake pass the player id, the tribe id and this row's GameObject to the
 * parent panel's CancelJoin, RejectInvite or AcceptInvite. OnDestroy unhooks those handlers and
 * asks GameManager to refresh its tribe id.
 */
using System;
using UnityEngine;
using DeltaDNA;

public class GangApplicationItem : MonoBehaviour {

	public GameObject	_invitationButtons;
	public GameObject	_pendingButtons;
	public GameObject	_rejectButton;
	public GameObject	_acceptButton;
	public GameObject	_cancelButton;
	public GameObject	_infoButton;
	public UILabel		_gangName;
	public UILabel		_description;
	public UISprite		_iconEdge;
	public UISprite		_iconSymbol;
	public UISprite		_iconBack;
	
	BaseTribePanel		_parent = null;
	
	public string _tribeId { get; private set; }
	
	void Awake()
	{
		// Each handler added here is removed in OnDestroy. The null checks let a prefab leave out
		// any of the four buttons.
		if(_infoButton) UIEventListener.Get(_infoButton).onClick += OpenGangProfile;
		if(_cancelButton) UIEventListener.Get(_cancelButton).onClick += CancelRequest;
		if(_rejectButton) UIEventListener.Get(_rejectButton).onClick += RejectInvitation;
		if(_acceptButton) UIEventListener.Get(_acceptButton).onClick += AcceptInvitation;
	}
	
	void OnDestroy()
	{
		if(_infoButton) UIEventListener.Get(_infoButton).onClick -= OpenGangProfile;
		if(_cancelButton) UIEventListener.Get(_cancelButton).onClick -= CancelRequest;
		if(_rejectButton) UIEventListener.Get(_rejectButton).onClick -= RejectInvitation;
		if(_acceptButton) UIEventListener.Get(_acceptButton).onClick -= AcceptInvitation;
		
		// Every destroyed row calls UpdateTribeID, so clearing a list of several rows triggers it
		// once per row.
		if(GameManager.Instance != null) GameManager.Instance.UpdateTribeID();
	}
	
	public void Init(JALROTIA_JSONObject tribe, BaseTribePanel parent)
	{
		// If "_id" is missing, _tribeId stays null, and clicks pass that null on to the parent.
		if(tribe.HasField("_id")) _tribeId = tribe["_id"].str;
		_parent = parent;

		if(tribe.HasField("name")) _gangName.text = tribe["name"].str;
		
		int emblem = 0;
		BaseTribePanel.EmblemColor backColor = BaseTribePanel.EmblemColor.DarkBlue;
		BaseTribePanel.EmblemColor emblemColor = BaseTribePanel.EmblemColor.LightGreen;
		
		// The parse ignores case, so "darkblue" matches DarkBlue. An unknown name makes Enum.Parse
		// throw. A missing field keeps the DarkBlue or LightGreen default.
		if(tribe.HasField("primary_color")) backColor = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), tribe["primary_color"].str, true);
		if(tribe.HasField("secondary_color")) emblemColor = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), tribe["secondary_color"].str, true);
		// The JSON number is truncated to an int: 3.0 gives sprite "Emblem_symbol_3". With no
		// "symbol" field the row uses "Emblem_symbol_0".
		if(tribe.HasField("symbol")) emblem = (int)tribe["symbol"].n;
		
		_iconBack.color = BaseTribePanel.EnumToColor(backColor);
		
		Color emblemColorN = BaseTribePanel.EnumToColor(emblemColor);
		
		// The edge and symbol both take the secondary color, while the back takes the primary
		// color.
		_iconSymbol.color = emblemColorN;
		_iconEdge.color = emblemColorN;
		          
		_iconSymbol.spriteName = "Emblem_symbol_" + emblem.ToString();          
	}
	
	public void ShowInvitation()
	{
		NGUITools.SetActive(_pendingButtons, false);
		NGUITools.SetActive(_invitationButtons, true);
		
		// The info button's local x depends on the mode: 350 here and 525 in pending mode.
		_infoButton.transform.localPosition = new Vector3(350.0f, 0.0f, 0.0f);
		_description.text = Language.Get("UI_LABEL_INVITATION_WAITING", "Text"); // waiting for response
	}
	
	public void ShowPendingApproval()
	{
		NGUITools.SetActive(_invitationButtons, false);
		NGUITools.SetActive(_pendingButtons, true);
		
		_infoButton.transform.localPosition = new Vector3(525.0f, 0.0f, 0.0f);
		_description.text = Language.Get("UI_LABEL_PENDING_APPROVAL", "Text"); // waiting for approval
	}
	
	void OpenGangProfile(GameObject go)
	{
		GUIManager.Instance.ShowProfile(_tribeId, PanelContainer.ContainerID.GANGPROFILE);
	}
	
	void CancelRequest(GameObject go)
	{
		// The Unity bool check is also false for a destroyed parent, so clicks before Init or
		// after the panel is gone do nothing.
		if (_parent)
		{
			_parent.CancelJoin(GameManager.Instance.PlayerId, _tribeId, gameObject);
		}
	}
	
	void RejectInvitation(GameObject go)
	{
		if (_parent)
		{
			// Unlike cancel and accept, reject passes no tribe id, only the player id and this
			// row.
			_parent.RejectInvite(GameManager.Instance.PlayerId, gameObject);
		}
	}
	
	void AcceptInvitation(GameObject go)
	{
		if (_parent)
		{
			_parent.AcceptInvite(GameManager.Instance.PlayerId, _tribeId, gameObject);
		}
	}
}
