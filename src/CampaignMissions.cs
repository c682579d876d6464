using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The campaigns and their missions, and the player's record on each mission (stars, tries,
/// perfect wins, loot already taken), loaded from and saved to the player's colonies.
/// </summary>
public class CampaignMissions : MonoBehaviour
{
	/// <summary>
	/// The player's record on one mission. A struct: a mission never played reads all zero.
	/// </summary>
	public struct CampaignMissionData
	{
		public string Id;
		public int Stars;
		public int Tries;
		public int PerfectWins;
		/// <summary>
		/// Gold and rum taken from the camp in all raids so far.
		/// </summary>
		public PriceData LootData;
	}

	public class Campaign
	{
		public string Name = string.Empty;
		public List<CampaignMission> Missions = new List<CampaignMission>();
	}

	private string _playerId = string.Empty;
	private List<Campaign> _campaigns = new List<Campaign>();
	private Dictionary<string, CampaignMissionData> _missionData = new Dictionary<string, CampaignMissionData>();

	internal void Init(string playerId)
	{
		_playerId = playerId;
		if (LoadConfigDataRequest.dataLoaded)
		{
			OnConfigDataLoaded();
		}
		else
		{
			LoadConfigDataRequest.OnDataLoaded += OnConfigDataLoaded;
			NetworkManager.Instance.Request(new LoadConfigDataRequest("/dataset", false, 1000));
		}
		NetworkManager.Instance.Request(new UrlRequest("/colonies/" + playerId, null, OnColoniesReceived));
	}

	private void OnDestroy()
	{
		LoadConfigDataRequest.OnDataLoaded -= OnConfigDataLoaded;
	}

	private void OnConfigDataLoaded()
	{
		LoadConfigDataRequest.OnDataLoaded -= OnConfigDataLoaded;
		LoadConfigDataRequest.GetDatasetValue("campaign_missions", OnCampaignMissionsReceived);
	}

	private void OnCampaignMissionsReceived(string data)
	{
		LoadMissionsFromJSON(new JALROTIA_JSONObject(data, -2, false, false));
	}

	private void OnColoniesReceived(string data)
	{
		if (this == null || string.IsNullOrEmpty(data))
		{
			return;
		}
		LoadColoniesFromJSON(new JALROTIA_JSONObject(data, -2, false, false));
	}

	/// <summary>
	/// Reads {"campaign_missions":[{"_id","campaign","loot":{"GOLD":n,"RUM":n}}]}, in play order;
	/// campaigns keep the order they first appear in.
	/// </summary>
	internal void LoadMissionsFromJSON(JALROTIA_JSONObject j)
	{
		JALROTIA_JSONObject list = j ? j.GetField("campaign_missions") : null;
		if (!list || list.list == null)
		{
			Debug.LogWarning("No campaign missions received");
			return;
		}
		_campaigns.Clear();
		foreach (JALROTIA_JSONObject item in list.list)
		{
			CampaignMission mission = new CampaignMission();
			if (!item || !item.GetField(ref mission.Id, "_id"))
			{
				continue;
			}
			item.GetField(ref mission.Campaign, "campaign");
			mission.LootAmounts = ReadPrice(item.GetField("loot"));
			Campaign campaign = GetCampaign(mission.Campaign);
			if (campaign == null)
			{
				campaign = new Campaign();
				campaign.Name = mission.Campaign;
				_campaigns.Add(campaign);
			}
			campaign.Missions.Add(mission);
		}
	}

	/// <summary>
	/// Reads the player's colonies: [{"colonyId","stars","tries","perfect_wins","loot":{...}}].
	/// </summary>
	internal void LoadColoniesFromJSON(JALROTIA_JSONObject j)
	{
		if (!j || j.list == null)
		{
			return;
		}
		_missionData.Clear();
		foreach (JALROTIA_JSONObject item in j.list)
		{
			if (!item)
			{
				continue;
			}
			CampaignMissionData data = new CampaignMissionData();
			data.Id = string.Empty;
			if (!item.GetField(ref data.Id, "colonyId") || string.IsNullOrEmpty(data.Id))
			{
				continue;
			}
			item.GetField(ref data.Stars, "stars");
			item.GetField(ref data.Tries, "tries");
			item.GetField(ref data.PerfectWins, "perfect_wins");
			data.LootData = ReadPrice(item.GetField("loot"));
			_missionData[data.Id] = data;
		}
	}

	private static PriceData ReadPrice(JALROTIA_JSONObject json)
	{
		PriceData price = new PriceData();
		if (!json || json.keys == null)
		{
			return price;
		}
		for (int i = 0; i < json.keys.Count; i++)
		{
			InGameCurrency currency = InGameCurrency.NONE;
			if (ToolKit.TryParseEnum(ref currency, json.keys[i]) && json.list[i].IsNumber)
			{
				price.Set(currency, (int)json.list[i].n);
			}
		}
		return price;
	}

	private static JALROTIA_JSONObject WritePrice(PriceData price)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		if (price != null)
		{
			foreach (Tuple<InGameCurrency, int> item in price.currencyPrices)
			{
				json.AddField(item.First.ToString(), item.Second);
			}
		}
		return json;
	}

	internal CampaignMission FindMissionWithId(string id)
	{
		foreach (Campaign campaign in _campaigns)
		{
			foreach (CampaignMission mission in campaign.Missions)
			{
				if (mission.Id == id)
				{
					return mission;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The player's record on a mission; all zero, with an empty loot, for one never played.
	/// </summary>
	internal CampaignMissionData FindCampaignMissionDataWithId(string id)
	{
		CampaignMissionData data;
		if (id != null && _missionData.TryGetValue(id, out data))
		{
			return data;
		}
		data = new CampaignMissionData();
		data.Id = id;
		data.LootData = new PriceData();
		return data;
	}

	/// <summary>
	/// Records a raid on a mission: one more try, the best stars, a perfect win at 3 stars, and the
	/// gold and rum taken added to the loot; then saves it.
	/// </summary>
	internal void UpdateCampaignMissionData(string id, int stars, int gold, int rum)
	{
		if (string.IsNullOrEmpty(id))
		{
			return;
		}
		bool isNew = !_missionData.ContainsKey(id);
		CampaignMissionData data = FindCampaignMissionDataWithId(id);
		data.Tries++;
		data.Stars = Mathf.Max(data.Stars, stars);
		if (stars >= 3)
		{
			data.PerfectWins++;
		}
		data.LootData.Set(InGameCurrency.GOLD, data.LootData.Get(InGameCurrency.GOLD) + gold);
		data.LootData.Set(InGameCurrency.RUM, data.LootData.Get(InGameCurrency.RUM) + rum);
		_missionData[id] = data;

		JALROTIA_JSONObject j = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		j.AddField("playerId", _playerId);
		j.AddField("colonyId", id);
		j.AddField("stars", data.Stars);
		j.AddField("tries", data.Tries);
		j.AddField("perfect_wins", data.PerfectWins);
		j.AddField("loot", WritePrice(data.LootData));
		Hashtable form = new Hashtable { { "data", j.Print() } };
		if (isNew)
		{
			NetworkManager.Instance.SecureRequest(new ColonyAddRequest(form));
		}
		else
		{
			NetworkManager.Instance.SecureRequest(new ColonyUpdateRequest(id, form));
		}
	}

	internal bool IsLevelConquered(string id)
	{
		return FindCampaignMissionDataWithId(id).Stars > 0;
	}

	internal bool HasLevelBeenPlayed(string id)
	{
		return FindCampaignMissionDataWithId(id).Tries > 0;
	}

	internal Campaign GetCampaign(string name)
	{
		foreach (Campaign campaign in _campaigns)
		{
			if (campaign.Name == name)
			{
				return campaign;
			}
		}
		return null;
	}

	/// <summary>
	/// Missions of the campaign won at least once.
	/// </summary>
	internal int GetCampaignCompleteLevelCount(Campaign campaign)
	{
		int count = 0;
		if (campaign != null)
		{
			foreach (CampaignMission mission in campaign.Missions)
			{
				if (IsLevelConquered(mission.Id))
				{
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// The first campaign is open; each later one opens when every mission of the one before is
	/// won.
	/// </summary>
	internal bool IsCampaignUnlocked(string name)
	{
		for (int i = 0; i < _campaigns.Count; i++)
		{
			if (_campaigns[i].Name == name)
			{
				return i == 0 || GetCampaignCompleteLevelCount(_campaigns[i - 1]) >= _campaigns[i - 1].Missions.Count;
			}
		}
		return false;
	}

	/// <summary>
	/// Best stars won over the campaign's missions, and the most there are (3 a mission).
	/// </summary>
	internal Tuple<int, int> GetStarsGainedAndMax(string name)
	{
		Campaign campaign = GetCampaign(name);
		int gained = 0;
		int max = 0;
		if (campaign != null)
		{
			foreach (CampaignMission mission in campaign.Missions)
			{
				gained += Mathf.Min(3, FindCampaignMissionDataWithId(mission.Id).Stars);
				max += 3;
			}
		}
		return new Tuple<int, int>(gained, max);
	}
}
