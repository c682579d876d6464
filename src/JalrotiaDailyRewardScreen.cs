/*
 * Runs the daily reward card screen. Setup clears the old cards behind a loading message and sends
 * five asynchronous requests: the contents of four chests and the draw count. Each reply stores
 * its result and calls CheckIfReadyToStart, which deals the rewards once all have arrived.
 * Clicking a card with draws left plays its highlight. The animation callback then takes the next
 * reward from the front of the list, shows and grants it, and reports the new draw totals to the
 * server. A static instance set in Awake lets the static draw callback reach the live screen.
 */
using System.Collections.Generic;
using UnityEngine;

public class JalrotiaDailyRewardScreen : MonoBehaviour
{
	public UIGrid gridObj;
	public GameObject cardBack;
	public GameObject cardBase;
	public GameObject currencyCard;
	public UILabel infoTxt;
	public UILabel timeInfoTxt;
	
	public GameObject continueBtn;
	
	/// <summary>
	/// Number of face-down cards built; the number of rewards dealt equals the draw count, not
	/// this.
	/// </summary>
	public int CARD_NUM = 8;
	
	private List<GameObject> m_dailyCards 	 = new List<GameObject>();
	private List<JALROTIADailyReward> m_possibleRewards = new List<JALROTIADailyReward>(); // all of possible reward;
	
	private Chest   	m_commonChest;
	private Chest   	m_uncommonChest;
	private Chest   	m_rareChest;
	private Chest   	m_epicChest;
	
	private int	    	m_chestsLoaded = 0;
	private bool    	m_gotDraws = false;
	
	private int	    	m_drawsTotal;
	private int     	m_drawsUsed;

	/// <summary>
	/// Draws still available this session; at zero, clicks are refused and the text switches to the
	/// wait message.
	/// </summary>
	private int			drawsLeft() { return m_drawsTotal-m_drawsUsed; }
	
	// init jalrotia daily card collection
	void InitCards()
	{
		// After ShowLoading has rebuilt the list, the later call from SetupCards changes nothing
		// here.
		if (m_dailyCards.Count != 0)
			return;

		// init daily card collection
		for(int i = 0;i < CARD_NUM;i++) 
		{
			GameObject cardObj = Instantiate(cardBack) as GameObject;
			cardObj.transform.SetParent(gridObj.transform); 
			cardObj.transform.localScale = Vector3.one * 0.875f;
			cardObj.SetActive(true);
			
			UIEventListener.Get(cardObj).onClick = OnClickCard;
			m_dailyCards.Add(cardObj);
		}
		
		gridObj.Reposition();
	}
	
	// jalrotia reward setup, call at starting DailyReward modal and clicked daily-rewards buttton
	public void Setup()
	{
		m_chestsLoaded = 0;
		m_gotDraws = false;
		m_drawsUsed = 0;
		ShowLoading();
		
		// get chest list by chest, the chest ids are defined by design
		ChestManager.FindChestContents("Daily_Common", OnGotCommonChest);
		ChestManager.FindChestContents("Daily_Uncommon", OnGotUncommonChest);
		ChestManager.FindChestContents("Daily_Rare", OnGotRareChest);
		ChestManager.FindChestContents("Daily_Epic", OnGotEpicChest);
		
		// req net and query draws.
		GameManager.Instance.UpdateDraws(OnDrawsUpdated);
	}
	
	static void OnDrawsUpdated(int draws)
	{
		// A reply arriving after the screen was destroyed finds instance null and is dropped.
		if (instance != null)
		{
			instance.m_drawsTotal = draws;
			instance.m_gotDraws = true;
			instance.CheckIfReadyToStart();	
		}
	}
	
	//  pick cards 
	void PickCards()
	{
		// Deals one reward per draw, in the order they will be revealed.
		List<JALROTIADailyReward> rewards = JALROTIADailyRewardManager.PickCards(m_drawsTotal, m_commonChest, m_uncommonChest, m_rareChest, m_epicChest);	
		SetupCards(rewards, m_drawsTotal);
	}
	
	void CheckIfReadyToStart()
	{
		// Setup resets the counter and flag, so dealing waits for this session's four chests and
		// draw count.
		if (m_chestsLoaded >= 4 && m_gotDraws) 
			PickCards();
	}
	
	void OnGotChest()
	{
		m_chestsLoaded++;
		CheckIfReadyToStart();
	}
	
	void OnGotCommonChest(string data)
	{
		m_commonChest  = new Chest(new JALROTIA_JSONObject(data));
		OnGotChest();
	}
	
	void OnGotUncommonChest(string data)
	{
		m_uncommonChest = new Chest(new JALROTIA_JSONObject(data));
		OnGotChest();
	}
	
	void OnGotRareChest(string data)
	{
		m_rareChest = new Chest(new JALROTIA_JSONObject(data));
		OnGotChest();
	}

	void OnGotEpicChest(string data)
	{
		m_epicChest = new Chest(new JALROTIA_JSONObject(data));
		OnGotChest();
	}
	
	void SetupCards(List<JALROTIADailyReward>allCards, int totalDraws)
	{
		m_possibleRewards 	   = allCards;
		m_drawsTotal		   = totalDraws;
		InitCards();
		
		if (continueBtn)
			continueBtn.SetActive(false);
		
		UpdateTxt();
	}
	
	// assign event, press to pick cards
	public void OnClickCard(GameObject unitObj)
	{
		// The card's collider is disabled so one card cannot be turned twice. The rest of the work
		// waits for the FlashHighlight animation to call back.
		if (drawsLeft() <= 0)
		{
			Debug.LogWarning("no daily reward can get! ");
			return;
		}
		
		BoxCollider collider = unitObj.GetComponent<BoxCollider>();
		if (collider != null)
		{
			collider.enabled = false;
		}

		unitObj.GetComponent<FlashHighlight>().Play(AnimationCallback);	
	}
	
	void Start()
	{
		HUDElement.HideHud(true);
	}
	
	void AnimationCallback(GameObject obj)
	{
		// Rewards are revealed in dealt order, whichever card was clicked. With none left, the
		// click is not counted as a draw.
		if (m_possibleRewards.Count == 0)
		{
			return;
		}
		
		JALROTIADailyReward reward = m_possibleRewards[0];
		m_possibleRewards.RemoveAt(0);
		
		obj.GetComponent<CardBack>().ShowBackIcon(false);
		
		GameObject child = null;
		
		// show reward card
		if (reward.Type == JALROTIADailyReward.RewardType.Card)
		{
			CardData cardData = CardManager.GetCardData(reward.Card);
			
			child = Instantiate(cardBase) as GameObject;
			child.transform.SetParent(obj.transform);
			child.transform.ResetLocal();
			child.SetActive(true);
			
			CardUIBase ui = child.GetComponent<CardUIBase>();
			ui.SetCardArt(cardData.Name);
			ui.SetRarity(reward.Card);
			ui.SetLevel(CardManager.GetCardLevel(reward.Card));
			// Progress shows the owned amount plus one because the card is added to the player
			// only after the display is set.
			ui.SetProgress(CardManager.GetCurrentCardAmount(reward.Card) + 1, CardManager.GetNextLevelAmountRequirement(reward.Card));
			ui.ShowHealthPanel(false);

			CardManager.AddCardToPlayer(reward.Card, 1);
			// The player's cards are kept on the server: the turned card is granted there too.
			JALROTIA_JSONObject grant = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
			grant.AddField("card_id", reward.Card.ToString());
			grant.AddField("amount", 1);
			NetworkManager.Instance.Request(new UrlRequest("/cardsystem/card/" + GameManager.Instance.PlayerId, new System.Collections.Hashtable() { { "data", grant.Print(false) } }, null));
		}
		else
		{
			// increase daily reward count-pannel.
			child = Instantiate(currencyCard) as GameObject;
			child.transform.SetParent(obj.transform);
			child.transform.ResetLocal();
			child.SetActive(true);
			
			CurrencyCard ui = child.GetComponent<CurrencyCard>();
			
			// Coldfusion adds skulls, Titanium adds gold and Plasma adds rum.
			switch (reward.Type)
			{
			case JALROTIADailyReward.RewardType.Coldfusion:
				ui.MakeColdfusion(reward.Amount);
				GameManager.Instance.AddSkulls(reward.Amount);
				break;
				
			case JALROTIADailyReward.RewardType.Titanium:
				ui.MakeTitanium(reward.Amount);
				GameManager.Instance.AddGold(reward.Amount, false);
				break;
				
			case JALROTIADailyReward.RewardType.Plasma:
				ui.MakePlasma(reward.Amount);
				GameManager.Instance.AddRum(reward.Amount, false);
				break;
			}
		}
		
		// update daily reward serve data
		m_drawsUsed++;
		// Example: with 3 draws in total, the first reveal sends left 2 and used 1.
		JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		data.AddField("left", m_drawsTotal - m_drawsUsed);
		data.AddField("used", m_drawsUsed);
		data.AddField("jackpot", false);
		
		NetworkManager.Instance.Request(new UrlRequest("/cards/" + GameManager.Instance.PlayerId, new System.Collections.Hashtable()
		                                               {
			{ "data", data.Print(false) }                                                             
		}, null));
		
		// refresh daily reward count
		UpdateTxt();
	}
	
	// refresh daily reward message
	void UpdateTxt()
	{
		string txt = "DAILY_REWARDS_FILE_ACCESSIBLE";
		// Singular text for one or zero draws, plural above one: with 2 left the label reads 2
		// followed by the plural text.
		if (drawsLeft() > 1)
		{
			txt  = "DAILY_REWARDS_FILES_ACCESSIBLE";
		}
		
		if(infoTxt) 
		{
			infoTxt.text = string.Format("{0} {1}", drawsLeft(), Language.Get(txt, "Text"));
		}
		
		if (timeInfoTxt)
		{
			timeInfoTxt.gameObject.SetActive(false);
		}

		// With no draws left, the count label hides and the wait message shows. A total of seven
		// or more picks the maximum message, and the cards' click sounds are disabled.
		bool log = (drawsLeft() > 0);
		if (!log)
		{
			string timeTxt = string.Empty;
			
			if (m_drawsTotal >= 7)
			{
				timeTxt = "DAILY_REWARDS_MAX_AVALIABLE";
			}
			else
			{
				timeTxt = "DAILY_REWARDS_NEW_AVALIABLE";
			}
			
			if (timeInfoTxt != null)
			{
				timeInfoTxt.text = Language.Get(timeTxt, "Text");
				timeInfoTxt.gameObject.SetActive(true);
			}
			
			if (m_dailyCards != null)
			{
				int count = m_dailyCards.Count;
				for (int i = 0; i < count; ++i)
				{
					GameObject go = m_dailyCards[i];
					if (go != null)
					{
						UIPlaySound playSound = go.GetComponent<UIPlaySound>();
						if (playSound != null)
						{
							playSound.enabled = false;
						}
					}
				}
			}
		}
		
		if (infoTxt != null && infoTxt.gameObject != null)
		{
			infoTxt.gameObject.SetActive(log);
		}
	}
	
	
	// show loading message
	void ShowLoading()
	{
		infoTxt.gameObject.SetActive(true);
		infoTxt.text = string.Format("AQUIRING INTEL... HOLD ON");
		timeInfoTxt.text = string.Empty;
		
		for (int i = 0; i < m_dailyCards.Count; i++)
		{
			if (m_dailyCards[i] != null)
			{
				// Detached before Destroy, which takes effect at the end of the frame, so the grid
				// reposition in InitCards lays out only the new cards.
				m_dailyCards[i].transform.SetParent(null);
				Destroy(m_dailyCards[i]);
			}
		}
		m_dailyCards.Clear();
		InitCards();
		
		continueBtn.SetActive(false);
	}
	
	private static JalrotiaDailyRewardScreen instance;
	void Awake()
	{
		// The last screen to wake becomes the target of the static draw callback. OnDestroy clears
		// it and restores the HUD hidden in Start.
		instance = this;
	}
	
	void OnDestroy()
	{
		instance = null;
		
		HUDElement.ShowHud();
	}
}
