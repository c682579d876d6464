/*
 * Handles tribe chat and also keeps a role for each member and a cache of donation requests. Awake
 * calls Reload, which requests tribe info and all donations when the player has a TribeId.
 * TribeInfoReceived fills roles and DonationsReceived fills the cache; each sets a loading flag
 * that callers can poll through AreRolesLoaded and AreDonationsLoaded. ToggleFilter switches the
 * fetch URL between all messages and donations only, then restarts paging. DonationRequest parses
 * one request's JSON and answers questions about its donations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TribeChatHandler : ChatHandler
{
	/// <summary>
	/// Maps a player id to a role; GetRole falls back to UNKNOWN for ids not found here.
	/// </summary>
	private Dictionary<string, BaseTribePanel.TribeRole> roles = new Dictionary<string, BaseTribePanel.TribeRole> ();
	/// <summary>
	/// The loading flags are false while a request is pending. They stay false if the reply is
	/// empty, and for roles also if it is offline.
	/// </summary>
	private bool _loadingDoneRoles;
	private bool _loadingDoneDonations;
	private bool _showOnlyDonations;
	private Dictionary<string, DonationRequest> _donationRequests = new Dictionary<string, DonationRequest>();

	public bool AreRolesLoaded()
	{
		return _loadingDoneRoles;
	}

	public bool AreDonationsLoaded()
	{
		return _loadingDoneDonations;
	}

	private void Awake ()
	{
		Reload();
	}

	public void LoadRoles()
	{
		if (DeltaDNA.Singleton<GameManager>.Instance.TribeId != string.Empty)
		{
			_loadingDoneRoles = false;
			NetworkManager.Instance.Request(new GetTribeInfoRequest(DeltaDNA.Singleton<GameManager>.Instance.TribeId, false, TribeInfoReceived));
		}
		else
		{
			_loadingDoneRoles = true;
		}
	}

	public void Reload()
	{
		if (DeltaDNA.Singleton<GameManager>.Instance.TribeId != string.Empty)
		{
			_loadingDoneRoles = false;
			_loadingDoneDonations = false;
			NetworkManager.Instance.Request(new GetTribeInfoRequest(DeltaDNA.Singleton<GameManager>.Instance.TribeId, false, TribeInfoReceived));
			NetworkManager.Instance.Request(new UrlRequest("/gang_consumable/all/" + DeltaDNA.Singleton<GameManager>.Instance.TribeId, null, DonationsReceived));
		}
		else
		{
			// Without a tribe nothing can load, so both flags are marked done at once.
			_loadingDoneDonations = true;
			_loadingDoneRoles = true;
		}
	}

    protected override string GetRequestUrl()
    {
        // Both URLs page with lastId through the from parameter; the donations variant only adds
        // the /donations segment.
        if (_showOnlyDonations)
        {
	        return string.Format ("/tribechat/{0}/{1}/donations?from={2}", DeltaDNA.Singleton<GameManager>.Instance.PlayerId, DeltaDNA.Singleton<GameManager>.Instance.TribeId, lastId);
        }

	    return string.Format ("/tribechat/{0}/{1}?from={2}", DeltaDNA.Singleton<GameManager>.Instance.PlayerId, DeltaDNA.Singleton<GameManager>.Instance.TribeId, lastId);
    }

    protected override string GetSendUrl ()
    {
        return "/tribechat/" + DeltaDNA.Singleton<GameManager>.Instance.TribeId + "/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
    }

	protected override System.Collections.Hashtable GetPostData()
	{
		// Tribe fetches send no post body, since every parameter travels in the URL.
		return null;
	}

	public override bool ShouldShowTribeEmblem()
	{
		return false;
	}
	
	public override void ToggleFilter()
	{
		_showOnlyDonations = !_showOnlyDonations;
		// Clearing lastId restarts paging under the new filter before the refetch.
		lastId = string.Empty;
		RequestMessages();
	}
	
	public override SocialHubChat.ChatType GetChatType()
	{
		return SocialHubChat.ChatType.TribeChat;
	}

	public BaseTribePanel.TribeRole GetRole(string playerId)
	{
		if (roles.ContainsKey(playerId))
		{
			return roles[playerId];
		}

		return BaseTribePanel.TribeRole.UNKNOWN;
	}

	/// <summary>
	/// Cached requests are returned synchronously; otherwise callback runs later from a non-empty,
	/// online network reply, and the fetched request is added to the cache.
	/// </summary>
	public void GetDonation(string donationId, Action<DonationRequest> callback)
	{
		if (_donationRequests.ContainsKey(donationId))
		{
			callback(_donationRequests[donationId]);
		}
		else
		{
			NetworkManager.Instance.Request(new UrlRequest("/gang_consumable/id/" + donationId, null, (string obj) =>
			{
				if (string.IsNullOrEmpty(obj) || obj == "offline")
				{
					return;
				}
				DonationRequest request = new DonationRequest(new JALROTIA_JSONObject(obj));
				_donationRequests[donationId] = request;
				callback(request);
			}));
		}
	}
	
	private void DonationsReceived (string obj)
	{
		// Unity's overloaded == makes a destroyed handler compare equal to null, so replies that
		// arrive after destruction are ignored.
		if(this == null)
		{
			return;
		}

		if (string.IsNullOrEmpty(obj))
		{
			return;
		}
		
		JALROTIA_JSONObject responseObject = new JALROTIA_JSONObject (obj);

		foreach (JALROTIA_JSONObject donation in responseObject.list)
		{
			string id = donation.HasField("_id") ? donation["_id"].str : string.Empty;
			DonationRequest request = new DonationRequest (donation);

			// Existing entries are replaced, so a full refresh overwrites requests fetched earlier
			// through GetDonation.
			if (_donationRequests.ContainsKey(id))
			{
				_donationRequests[id] = request;
			}
			else
			{
				_donationRequests.Add(id, request);
			}
			
		}

		_loadingDoneDonations = true;
	}

	private void TribeInfoReceived (string obj)
	{
		if (this == null)
		{
			return;
		}
		if (obj == "offline")
		{
			return;
		}
		if (string.IsNullOrEmpty(obj))
		{
			return;
		}

		JALROTIA_JSONObject jsonObject = new JALROTIA_JSONObject(obj);

		if (jsonObject["members"] != null && jsonObject["members"].isContainer)
		{
			foreach (JALROTIA_JSONObject member in jsonObject["members"].list)
			{
				string memberID = GetString(member, "id");
				string role = GetString(member, "role");
				// Role names match TribeRole members ignoring case. Enum.Parse throws for a name
				// that matches no member, which leaves _loadingDoneRoles false and skips the
				// remaining members.
				BaseTribePanel.TribeRole tribeRole = (BaseTribePanel.TribeRole)Enum.Parse(typeof(BaseTribePanel.TribeRole), role, true);

				if (roles.ContainsKey(memberID))
				{
					roles[memberID] = tribeRole;
				}
				else
				{
					roles.Add(memberID, tribeRole);
				}
			}
		}

		_loadingDoneRoles = true;
	}
	
	// Structs
	public struct DonationRequest
	{
		public Dictionary<string, PowerupType> donations;
		public string requesterId;
		public DateTime sent;
		public string tribeId;

		public DonationRequest(JALROTIA_JSONObject j)
		{
			requesterId = j.HasField("requester") ? j["requester"].str : string.Empty;
			tribeId = j.HasField("tribe") ? j["tribe"].str : string.Empty;
			string dateString = j.HasField("sent") ? j["sent"].str : string.Empty;
			// A missing or empty sent date falls back to NetworkManager.Now.
			if (string.IsNullOrEmpty(dateString))
			{
				sent = NetworkManager.Now;
			}
			else
			{
				sent = NetworkManager.DateStringToDateTimeUtc(dateString);
			}



			donations = new Dictionary<string, PowerupType>();

			if (j["donations"] != null)
			{
				foreach (JALROTIA_JSONObject donation in j["donations"].list)
				{
					string senderID = donation.HasField("sender") ? donation["sender"].str : string.Empty;
					string donationType = donation.HasField("type") ? donation["type"].str : string.Empty;

					// The type starts as GangBottleOfGrog and is passed by ref to TryParseEnum.
					// Entries that lack a sender or a type are skipped entirely.
					PowerupType powerupType = PowerupType.GangBottleOfGrog;

					if(!string.IsNullOrEmpty(donationType) && !string.IsNullOrEmpty(senderID))
					{
						ToolKit.TryParseEnum(ref powerupType, donationType);


						// Only one donation counts per sender: a second entry from the same sender
						// is logged and ignored, so it never counts toward IsFull.
						if (!donations.ContainsKey(senderID))
						{
							donations.Add(senderID, powerupType);
						}
						else
						{
							Debug.LogWarning("Donation has several donations from one player");
						}
					}
				}
			}
		}

		public bool HasPlayerDonated(string playerId)
		{
			return donations.ContainsKey(playerId);
		}
		
		public bool IsSentBy(string playerId)
		{
			return requesterId == playerId;
		}

		public bool IsFull()
		{
			// Full at three donations from distinct senders, so three senders give true and two
			// give false.
			return (donations.Count >= 3);
		}
	}
}
