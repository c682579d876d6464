/*
 * Card model types. UnitCard, LeaderCard and PowerupCard extend CardBase with a list of unit or
 * powerup types; their copy constructors fill a new list from the source's, and Clone uses them.
 * PlayerCard is a player's owned copy of a card, with a level, an amount and damage entries read
 * from and written back to JSON. From these it derives heal percent, healing price and healing
 * time, the last two scaled by barracks levels. The time of the last unit damage is kept in
 * PlayerPrefs under the card name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class LeaderCard : UnitCard
{
    /// <summary>
    /// Declares its own cardType, which hides UnitCard's field of the same name; the base copy
    /// constructor copies UnitCard's field and this one copies the leader's.
    /// </summary>
    internal eCardType cardType = eCardType.LEADER;

    public LeaderCard(CardData data) : base(data)
    {
    }

    public LeaderCard(LeaderCard source) : base(source)
    {
        this.cardType = source.cardType;
    }

    public LeaderCard(eCardName name, int level, eCardRarity rarity, eCardType type, int slot) : base(name, level, rarity, type, slot)
    {
    }

    internal UnitTypes GetLeader()
    {
        // The leader is the first unit in the list; an empty list gives NONE.
        return !(0 < this.units.Count) ? UnitTypes.NONE : this.units[0];
    }

    internal override CardBase Clone()
    {
        return new LeaderCard(this);
    }
}
public class PlayerCard
{
    private readonly eCardName _name;
    private int _level;
    private int _amount;
    private readonly List<Damage> _damage = new List<Damage>();
    /// <summary>
    /// Stays MinValue until a unit is damaged or a saved time is read back.
    /// </summary>
    public DateTime damageTime = DateTime.MinValue;

    public PlayerCard(eCardName card, int amount, int level)
    {
        this._name = card;
        this._amount = amount;
        this._level = level;
    }

    public PlayerCard(JALROTIA_JSONObject j)
    {
        this.damageTime = DateTime.MinValue;
        this._damage = new List<Damage>();
        j.GetFieldEnum(ref this._name, "card", eCardName.NONE);
        j.GetField(ref this._level, "level", 0);
        j.GetField(ref this._amount, "amount", 0);
        JALROTIA_JSONObject field = j.GetField("damage");
        this.LoadDamage(field);
        // The key holds only the card name, so all PlayerCards with the same name share one saved
        // time; a missing or unparsable value leaves MinValue.
        string str = PlayerPrefs.GetString("DamageTime_" + this.Name);
        if (!string.IsNullOrEmpty(str))
        {
            DateTime parsed;
            if (DateTime.TryParseExact(str, "MM/dd/yy H:mm:ss zzz", CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed))
            {
                this.damageTime = parsed;
            }
        }
    }

    public eCardName Name
    {
        get { return this._name; }
    }

    public int Level
    {
        get { return this._level; }
    }

    public int Amount
    {
        get { return this._amount; }
        set { this._amount = value; }
    }

    /// <summary>
    /// Counts entries, not units: one entry of 5 units counts as 1.
    /// </summary>
    public int GetDamagedAmount()
    {
        return this._damage != null ? this._damage.Count : 0;
    }

    /// <summary>
    /// Entries with zero or negative amounts do not count as damage.
    /// </summary>
    public bool IsDamaged()
    {
        for (int i = 0; i < this._damage.Count; i++)
        {
            if (0 < this._damage[i].Amount)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsHealing()
    {
        // Returns false when there is no main barracks; otherwise it asks whether that barracks is
        // training this card.
        return !(BuildingManager.mainBarracks == null) ? BuildingManager.mainBarracks.Data.IsTraining(this._name) : false;
    }

    public float GetHealPercent()
    {
        // No damage entries means fully healed.
        if (this._damage.Count == 0)
        {
            return 1.0f;
        }
        int damageCount = 0;
        UnitTypes unit = UnitTypes.NONE;
        int i;
        for (i = 0; i < this._damage.Count; ++i)
        {
            damageCount += this._damage[i].Amount;
            unit = this._damage[i].Unit;
        }
        CardData card = CardManager.GetCardData(Name);
        // Total units the card holds at its level: 1 for a leader, the sum of its unit amounts for
        // a unit card, the powerup amount for a powerup card. Missing card data or any other type
        // leaves 0, and the method then returns 0.
        int amountTotal = 0;
        if (card != null)
        {
            switch (card.Type)
            {
                case eCardType.LEADER:
                    amountTotal = 1;
                    break;
                case eCardType.UNIT:
                    UnitTypes[] unitTypes = (card as UnitCardData).GetUnits(_level);
                    if (unitTypes != null)
                    {
                        for (i = 0; i < unitTypes.Length; ++i)
                        {
                            amountTotal += card.GetUnitAmount(unitTypes[i], _level);
                        }
                    }
                    break;
                case eCardType.POWERUP:
                    amountTotal = (card as PowerupCardData).GetAmount(_level);
                    break;
                default:
                    break;
            }
        }

        if (amountTotal != 0)
        {
            // Example: a total of 10 with 4 damaged gives 0.6.
            return (float)(amountTotal - damageCount) / (float)amountTotal;
        }
        else
        {
            return 0;
        }
    }

    public JALROTIA_JSONObject GetDamagedCards()
    {
        // Writes entries in the same shape that LoadDamage reads: a powerup or unit key plus an
        // amount.
        JALROTIA_JSONObject wrappingObject = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);
        for (int i = 0; i < this._damage.Count; i++)
        {
            Damage damage = this._damage[i];
            JALROTIA_JSONObject cardObj = new JALROTIA_JSONObject();
            if (damage.Powerup != PowerupType.NONE)
            {
                cardObj.AddField("powerup", damage.Powerup.ToString());
            }
            else
            {
                cardObj.AddField("unit", damage.Unit.ToString());
            }
            cardObj.AddField("amount", damage.Amount);
            wrappingObject.Add(cardObj);
        }
        return wrappingObject;
    }

    /// <summary>
    /// Unlike the unit overload, this does not update the damage time.
    /// </summary>
    public void AddDamage(PowerupType type, int amount)
    {
        this._damage.Add(new Damage(type, amount));
    }

    public void AddDamage(UnitTypes type, int amount)
    {
        this._damage.Add(new Damage(type, amount));
        this.damageTime = DateTime.Now;
        // Saved in the format the constructor later reads back with DateTime.TryParseExact.
        string value = string.Format("{0:MM/dd/yy H:mm:ss zzz}", this.damageTime);
        PlayerPrefs.SetString("DamageTime_" + this.Name, value);
    }

    public void ClearDamages()
    {
        this._damage.Clear();
    }

    private void LoadDamage(JALROTIA_JSONObject j)
    {

        if (j == null)
        {
            return;
        }
        // Appends to the current list; an entry with a powerup key is read as a powerup, any other
        // entry as a unit.
        for (int i = 0; i < j.list.Count; i++)
        {
            JALROTIA_JSONObject field = j.list[i];
            Damage damage = new Damage();
            if (field.HasField("powerup"))
            {
                field.GetFieldEnum(ref damage.Powerup, "powerup", PowerupType.NONE);
                damage.Unit = UnitTypes.NONE;
            }
            else
            {
                field.GetFieldEnum(ref damage.Unit, "unit", UnitTypes.NONE);
                damage.Powerup = PowerupType.NONE;
            }
            field.GetField(ref damage.Amount, "amount", 0);
            this._damage.Add(damage);
        }
    }

    /// <summary>
    /// Each damaged unit costs its rum price at the unit's level on this card (1 when card data is
    /// missing, one higher for nextLevel), times its amount. Each powerup costs its consumable
    /// price times its amount. The sum is scaled by the barracks multiplier and rounded up, so 250
    /// at 0.97 gives 243.
    /// </summary>
    public PriceData GetHealingPrice(bool nextLevel = false)
    {
        int totalCost = 0;
        int i;
        int damageCost;
        for (i = 0; i < this._damage.Count; ++i)
        {
            damageCost = 0;
            Damage damage = this._damage[i];
            if (damage.Unit != UnitTypes.NONE)
            {
                CardData card = CardManager.GetCardData(Name);
                int unitLevelSum = 1;
                if (card != null)
                {
                    unitLevelSum = card.GetUnitLevel(damage.Unit, Level);
                }
                if (nextLevel)
                {
                    unitLevelSum += 1;
                }
                PriceData unitPrice = UnitManager.Instance.GetUnitPrice(damage.Unit, unitLevelSum);
                unitPrice.TryGetPrice(InGameCurrency.RUM, out damageCost);
                damageCost *= damage.Amount;
            }
            else if (damage.Powerup != PowerupType.NONE)
            {
                damageCost = UnitManager.Instance.GetConsumablePrice(damage.Powerup);
                damageCost *= damage.Amount;
            }
            totalCost += damageCost;
        }
        totalCost = Mathf.CeilToInt(totalCost * GetBarracksMultiplier());
        PriceData totalPrice = new PriceData();
        totalPrice.Set(InGameCurrency.RUM, totalCost);
        return totalPrice;
    }

    /// <summary>
    /// Walks the entries like GetHealingPrice, using training time for each unit and brew seconds
    /// for each powerup; a negative sum is logged and set to zero before scaling.
    /// </summary>
    public float GetHealingTime(bool nextLevel = false)
    {
        float a = 0.0f;
        for (int j = _damage.Count, i = 0; i < j; ++i)
        {
            float b = 0.0f;
            Damage damage = _damage[i];
            if (damage.Unit != UnitTypes.NONE)
            {
                CardData cardData = CardManager.GetCardData(Name);
                int unitLevelSum = 1;
                if (cardData != null)
                {
                    unitLevelSum = cardData.GetUnitLevel(damage.Unit, Level);
                }
                if (nextLevel)
                {
                    unitLevelSum += 1;
                }
                b = UnitManager.Instance.GetTrainingTime(damage.Unit, unitLevelSum);
                b *= damage.Amount;
            }
            else if (damage.Powerup != PowerupType.NONE)
            {
                b = 0f;
                // Without a UnitManager instance, powerup time counts as zero.
                if (UnitManager.Instance != null)
                {
                    b = (float)UnitManager.Instance.GetBrewTime(damage.Powerup).TotalSeconds;
                }
                b *= (float)damage.Amount;
            }
            a += b;
        }
        if (a < 0f)
        {
            Debug.LogError("Healing time is incorrect for: " + Name);
            a = 0f;
        }
        return a * GetBarracksMultiplier();
    }

    /// <summary>
    /// Each level of a basic barracks of either kind cuts the result by 0.5 percent: two barracks
    /// at level 3 sum to 6, giving 0.97. Null or destroyed entries are skipped.
    /// </summary>
    private float GetBarracksMultiplier()
    {
        int levelSum = 0;
        for (int i = 0, len = Building.AllInstances.Count; i < len ; ++i)
        {
            Building building = Building.AllInstances[i];
            if (!building)
            {
                continue;
            }
            if (building.buildingType == eBuildingType.BASIC_BARRACKS
                || building.buildingType == eBuildingType.BASIC_BARRACKS_ALIEN)
            {
                levelSum += building.Level;
            }
        }
        return 1f - levelSum * 0.005f;
    }

    public bool Upgrade()
    {
        // There is no cap; the level always rises by one.
        this._level++;
        return true;
    }

    /// <summary>
    /// Orders by ascending level, then by CardData priority when both cards have data, then by the
    /// enum order of the names.
    /// </summary>
    public static int Sort(PlayerCard a, PlayerCard b)
    {
        if (a._level != b._level)
        {
            return a._level.CompareTo(b._level);
        }

        CardData aData = CardManager.GetCardData(a._name);
        CardData bData = CardManager.GetCardData(b._name);
        if (aData != null && bData != null && aData.Priority != bData.Priority)
        {
            return aData.Priority.CompareTo(bData.Priority);
        }
        return a._name.CompareTo(b._name);
    }

    /// <summary>
    /// Cards with fewer damage entries come first; ties fall back to Sort.
    /// </summary>
    public static int SortByDamage(PlayerCard a, PlayerCard b)
    {
        if (a.GetDamagedAmount() != b.GetDamagedAmount())
        {
            return a.GetDamagedAmount().CompareTo(b.GetDamagedAmount());
        }
        return Sort(a, b);
    }

    /// <summary>
    /// Exactly one of Unit or Powerup is set; the other stays NONE.
    /// </summary>
    public struct Damage
    {
        public UnitTypes Unit;
        public PowerupType Powerup;
        public int Amount;

        public Damage(UnitTypes unit, int amount)
        {
            Unit = unit;
            Powerup = PowerupType.NONE;
            Amount = amount;
        }

        public Damage(PowerupType type, int amount)
        {
            Unit = UnitTypes.NONE;
            Powerup = type;
            Amount = amount;
        }
    }
}
public class PowerupCard : CardBase
{
	private List<PowerupType> powerups = new List<PowerupType>();
    internal eCardType cardType = eCardType.POWERUP;
    
    public PowerupCard(CardData data) : base(data)
    {
    }
    
    public PowerupCard(PowerupCard source) : base(source)
    {
        this.powerups.AddRange(source.powerups);
        this.cardType = source.cardType;
    }
    
    public PowerupCard(eCardName name, int level, eCardRarity rarity, eCardType type, int slot) : base(name, level, rarity, type, slot)
    {
    }
    
    internal int GetCount()
    {
        return this.powerups.Count;
    }
    
    /// <summary>
    /// ToArray returns a new array, so callers cannot change the card's list through it.
    /// </summary>
    internal PowerupType[] GetPowerups()
    {
        return this.powerups.ToArray();
    }
    
    internal override CardBase Clone()
    {
        return new PowerupCard(this);
    }
}
/// <summary>
/// Holds only label and background references set in the inspector; it has no behavior.
/// </summary>
public class StrenthInfo : MonoBehaviour
{
    public UILabel _title;
    public UILabel _Text;
    public UISprite _BG;
}
public class UnitCard : CardBase
{
	/// <summary>
	/// Protected so that LeaderCard can read the first unit.
	/// </summary>
	protected List<UnitTypes> units = new List<UnitTypes>();
    internal eCardType cardType = eCardType.UNIT;
	
	public UnitCard(CardData data) : base(data)
    {
    }
    
    public UnitCard(UnitCard source) : base(source)
    {
        this.units.AddRange(source.units);
        this.cardType = source.cardType;
    }
    
    public UnitCard(eCardName name, int level, eCardRarity rarity, eCardType type, int slot) : base(name, level, rarity, type, slot)
    {
    }
    
    internal int GetCount()
    {
        return this.units.Count;
    }
    
    /// <summary>
    /// Returns a copy of the list as an array.
    /// </summary>
    internal UnitTypes[] GetUnits()
    {
        return this.units.ToArray();
    }
    
    internal override CardBase Clone()
    {
        return new UnitCard(this);
    }
}
