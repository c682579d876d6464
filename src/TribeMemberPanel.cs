/*
 * One member row in a gang panel. For the player's own gang, IsOwnTribe or a later enable starts a
 * loop that asks the server every 30 seconds whether the member is active, then colours the status
 * sprite green or red. _isChecking keeps one loop per panel, and _isOnlineRequestID keeps one
 * request in flight. Disabling the panel stops the loop, and destroying it cancels the pending
 * request. More opens the profile and Gift opens the send-gift dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using DeltaDNA;
using Prime31;

public class TribeMemberPanel : MonoBehaviour
{
	public Boolean _isOnline { get; private set; }
	
	public string PlayerId = string.Empty;

	public BaseTribePanel ParentPanel;
	
	public GameObject _moreButton;
	public GameObject _moreButtonDummy;
	public GameObject _giftButton;
	public GameObject _ownTribeInfo;
	public GameObject _otherTribeInfo;
	public UISprite _onlineStatus;
	
	public UILabel NumberLabel;
	public UILabel NameLabel;
	public UILabel PositionLabel;
	public UILabel RankLabel;
	public UILabel NotorietyLabel;
	public UILabel LevelLabel;
	
	private Boolean _isOwnTribe = false;
	private Boolean _isChecking = false;

	/// <summary>
	/// -1 means no request is pending; OnIsActiveReceived sets it back to -1.
	/// </summary>
	private int _isOnlineRequestID = -1;
	
	private void OnDestroy()
	{
		// Skipped while the game restarts or quits.
		if (GameManager.ApplicationIsRestarting || GameManager.ApplicationIsQuitting) {
			return;	
		}
		
		if (_isOwnTribe && _isOnlineRequestID != -1 && NetworkManager.Instance)
		{
			NetworkManager.Instance.CancelRequest(_isOnlineRequestID);
		}
	}
	
	private void Awake()
	{
		if (_moreButton)
		{
			UIEventListener.Get(_moreButton).onClick += OnMoreClicked;
		}
		
		if (_giftButton)
		{
			UIEventListener.Get(_giftButton).onClick += OnGiftClicked;
		}
	}
	
	private void OnEnable()
	{
		if (_isOwnTribe)
		{
			StartCoroutine(CheckIfOnline());
		}
	}
	
	private void OnDisable()
	{
		StopAllCoroutines();
		_isChecking = false;
	}
	
	private void OnMoreClicked(GameObject go)
	{
		if (GUIManager.Instance)
		{
			GUIManager.Instance.ShowProfile(PlayerId, PanelContainer.ContainerID.PLAYERPROFILE);
		}
	}
	
	private void OnGiftClicked(GameObject go)
	{
		GUIManager.Instance.ShowSendGiftDialog(PlayerId);
	}
	
	public void IsOwnTribe(Boolean isOwnTribe)
	{
		NGUITools.SetActive(_otherTribeInfo.gameObject, !isOwnTribe);
		NGUITools.SetActive(_ownTribeInfo.gameObject, isOwnTribe);
		
		if (isOwnTribe)
		{
			_moreButton.transform.localPosition = _moreButtonDummy.transform.localPosition;
			
			// StartCoroutine needs an active, enabled behaviour. Otherwise, OnEnable starts the
			// loop later, using _isOwnTribe set below.
			if (gameObject.activeInHierarchy && enabled)
			{
				StartCoroutine(CheckIfOnline());
			}
		}

		_isOwnTribe = isOwnTribe;
	}
	
	public void IsSelf()
	{
		NGUITools.SetActive(_giftButton.gameObject, false);
	}

	private IEnumerator CheckIfOnline()
	{
		if (_isChecking)
			yield break;

		_isChecking = true;
		
		while (true)
		{
			// Waits for the previous reply before sending the next request, so 30 seconds is only
			// the minimum gap.
			while (_isOnlineRequestID != -1)
				yield return null;
				
			if(NetworkManager.Instance != null)
			{
				_isOnlineRequestID = NetworkManager.Instance.SecureRequest(
					new UrlRequest("/playeractive/" + PlayerId, null, OnIsActiveReceived));
			}
			
			yield return new WaitForSeconds(30.0f);
		}
	}
	
	private void OnIsActiveReceived(string data)
	{
		if (this == null)
		{
			return;
		}
		
		JALROTIA_JSONObject dataNode = new JALROTIA_JSONObject(data, -2, false, false);
		if (dataNode.HasField("active") && _onlineStatus)
		{
			_isOnline = dataNode.GetField("active").b;
			_onlineStatus.color = _isOnline ? Color.green : Color.red;
		}
		
		// Cleared even when the reply has no active field, so polling continues.
		_isOnlineRequestID = -1;
	}


}
