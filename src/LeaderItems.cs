/*
 * Describes items a leader can buy and equip: a base item with a name, ID, price in one of three
 * currencies and a buy status, plus accessory items carrying stat bonuses and effect items
 * carrying an effect type. The status getter unlocks a locked item lazily, at the moment it is
 * read, once its mission requirement reports completion.
 */
using CodeStage.AntiCheat.ObscuredTypes;

using UnityEngine;
using UnityEngine.UI;

public class LeaderItem
{
    public string
        ItemName = "Dummy Name";

    public int
        ID;
    
    public enum CurrencyType
    {
        GOLD,
        RUM,
        SKULLS
    }

    BuyStates
        m_itemStatus = BuyStates.LOCKED;

    public BuyStates itemStatus
    {
        // Only a LOCKED status triggers the mission check, so missionRequirement must be assigned
        // before the first read of a locked item; any other status is returned as stored.
        get
        {
            if (m_itemStatus == BuyStates.LOCKED)
            {
                CheckMissionStatus(ID);
            }

            return m_itemStatus;
        }
        set
        {
            m_itemStatus = value;
            SaveMissionStatus();
        }
    }

    public UnitTypes
        leaderTypeRequirement;

    public BaseAchievement
        missionRequirement;

    public CurrencyType
        currency;

    public int
        price;

    void CheckMissionStatus(int id)
    {
        // This can only move LOCKED to UNLOCKED; an incomplete mission leaves the status
        // unchanged, so the check repeats on every later read.
        if(missionRequirement.Completed)
        {
            m_itemStatus = BuyStates.UNLOCKED;
        }
    }
    void SaveMissionStatus()
    {
    }
}

public class LeaderAccessoryItem : LeaderItem
{
    public enum RarityColor
    {
        WHITE,
        GREEN,
        BLUE,
        PURPLE
    }

    public LeaderItemType
        itemType = LeaderItemType.ARMOR;
    public RarityColor
        rarity;


    public int
        damageIncrease,
        healthIncrease,
        speedIncrease;

    //EffekteArmor

    public float
        healingIncreasePerc;

    public TalentTypes
        talentImprovementType;

    public int
        SPincrease;

    //EffekteWeapon

    public float
        cooldownReductionPerc,
        movementSpeedIncrease;

}

public class LeaderEffectItem : LeaderItem
{
    public LeaderEffectType
        effectType;
}
