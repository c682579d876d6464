/*
 * Holds leader progression data. LeaderBaseData keeps a leader's base stats, ten-entry upgrade
 * tables and four talents, each talent having eight levels of modifier dictionaries.
 * LeaderTypeData keeps one leader's saved progress, mostly points spent per stat and per talent,
 * and turns those points into stats by looking them up in its LeaderBaseData. Spent points are
 * subtracted from a global skill point total to give what is left to spend.
 */
using System.Collections.Generic;
using DALTETEC.JALROTIA;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class LeaderXPLevelData
{
    public int xplevel;
    public int requiredxp;
    public int rewardskillpoints;
}

public class LeaderResetData
{
    public int resetPriceBase = 10;
    public int resetPriceMax = 200;
    public int resetPriceInc = 20;
}

public class LeaderTypeData
{
	public LeaderBaseData leaderData;
    BuyStates buyState = BuyStates.LOCKED;
   
    #region LastSaveData
    internal DateTime
        respawnTime;

    internal int xp = 0, xplevel = 1, xpnext = 1;

    internal ObscuredInt skillpoints = 1, 
        points_damage = 0, points_hitpoints = 0, points_movement = 0, resets = 0;
    
    /// <summary>
    /// Index i matches leaderData.skills[i]; a new leader starts with one point in its first
    /// talent.
    /// </summary>
    internal ObscuredInt[]
        points_skills = new ObscuredInt[4] { 1, 0,0,0 };

    internal LeaderAccessoryItem[]
        equipped_Accessories = new LeaderAccessoryItem[4];
    internal LeaderEffectItem[]
        equipped_Effects = new LeaderEffectItem[3];
    #endregion
    
    /// <summary>
    /// The points spent are used directly as the upgrade level, so they must stay within 0 to 10 to
    /// index the upgrade tables.
    /// </summary>
    public int GetDamage()
    {
        return leaderData.GetDamageForLevel(points_damage);
    }
    public float GetSpeed()
    {
        return leaderData.GetSpeedForLevel(points_movement);
    }
    public int GetHP()
    {
        return leaderData.GetHitpointsForLevel(points_hitpoints);
    }

    public int GetUnlockPrice()
    {
        return (int)leaderData.unlockPrice;
    }

    public BuyStates BuyState { get { return buyState; } set { buyState = value; } }
    public UnitTypes Leader { get { return leaderData.leaderType; } }
    /// <summary>
    /// With the default points, the sum is 1, so a global total of 10 leaves 9; a leader of type
    /// NONE always reports 0.
    /// </summary>
    public int RemainingSkillpoint { get { if(Leader != UnitTypes.NONE){return LeaderManager.Instance.Leader_Skillpoints -GivenSkillpointSum; }else{return 0;}} }
    public int GivenSkillpointSum { get{ return (int)points_damage+(int)points_hitpoints+(int)points_movement+(int)points_skills[0]+ (int)points_skills[1]+ (int)points_skills[2]+ (int)points_skills[3]; } }

    public Dictionary<SkillModifierType,float> GetTalent(TalentTypes type)
    {
        for(int i = 0; i < leaderData.skills.Length;i++)
        {
            if (leaderData.skills[i].talentType == type)
            {
                // A talent with n points reads skillLevels[n-1]; for example, 3 points read index
                // 2. Zero points also read index 0, so 0 and 1 points give the same values.
                if (points_skills[i] != 0)
                {
                    return leaderData.skills[i].skillLevels[(int)points_skills[i] - 1];
                }
                return leaderData.skills[i].skillLevels[(int)points_skills[i]];
            } 
            
        }
        
        return null;
    }

    public float GetSkillStat(TalentTypes tal , SkillModifierType mod)
    {
        Dictionary<SkillModifierType, float> dict = GetTalent(tal);
        if(dict != null)
        {
            // The modifier must exist in that level's dictionary, or the indexer throws
            // KeyNotFoundException.
            return dict[mod];
        }
        
        return 0;
    }

    public TalentTypes GetTalentByIndex(int index)
    {
        if (index < 0 || index >= leaderData.skills.Length)
        {
            return TalentTypes.NONE;
        }
        return leaderData.skills[index].talentType;
    }


    public Dictionary<SkillModifierType, float> GetTalentByLevel(TalentTypes type, int level)
    {
        for (int i = 0; i < leaderData.skills.Length; i++)
        {
            if (leaderData.skills[i].talentType == type)
            {
                // Unlike GetTalent, the level here is a raw index from 0 to 7 with no offset.
                return leaderData.skills[i].skillLevels[level];
            }

        }
        return null;
    }

}

public class LeaderBaseData
{
    /// <summary>
    /// Sizes the three upgrade tables, so level arguments to the stat getters range from 0 to 10.
    /// </summary>
    private static int
        baseUpgradeCount = 10;
	
    public UnitTypes leaderType;
    public ObscuredInt baseHitpoints, baseDamage; 
    public ObscuredFloat baseSpeed;
    public ObscuredInt unlockPrice;
	
    public ObscuredInt[] hitpointsUpgrades = new ObscuredInt[baseUpgradeCount];
    public ObscuredInt[] damageUpgrades = new ObscuredInt[baseUpgradeCount];
	public ObscuredFloat[] speedUpgrades = new ObscuredFloat[baseUpgradeCount];


    public TalentBase[]
           skills = new TalentBase[4];


    public Dictionary<SkillModifierType,float> GetTalentDataForLevel(TalentTypes type, int level)
    {
        foreach(var talent in skills)
        {
            if(talent.talentType == type)
            {
                return talent.skillLevels[level];
            }
        }
        return null;
    }
    public Dictionary<SkillModifierType, float> GetTalentDataIncreaseForLevel(TalentTypes type, int level)
    {
        foreach (var talent in skills)
        {
            if (talent.talentType == type)
            {
                // Each key of the given level is looked up in the next level, so level must be at
                // most 6 and level + 1 must hold every one of those keys.
                List<SkillModifierType> keys = new List<SkillModifierType>(talent.skillLevels[level].Keys);
                Dictionary<SkillModifierType, float> increaseDict = new Dictionary<SkillModifierType, float>();

                foreach(var key in keys)
                {
                    increaseDict.Add(key, talent.skillLevels[level + 1][key] - talent.skillLevels[level][key]);
                }

                return increaseDict;
            }
        }
        return null;
    }
	
	
    public int GetHitpointsForLevel(int level)
     {
         if(level == 0)
         {
             return baseHitpoints;
         }
         
         // Level n adds the absolute bonus stored at index n-1; for example, base 100 with
         // hitpointsUpgrades[2] = 30 gives 130 at level 3.
         return baseHitpoints + hitpointsUpgrades[level-1];
     }
 
     public int GetDamageForLevel(int level)
     {
         if(level == 0)
         {
             return baseDamage;
         }
 
         return baseDamage + damageUpgrades[level-1];
     }
 
     public float GetSpeedForLevel(int level)
     {
         if(level == 0)
         {
             return baseSpeed;
         }
 
         // Speed upgrades are percentages of the base; for example, base 5 with an entry of 20
         // gives 5 * 1.2 = 6.
         return baseSpeed * (1+0.01f * speedUpgrades[level-1]);
     }
	
	
	// Level zero represents the first upgrade
	
	
	public int GetHitpointsIncreaseForLevel(int level)
	{
		// Returns the difference between two consecutive table entries, so level can be at most 8
		// in a ten-entry table.
		return hitpointsUpgrades[level+1] - hitpointsUpgrades[level];
	}
	
	public int GetDamageIncreaseForLevel(int level)
	{
		return damageUpgrades[level+1] - damageUpgrades[level];
	}
	
	public float GetSpeedIncreaseForLevel(int level)
	{
		return speedUpgrades[level+1] - speedUpgrades[level];
	}
}

public class TalentBase
{
    private static int
       skillUpgradeCount = 8;

    public TalentTypes talentType;
    public Dictionary<SkillModifierType, float>[]
        skillLevels = new Dictionary<SkillModifierType, float>[skillUpgradeCount];
   

    /// <summary>
    /// Fills all eight levels with empty dictionaries, so lookups find a dictionary even before any
    /// values are added.
    /// </summary>
    public TalentBase()
    {
        for(int i = 0; i < skillUpgradeCount;i++)
        {
            skillLevels[i] = new Dictionary<SkillModifierType, float>();

        }
        
       
    }
}
