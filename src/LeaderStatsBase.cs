/*
 * Resolves the selected leader's portrait, talent icon names and localized descriptions, and holds
 * two seven-slot point arrays that LeaderStatsIndicator reads during its talents refresh. Awake
 * sends the current leader from LeaderManager to the image generator.
 */
using UnityEngine;


public class LeaderStatsBase : MonoBehaviour
{
    Transform mTrans;

    GameObject mObj;

    [HideInInspector]
    public GameObjectImageGenerator leaderImage;

    public EnableBuildingCamera Leader3DImage;

    /// <summary>
    /// Seven slots, in the order LeaderStatsIndicator uses: hitpoints, damage, movement, active1,
    /// active2, passive1, passive2.
    /// </summary>
    [HideInInspector]
    public int[] additionalValues = new int[7];

    [HideInInspector]
    public int[] originalValues = new int[7];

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


    void Awake()
    {
        SetLeaderImage(LeaderManager.Instance.Leader);
    }

    internal void SetLeaderImage(UnitTypes currentLeader)
    {
        if (leaderImage != null)
        {
            // With no leader selected, the portrait falls back to LEADER_WALKER_LE_PLANC.
            if (currentLeader == UnitTypes.NONE)
                leaderImage.SetLeaderLoungeUnit(UnitTypes.LEADER_WALKER_LE_PLANC);
            else
                leaderImage.SetLeaderLoungeUnit(currentLeader);

            // The 3D preview only starts moving when a portrait generator is assigned.
            if (Leader3DImage)
                Leader3DImage.EnableMoving(0.5f);
        }
    }

    public string GetTalentIconName(TalentTypes talent)
    {
        // An unknown talent logs a warning and returns an empty string instead of throwing on the
        // dictionary lookup.
        if (!LeaderManager.LeaderSkillSpriteNamesPerType.ContainsKey(talent))
        {
            Debug.LogWarning(talent + " type is out of range of leader skill sprite definitions");
            return string.Empty;
        }
        else
        {
            return LeaderManager.LeaderSkillSpriteNamesPerType[talent];
        }
    }

    public string GetLeaderDescription(UnitTypes unit)
    {
        // Units that are not leaders get an empty description.
        if ( LeaderManager.IsLeader( unit ) )
            return Language.Get(UnitLocalization.GetUnitDescription(unit), "Units");
        else
            return string.Empty;
    }

    public string GetToolTipText()
    {
        return "+10% Smash damage";
    }
}
