/*
 * Holds a price as a list of currency/amount pairs and applies it to the player's balances on
 * GameManager.Instance. Lookups and Set scan the list in order and act on the first entry whose
 * currency matches. Use deducts the amounts, Refund adds back a floored share of the rum and gold
 * entries, and HasEnough and GetCurrencyAmountNeeded compare each entry against the current
 * balances. ApplyPriceDiscount and operator + build new PriceData objects and leave their inputs
 * unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PriceData  
{
	public List<Tuple<InGameCurrency, int>> currencyPrices = new List<Tuple<InGameCurrency, int>>();

	public PriceData()
	{

	}

	/// <summary>
	/// Copies each pair into a new tuple in this object's own list, so a later Set or Clear on
	/// either object leaves the other unchanged.
	/// </summary>
	public PriceData(PriceData data)
	{
		if(data.currencyPrices.Count > 0)
		{
			foreach (var item in data.currencyPrices)
			{
				currencyPrices.Add(new Tuple<InGameCurrency, int>(item.First, item.Second));
			}
		}
	}

    public void Clear()
    {
        currencyPrices.Clear();
    }

	/// <summary>
	/// Unlike Get, this tells a missing currency apart from one priced at 0. It returns false, with
	/// price 0, only when no entry matches.
	/// </summary>
	public bool TryGetPrice(InGameCurrency currency, out int price)
	{
		for (int i = 0, iMax = currencyPrices.Count; i < iMax; i++)
		{
			var item = currencyPrices[i];
			if(item.First == currency)
			{
				price = item.Second;
				return true;
			}
		}

		price = 0;
		return false;
	}

	/// <summary>
	/// Replaces the first entry for the currency in place, keeping its position, or appends a new
	/// entry if none exists. Calling it twice with GOLD leaves a single GOLD entry.
	/// </summary>
	public void Set(InGameCurrency currency, int price)
	{
        for (int i = 0, iMax = currencyPrices.Count; i < iMax; i++)
        {
            var item = currencyPrices[i];
            if (item.First == currency)
            {
                currencyPrices[i] = new Tuple<InGameCurrency, int>(currency, price);
                return;
            }
        }

        currencyPrices.Add(new Tuple<InGameCurrency, int>(currency, price));
	}

	public int Get(InGameCurrency currency)
	{
		for (int i = 0, iMax = currencyPrices.Count; i < iMax; i++)
		{
			var item = currencyPrices[i];
			if(item.First == currency)
			{
				return item.Second;
			}
		}
		return 0;
	}

	/// <summary>
	/// Subtracts each amount from the matching balance without comparing it to that balance first;
	/// HasEnough does that comparison. PEARLS and unknown currencies are left unchanged.
	/// </summary>
	public void Use()
	{
		var gm = GameManager.Instance;
        for (int i = 0, iMax = currencyPrices.Count; i < iMax; i++)
		{
			var item = currencyPrices[i];
			switch(item.First)
			{
				case InGameCurrency.RUM:
					gm.RemoveRum(item.Second);
					break;
				case InGameCurrency.GOLD:
					gm.RemoveGold(item.Second);
					break;
				case InGameCurrency.SKULLS:
					gm.Skulls -= item.Second;
					break;
				case InGameCurrency.PEARLS:
					break;
				case InGameCurrency.SPECIAL:
					gm.SpecialCurrency -= item.Second;
					break;
				default:
					break;
			}
		}
	}

	public void Refund(float percent = 1.0f, bool allowOverflow = false)
	{
		var gm = GameManager.Instance;
        for (int i = 0, iMax = currencyPrices.Count; i < iMax; i++)
		{
			var item = currencyPrices[i];
			// The amount is scaled and then floored. For example, 75 gold at percent 0.5 gives
			// FloorToInt(37.5) = 37.
			var value = Mathf.FloorToInt((float)item.Second * percent);
			switch(item.First)
			{
				case InGameCurrency.RUM:
					gm.AddRum(value, allowOverflow);
					break;
				case InGameCurrency.GOLD:
					gm.AddGold(value, allowOverflow);
					break;
				// Any other currency is skipped here and not refunded; later entries are still
				// returned.
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Returns false at the first entry whose price exceeds its balance. A PEARLS entry keeps
	/// amount at 0, so any positive pearl price returns false. Unknown currencies are skipped by
	/// continue.
	/// </summary>
	public bool HasEnough()
	{
		var gm = GameManager.Instance;
        for (int i = 0, iMax = currencyPrices.Count; i < iMax; i++)
		{
			var item = currencyPrices[i];
			var amount = 0;
			switch(item.First)
			{
				case InGameCurrency.RUM:
					amount = gm.GetRumAmount();
					break;
				case InGameCurrency.GOLD:
					amount = gm.GetGoldAmount();
					break;
				case InGameCurrency.SKULLS:
					amount = gm.Skulls;
					break;
				case InGameCurrency.PEARLS:
					break;
				case InGameCurrency.SPECIAL:
					amount = gm.SpecialCurrency;
					break;
				default:
					continue;
			}

			if(amount < item.Second)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Appends a (currency, shortfall) pair for each entry the player can't afford, without
	/// clearing result first. Returns true if any pair was added. Needing 100 gold while holding 60
	/// adds (GOLD, 40).
	/// </summary>
	public bool GetCurrencyAmountNeeded(ref List<Tuple<InGameCurrency, int>> result)
	{
		var gm = GameManager.Instance;
        bool missingValue = false;
        for (int i = 0, iMax = currencyPrices.Count; i < iMax; i++)
		{
			var item = currencyPrices[i];
			var amount = 0;
			switch(item.First)
			{
				case InGameCurrency.RUM:
					amount = gm.GetRumAmount();
					break;
				case InGameCurrency.GOLD:
					amount = gm.GetGoldAmount();
					break;
				case InGameCurrency.SKULLS:
					amount = gm.Skulls;
					break;
				case InGameCurrency.PEARLS:
					break;
				case InGameCurrency.SPECIAL:
					amount = gm.SpecialCurrency;
					break;
				default:
					continue;
			}

			if(amount < item.Second)
			{
				var delta = item.Second - amount;
				result.Add(new Tuple<InGameCurrency, int>(item.First, delta));
                missingValue = true;
			}
		}
        return missingValue;
	}

    public PriceData ApplyPriceDiscount(float upgrade_discount)
    {
        PriceData tempPriceData = new PriceData();

        for (int i = 0, iMax = currencyPrices.Count; i < iMax; i++)
        {
            Tuple<InGameCurrency, int> curTuple = currencyPrices[i];

            // upgrade_discount is a percentage. A price of 250 at 20 gives (int)(5000) / 100 = 50
            // off, so 200 remains. A discount above 100 makes the result negative, and it is
            // clamped to 0 below.
            int discountValue = (int)(curTuple.Second * upgrade_discount) / 100; 
            int discountedValue = curTuple.Second - discountValue;

            if(discountedValue < 0)
            {
                discountedValue = 0;
            }

            tempPriceData.currencyPrices.Add(new Tuple<InGameCurrency, int>(curTuple.First, discountedValue));
        }

        return tempPriceData;
    }

	public static PriceData operator + (PriceData a, PriceData b)
	{
		// A way to new a new pricedata object that could include both currencies.
		var result = new PriceData();
        for (int i = 0; i < a.currencyPrices.Count; i++)
		{
            var entry = a.currencyPrices[i];
			result.Set(entry.First, entry.Second);
		}

        // Amounts are summed per currency. If a has 100 gold and b has 50 gold and 10 rum, the
        // result has 150 gold and 10 rum. Duplicate entries within a collapse through Set to the
        // value of the last one.
        for (int i = 0; i < b.currencyPrices.Count; i++)
		{
            var entry = b.currencyPrices[i];
			int val = result.Get(entry.First);
			val += entry.Second;
			result.Set(entry.First, val);
		}

		return result;
	}
}
