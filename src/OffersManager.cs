/*
 * Keeps the list of time-limited store offers fetched from the server, downloads their images, and
 * turns a bought offer into in-game rewards and stored tokens. A single persistent instance
 * subscribes in Awake to player-loaded, building and purchase events; loading the player requests
 * the offers, the saved tokens and the SHOW_OFFER parameter. Each offers reply rebuilds Offer
 * objects, each holding Reward values parsed from JSON, and starts one image download per kept
 * offer. A purchase, by store id or with soft currency, runs every reward's GiveReward, reports
 * the offer id and saves the token list, and the server's answer triggers a fresh offers request.
 * Free building, upgrade and leader tokens live in one list that is sent back to the server after
 * a purchase and after each removal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using DeltaDNA;

public class OffersManager : MonoBehaviour
{
	public enum OfferType
	{
		REGULAR,
		RECURRING,
		UNIQUE_TIMED,
		UNIQUE,
		PROMOTION,
	}
	
	public enum RewardType
	{
		SKULLS,
		FILL_UP,
		BUILDING_UPGRADE,
		CARPENTER_UPGRADE,
		DECORATIVE_BUILDING,
		UNLOCK_LEADER,
		RESOURCE_BOOST,
		IMMUNITY,
		CHEST,
		CARD,
	}
	
	private static OffersManager s_Instance = null;
	
	public static System.Action<StoreData> onOfferPurchased;
	public static System.Action<Offer> onOfferPurchasedWithSoftCurrency;

	private bool _pendingEvent = false;
	private bool offersLoaded = false;
	
	public static OffersManager Instance { get { return s_Instance; } }
	
	/// <summary>
	/// Returns false and destroys this object when an instance already exists, so Awake skips all
	/// event subscriptions for duplicates; otherwise the object survives scene loads and becomes
	/// the shared instance.
	/// </summary>
	private bool CreateSingleton()
	{
		if (s_Instance != null)
		{
			Destroy(gameObject);
			return false;
		}
		
		ToolKit.DontDestroyOnLoad(gameObject);
		s_Instance = this;
		return true;
	}
	
	/// <summary>
	/// One server offer, built field by field from JSON with defaults for each missing key, so a
	/// partial entry still yields a usable object.
	/// </summary>
	public class Offer
	{
		public string LocalizationKey;
		public string StoreId;
		public int AddedValue;
		public string Id;
		public DateTime EndDate;
		public int Chest;
		
		public bool SoftCurrency;
		public InGameCurrency Currency;
		public int Price;
		public OfferType Type;
		
		public List<OffersManager.Reward> Rewards;
		
		public string ImageUrl;
		public Texture2D image;
		
		public Offer(JALROTIA_JSONObject j)
		{
			StoreId = string.Empty;
			j.GetField(ref StoreId, "store_id");
			Id = string.Empty;
			j.GetField(ref Id, "_id");
			AddedValue = 0;
			j.GetField(ref AddedValue, "added_value");
			LocalizationKey = string.Empty;
			j.GetField(ref LocalizationKey, "localization");

			Chest = 1;
			j.GetField(ref Chest, "chest");

			// SoftCurrency is set only by the presence of a "currency" key; GOLD is passed as the
			// fallback when its value cannot be read as an InGameCurrency.
			SoftCurrency = false;
			if (j.HasField("currency"))
			{
				SoftCurrency = true;
				j.GetFieldEnum<InGameCurrency>(ref Currency, "currency", InGameCurrency.GOLD);
			}

			ImageUrl = j.GetString("image_url", string.Empty);
			// Alien players get a faction-specific image: for example ".../pack.png" becomes
			// ".../pack_alien.png"; Replace changes every ".png" in the string.
			if (ImageUrl != string.Empty &&
			    GameManager.Instance != null &&
			    GameManager.Instance.Faction == Faction.ALIENS)
			{
				ImageUrl = ImageUrl.Replace(".png", "_alien.png");
			}

			j.GetField(ref Price, "price", 0);

			Rewards = new List<OffersManager.Reward>();
			JALROTIA_JSONObject rewards = j.GetField("rewards");
			if (rewards)
			{
				for (int i = 0, imax = rewards.Count; i < imax; i++)
				{
					Reward r = new OffersManager.Reward(rewards[i]);
					Rewards.Add(r);
				}
			}

			// Type falls back to REGULAR when "type" is missing or unreadable.
			j.GetFieldEnum<OfferType>(ref Type, "type", OfferType.REGULAR);
			
			string endTime = string.Empty;
			// Without "end_time" the end date is the current time, so OnOffersReceived normally
			// drops such an offer unless its type is UNIQUE or PROMOTION.
			if (j.GetField(ref endTime, "end_time"))
			EndDate = NetworkManager.DateStringToDateTimeUtc(endTime);
			else EndDate = NetworkManager.Now;
		}

		/// <summary>
		/// True when there is no image to wait for, or once the download coroutine has stored the
		/// texture; a failed download clears ImageUrl, so it also ends the wait in HasOffers and
		/// ShowOffers.
		/// </summary>
		public bool ImageReceived
		{
			get
			{
				if (string.IsNullOrEmpty(ImageUrl)) return true;
				else return image != null;
			}
		}
		
		/// <summary>
		/// Builds the localization key, a dash, and the calendar day of EndDate in yyyy-MM-dd form,
		/// so offers sharing a key but ending on different days get different identifiers.
		/// </summary>
		public string GetEventIdentifier()
		{
			return LocalizationKey + "-" + EndDate.Date.ToString("yyyy-MM-dd");
		}
	}
	
	/// <summary>
	/// One reward inside an offer; the count and duration are held as ObscuredInt and the chest and
	/// card names as ObscuredString.
	/// </summary>
	public struct Reward
	{
		public RewardType Type;
		
		private ObscuredInt _amount;
		private eBuildingType _building;
		private UnitTypes _leader;
		private InGameCurrency _boostCurrency;
		private ObscuredInt _duration;
		private ObscuredString _chest;
		private ObscuredString _card;
		
		public Reward(JALROTIA_JSONObject j)
		{
			// Type starts as SKULLS and is only replaced when "type" is present and TryParseEnum
			// accepts it.
			Type = RewardType.SKULLS;
			string value = string.Empty;
			if (j.GetField(ref value, "type"))
			{
				ToolKit.TryParseEnum<RewardType>(ref Type, value);
			}

			int tmp = 0;
			j.GetField(ref tmp, "amount");
			_amount = (ObscuredInt)tmp;

			tmp = 0;
			j.GetField(ref tmp, "duration");
			_duration = (ObscuredInt)tmp;
			
			_building = eBuildingType.NONE;
			if (j.GetField(ref value, "building"))
			{
				ToolKit.TryParseEnum<eBuildingType>(ref _building, value);
			}

			_leader = UnitTypes.NONE;
			if (j.GetField(ref value, "leader"))
			{
				ToolKit.TryParseEnum<UnitTypes>(ref _leader, value);
			}

			_boostCurrency = InGameCurrency.GOLD;
			if (j.GetField(ref value, "resource"))
			{
				ToolKit.TryParseEnum<InGameCurrency>(ref _boostCurrency, value);
			}
			
			// player can switch system anytime, so we should keep the string instead of saving a ref
			_chest = (ObscuredString)j.GetString("chest", string.Empty);
			_card = (ObscuredString)j.GetString("card", string.Empty);
		}
		
		/// <summary>
		/// When a chest name is set, the count comes from the chest string rather than the "amount"
		/// field; for example "pack_epic_10" gives 10.
		/// </summary>
		public int GetAmount()
		{
			if (_chest != string.Empty)
			{
				return GetChestCardAmount();
			}
			
			return _amount;
		}
		
		public eBuildingType GetBuilding() { return _building; }
		public UnitTypes GetLeader() { return _leader; }
		public InGameCurrency GetBoostCurrency() { return _boostCurrency; }
		
		public string GetName()
		{
			switch(Type)
			{
			case RewardType.SKULLS:
				// Each localized template carries an "{X}" placeholder that is replaced with the
				// count, the localized building or leader name, or the duration.
				return Language.Get("OFFER_REWARD_SKULLS", "Text").Replace("{X}", _amount.ToString());
			case RewardType.FILL_UP:
				return Language.Get("OFFER_REWARD_FILL_UP", "Text");
			case RewardType.BUILDING_UPGRADE:
				return Language.Get("OFFER_REWARD_BUILDING_UPGRADE", "Text").Replace("{X}", Language.Get(_building.ToString(), "Buildings"));
			case RewardType.CARPENTER_UPGRADE:
				return Language.Get("OFFER_REWARD_BUILDING_UPGRADE", "Text").Replace("{X}", Language.Get("CARPENTER", "Buildings"));
			case RewardType.DECORATIVE_BUILDING:
				return Language.Get(_building.ToString(), "Buildings");
			case RewardType.UNLOCK_LEADER:
				return Language.Get("OFFER_REWARD_UNLOCK_LEADER", "Text").Replace("{X}", Language.Get(_leader.ToString(), "Units"));
			case RewardType.RESOURCE_BOOST:
				if (_boostCurrency == InGameCurrency.GOLD)
				{
					return Language.Get("OFFER_REWARD_RESOURCE_BOOST_GOLD", "Text").Replace("{X}", _duration.ToString());
				}
				else
				{
					return Language.Get("OFFER_REWARD_RESOURCE_BOOST_RUM", "Text").Replace("{X}", _duration.ToString());
				}
			case RewardType.IMMUNITY:
				return Language.Get("OFFER_REWARD_IMMUNITY", "Text").Replace("{X}", _duration.ToString());
			case RewardType.CHEST:
				// The text is formatted only when the template contains "{0}": slot 0 receives the
				// chest count and slot 1 the "%3" marker repeated rarity times, so "pack_epic_10"
				// gives 10 and four markers.
				string chestDesc = Language.Get("SPECIAL_OFFER_BLUEPRINT_DESC", "Text");
				if (chestDesc.IndexOf("{0}") != -1)
				{
					int amount = GetChestCardAmount();
					int rarity = GetChestCardRarity();
					// A chest string that is malformed or has an unknown rarity label gives 0
					// here, and the reward then shows no text at all.
					if (amount == 0 || rarity == 0)
					{
						return string.Empty;
					}
					
					string rarityLabel = string.Empty;
					for (int i = 0; i < rarity; i++)
					{
						rarityLabel += "%3";
					}
					chestDesc = string.Format(chestDesc, amount, rarityLabel);
				}
				
				return chestDesc;
			case RewardType.CARD:
				string cardDesc = Language.Get("SPECIAL_OFFER_BLUEPRINT_DESC", "Text");
				if (cardDesc.IndexOf("{0}") != -1)
				{
					// Enum.Parse throws ArgumentException when _card is not an eCardName name,
					// including the empty string of a reward with no "card" key.
					eCardName cardName = (eCardName)Enum.Parse(typeof(eCardName), (string)_card);
					CardData data = CardManager.GetCardData(cardName);
					// With no card data the unformatted template is returned; otherwise the repeat
					// count of the marker comes from the card's Rarity cast to int.
					if (data != null)
					{
						string rarityLabel = string.Empty;
						for (int i = 0; i < (int)data.Rarity; i++)
						{
							rarityLabel += "%3";
						}
						cardDesc = string.Format(cardDesc, _amount, rarityLabel);
					}
				}
				
				return cardDesc;
			default:
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Chest strings are split on underscores and the third part is read as the count; fewer
		/// than three parts logs an error and gives 0, and a non-numeric third part also gives 0
		/// through TryParse.
		/// </summary>
		private int GetChestCardAmount()
		{
			if (_chest == string.Empty)
			{
				return 0;
			}

			string s = (string)_chest;
			string[] components = s.Split('_');

			// iap always have three parts, ignore it if it's not
			if (components.Length < 3)
			{
				Debug.LogError("chest iap format str is incorrext , value = " + (string)_chest);
				return 0;
			}

			int amount = 0;
			Int32.TryParse(components[2], out amount);
			return amount;
		}
		
		/// <summary>
		/// Lazily built lookup shared by every Reward value, mapping the second part of a chest
		/// string to an index that the switch below turns into a rarity.
		/// </summary>
		static Dictionary<string, int> ddb;
		private int GetChestCardRarity()
		{
			if (_chest == string.Empty)
			{
				return 0;
			}
			
			string s = (string)_chest;
			string[] components = s.Split('_');
			
			// iap always have three parts, ignore it if it's not
			if (components.Length < 3)
			{
				Debug.LogError("chest iap format str is incorrext , value = " + (string)_chest);
				return 0;
			}
			
			// The second underscore part is the rarity label: "rare" gives 3, "epic" 4,
			// "legendary" 5, and any other label, including a different case, gives 0.
			string label = components[1];
			if (label != null)
			{
				if (ddb == null)
				{
					ddb = new Dictionary<string, int>(3)
					{
						{ "rare", 0},
						{ "epic", 1},
						{ "legendary", 2}
					};
				}
				
				int value;
				if (ddb.TryGetValue(label, out value))
				{
					switch (value)
					{
					case 0: // rare
						return 3;
					case 1: // epic
						return 4;
					case 2: // legendary
						return 5;
					default:
						break;
					}
				}
			}
			
			return 0;
		}
	
		/// <summary>
		/// Applies the reward to the live game; building, upgrade and leader rewards only add
		/// tokens to the shared instance, which OfferPurchasedCommon then saves.
		/// </summary>
		public void GiveReward()
		{
			switch(Type)
			{
			case RewardType.SKULLS:
				GameManager.Instance.Skulls += _amount;
				break;
			case RewardType.FILL_UP:
				// Adds exactly the missing gold and rum, so each store ends at its maximum; a
				// player with 300 of 1000 gold receives 700.
				int goldToFilUp = GameManager.Instance.GetGoldAmountMax() - GameManager.Instance.GetGoldAmount();
				GameManager.Instance.AddGold(goldToFilUp, true);
				
				int rumToFillUp = GameManager.Instance.GetRumAmountMax() - GameManager.Instance.GetRumAmount();
				GameManager.Instance.AddRum(rumToFillUp, true);
				break;
			case RewardType.BUILDING_UPGRADE:
				OffersManager.Instance.AddFreeBuildingUpgradeToken(_building);
				break;
			case RewardType.CARPENTER_UPGRADE:
				// Only the first carpenter building found is jumped to and upgraded; without any
				// carpenter the reward does nothing.
				List<Building> buildingList = Building.GetAllBuildingsByType(eBuildingType.CARPENTER);
				if (buildingList.Count <= 0)
				{
					return;
				}

				Building b = buildingList[0];
				
				RtsCamera.instance.JumpTo(b.transform.position, false);
				b.BeginUpgrading();
				break;
			case RewardType.DECORATIVE_BUILDING:
				OffersManager.Instance.AddFreeBuildingToken(_building);
				break;
			case RewardType.UNLOCK_LEADER:
				OffersManager.Instance.AddFreeLeaderToken(_leader);
				break;
			case RewardType.RESOURCE_BOOST:
				if (_boostCurrency == InGameCurrency.GOLD)
				{
					// The duration is multiplied by 24 before being handed to the buff, so a
					// duration of 2 becomes 48; a boost currency other than GOLD or RUM adds no
					// buff.
					BuffManager.Instance.AddNewBuff(BuffID.OFFER_GOLD_BOOST, _duration*24);
				}
				else if (_boostCurrency == InGameCurrency.RUM)
				{
					BuffManager.Instance.AddNewBuff(BuffID.OFFER_RUM_BOOST, _duration*24);
				}
				break;
			case RewardType.IMMUNITY:
				GameManager.Instance.AddShield(_duration, true, 0);
				break;
			case RewardType.CHEST:
				ChestManager.PurchaseChest(_chest);
				break;
			case RewardType.CARD:
				ChestManager.GiveCard(_card, _amount, 0);
				break;
			}
		}
	}
	
	List<Offer> offers = new List<Offer>();
	public List<Offer> Offers { get { return offers; } }
	/// <summary>
	/// Returns false without starting a download when the offer is null or has no image URL, and
	/// true once the coroutine is started.
	/// </summary>
	public bool LoadImage(Offer offer)
	{
		if (offer == null || string.IsNullOrEmpty(offer.ImageUrl))
		{
			return false;
		}
		
		StartCoroutine(LoadOfferImage_Coroutine(offer));
		return true;
	}
	
	IEnumerator LoadOfferImage_Coroutine(Offer offer)
	{
		if (offer == null || string.IsNullOrEmpty(offer.ImageUrl))
		{
			yield break;
		}
		
		Debug.Log("Starting to load offer image from " + offer.ImageUrl);
		System.Diagnostics.Stopwatch w = System.Diagnostics.Stopwatch.StartNew();
		WWW www = null;
		
		// Each attempt creates a new WWW; an attempt ends on timeout, error or completion, and up
		// to MAX_RETRY_COUNT attempts run.
		for (int count = 1; count <= NetworkManager.MAX_RETRY_COUNT; count++)
		{
			www = new WWW(offer.ImageUrl);
			// Define "timeout" as a function of the length of time to download plus the sequence number of this attempt
			// But never exceed 60 seconds.
			float timeout = Mathf.Min(60.0f, NetworkManager.REQUEST_TIMEOUT_GET * (float)count);
			float timeLastProgressed = Time.realtimeSinceStartup;
			
			float uploadProgress = 0f;
			float downloadProgress = 0f;
			while (www!=null && !www.isDone)
			{
				// The timer measures time since progress last changed, not since the request
				// began, so a slow but moving download is never cut off.
				if (uploadProgress != www.uploadProgress || downloadProgress != www.progress)
				{
					timeLastProgressed = Time.realtimeSinceStartup;
					downloadProgress = www.progress;
					uploadProgress = www.uploadProgress;
				}
				
				// A stalled request is disposed and set to null, which ends the while loop and
				// makes the next check move on to another attempt.
				if (Time.realtimeSinceStartup - timeLastProgressed > timeout)
				{
					UnityEngine.Debug.LogError("Offer Image timed out (" + count + ")");
					NetworkManager.DisposeWWW(www);
					www = null;
				}
				else
				{
					yield return null;
				}
			}
			
			if (www==null)
			{
				continue;
			}
			
			if (!string.IsNullOrEmpty(www.error))
			{
				// A 403 or 404 error is retried on the next attempt, while any other error stops
				// retrying at once; in both cases the request is disposed and nulled first.
				bool stop = !www.error.Contains("403") && !www.error.Contains("404");
				Debug.LogError("Offer image returned error: " + www.error);
				NetworkManager.DisposeWWW(www);
				www = null;
				if (stop)
				{
					break;
				}
			}
			else if (www.isDone)
			{
				break;
			}
		}
		
		// A non-null request here finished without error; otherwise clearing ImageUrl marks the
		// image as received so waiting code stops waiting for it.
		if (www!=null)
		{
			Debug.Log("Offer image loaded in " + ((double)w.ElapsedMilliseconds/1000) + " seconds");
			offer.image = www.textureNonReadable;
			NetworkManager.DisposeWWW(www);
		}
		else
		{
			offer.ImageUrl = null;
		}
	}
	
	/// <summary>
	/// False when no offers exist or any offer's image is still downloading; this lets callers
	/// delay showing offers until every picture can be drawn.
	/// </summary>
	public bool HasOffers()
	{
		if (offers.Count == 0)
		{
			return false;
		}

		for (int i = 0; i < offers.Count; i++)
		{
			Offer offer = offers[i];
			if (!offer.ImageReceived)
			{
				return false;
			}
		}
		
		return true;
	}
	
	public int GetNumberOfOffers()
	{
		return offers.Count;
	}
	
	/// <summary>
	/// An index outside the list returns null instead of throwing.
	/// </summary>
	public Offer GetOfferAt(int index)
	{
		if (index>=offers.Count||index<0) return null;
		return offers[index];
	}
	
	/// <summary>
	/// Finds the earliest EndDate among all offers and returns its distance from now; UNIQUE and
	/// PROMOTION offers may already have ended, making the result negative, and an empty list gives
	/// a zero span.
	/// </summary>
	public TimeSpan GetTimeUntilNextEnds()
	{
		DateTime now = NetworkManager.Now;
		Offer earlyOffer = null;
		DateTime earlyEndTime = DateTime.MaxValue;

		for (int i = 0; i < offers.Count; i++)
		{
			if (earlyOffer == null || offers[i].EndDate < earlyEndTime) 
			{ 
				earlyOffer = offers[i];
				earlyEndTime = offers[i].EndDate; 
			}
		}

		if (earlyOffer == null)
		{
			return new TimeSpan();
		}
		
		return earlyEndTime - now;
	}
	
	/// <summary>
	/// A granted but unused free building, upgrade or leader; only the field matching its Type is
	/// meaningful, yet ToJson writes all three as enum names.
	/// </summary>
	struct Token
	{
		public TokenType Type;
		public eBuildingType Building;
		public UnitTypes Leader;
		
		public JALROTIA_JSONObject ToJson()
		{
			JALROTIA_JSONObject j = new JALROTIA_JSONObject(JALROTIA_JSONObject.objectType);
			j.AddField("building", Building.ToString());
			j.AddField("leader", Leader.ToString());
			j.AddField("type", Type.ToString());
			return j;
		}
	}
	
	public enum TokenType
	{
		NONE,
		FREE_BUILDING,
		FREE_BUILDING_UPGRADE,
		FREE_LEADER,
	}
	
	
	/// <summary>
	/// Holds at most one token per type and building or leader pair, because every Add method first
	/// checks for a match.
	/// </summary>
	List<Token> tokens = new List<Token>();
	
	public bool HasBuildingUpgradeToken(eBuildingType building)
	{
		for (int i = 0; i < tokens.Count; i++)
		{
			Token token = tokens[i];
			if (token.Type == TokenType.FREE_BUILDING_UPGRADE)
			{
				if (tokens[i].Building == building)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	public bool HasFreeBuildingToken(eBuildingType building)
	{
		for (int i = 0; i < tokens.Count; i++)
		{
			Token token = tokens[i];
			if (token.Type == TokenType.FREE_BUILDING)
			{
				if (tokens[i].Building == building)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	public bool HasFreeLeaderToken(UnitTypes leaderType)
	{
		for (int i = 0; i < tokens.Count; i++)
		{
			Token token = tokens[i];
			if (token.Type == TokenType.FREE_LEADER)
			{
				if (tokens[i].Leader == leaderType)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// A repeated leader or NONE adds nothing; a new token marks every leaders lounge with a plus
	/// indicator.
	/// </summary>
	public void AddFreeLeaderToken(UnitTypes leaderType)
	{
		if (HasFreeLeaderToken(leaderType))
		{
			return;
		}
		
		if (leaderType == UnitTypes.NONE)
		{
			return;
		}
		
		Token t = new Token();
		t.Leader = leaderType;
		t.Type = TokenType.FREE_LEADER;
		tokens.Add(t);
		
		AddIndicator(eBuildingType.LEADERS_LOUNGE, RewardType.UNLOCK_LEADER);
	}

	/// <summary>
	/// Free building tokens get no indicator, unlike upgrade and leader tokens.
	/// </summary>
	public void AddFreeBuildingToken(eBuildingType building)
	{
		if (HasFreeBuildingToken(building))
		{
			return;
		}
		
		if (building == eBuildingType.NONE)
		{
			return;
		}
		
		Token t = new Token();
		t.Building = building;
		t.Type = TokenType.FREE_BUILDING;
		tokens.Add(t);
	}

	public void AddFreeBuildingUpgradeToken(eBuildingType building)
	{
		if (HasBuildingUpgradeToken(building))
		{
			return;
		}
		
		if (building == eBuildingType.NONE)
		{
			return;
		}
		
		Token t = new Token();
		t.Building = building;
		t.Type = TokenType.FREE_BUILDING_UPGRADE;
		tokens.Add(t);
		
		AddIndicator(building, RewardType.BUILDING_UPGRADE);
	}
	
	/// <summary>
	/// Removes only the first matching token and then sends the whole remaining list to the server,
	/// even if nothing was removed.
	/// </summary>
	public void RemoveFreeBuildingToken(eBuildingType buildingType)
	{
		for (int i = 0; i < tokens.Count; i++)
		{
			Token token = tokens[i];
			if (token.Type == TokenType.FREE_BUILDING)
			{
				if (tokens[i].Building == buildingType)
				{
					tokens.RemoveAt(i);
					break;
				}
			}
		}
		
		SaveTokens();
	}
	
	public void RemoveFreeBuildingUpgradeToken(eBuildingType buildingType)
	{
		for (int i = 0; i < tokens.Count; i++)
		{
			Token token = tokens[i];
			if (token.Type == TokenType.FREE_BUILDING_UPGRADE)
			{
				if (tokens[i].Building == buildingType)
				{
					tokens.RemoveAt(i);
					break;
				}
			}
		}
		
		// The upgrade indicator of every building of this type is destroyed, since AddIndicator
		// put one on each of them.
		List<Building> buildings = Building.GetAllBuildingsByType(buildingType);
		for (int i = 0; i < buildings.Count; i++)
		{
			Building b = buildings[i];
			if (b.FreeUpgradeIndicator != null)
			{
				Destroy(b.FreeUpgradeIndicator);
			}
		}
		
		SaveTokens();
	}
	
	public void RemoveFreeLeaderToken(UnitTypes leaderType)
	{
		for (int i = 0; i < tokens.Count; i++)
		{
			Token token = tokens[i];
			if (token.Type == TokenType.FREE_LEADER)
			{
				if (tokens[i].Leader == leaderType)
				{
					tokens.RemoveAt(i);
					break;
				}
			}
		}
		
		List<Building> buildings = Building.GetAllBuildingsByType(eBuildingType.LEADERS_LOUNGE);
		for (int i = 0; i < buildings.Count; i++)
		{
			Building b = buildings[i];
			if (b.FreeUpgradeIndicator != null)
			{
				Destroy(b.FreeUpgradeIndicator);
			}
		}
		
		SaveTokens();
	}
	
	/// <summary>
	/// Places one indicator per building of the type, 3.5 units above the building converted to
	/// screen space; an indicator object lacking the FreeUpgradeIndicator component is destroyed
	/// rather than kept.
	/// </summary>
	void AddIndicator(eBuildingType buildingType, RewardType type)
	{
		List<Building> buildings = Building.GetAllBuildingsByType(buildingType);
		for (int i = 0; i < buildings.Count; i++)
		{
			Building b = buildings[i];
			Vector3 screenPosition = ToolKit.GetPositionOnScreen(b.cachedTransform.position + Vector3.up*3.5f);
			GameObject indicatorObject = GUIManager.Instance.AddFreeUpgradeIndicator(screenPosition);
			if (indicatorObject != null)
			{
				b.FreeUpgradeIndicator = indicatorObject;
				FreeUpgradeIndicator indicator = indicatorObject.GetComponent<FreeUpgradeIndicator>();
				if (indicator != null)
				{
					indicator.OwnerBuilding = b;
					if (type == RewardType.UNLOCK_LEADER)
					{
						indicator.ShowPlus();
					}
					else
					{
						indicator.ShowArrow();
					}
				}
				else
				{
					Destroy(indicatorObject);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the first offer whose StoreId matches, or null, which makes OnOfferPurchased ignore
	/// store purchases that are not offers.
	/// </summary>
	Offer GetOfferWithStoreId(string storeId)
	{
		for (int i = 0; i < offers.Count; i++)
		{
			if (offers[i].StoreId == storeId)
			{
				return offers[i];
			}
		}
		return null;
	}
	
	
	void Awake()
	{
		if (!CreateSingleton())
		{
			return;
		}
		
		GameManager.onPlayerLoaded += OnPlayerLoaded;
		// Calling OnPlayerLoaded directly covers a player loaded before this object woke, since
		// the event would not fire again.
		if (GameManager.PlayerLoaded)
		{
			OnPlayerLoaded();
		}

	    onOfferPurchased += OnOfferPurchased;
		onOfferPurchasedWithSoftCurrency += OnOfferPurchased;

		GUIManager.onWindowClose += OnWindowClosed;
		BuildingManager.onBuildingsLoaded += BuildingsLoaded;
		BuildingManager.onBuildingUpgraded += BuildingUpgraded;
		PurchaseManager.OnPurchaseSucceeded += IapPurchased;
	}
	
	void OnDestroy()
	{
		// Only the live instance unsubscribes, because a destroyed duplicate never subscribed.
		if (s_Instance == this)
		{
			GameManager.onPlayerLoaded -= OnPlayerLoaded;
			onOfferPurchased -= OnOfferPurchased;
			onOfferPurchasedWithSoftCurrency -= OnOfferPurchased;

			GUIManager.onWindowClose -= OnWindowClosed;
			BuildingManager.onBuildingsLoaded -= BuildingsLoaded;
			BuildingManager.onBuildingUpgraded -= BuildingUpgraded;
			PurchaseManager.OnPurchaseSucceeded -= IapPurchased;
		}
		
		StopAllCoroutines();
	}
	
	/// <summary>
	/// Indicators belong to Building objects, so they are rebuilt from the token list each time
	/// buildings load, but only in the player's own stronghold; enemy colonies and other level
	/// types get none.
	/// </summary>
	void BuildingsLoaded(bool bEnemyColony)
	{
		if (bEnemyColony)
		{
			// should return if it's pvp colony
			return;
		}
		
		if (GameManager.Instance.CurrentLevel == null)
		{
			return;
		}
		
		if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
		{
			return;
		}
		
		for (int i = 0; i < tokens.Count; i++)
		{
			Token token = tokens[i];
			if (token.Type == TokenType.FREE_BUILDING_UPGRADE)
			{
				AddIndicator(token.Building, RewardType.BUILDING_UPGRADE);
			}
			if (token.Type == TokenType.FREE_LEADER)
			{
				AddIndicator(eBuildingType.LEADERS_LOUNGE, RewardType.UNLOCK_LEADER);
			}
		}
	}

	void BuildingUpgraded(Building building)
	{
		RequestOffers();
	}

	/// <summary>
	/// Runs when the player is ready: refreshes offers, loads saved tokens, and asks whether offers
	/// must be shown at once.
	/// </summary>
	void OnPlayerLoaded()
	{
		RequestOffers();
		NetworkManager.Instance.RequestImmediate(new UrlRequest("/tokens/" + 
		                                                        GameManager.Instance.PlayerId, 
		                                                        null, 
		                                                        OnTokensReceived, 
		                                                        false, 
		                                                        0));
		NetworkManager.Instance.RequestImmediate(new GameParameterRequest("SHOW_OFFER", SetForceOffer, true));
	}
	
	/// <summary>
	/// Store purchases arrive with a product id that is matched to an offer's StoreId;
	/// soft-currency purchases pass the offer itself to the overload below.
	/// </summary>
	void OnOfferPurchased(StoreData data)
	{
		Offer offer = GetOfferWithStoreId(data.productId);
		if (offer == null)
		{
			return;
		}
		
		OfferPurchasedCommon(offer);
	}
	
	void OnOfferPurchased(Offer offer)
	{
		OfferPurchasedCommon(offer);
	}
	
	/// <summary>
	/// Closes the current panel, grants every reward in order, reports the offer id, then saves
	/// tokens so those just granted by the rewards are stored.
	/// </summary>
	void OfferPurchasedCommon(Offer offer)
	{
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		
		for (int i = 0; i < offer.Rewards.Count; i++)
		{
			offer.Rewards[i].GiveReward();
		}

		SendPurchaseToServer(offer.Id);
		SaveTokens();
	}
	
	void SendPurchaseToServer(string offerId)
	{
		JALROTIA_JSONObject j = new JALROTIA_JSONObject();
		j.AddField("offer_id", offerId);
		NetworkManager.Instance.Request(new UrlRequest("/offer_purchased/" + 
		                                               GameManager.Instance.PlayerId, 
		                                               new Hashtable { { "data", j.ToString() } }, 
		                                               OnOffersSent, 
		                                               false, 
		                                               0));
	}
	
	/// <summary>
	/// The server's answer to a purchase triggers a new offers request, so the bought offer can
	/// drop from the list.
	/// </summary>
	void OnOffersSent(string data)
	{
		RequestOffers();
	}
	
	public void RequestOffers()
	{
		string url = string.Format(
			"/offers/{0}?bundle={1}",
			GameManager.Instance.PlayerId,
			Application.bundleIdentifier);
		NetworkManager.Instance.RequestImmediate(new UrlRequest(url, null, OnOffersReceived, false, 0));
	}
	
	void OnWindowClosed(PanelContainer.ContainerID obj)
	{
		if (obj != PanelContainer.ContainerID.OFFER)
		{
			return;
		}
		
		SendPendingEvent("Close");
	}

	/// <summary>
	/// Marks that an offer view should be reported; SendPendingEvent clears the flag before
	/// anything else, so each mark is reported at most once.
	/// </summary>
	public void SetPendingEvent()
	{
		_pendingEvent = true;
	}

	public void SendPendingEvent(string nextAction)
	{
		if (!_pendingEvent)
		{
			return;
		}

		_pendingEvent = false;
		
		if (offers.Count <= 0)
		{
			return;
		}
		
		Offer offer = offers[0];
		if (offer == null)
		{
			return;
		}
		
		// Only the first offer is reported, together with the next action and the total offer
		// count.
		PirateEventCreator.OfferViewedDDNA(offer, nextAction, offers.Count);
	}

	/// <summary>
	/// Sends the full token list, replacing what the server holds; no callback is given, so the
	/// reply is not read.
	/// </summary>
	void SaveTokens()
	{
		JALROTIA_JSONObject j = GetTokensAsJson();
		NetworkManager.Instance.Request(new UrlRequest("/tokens/" + GameManager.Instance.PlayerId, new Hashtable { { "data", j.ToString() } }, null, false, 0));
	}
	
	JALROTIA_JSONObject GetTokensAsJson()
	{
		JALROTIA_JSONObject j = new JALROTIA_JSONObject(JALROTIA_JSONObject.objectType);
		JALROTIA_JSONObject t = new JALROTIA_JSONObject(JALROTIA_JSONObject.arrayType);
		j.AddField("tokens", t);
		
		for (int i = 0; i < tokens.Count; i++)
		{
			t.Add(tokens[i].ToJson());
		}
		
		return j;
	}
	
	void OnTokensReceived(string obj)
	{
		if (string.IsNullOrEmpty(obj))
		{
			return;
		}
		
		// Unity's overloaded null check catches a reply that arrives after this object was
		// destroyed.
		if (this == null)
		{
			return;
		}
		
		JALROTIA_JSONObject j = new JALROTIA_JSONObject(obj);
		if (!j.HasField("tokens"))
		{
			return;
		}
		
		// Tokens go through the Add methods, so duplicates and NONE entries are skipped and
		// indicators appear on buildings already loaded.
		for (int i = 0; i < j["tokens"].list.Count; i++)
		{
			ParseAndAddToken(j["tokens"][i]);
		}
	}
	
	void ParseAndAddToken(JALROTIA_JSONObject j)
	{
		if (j == null)
		{
			return;
		}
		
		// Fields that are missing or unreadable stay NONE, and a NONE type adds no token.
		TokenType type = TokenType.NONE;
		string value = string.Empty;
		if (j.GetField(ref value, "type"))
		{
			ToolKit.TryParseEnum<TokenType>(ref type, value);
		}

		eBuildingType building = eBuildingType.NONE;
		if (j.GetField(ref value, "building"))
		{
			ToolKit.TryParseEnum<eBuildingType>(ref building, value);
		}

		UnitTypes leader = UnitTypes.NONE;
		if (j.GetField(ref value, "leader"))
		{
			ToolKit.TryParseEnum<UnitTypes>(ref leader, value);
		}
		
		switch (type)
		{
		case TokenType.FREE_BUILDING:
			AddFreeBuildingToken(building);
			break;
		case TokenType.FREE_BUILDING_UPGRADE:
			AddFreeBuildingUpgradeToken(building);
			break;
		case TokenType.FREE_LEADER:
			AddFreeLeaderToken(leader);
			break;
		}
	}
	
	void OnOffersReceived(string obj)
	{
		// The loaded flag is set before any check, so an empty or invalid reply still counts as
		// loaded.
		offersLoaded = true;
		if (string.IsNullOrEmpty(obj))
		{
			return;
		}
		
		if (this == null)
		{
			return;
		}
		
		JALROTIA_JSONObject j = new JALROTIA_JSONObject(obj);
		if (j == null || !j.isContainer)
		{
			return;
		}
		
		if (offers == null)
		{
			offers = new List<Offer>();
		}
		// The list is cleared and rebuilt from the reply, so offers left out by the server
		// disappear.
		offers.Clear();

		for (int i = 0; i < j.list.Count; i++)
		{
			Offer newOffer = new Offer(j.list[i]);
			// Expired offers are kept only when UNIQUE or PROMOTION; each kept offer starts its
			// image download right away.
			if (      newOffer.EndDate > NetworkManager.Now 
			   || newOffer.Type == OfferType.UNIQUE 
			   || newOffer.Type == OfferType.PROMOTION)
			{
				offers.Add(newOffer);
				LoadImage(newOffer);
			}
		}
	}
	
	void SetForceOffer(string data)
	{
		if (this == null)
		{
			return;
		}
		
		JALROTIA_JSONObject j = new JALROTIA_JSONObject(data);
        // The SHOW_OFFER parameter's "value" flag decides whether offers are pushed to the player;
        // false or missing does nothing.
        bool force = j.GetBool("value", false);
		if (force)
		{
			StartCoroutine(ShowOffers());
		}
	}
	
	/// <summary>
	/// Waits until the loading screen is gone, tutorial progress and store data are loaded; gives
	/// up if main tutorials remain or there are no offers, then waits for every image before
	/// opening the offer panel.
	/// </summary>
	IEnumerator ShowOffers()
	{
		while (GUIManager.Instance.loadingSreenIsOn)
		{
			yield return null;
		}
		
		while (!TutorialsManager.Instance.m_ProgressLoaded)
		{
			yield return null;
		}
		
		while (!GameManager.Instance.StoreDataReceived)
		{
			yield return null;
		}
		
		if (TutorialsManager.Instance != null && TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			yield break;
		}
		
		if (offers == null || offers.Count == 0)
		{
			yield break;
		}
		
		bool pending = false;
		while (true)
		{
			pending = false;
			// The count is read again each pass, so a list rebuilt by OnOffersReceived during the
			// wait is checked as it now stands.
			for (int i = 0, imax = offers.Count; i < imax; i++)
			{
				Offer offer = offers[i];
				if (!offer.ImageReceived)
				{
					pending = true;
					break;
				}
			}
			
			if (pending)
			{
				yield return null;
			}
			else
			{
				break;
			}
		}

		GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.OFFER, true);
	}

	/// <summary>
	/// Reports every successful in-app purchase with its dollar price as a float, then refreshes
	/// offers once the server answers.
	/// </summary>
	void IapPurchased(PurchaseInformation info)
	{
		JALROTIA_JSONObject j = new JALROTIA_JSONObject();
		j.AddField("amount", (float)info.dollarPrice);
		NetworkManager.Instance.Request(new UrlRequest("/purchase_made/" + GameManager.Instance.PlayerId, 
        	                                           new Hashtable { { "data", j.ToString() } }, 
            	                                       delegate(string obj)
												{
													RequestOffers();
												}, 
                	                                   false, 
                    	                               0));
	}
}
