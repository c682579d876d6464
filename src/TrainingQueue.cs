/*
 * Keeps a queue of unit card types waiting to be healed, each entry with a count, together with
 * the time the head unit is ready. QueueUnit charges the healing price and appends or stacks a
 * unit, and it starts the timer only when the queue was empty. DeQueueUnit, the Finish methods and
 * RemoveFromQueue take units off and heal or refund them, restarting the timer when the head
 * changes. The time methods turn entries and CardManager healing times into spans. GetJson and
 * AddToQueueWhenLoading write out and rebuild the queue one unit at a time.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class TrainingQueue
{
	/// <summary>
	/// One queue entry holds a unit card type and how many units of it remain. Because it is a
	/// struct, a changed copy must be written back to its node to take effect.
	/// </summary>
	public struct QueueItem
	{
		public eCardName type;
		public int amount;
		
		public QueueItem(eCardName _type, int _amount)
		{
			type = _type;
			amount = _amount;
		}
	}
	
	private LinkedList<QueueItem> _unitQueue = new LinkedList<QueueItem>();
	/// <summary>
	/// This is the time at which the unit at the head of the queue finishes. It starts one minute
	/// after the object is constructed.
	/// </summary>
	private DateTime UnitQueueNextTime = NetworkManager.Now.AddMinutes(1);

	public DateTime GetUnitQueueNextTime()
	{
		return UnitQueueNextTime;
	}

    public void SetUnitQueueNextTime(DateTime nextTime)
    {
        UnitQueueNextTime = nextTime;
    }
	
	/// <summary>
	/// Counts units, not entries. For example, [A×2, B×3] gives 5.
	/// </summary>
	public int GetUnitQueueCount()
	{
		int count = 0;
		
		if (_unitQueue != null)
		{
            for (LinkedListNode<QueueItem> node = _unitQueue.First; node != null; node = node.Next)
            {
                QueueItem _queueItem = node.Value;
                count += _queueItem.amount;
            }
		}
		
		return count;
	}
	
	/// <summary>
	/// Returns the live list, so any changes a caller makes alter this queue directly.
	/// </summary>
	public LinkedList<QueueItem> GetUnitQueue()
	{
		return _unitQueue;
	}

	public eCardName GetFirstInQueue()
	{
		eCardName type = eCardName.NONE;

		if(_unitQueue != null && _unitQueue.Count > 0)
		{
			type = _unitQueue.First.Value.type;
		}

		return type;
	}
	
	/// <summary>
	/// Leaves UnitQueueNextTime as it was. If the head changes, use SetUnitQueueNextTime to set the
	/// timer separately.
	/// </summary>
	public void SetUnitQueue(LinkedList<QueueItem> queue)
	{
		if (_unitQueue != null)
		{
			Debug.Log("Replaced unit queue (" + _unitQueue.Count + ") with new queue (" + queue.Count + ")");
		}
		_unitQueue = queue;
	}
	
	public bool IsTraining()
	{
		bool training = (_unitQueue != null) && (_unitQueue.Count > 0);
		return training;
	}
	
	public bool IsTraining(eCardName eCardName)
	{
		if (_unitQueue != null)
		{
			for (var node = _unitQueue.First; node != null; node = node.Next)
			{
				var queueItem = node.Value;
				if (queueItem.type == eCardName && queueItem.amount > 0)
					return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Charges for one unit and then enqueues it. Buildings other than a tavern pay the card's
	/// healing price through PriceData.Use. That price is first reduced by the country buff's
	/// squad_repair_discount percentage when the discount is positive.
	/// </summary>
	public void QueueUnit(eCardName eCardName, eBuildingType buildingType)
	{
		var unitManager = UnitManager.Instance;
		unitManager.InvalidatePopulation();
		
		if (!BuildingManager.IsTavern(buildingType))
		{
			var price = CardManager.GetHealingPrice(eCardName);
			var buff = BuffManager.Instance.GetCurrentCountryBuff();
			if(buff.squad_repair_discount > 0)
			{
				price = price.ApplyPriceDiscount(buff.squad_repair_discount);
			}
			if (price != null)
			{
				price.Use();
			}
		}
		
		// The timer starts only when the queue was empty, so the new head gets its full healing
		// time. Appending behind other entries leaves the running timer alone.
		if (_unitQueue.Count == 0)
		{
			UnitQueueNextTime = NetworkManager.Now.AddSeconds(CardManager.GetHealingTime(eCardName));

		}	
		
		bool wasIn = false;
		// To make the unit stack in the queue instead of just add more
        for (var node = _unitQueue.First; node != null; node = node.Next )
        {
            // Stacks onto any existing entry of the same type, wherever it sits: [A×1, B×1] plus A
            // becomes [A×2, B×1]. q is a copy, so node.Value = q is what stores the new amount.
            QueueItem q = node.Value;
            if (q.type == eCardName)
            {
                q.amount++;
                Debug.Log("Increased " + eCardName.ToString() +" amount to " + q.amount + " in unit training queue");
                node.Value = q;
                wasIn = true;
                break;
            }
        }

        if (!wasIn) // if first card
        {
            _unitQueue.AddLast(new QueueItem(eCardName, 1));
            Debug.Log("Added " + eCardName.ToString() + " to unit training queue");
        }
	}
	
	/// <summary>
	/// Completes one unit of the head entry: it heals its card, reports it through
	/// PirateEventCreator.TrainUnit and advances the timer. Returns false and logs an error when
	/// the queue or either manager is missing, or when the queue is empty.
	/// </summary>
	public bool DeQueueUnit(out eCardName SpawnedUnitType)
	{
		SpawnedUnitType = eCardName.NONE;
		if (_unitQueue == null)
		{
			Debug.LogError("Trying to dequeue when queue doesn't exist");
			return false;
		}
		
		if (_unitQueue.Count == 0)
		{
			Debug.LogError("Trying to dequeue when queue is empty");
			return false;
		}
		
		if (BuildingManager.Instance == null)
		{
			Debug.LogError("Trying to dequeue when building manager doesn't exist");
			return false;
		}
		
		if (UnitManager.Instance == null)
		{
			Debug.LogError("Trying to dequeue when unit manager doesn't exist");
			return false;
		}
		
		QueueItem queueFirstItem = _unitQueue.First.Value;
		eCardName eUnitCardName = queueFirstItem.type;
        
        // always spawn next unit
        UnitManager.Instance.InvalidatePopulation();
		CardManager.HealCard(eUnitCardName);
		SpawnedUnitType = eUnitCardName;
        PirateEventCreator.TrainUnit("UNIT_TYPE_LAND", eUnitCardName.ToString(), false, 0, 0);

		// Get rid of the current unit from the queue
		queueFirstItem.amount--;

		if (queueFirstItem.amount <= 0)
		{
			_unitQueue.RemoveFirst();
		}
		else
		{
			_unitQueue.First.Value = queueFirstItem;
		}
		
		// Leave the queue if it's empty
		if (_unitQueue.Count > 0)
		{
			var first = _unitQueue.First.Value;
			var type = first.type;
			// The timer chains from the previous ready time rather than from Now. If the head was
			// ready at T and the next unit heals in 30 s, the new ready time is T+30 s. Repeated
			// calls can therefore catch up on several overdue units.
			UnitQueueNextTime = UnitQueueNextTime.AddSeconds(CardManager.GetHealingTime(type));
            Debug.Log("---> Ready at: " + UnitQueueNextTime.ToString());
		}
        else {
            UnitQueueNextTime = NetworkManager.Now;
            Debug.Log("---> QUEUE DONE " + UnitQueueNextTime.ToString());
        }

		return true;
	}

	/// <summary>
	/// Completes one unit of the head entry at once. The timer changes only when that entry runs
	/// out: it restarts from Now with the new head's full healing time, or is set to Now when the
	/// queue is empty.
	/// </summary>
	public bool FinishFirstQueue(out eCardName SpawnedUnitType)
	{
		SpawnedUnitType = eCardName.NONE;
		if(_unitQueue == null)
		{
			return false;
		}

		if(_unitQueue.Count == 0)
		{
			return false;
		}
        
        var unitManager = UnitManager.Instance;
        unitManager.InvalidatePopulation();
        
        MissionManager.Instance.IncStat(MissionManager.StatsTypes.UNITS_TRAINED, _unitQueue.First.Value.amount);
		QueueItem item = _unitQueue.First.Value;
		CardManager.HealCard(item.type);
		SpawnedUnitType = _unitQueue.First.Value.type;


		// Get rid of the current unit from the queue

        var node = _unitQueue.First;
        var queueItem = node.Value;
        queueItem.amount = queueItem.amount - 1;

        if (queueItem.amount <= 0)
        {
            _unitQueue.Remove(node);
        }
        else
        {
            node.Value = queueItem;
        }


		if (queueItem.amount <= 0)
		{
			// Leave the queue if it's empty
			if (_unitQueue.Count > 0)
			{
				QueueItem nextItem = _unitQueue.First.Value;
				eCardName eUnitCardName = nextItem.type;
				UnitQueueNextTime = NetworkManager.Now.AddSeconds(CardManager.GetHealingTime(eUnitCardName));
			}
			else
			{
                UnitQueueNextTime = NetworkManager.Now;
			}
		}
        Debug.Log("Finished " + node.Value.type.ToString() + " from unit training queue");

		return true;
	}
	
	/// <summary>
	/// Completes every entry at once, clears the queue and sets the timer to Now. HealCard runs
	/// once per entry, and allCompletedTypes sums the amounts per type, so two A entries of 2 and 3
	/// give A = 5. allCompletedTypes stays null whenever false is returned.
	/// </summary>
	public bool FinishQueue(out Dictionary<eCardName, int> allCompletedTypes)
	{
		allCompletedTypes = null;
		if (_unitQueue == null)
		{
			return false;
		}
		
		if (_unitQueue.Count == 0)
		{
			return false;
		}
		
		if (BuildingManager.Instance == null)
		{
			return false;
		}
		
		if (UnitManager.Instance == null)
		{
			return false;
		}
        
        var unitManager = UnitManager.Instance;
        unitManager.InvalidatePopulation();
		
		allCompletedTypes = new Dictionary<eCardName, int>();
		
		// Finish all from the queue
		foreach (var queueItem in _unitQueue)
		{
            MissionManager.Instance.IncStat(MissionManager.StatsTypes.UNITS_TRAINED, queueItem.amount);
			CardManager.HealCard(queueItem.type);
			
			if (!allCompletedTypes.ContainsKey(queueItem.type))
			{
				allCompletedTypes.Add(queueItem.type, queueItem.amount);
			}
			else
			{
				allCompletedTypes[queueItem.type] += queueItem.amount;
			}
		}

		_unitQueue.Clear();
		Debug.Log("Removed all units from unit training queue");
	    UnitQueueNextTime = NetworkManager.Now;
        return true;

	}
	
	/// <summary>
	/// Works like FinishQueue, but only for entries whose type SquadSelectionScreen reports as
	/// being in the battle deck; all other entries stay queued in their order. When no entry is in
	/// the deck, it returns true with an empty dictionary.
	/// </summary>
	public bool FinishBattleDeckQueue(out Dictionary<eCardName, int> allCompletedTypes)
	{
		allCompletedTypes = null;
		if (_unitQueue == null)
		{
			return false;
		}
		
		if (_unitQueue.Count == 0)
		{
			return false;
		}
		
		if (BuildingManager.Instance == null)
		{
			return false;
		}
		
		if (UnitManager.Instance == null)
		{
			return false;
		}
		

		UnitManager.Instance.InvalidatePopulation();
		
		allCompletedTypes = new Dictionary<eCardName, int>();
		List<QueueItem> removedList = new List<QueueItem>();
		// Finish all from the queue
		foreach (var queueItem in _unitQueue)
		{
			if(!SquadSelectionScreen.instance.CardInBattleDeck( queueItem.type ))
			{
				continue;
			}

			MissionManager.Instance.IncStat(MissionManager.StatsTypes.UNITS_TRAINED, queueItem.amount);
			CardManager.HealCard(queueItem.type);
			
			if (!allCompletedTypes.ContainsKey(queueItem.type))
			{
				allCompletedTypes.Add(queueItem.type, queueItem.amount);
			}
			else
			{
				allCompletedTypes[queueItem.type] += queueItem.amount;
			}
			
			removedList.Add(queueItem);
		}

		
		// This must be read before the removal below, while First still points to the old head.
		bool removedFirst = removedList.Contains(_unitQueue.First.Value);
		
		for (int i = 0; i < removedList.Count; i++)
		{
			// Each finished node is taken off whole, with no refund, since its units were healed.
			_unitQueue.Remove(removedList[i]);
		}
		
		
		// Leave the queue if it's empty
		if (_unitQueue.Count > 0)
		{
			// A new head gets its full healing time counted from Now. If the old head survived,
			// its running timer is kept.
			if(removedFirst)
			{
				var type = _unitQueue.First.Value.type;
				UnitQueueNextTime = NetworkManager.Now;
				UnitQueueNextTime = UnitQueueNextTime.AddSeconds(CardManager.GetHealingTime(type));
				Debug.Log("---> Ready at: " + UnitQueueNextTime.ToString());
			}
		}
		else
		{
			UnitQueueNextTime = NetworkManager.Now;
			Debug.Log("---> QUEUE DONE " + UnitQueueNextTime.ToString());
		}
			
		return true;
		
	}
	
	/// <summary>
	/// Takes back one unit from the first entry of that type. It refunds the full healing price,
	/// discounted the same way QueueUnit charged it, using Refund's defaults. Returns after that
	/// one unit, or returns false if the type is absent.
	/// </summary>
	public bool RemoveFromQueue(eCardName card)
	{
		if (_unitQueue == null)
		{
			return false;
		}
		
		// No need to remove something from empty queue
		if (_unitQueue.Count == 0)
		{
			return false;
		}
		
		var unitManager = UnitManager.Instance;
		unitManager.InvalidatePopulation();
		var node = _unitQueue.First;
		int currentQueueItem = 0;
		while (node != null)
		{
		    // Saved before Remove can detach node.
		    var nextNode = node.Next;
			var queueItem = node.Value;
			
			if (queueItem.type == card)
			{
				var price = CardManager.GetHealingPrice(queueItem.type);
				var buff = BuffManager.Instance.GetCurrentCountryBuff();
				if(buff.squad_repair_discount > 0)
				{
					price = price.ApplyPriceDiscount(buff.squad_repair_discount);
				}
				if (price != null)
				{
					price.Refund();
				}
				queueItem.amount--;
				
				if (queueItem.amount <= 0)
				{
					_unitQueue.Remove(node);
				}
				else
				{
					node.Value = queueItem;
				}
				
				// The timer restarts only when the removed unit emptied the head entry. Removing
				// from a later entry, or leaving units in the head, keeps the running timer.
				if (currentQueueItem == 0 && queueItem.amount <= 0)
				{
					
					// Leave the queue if it's empty
					if (_unitQueue.Count > 0)
					{
						QueueItem nextItem = _unitQueue.First.Value;
						eCardName eUnitCardName = nextItem.type;
						UnitQueueNextTime = NetworkManager.Now.AddSeconds(CardManager.GetHealingTime(eUnitCardName));
					}
					else
					{
						UnitQueueNextTime = NetworkManager.Now;
					}
				}
                Debug.Log("Removed " + card.ToString() + " from unit training queue");
				return true;
			}
			node = nextNode;
			currentQueueItem++;
		}
		return false;
	}
	
	/// <summary>
	/// Covers only the unit now healing: the span from Now to UnitQueueNextTime. Returns zero when
	/// the queue is empty.
	/// </summary>
	public TimeSpan GetCurrentQueueTimeLeft()
	{
		TimeSpan timeLeft = new TimeSpan();
		
		if (!IsTraining())
		{
			return timeLeft;
		}
		
		DateTime finalTime = NetworkManager.Now;
		DateTime endTime = finalTime;

		timeLeft = NetworkManager.Instance.CompareTimeStamp(this.UnitQueueNextTime, NetworkManager.Now);
		endTime = endTime.AddSeconds(timeLeft.TotalSeconds);
        
		timeLeft = NetworkManager.Instance.CompareTimeStamp(endTime, finalTime);
		
		return timeLeft;
	}
	
	/// <summary>
	/// Sums the remaining healing time and scales it by the REFUEL_BOOST buff amount. The head
	/// entry counts the time left to UnitQueueNextTime, or its full healing time when bFullTimeOnly
	/// is set, plus full time for its other units. Each later entry counts healing time times
	/// amount. Example: head A×3 with 20 s left and A at 30 s, then B×2 at 10 s, gives 20+60+20 =
	/// 100 s, or 50 s with a 0.5 buff.
	/// </summary>
	public TimeSpan GetTotalQueueTimeLeft(bool bFullTimeOnly = false)
	{
		TimeSpan timeLeft = new TimeSpan(0, 0, 0);
		
		if (!IsTraining())
		{
			return timeLeft;
		}
		
		DateTime finishTime = NetworkManager.Now;
		DateTime endTime = finishTime;
		double timeBonus = 0;

		int firstIndex = 0;
		float refuelBonus = BuffManager.Instance.GetBuffAmountByType(true,buffYieldType.REFUEL_BOOST);
		
		
		
		foreach(QueueItem aUnit in _unitQueue)
		{
			if (firstIndex == 0)
			{
				if(!bFullTimeOnly)
				{
					timeLeft = NetworkManager.Instance.CompareTimeStamp(this.UnitQueueNextTime, NetworkManager.Now);
				
					timeBonus += (timeLeft.TotalSeconds > 0 ) ? timeLeft.TotalSeconds : 0;
				}
				else
				{
					float unitTime = CardManager.GetHealingTime(aUnit.type);
					
					timeBonus += (unitTime > 0 ) ? unitTime : 0;
				}
				
				
				if (aUnit.amount > 1)
				{
					float restTime = CardManager.GetHealingTime(aUnit.type)*(aUnit.amount-1);
					
					timeBonus += (restTime > 0 ) ? restTime : 0;
				}
			}
			else
			{
				
				float unitsTime = CardManager.GetHealingTime(aUnit.type)*aUnit.amount;
				
				timeBonus += (unitsTime > 0 ) ? unitsTime : 0;
				
			}
			
			firstIndex++;
		}

		timeBonus *= refuelBonus;

		// A negative total is clamped to zero before it is added to Now.
		if(timeBonus < 0)
			timeBonus = 0;

        endTime = finishTime.AddSeconds(timeBonus);
        
        timeLeft = NetworkManager.Instance.CompareTimeStamp(endTime, finishTime);
	
		return timeLeft;
	}
	
	/// <summary>
	/// Works like GetTotalQueueTimeLeft but only over battle deck entries. firstIndex counts only
	/// included entries, so the first deck entry takes the current-unit branch even when a non-deck
	/// entry heads the queue.
	/// </summary>
	public TimeSpan GetTotalBattleDeckQueueTimeLeft(bool bFullTimeOnly = false)
	{
		TimeSpan timeLeft = new TimeSpan(0, 0, 0);
		
		if (!IsTraining())
		{
			return timeLeft;
		}
		
		DateTime finishTime = NetworkManager.Now;
		DateTime endTime = finishTime;
		double timeBonus = 0;

		int firstIndex = 0;
		
		float refuelBonus = BuffManager.Instance.GetBuffAmountByType(true,buffYieldType.REFUEL_BOOST);

		foreach(QueueItem aUnit in _unitQueue)
		{
            var qType = aUnit.type;
			if(!SquadSelectionScreen.instance.CardInBattleDeck( qType ))
			{
				continue;
			}



            if (firstIndex == 0)
            {
                if (!bFullTimeOnly)
                {
                    timeLeft = NetworkManager.Instance.CompareTimeStamp(this.UnitQueueNextTime, NetworkManager.Now);

                    timeBonus += (timeLeft.TotalSeconds > 0) ? timeLeft.TotalSeconds : 0;
                }
                else
                {
                    float unitTime = CardManager.GetHealingTime(qType);
                    timeBonus += (unitTime > 0) ? unitTime : 0;
                }


                if (aUnit.amount > 1)
                {
                    float restTime = CardManager.GetHealingTime(qType) * (aUnit.amount - 1);

                    timeBonus += (restTime > 0) ? restTime : 0;
                }
            }
            else
            {

                float unitsTime = CardManager.GetHealingTime(qType) * aUnit.amount;

                timeBonus += (unitsTime > 0) ? unitsTime : 0;

            }


            firstIndex++;
		}

		timeBonus *= refuelBonus;

		if(timeBonus < 0)
			timeBonus = 0;

		endTime = finishTime.AddSeconds(timeBonus);
		
		timeLeft = NetworkManager.Instance.CompareTimeStamp(endTime, finishTime);
	
		return timeLeft;
	}
	
	/// <summary>
	/// Returns the full healing time of every queued unit. It applies no REFUEL_BOOST scaling and
	/// ignores progress on the current unit; a negative time counts as zero.
	/// </summary>
	public TimeSpan GetTotalQueueTime()
	{
		TimeSpan timeLeft = new TimeSpan(0, 0, 0);
		
		if (!IsTraining())
		{
			return timeLeft;
		}
		
		DateTime finishTime = NetworkManager.Now;
		DateTime endTime = finishTime;
		
		foreach(QueueItem aUnit in _unitQueue)
		{
			var time = CardManager.GetHealingTime(aUnit.type) * aUnit.amount;
			endTime = endTime.AddSeconds(Mathf.Max(0, time));
		}
		
		timeLeft = NetworkManager.Instance.CompareTimeStamp(endTime, finishTime);
		
		return timeLeft;
	}
	
	/// <summary>
	/// Sums over every entry of the type, which matters when SetUnitQueue supplied a list holding
	/// the same type more than once.
	/// </summary>
	public int GetNumUnitsInQueue(eCardName type)
	{
		if (_unitQueue == null)
		{
			return 0;
		}

		int total = 0;
        for (var node = _unitQueue.First; node != null; node = node.Next)
        {
            QueueItem q = node.Value;
			if (q.type == type)
			{
				total+=q.amount;
			}
		}
		
		return total;
	}
	
	/// <summary>
	/// Stacks one unit the same way QueueUnit does, but it charges nothing and leaves the timer and
	/// population untouched.
	/// </summary>
	public void AddToQueueWhenLoading(eCardName card)
	{
		bool wasIn = false;
        for (var node = _unitQueue.First; node != null; node = node.Next)
        {
            QueueItem q = node.Value;
            if (q.type == card)
            {
                q.amount++;
                Debug.Log("Increased unit " + card.ToString() + " count to " + q.amount + " in training queue while loading");
                node.Value = q;
                wasIn = true;
                break;
            }
        }
		
		if(!wasIn)
		{
			Debug.Log("Added new unit " + card.ToString() + " to training queue while loading");
            _unitQueue.AddLast(new QueueItem(card, 1));

		}
	}

    // Get the json used for backup
    public JALROTIA_JSONObject GetJson()
    {
        if (_unitQueue == null) // nothing in queue, add nothing
            return null;

        // Writes one object per unit rather than per entry, so [A×2, B×1] becomes three objects.
        // Passing each of them to AddToQueueWhenLoading on an empty queue would rebuild the same
        // counts. An empty queue also yields null, because ja is created only for the first unit.
        JALROTIA_JSONObject ja = null;
        for (var node = _unitQueue.First; node != null; node = node.Next)
        {
            // Add as many as .amount
            for (int i = 0; i < node.Value.amount; ++i)
            {
                // Add a new object for each
                JALROTIA_JSONObject jo = new JALROTIA_JSONObject(JSONObject.Type.OBJECT);
                jo.AddField("unit_type", node.Value.type.ToString());
                if (ja == null)
                    ja = new JALROTIA_JSONObject(JSONObject.Type.ARRAY);
                ja.Add(jo);                
            }
            
        }
        return ja;
    }
}
