/*
 * Holds a chest's card rewards, parsed from JSON as card name and amount pairs, plus the chest
 * type and an end time for its countdown. Open records the event, adds every card to the player
 * and, if asked, shows the opening panel. The helper lists give distinct card names or display
 * card objects. Update compares the end time with the current clock and raises the changed or
 * finished callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

public class Chest
{
    internal List<Tuple<eCardName, int> > _cards;

    private double _timer = 15;
    public double Timer
    {
        get { return _timer; }
    }
    public System.Action OnChestTimerChanged;
    public System.Action OnChestTimerFinished;
    private System.TimeSpan _timeToOpen = new System.TimeSpan(0,0,2);
    public System.TimeSpan TimeToOpen
    {
        get {  return _timeToOpen;}
    }
    public System.DateTime _endTime;
    public System.TimeSpan _timeLeft;
    public bool _active = false;
    private Type _type;
    public Type ChestType
    {
        get { return _type; }
    }
    public enum Type
    {
        WOODEN, IRON, GOLD
    }

    /// <summary>
    /// Without a "cards" field the error is logged and the chest stays empty with the type left at
    /// its first value, WOODEN. A card entry without an amount or name gets 0 or NONE.
    /// </summary>
    public Chest(JALROTIA_JSONObject j)    {

        _cards = new List<Tuple<eCardName, int>>();

        if (!j.HasField("cards"))
        {
            Debug.LogError("Chest has no cards");
            return;
        }

        j.GetFieldEnum<Type>(ref _type, "type");
        foreach(JALROTIA_JSONObject o in j["cards"].list)
        {
            int amount = 0;
            o.GetField(ref amount, "amount");

            eCardName name = eCardName.NONE;
            o.GetFieldEnum<eCardName>(ref name, "card");

            _cards.Add( new Tuple<eCardName, int>(name, amount) );
        }

    }


    /// <summary>
    /// Titanium and plasma both zero are recorded as a card store event, anything else as a reward.
    /// Cards are granted before any UI, so showUI false, or a missing RewardPanel component, still
    /// gives the player the cards and returns null.
    /// </summary>
    public RewardPanel Open(bool showUI = true, int medal=0, int titanium=0, int plasma=0, int coldFusion=0, RewardPanel.FinishedCallback onDone = null)
    {
        if (titanium == 0 && plasma == 0)
        {
            PirateEventCreator.RecordCardStore(this);
        }
        else
        {
            PirateEventCreator.RecordReward(this);
        }

        foreach (Tuple<eCardName, int> it in _cards)
        {
            CardManager.AddCardToPlayer(it.First, it.Second);
        }

        if(showUI == false)
        {
            return null;
        }

        AudioManager.sharedInstance.PlaySound("reward_unlocked",true);

        RewardPanel panel = GUIManager.Instance.ShowPanel("GUI/Panels/ChestOpeningPanel").GetComponent<RewardPanel>();
        if (panel == null)
            return null;

        panel.Init(this, medal, titanium, plasma, coldFusion, onDone);

        return panel;
    }

    /// <summary>
    /// Returns each card name once, in order of first appearance, and skips null entries.
    /// </summary>
    public List<eCardName> GetCardTypes()
    {
        List<eCardName> cardTypes = new List<eCardName>();

        for (int i = 0; i < _cards.Count; i++)
        {
            Tuple<eCardName, int> tuple = _cards[i];
            if (tuple == null)
                continue;
            eCardName cName = tuple.First;

            if (!cardTypes.Contains(cName))
            {
                cardTypes.Add(cName);
            }
        }
        return cardTypes;
    }

    /// <summary>
    /// Each entry uses the player's current level for that card and carries the chest amount.
    /// Entries that are null or have no card data are logged and left out.
    /// </summary>
    public List<CardBase> GetCardBaseList()
    {
        List<CardBase> cardTypes = new List<CardBase>();

        foreach (Tuple<eCardName, int> tuple in _cards)
        {
            if (tuple == null)
            {
                Debug.LogError("Received null card for chest");
                continue;
            }
            CardData cardData = CardManager.GetCardData(tuple.First);
            if (cardData == null)
            {
                Debug.LogError("Received null data for chest " + tuple.First);
                continue;
            }
            CardBase cardBase = new CardBase(tuple.First, CardManager.GetCardLevel(tuple.First), cardData.Rarity, cardData.Type, 0);
            cardBase.Amount = tuple.Second;
            cardTypes.Add(cardBase);
        }
        return cardTypes;
    }

    /// <summary>
    /// Once the end time has passed, the finished callback fires on every call, not just the first,
    /// and the changed callback no longer fires. The remaining time becomes negative then.
    /// </summary>
    public void Update(float delta)
    {
        _timeLeft = _endTime.Subtract(System.DateTime.Now);

        if (_endTime <= System.DateTime.Now)
        {
            if (OnChestTimerFinished != null)
            {
                OnChestTimerFinished();
            }
            return;
        }

        if (OnChestTimerChanged != null)
        {
            OnChestTimerChanged();
        }
    }
}
