using UnityEngine;


public class LeaderStatsIndicator : MonoBehaviour
{
    Transform mTrans;

    GameObject mObj;

    bool initDone = false;

    int[] additionalValues;
    int[] originalValues;

    float[] baseValues = new float[3];
    UnitLevelStat baseStats;

    private LeaderStatsBase parentClass = null;

    //The background for these stats
    public GameObject background = null;

    // The actual displays
    public UILabel healthLabel = null;
    public UILabel damageLabel = null;
    public UILabel speedLabel = null;

    //to check if we are in the shop menu
    public LeaderShopLeaderTab shop = null;
    //to check if we are in the talents menu
    public LeaderTalents talents = null;


    public Transform cachedTransform
    {
        get
        {
            if (!mTrans)
            {
                mTrans = transform;
            }

            return mTrans;
        }
    }

    public GameObject cachedGameObject
    {
        get
        {
            if (!mObj)
            {
                mObj = gameObject;
            }
            return mObj;
        }
    }
   
    void Start()
    {
        Refresh();
    }

    /// <summary>
    /// Runs once; later Refresh calls reuse the parent link and arrays captured here.
    /// </summary>
    private void Init()
    {
        if (initDone)
            return;

        initDone = true;

        //Find the parent class to get the buff percents from
        parentClass = transform.parent.GetComponent<LeaderStatsBase>();

        if (background != null)
        {
            // Check menu we are in
            LeaderShopLeaderTab shop = transform.parent.GetComponent<LeaderShopLeaderTab>();
            if (shop == null)
                //Disable the background if we are not at the Shop menu
                NGUITools.SetActive(background, false);
            else
                Debug.LogWarning("leadermenu found " + shop.name);
        }
        else
        {
            Debug.LogWarning("Can't find StatsBackground / " + transform.parent.name);
        }

        //Always shows original values
        originalValues = new int[] { LeaderManager.Instance.Leader_Points_Hitpoints, LeaderManager.Instance.Leader_Points_Damage, LeaderManager.Instance.Leader_Points_Movement, LeaderManager.Instance.Leader_Points_Active1, LeaderManager.Instance.Leader_Points_Active2, LeaderManager.Instance.Leader_Points_Passive1, LeaderManager.Instance.Leader_Points_Passive2 };

        //Default to not doing clever things as in the talents menu
        additionalValues = new int[7];
    }

    public void Refresh()
    {
        if (LeaderManager.Instance.Leader != UnitTypes.NONE)
            Refresh(LeaderManager.Instance.Leader);
        else
            Refresh(UnitTypes.LEADER_WALKER_LE_PLANC);
    }

    public void Refresh( UnitTypes leader )
    {
        Init();
    
        // The talents menu wins when both references are set; with neither set, nothing is
        // refreshed.
        if (talents != null)
        {
            //If we are in the Talents menu then do this
            RefreshTalents(leader);
        }
        else if (shop != null)
        {
            //We are in the Shop menu
            RefreshShop(leader);
        }
    }

    // Refresh when in the Leader Talents.
    private void RefreshTalents(UnitTypes leader)
    {
        //Check leaderstats exists
        if (parentClass == null)
        {
            Debug.LogError("parentClass is null for " + leader, null);
            return;
        }

        //Populate values overrides
        if (parentClass.originalValues != null)
            originalValues = parentClass.originalValues;

        if (parentClass.additionalValues != null)
            additionalValues = parentClass.additionalValues;

        
        //Get the base stats
        baseStats = UnitManager.Instance.GetUnitLevelStats(leader, 0);
        if (baseStats == null)
        {
            Debug.LogError("baseStats is null for " + leader, null);
            return;
        }

        //Store in baseValues.
        baseValues = new float[3] { baseStats.maxHitpoints, baseStats.damage, baseStats.walkSpeed };

        //Show whether to use green number or not
        bool[] greenList = new bool[3] { false, false, false };

        //The actual values to us
        float[] multipliers = new float[3] { 1f, 1f, 1f };

        //Quick variables to hold our indexes.
        int idx_le_planc;
        int idx_jack;
        int idx_max;

        if (leader == UnitTypes.LEADER_WALKER_LE_PLANC)
        {
            //We know that Passive2 == Sniper
            idx_le_planc = 6;

            // A talent level is stored points minus one, so zero points means no talent and the
            // multiplier stays 1.
            if ((originalValues[idx_le_planc] + additionalValues[idx_le_planc]) != 0)
            {
                //Walker le planc ability
                multipliers[1] = LeaderManager.Instance.GetTalentByLevel(TalentTypes.SNIPER, UnitTypes.LEADER_WALKER_LE_PLANC, (originalValues[idx_le_planc] + additionalValues[idx_le_planc]) - 1)[SkillModifierType.BASEDAMAGE_PERCENT];
                // Green marks a stat that pending, unconfirmed points would change.
                if (additionalValues[idx_le_planc] != 0)
                    greenList[1] = true;
            }
        }
        else if (leader == UnitTypes.LEADER_CAPTAIN_JACK_BARREL)
        {
            //We know that Passive1 == Weapon Mastery
            idx_jack = 5;

            if ((originalValues[idx_jack] + additionalValues[idx_jack] != 0))
            {
                multipliers[1] = LeaderManager.Instance.GetTalentByLevel(TalentTypes.WEAPON_TRAINING, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, (originalValues[idx_jack] + additionalValues[idx_jack]) - 1)[SkillModifierType.BASEDAMAGE_PERCENT];
                if (additionalValues[idx_jack] != 0)
                    greenList[1] = true;
            }
        }
        else if (leader == UnitTypes.LEADER_MAXWELL)
        {
            //We know that Passive2 == Bombsuit
            idx_max = 6;

            if ((originalValues[idx_max] + additionalValues[idx_max]) != 0)
            {
                multipliers[0] = LeaderManager.Instance.GetTalentByLevel(TalentTypes.BOMBSUIT, UnitTypes.LEADER_MAXWELL, (originalValues[idx_max] + additionalValues[idx_max]) - 1)[SkillModifierType.HITPOINTS_PERCENT];
                if (additionalValues[idx_max] != 0)
                    greenList[0] = true ;
            }

            //We know that Passive1 == Gunpowder
            idx_max = 5;

            if ((originalValues[idx_max] + additionalValues[idx_max]) != 0)
            {
                multipliers[1] = LeaderManager.Instance.GetTalentByLevel(TalentTypes.GUNPOWDER, UnitTypes.LEADER_MAXWELL, (originalValues[idx_max] + additionalValues[idx_max]) - 1)[SkillModifierType.BASEDAMAGE_PERCENT];
                if (additionalValues[idx_max] != 0)
                    greenList[1] = true;
            }
        }

        //values for 'Health', 'Damage' then 'Speed'
        UILabel[] labels = new UILabel[] { healthLabel, damageLabel, speedLabel };

        // Only slots 0 to 2 (health, damage, speed) are drawn; the talent slots feed only the
        // multipliers.
        for (var idx = 0; idx < labels.Length; idx++)
        {
            UILabel lab = labels[idx];
            //If the label is not set then skip it
            if (lab == null)
                continue;

            // The upgrade level is points minus one; zero points falls through to the bare base
            // stat.
            if (originalValues[idx]+additionalValues[idx] > 0)
            {
                //there are some additional levels of skill to this leader to use those instead
                lab.text = (GetUpgrade(idx, leader, baseValues[idx], (originalValues[idx]+additionalValues[idx])-1) * multipliers[idx]).ToString();
                // Green if this stat has pending points or a pending talent changes its
                // multiplier.
                lab.color = (((additionalValues[idx] == 0) && (!greenList[idx])) ? Color.white : Color.green);
            }
            else
            {
                //Just the base stats
                lab.text = (baseValues[idx] * multipliers[idx]).ToString();
                lab.color = ((!greenList[idx]) ? Color.white : Color.green);
            }
        }
    }

    // Refresh when in the Leader Shop.
    private void RefreshShop(UnitTypes leader)
    {
        //Get the base stats
        baseStats = UnitManager.Instance.GetUnitLevelStats(leader, 0);
        if (baseStats == null)
        {
            Debug.LogError("baseStats is null for " + leader, null);
            return;
        }

        //Store
        baseValues = new float[3] { baseStats.maxHitpoints, baseStats.damage, baseStats.walkSpeed };


        //NOTE: We always base hitpoints off 'LeaderHitpointsBuffPercents' of manager
        //the second part of the formula adds up the 'upgrades' to show additional increases
        //If there are 0 additional then we just show the 'base' stats

        //Turns out that these buff percents are 'Level+1'
        if (LeaderManager.Instance.GetHealthPoints(leader) == 0)
            healthLabel.text = (baseValues[0] * LeaderManager.Instance.GetLeaderHitpointsBuffPercents(leader)).ToString();
        else
            healthLabel.text = ((baseValues[0] + LeaderManager.Instance.GetHitpointsUpgrade(leader, LeaderManager.Instance.GetHealthPoints(leader) - 1, false)) * LeaderManager.Instance.GetLeaderHitpointsBuffPercents(leader)).ToString();

        //Turns out that these buff percents are 'Level+1'
        if (LeaderManager.Instance.GetDamagePoints(leader) == 0)
            damageLabel.text = (baseValues[1] * LeaderManager.Instance.GetLeaderDamageBuffPercents(leader)).ToString();
        else
            damageLabel.text = ((baseValues[1] + LeaderManager.Instance.GetDamageUpgrade(leader, LeaderManager.Instance.GetDamagePoints(leader) - 1, false)) * LeaderManager.Instance.GetLeaderDamageBuffPercents(leader)).ToString();


        //Turns out that these buff percents are 'Level+1'
        if (LeaderManager.Instance.GetSpeedPoints(leader) == 0)
            speedLabel.text = (baseValues[2] * LeaderManager.Instance.GetLeaderSpeedBuffPercents(leader)).ToString();
        else
            speedLabel.text = (baseValues[2] * (1 + 0.01f*LeaderManager.Instance.GetSpeedUpgrade(leader, LeaderManager.Instance.GetSpeedPoints(leader) - 1, false)) * LeaderManager.Instance.GetLeaderSpeedBuffPercents(leader)).ToString();

    }

    /// <summary>
    /// idx 0 and 1 add a flat upgrade, idx 2 scales by a percentage; any other idx returns the base
    /// unchanged.
    /// </summary>
    private float GetUpgrade(int idx, UnitTypes unit, float baseValue, int level) {

        if ( idx == 0 )
            return ( baseValue + LeaderManager.Instance.GetHitpointsUpgrade( unit, level, false ) );
        else if ( idx == 1 )
            return ( baseValue + LeaderManager.Instance.GetDamageUpgrade( unit, level, false ) );
        else if ( idx == 2 )
            return ( baseValue * ( 1 + 0.01f * LeaderManager.Instance.GetSpeedUpgrade( unit, level, false ) ) );

        return baseValue;
    }

}
