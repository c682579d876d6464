using System;
using System.Collections.Generic;
using UnityEngine;

// In project Jalrotia daily reward is defined as three diffrent type rewards and one bundle type of resource(gold & rum)
public class JALROTIADailyReward
{
	public RewardType Type; 		// get reward type
	public int Amount; 				// resource amount
	public eCardName Card;  		// get card config id
	public Rarity CardRarity;  		// get card rarity
	/// <summary>
	/// Relative weight out of the manager's total chance; a higher value is picked more often.
	/// </summary>
	public int Chance = 1;
	public enum Rarity
	{
		None = 0,
		Common,
		Uncommon,
		Rare,
		Epic
	}

	public enum RewardType
	{
		Titanium,
		Coldfusion,
		Plasma,
		Card
	}

	public static JALROTIADailyReward MakeTitanium(int amount, int chance)
	{
		JALROTIADailyReward result = new JALROTIADailyReward();
		result.Type = RewardType.Titanium;
		result.Amount = amount;
		result.Chance = chance;
		return result;
	}
	
	public static JALROTIADailyReward MakePlasma(int amount, int chance)
	{
		JALROTIADailyReward result = new JALROTIADailyReward();
		result.Type = RewardType.Plasma;
		result.Amount = amount;
		result.Chance = chance;
		return result;
	}
	
	public static JALROTIADailyReward MakeColdfusion(int amount, int chance)
	{
		JALROTIADailyReward result = new JALROTIADailyReward();
		result.Type = RewardType.Coldfusion;
		result.Amount = amount;
		result.Chance = chance;
		return result;
	}
	
	public static JALROTIADailyReward MakeCard(Rarity rarity, int chance)
	{
		JALROTIADailyReward result = new JALROTIADailyReward();
		result.Type = RewardType.Card;
		result.CardRarity = rarity;
		result.Chance = chance;
		return result;
	}
}

public class JALROTIADailyRewardManager
{
	// possible reward records
	private List<JALROTIADailyReward> m_rewards;

	// the sum of reward chance
	private int m_totalChance = 0; 		     // get rewards Chance sum
	
	// the common cards
	private List<eCardName> m_commonCards;

	// the uncommon cards
	private List<eCardName> m_uncommonCards;

	// the rare cards
	private List<eCardName> m_rareCards;
	
	// the epic cards
	private List<eCardName> m_epicCards;
	
	// initialization the all of jalrotia daily reward's configs(all of chest paramaters)
	public JALROTIADailyRewardManager(Chest commonChest, Chest uncommonChest, Chest rareChest, Chest epicChest)
	{
		m_rewards = new List<JALROTIADailyReward>();
		
		int rumAmountMax = GameManager.Instance.GetRumAmountMax();
		int goldAmountMax = GameManager.Instance.GetGoldAmountMax();

		// Resources are a tenth or a fifth of the player's maximum, never less than 1, e.g. a max
		// of 5000 gives 500 and 1000.
		m_rewards.Add(JALROTIADailyReward.MakeTitanium(Mathf.Max((int)(goldAmountMax * 0.10f), 1), 17));
		m_rewards.Add(JALROTIADailyReward.MakePlasma(Mathf.Max((int)(rumAmountMax * 0.10f), 1), 17));
		
		m_rewards.Add(JALROTIADailyReward.MakeTitanium(Mathf.Max((int)(goldAmountMax * 0.20f), 1), 10));
		m_rewards.Add(JALROTIADailyReward.MakePlasma(Mathf.Max((int)(rumAmountMax * 0.20f), 1), 10));

		m_rewards.Add(JALROTIADailyReward.MakeColdfusion(5, 10));
		m_rewards.Add(JALROTIADailyReward.MakeColdfusion(10, 4));

		// Sum of the six resource weights above: 17+17+10+10+10+4 = 68. It must be changed along
		// with them.
		m_totalChance = 68;
		
		// Add Common, Uncommon and Rare and Epic card species
		// get chest card name by chest
		if (commonChest != null)
		{
			m_commonCards = commonChest.GetCardTypes();
			m_rewards.Add(JALROTIADailyReward.MakeCard(JALROTIADailyReward.Rarity.Common, 17));
			m_totalChance += 17;
		}

		if (uncommonChest != null)
		{
			m_uncommonCards = uncommonChest.GetCardTypes();
			m_rewards.Add(JALROTIADailyReward.MakeCard(JALROTIADailyReward.Rarity.Uncommon, 10));
			m_totalChance += 10;
		}
		
		if (rareChest != null)
		{
			m_rareCards = rareChest.GetCardTypes();
			m_rewards.Add(JALROTIADailyReward.MakeCard(JALROTIADailyReward.Rarity.Rare, 4));
			m_totalChance += 4;
		}

		if (epicChest != null)
		{
			m_epicCards = epicChest.GetCardTypes();
			m_rewards.Add(JALROTIADailyReward.MakeCard(JALROTIADailyReward.Rarity.Epic, 1));
			m_totalChance += 1;
		}
	}

	// pick one rewrd daily config by rewards-chance pick rule.
	public JALROTIADailyReward PickOneReward()
	{
		// random pick one reward index
		int rnd = UnityEngine.Random.Range(0, m_totalChance);
		JALROTIADailyReward reward = null;
		for (int i = 0; i < m_rewards.Count; i++)
		{
			// pick on rewards
			reward = m_rewards[i];
			if (reward == null)
			{
				continue;
			}
			
			// whether the reward configs's chance is greater than rnd, allotting reward
			if (reward.Chance > rnd)
			{
				// not a card, return as it is
				if (reward.Type != JALROTIADailyReward.RewardType.Card)
				{
					return reward;
				}
				
				// get card allotting
				List<eCardName> rareCards = null;
				switch (reward.CardRarity)
				{
				case JALROTIADailyReward.Rarity.Common:
					rareCards = m_commonCards;
					break;
				case JALROTIADailyReward.Rarity.Uncommon:
					rareCards = m_uncommonCards;
					break;
				case JALROTIADailyReward.Rarity.Rare:
					rareCards = m_rareCards;
					break;
				case JALROTIADailyReward.Rarity.Epic:
					rareCards = m_epicCards;
					break;
				}
				
				if (rareCards == null || rareCards.Count == 0)
				{
					// A rarity with no cards left is dropped from the table and its weight removed
					// before rolling again, so it cannot be picked twice.
					m_totalChance -= reward.Chance;
					m_rewards.RemoveAt(i);
					return PickOneReward(); // pick daily reward
				}
				
				JALROTIADailyReward cardReward = new JALROTIADailyReward();
				cardReward.Type = JALROTIADailyReward.RewardType.Card;
				cardReward.CardRarity = reward.CardRarity;
				// Cards are dealt in the chest's order, and each one is removed so it is not
				// handed out again in this session.
				cardReward.Card = rareCards[0];
				rareCards.RemoveAt(0);
				return cardReward;
			}
			
			rnd -= reward.Chance;
		}
		
		// Reached only if every weight is passed or the table is empty; callers must cope with
		// null.
		return null;
	}

	// according to the common, uncommon, rare and epic chest,and num of daily reward, pick cards
	public static List<JALROTIADailyReward> PickCards(int count, Chest commonChest, Chest uncommonChest, Chest rareChest, Chest epicChest)
	{
		List<JALROTIADailyReward> result = new List<JALROTIADailyReward>();
		
		JALROTIADailyReward tempReward	 = null;
		JALROTIADailyRewardManager manager = new JALROTIADailyRewardManager(commonChest, uncommonChest, rareChest, epicChest);
		// Loops until count non-null rewards exist. If every pick returns null, for example when
		// the table is empty, this never ends.
		while (result.Count < count)
		{
			tempReward = manager.PickOneReward();
			if (tempReward != null)
			{
				result.Add(tempReward);
			}
		}
		return result;
	}
}
