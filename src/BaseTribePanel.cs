using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// this holds generic data about tribes and players that is shared between controllers, etc.
public class BaseTribePanel : MonoBehaviour
{
	#region Data

	/// <summary>
	/// Enum names must match the server colour strings, since ParseTribe maps them with Enum.Parse.
	/// </summary>
	public enum EmblemColor
	{
		Red,
		Green,
		Blue,
		Yellow,
		Purple,
		DarkBlue,
		DarkRed,
		LightBlue,
		LightGreen,
		Orange,
		Silver,
		Cyan
	};

	public static EmblemColor[] PrimaryColors = new EmblemColor[] { EmblemColor.DarkBlue, EmblemColor.DarkRed, EmblemColor.Green, EmblemColor.LightBlue, EmblemColor.Purple };
	public static EmblemColor[] SecondaryColors = new EmblemColor[] { EmblemColor.LightGreen, EmblemColor.Orange, EmblemColor.Silver, EmblemColor.Cyan, EmblemColor.Yellow };

	public enum TribeRole
	{
		UNKNOWN,
		MEMBER,
		VETERAN,
		OFFICER,
		LEADER
	};

	public static string PendingApprovalGangID = string.Empty;

	// some static helper functions
	public static Color EnumToColor(EmblemColor color)
	{
		switch (color)
		{
		case EmblemColor.Red:		return Color.red;
		case EmblemColor.Green:		return new Color(0f, 0.39607844f, 0.02745098f);
		case EmblemColor.Blue:		return new Color(0.1764706f, 0.16862746f, 0.78431374f);
		case EmblemColor.Yellow:	return new Color(0.99607843f, 1.0f, 0.16078432f);
		case EmblemColor.Purple:	return new Color(0.47843137f, 0f, 0.7058824f);
		case EmblemColor.DarkBlue:	return new Color(0.011764706f, 0f, 0.89411765f);
		case EmblemColor.DarkRed:	return new Color(0.45490196f, 0f, 0f);
		case EmblemColor.LightBlue:	return new Color(0.0f, 0.43529412f, 0.7882353f);
		case EmblemColor.LightGreen:return new Color(0.54901963f, 1.0f, 0.23921569f);
		case EmblemColor.Orange:	return new Color(1.0f, 0.62352943f, 0.09803922f);
		case EmblemColor.Silver:	return new Color(0.91764706f, 0.8745098f, 0.8745098f);
		case EmblemColor.Cyan:		return new Color(0.38431373f, 0.9411765f, 0.8627451f);
		}
		// Reached only for a value outside the declared enum members.
		return Color.white;
	}

	#endregion
	#region Panel Functions and Data
	public struct TribeData
	{
		public string id;
		public int rank;
		public string name;
		public string description;
		public int notoriety;
		public int members;
		public EmblemColor PrimaryColor;
		public EmblemColor SecondaryColor;
		public int Emblem;
		public int MembersMax;
		public int Type;	//0 = normal tribe 1..n = server code defined colored tribes e.g. 1 = red, 2 = blue, 3 = green etc.
		public Faction mFaction;

		public TribeData(string id, int rank, string name, string description, int notoriety, int members, EmblemColor primaryColor, EmblemColor secondaryColor, int emblem, int type, Faction p_faction)
		{
			this.id = id;
			this.rank = rank;
			this.name = name;
			this.description = description;
			this.notoriety = notoriety;
			this.members = members;
			PrimaryColor = primaryColor;
			SecondaryColor = secondaryColor;
			Emblem = emblem;
			// Fixed at 50 for every tribe regardless of any server value.
			MembersMax = 50; // Hard code here because currently server side is limit is 100 but client side is 50
			Type = type;
			mFaction = p_faction;
		}
	}


	/// <summary>
	/// Inits the tribe panel using the id of the tribe/gang to show.
	/// </summary>
	/// <param name="tribeId"></param>
	internal virtual void Init(string tribeId)
	{

	}

	/// <summary>
	/// Acceptes the player to join a tribe (for members and leaders in the tribe)
	/// </summary>
	/// <param name="playerId"></param>
	/// <param name="go"></param>
	internal virtual void AcceptJoin(string playerId, GameObject go)
	{

	}

	/// <summary>
	/// Rejects a player from joining a tribe (for members and leaders in the tribe)
	/// </summary>
	/// <param name="playerId"></param>
	/// <param name="go"></param>
	internal virtual void RejectJoin(string playerId, GameObject go)
	{

	}

	/// <summary>
	/// Cancels a request to join a tribe (for player trying to join)
	/// </summary>
	/// <param name="playerId"></param>
	/// <param name="go"></param>
	internal virtual void CancelJoin(string playerId, GameObject go)
	{

	}

	/// <summary>
	/// Cancels a request to join a tribe (for player trying to join) - using specific tribe id
	/// </summary>
	/// <param name="playerId"></param>
	/// <param name="tribeId"></param>
	/// <param name="go"></param>
	internal virtual void CancelJoin(string playerId, string tribeId, GameObject go)
	{
	}

	/// <summary>
	/// Informs the player that their request to join a tribe was accepted (acknowledges it, and what not) for a simple OK.
	/// </summary>
	/// <param name="playerId"></param>
	/// <param name="go"></param>
	internal virtual void AcceptOK(string playerId, GameObject go)
	{
		
	}
	/// <summary>
	/// Player to accept the invite to join a gang.
	/// </summary>
	/// <param name="playerId"></param>
	/// <param name="go"></param>
	internal virtual void AcceptInvite(string playerId, GameObject go)
	{
	}
	
	/// <summary>
	/// Player to accept the invite to join a gang with a specific tribe ID
	/// </summary>
	/// <param name="playerId"></param>
	/// <param name="go"></param>
	internal virtual void AcceptInvite(string playerId, string tribeId, GameObject go)
	{
	}
	
	/// <summary>
	/// Rejects an invite to join a tribe (for player being invited)
	/// </summary>
	/// <param name="playerId"></param>
	/// <param name="go"></param>
	internal virtual void RejectInvite(string playerId, GameObject go)
	{

	}

	/// <summary>
	/// Displays the player info for the given ID
	/// </summary>
	/// <param name="playerId"></param>
	internal virtual void ShowPlayerInfo(string playerId)
	{

	}

	/// <summary>
	/// Shows the tribe info for the given tribe id
	/// </summary>
	/// <param name="tribeId"></param>
	/// <param name="showBack"></param>
	internal virtual void ShowTribeInfo(string tribeId, bool showBack)
	{

	}

	/// <param name="tribeId"></param>
	internal virtual void WarJoinLeaveFunction(string tribeId)
	{

	}

	/// <summary>
	/// Refresh this panel - used to refrest it from an inner container - used by a parent container that is holding info
	/// </summary>
	/// <param name="panelObject"></param>
	internal virtual void RefreshPanel(GameObject panelObject)
	{

	}
	#endregion


	#region Helper Functions
	
	/// <summary>
	/// Parses the tribe data from the JSON object
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="rank"></param>
	/// <returns></returns>
	protected TribeData? ParseTribe(JALROTIA_JSONObject obj, int rank)
	{
		JALROTIA_JSONObject nameField = obj.GetField("name");
		JALROTIA_JSONObject nameFieldDecoded = obj.GetField("name");

		// Both lookups read the same "name" field, so this only rejects a tribe with no name at
		// all.
		if (nameField == null || nameFieldDecoded == null)
		{
			Debug.LogError("BOOM! what's wrong with this tribe? " + obj.Print());
			return null;
		}
		// Defaults used when the record has no colour or symbol fields: the first entries of
		// PrimaryColors and SecondaryColors, and emblem 1.
		EmblemColor primaryColor = EmblemColor.DarkBlue;
		EmblemColor secondaryColor = EmblemColor.LightGreen;
		int emblem = 1;
		
		JALROTIA_JSONObject primaryField = obj.GetField("primary_color");
		if (primaryField != null)
			primaryColor = (EmblemColor)Enum.Parse(typeof(EmblemColor), primaryField.str, true);
		
		primaryField = obj.GetField("secondary_color");
		if (primaryField != null)
			secondaryColor = (EmblemColor)Enum.Parse(typeof(EmblemColor), primaryField.str, true);
		
		JALROTIA_JSONObject emblemField = obj.GetField("symbol");
		if (emblemField != null)
			emblem = (int)emblemField.n;

		JALROTIA_JSONObject factionObj = obj.GetField("faction");
		Faction tribeFaction = Faction.HUMANS;

		if (factionObj != null)
			tribeFaction = (Faction)Enum.Parse(typeof(Faction), factionObj.str, true);
		else
			Debug.LogWarning("Unable to get faction data");
		
		int memberCount = 0;
		int MP = 0;
		JALROTIA_JSONObject members = obj.GetField("members");
		// A tribe without a members array is dropped entirely rather than shown with zero members.
		if (members == null || !members.isContainer)
			return null;


		memberCount = members.list.Count;
		
		int idx = 0;
		
		JALROTIA_JSONObject member;
		
		while( idx < memberCount )
		{
			member = members.list[idx];
			if (member != null)
				MP += GetInt(member, "notoriety");
			
			++idx;
		}
		int type = 0;
		if (obj.HasField ("gang_type")) {
			type = (int)obj["gang_type"].n;
		}
		// The parsed rank is zero-based list position, so shown rank is one higher; notoriety is
		// the sum of member notoriety, not a tribe field.
		return new TribeData(obj.GetField("_id").str, rank + 1, NetworkManager.SanitizeGangName( nameField.str),
		                     NetworkManager.UnEscapeString(obj.GetField("description").str), MP, memberCount, primaryColor,
		                     secondaryColor, emblem, type, tribeFaction);
	}

	/// <summary>
	/// Parses the tribe results into the given list
	/// </summary>
	/// <param name="j"></param>
	/// <param name="results"></param>
	protected void ParseTribeResults(JALROTIA_JSONObject j, ref List<TribeData> results,bool p_onlySameFaction = false)
	{
		JALROTIA_JSONObject tribeList = j.GetField("tribes");
		if( tribeList == null || !tribeList.isContainer)
			return;

		int cnt = tribeList.list.Count;
		int i = 0;

		while (i < cnt)
		{
			JALROTIA_JSONObject tribeObj = tribeList.list[i];
			if (tribeObj != null)
			{
				// Rank comes from position in the server list, including skipped null or
				// unparsable entries, so ranks can have gaps.
				TribeData? tribe = ParseTribe(tribeObj, i);
				
				if (tribe != null)
				{
					// With the filter on, tribes of another faction are dropped but keep their
					// rank slot, so visible ranks can skip numbers.
					if(p_onlySameFaction)
					{
						if(tribe.Value.mFaction == GameManager.Instance.Faction)
							results.Add(tribe.Value);
					}else{
						results.Add(tribe.Value);
					}

				}
			}

			++i;
		}
	}

	/// <summary>
	/// Updates the tribe list item widget with the latest tribe data
	/// </summary>
	/// <param name="tribe"></param>
	/// <param name="item"></param>
	protected void UpdateTribeItem(TribeData tribe, TribeListItem item)
	{
		if (item.ClanNameLabel)
			item.ClanNameLabel.text = tribe.name;
		
		if (item.ClanNotorietyLabel)
			item.ClanNotorietyLabel.text = tribe.notoriety.ToString();
		
		if (item.ClanRankLabel)
			item.ClanRankLabel.text = tribe.rank.ToString();
		
		//player tribe information marker
		if (item.MeObject)
			NGUITools.SetActive(item.MeObject, tribe.id == GameManager.Instance.TribeId);
		
		if (item.ClanMemberLabel)
			item.ClanMemberLabel.text = tribe.members + "/" + tribe.MembersMax;	
		
		if (item.type) {
			// Only Type 1 is red; normal tribes (0) and every other type show green.
			item.type.color = tribe.Type == 1 ? Color.red : Color.green;
		}
		
		if (item.BG)
		{
			if (tribe.id == GameManager.Instance.TribeId)
				item.BG.spriteName = "Card_BG_Highlight_9Slice";
			else
				item.BG.spriteName = "Card_BG_9Slice";
		}
		
		if (item.buttonBG)
		{
			if (tribe.id == GameManager.Instance.TribeId)
				item.buttonBG.spriteName = "Card_BG_Highlight_9Slice";
			else
				item.buttonBG.spriteName = "Card_BG_9Slice";
		}
		
		if (item.Logo)
			item.Logo.SetLogo(tribe.PrimaryColor, tribe.SecondaryColor, tribe.Emblem, tribe.name);
	}


	protected void SetLabel(Transform t, string path, string text)
	{
		UILabel l = t.FindChild(path) == null ? null : t.FindChild(path).GetComponent<UILabel>();
		if(l) {
			l.text = text;
		}
	}

	protected void SetColor(Transform t, string path, Color color)
	{
		UISprite l = t.FindChild(path) == null ? null : t.FindChild(path).GetComponent<UISprite>();
		if(l) {
			l.color = color;
		}
	}

	protected int GetInt(JALROTIA_JSONObject j, string key)
	{
		if (j[key] == null)
			return 0;
		
		return (int)j[key].n;
	}
	#endregion

	internal virtual void PromoteMember(string PlayerId, string TribeId, Action<string> callback)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		json.AddField("action", "promote");
		json.AddField("playerid", PlayerId);
		json.AddField("promoter", GameManager.Instance.PlayerId);
		NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(TribeId, new Hashtable {{"data", json.Print()}}, callback));
	}
	
	internal virtual void DemoteMember(string PlayerId, string TribeId, Action<string>callback)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		json.AddField("action", "demote");
		json.AddField("playerid", PlayerId);
		json.AddField("demoter", GameManager.Instance.PlayerId);
		NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(TribeId, new Hashtable {{"data", json.Print()}}, callback));
	}
	
	internal virtual void KickMember(string PlayerId, string TribeId, Action<string>callback)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		// A kick is sent as a "leave" action on the kicked player's id, with the kicker's id
		// attached.
		json.AddField("action", "leave");
		json.AddField("playerid", PlayerId);
		json.AddField("kicker", GameManager.Instance.PlayerId);
		NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(TribeId, new Hashtable {{"data", json.Print()}}, callback));
		// Cached entries for both the tribe and the kicked player are removed right after sending,
		// without waiting for the callback.
		Cache.Remove(TribeId);
		Cache.Remove(PlayerId);
	}
	
	internal string GetString(JALROTIA_JSONObject j, string key, string fallback = "") { return j.GetString(key, fallback); }
	
	/// <summary>
	/// A leader can kick anyone below leader; an officer only members and veterans. Nobody may act
	/// on a leader or an equal rank, and UNKNOWN can do nothing.
	/// </summary>
	internal bool CanKick(TribeRole myRole, TribeRole otherRole) 
	{
		bool result = false;
		 
		if(myRole == TribeRole.LEADER)
		{
			if(otherRole == TribeRole.MEMBER || otherRole == TribeRole.VETERAN || otherRole == TribeRole.OFFICER)
			{
				result = true;
			}				
		}
		else if(myRole == TribeRole.OFFICER)
		{
			if(otherRole == TribeRole.MEMBER || otherRole == TribeRole.VETERAN)
			{
				result = true;
			}				
		}
		return result;
	}
	
	/// <summary>
	/// Officers may only raise members, so they can never create another officer; leaders can
	/// promote up to and including officers.
	/// </summary>
	internal bool CanPromote(TribeRole myRole, TribeRole otherRole) 
	{
		bool result = false;
		
		if(myRole == TribeRole.LEADER)
		{
			if(otherRole == TribeRole.MEMBER || otherRole == TribeRole.VETERAN || otherRole == TribeRole.OFFICER)
			{
				result = true;
			}				
		}
		else if(myRole == TribeRole.OFFICER)
		{
			if(otherRole == TribeRole.MEMBER)
			{
				result = true;
			}
		}
		return result;
	}
	
	
	/// <summary>
	/// Members cannot be demoted since MEMBER is the lowest real role; officers may only demote
	/// veterans.
	/// </summary>
	internal bool CanDemote(TribeRole myRole, TribeRole otherRole) 
	{
		bool result = false;
		
		if(myRole == TribeRole.LEADER)
		{
			if(otherRole == TribeRole.VETERAN || otherRole == TribeRole.OFFICER)
			{
				result = true;
			}				
		}
		else if(myRole == TribeRole.OFFICER)
		{
			if(otherRole == TribeRole.VETERAN)
			{
				result = true;
			}
		}
		return result;
	}
	
	private Transform mTrans;

	/// <summary>
	/// Caches the transform lookup on first use.
	/// </summary>
	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
}
