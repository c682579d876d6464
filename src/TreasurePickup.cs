/*
 * Spinning treasure chest pickup. Start picks one of three chest prefabs at random, parents it one
 * unit above the pickup and takes the pearl amount from GameManager. A release or AutoCollect runs
 * Collect, which records a replay event while recording and credits gold and pearls to the raid
 * and mission stats. CollectFX then plays sound and particles and, when a GUIManager exists, shows
 * the gold message and starts OpenDelay, which opens the chest and destroys the pickup after a
 * wait.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;

public class TreasurePickup : Pickup
{
    public GameObject m_TreasureChestSmall;
    public GameObject m_TreasureChestMedium;
    public GameObject m_TreasureChestBig;
    public GameObject m_SpawnParticleResource;

    private GameObject _chestObject;
    private bool HasClicked = false;

    public override void    Start()
    {
        base.Start();
        m_OtherAmount   = GameManager.Instance.pearl_reward_chest;
        // The integer Random.Range(1, 4) returns 1, 2 or 3, matching small, medium and big. This
        // replaces any level set by ConfigureFromBuildingLevel before Start.
        m_ItemLevel     = UnityEngine.Random.Range(1, 4);
        m_ItemPrefab    = m_TreasureChestSmall;

        //load prefab based on amount
        if (m_ItemLevel == 2)
            m_ItemPrefab = m_TreasureChestMedium;
        else if (m_ItemLevel == 3)
            m_ItemPrefab = m_TreasureChestBig;

        _chestObject = Instantiate(m_ItemPrefab);
        _chestObject.transform.parent = transform;
        _chestObject.transform.localPosition = Vector3.up;
        _chestObject.transform.localRotation = Quaternion.identity;

        Building.CalculateNormals(_chestObject);
        
        // Spawn visual effect
        if (m_SpawnParticleResource)
        {
            var instance = UnityEngine.Object.Instantiate(m_SpawnParticleResource, transform.position + Vector3.up + Vector3.up, Quaternion.identity) as GameObject;
            GameObject.Destroy(instance, 2.0f);
        }
    }

    void Update()
    {
        //let's spin, come'on come'on come'on.
        if (gameObject != null)
            gameObject.transform.Rotate(0, 90 * Time.deltaTime, 0);
    }

    protected override void Collect(TouchableObject obj)
    {
        if (HasClicked)
            return;

        // The flag is set before the replay check, so a second call is always ignored, and during
        // replay this path neither credits rewards nor plays effects or destroys the chest.
        HasClicked = true;

        if (ReplayManager.Instance.IsReplaying())
            return;

        if (ReplayManager.Instance.IsRecording())
        {
            ReplayManager.Instance.RecordEvent(new CollectPickupEvent(gameObject, m_GoldAmount, m_OtherAmount));
        }

        if (m_GoldAmount > 0)
        {
            // add
            if (RaidManager.Instance)   RaidManager.Instance.AddGoldFromChest( m_GoldAmount );
            if (MissionManager.Instance) MissionManager.Instance.IncStat(MissionManager.StatsTypes.GOLD_COLLECTED,m_GoldAmount);
        }

        // The picked-up chest counter only rises when the pearl amount is above zero.
        if (m_OtherAmount > 0)
        {
            GameManager.Instance.AddReward( RewardEventTypes.CHEST, m_OtherAmount );
            // Pearls use RaidManager with a null check, like the gold branch above.
            if (RaidManager.Instance)   RaidManager.Instance.AddPearlsFromChest( m_OtherAmount );
            if (RaidManager.Instance)   RaidManager.Instance.IncreasePickedUpChests();
        }

        // Do visuals
        CollectFX(m_GoldAmount, m_OtherAmount);

        // SquadManager.Instance has no null check here, unlike the raid and mission managers.
        SquadManager.Instance.IgnoreClick();
    }

    public override void AutoCollect()
    {
        Collect(null);
    }

    public override void CollectFX(int gold,int pearls)
    {
        // Do visuals
        if (AudioManager.sharedInstance)
        {
            AudioManager.sharedInstance.PlaySound(m_CollectSfx,true);
        }
        if (m_CollectParticleResource)
        {
            GameObject fx = UnityEngine.Object.Instantiate(m_CollectParticleResource, transform.position + Vector3.up + Vector3.up, Quaternion.identity) as GameObject;
            GameObject.Destroy(fx, 2.0f);
        }

        // show animation
        if (GUIManager.Instance == null)
        {
            return;
        }

        CollectMessage msg = null;
        if (gold > 0)
        {
            msg = GUIManager.Instance.ShowCollectMessage3D(gold, "Gold_128px", cachedTransform.position + new Vector3(0, 3, 0), Color.white, string.Empty, true);
        }


        // The gold message is shown right away, while the chest opening and destruction wait in
        // the coroutine.
        StartCoroutine(OpenDelay(gold, pearls));
    }
    IEnumerator OpenDelay(int gold, int pearls)
    {
        //get animator from things that get spawned. :|
        Animator anim = _chestObject.GetComponentInChildren<Animator>();

        // The Animator is looked up in the spawned chest's children, so the prefab needs one with
        // an Open trigger.
        anim.SetTrigger("Open");

        yield return Yielders.Get(2);

        // Calls Pickup.CollectFX, which destroys this pickup together with its parented chest.
        base.CollectFX(gold, pearls);
    }

    public override void ConfigureFromBuildingLevel(BuildingLevel data)
    {
        base.ConfigureFromBuildingLevel(data);
        // Levels 1 to 3 map to 1, 4 to 7 to 2, and 8 and up to 3; for example, level 5 gives 2.
        m_ItemLevel = data.level > 3 ? (data.level > 7 ? 3 : 2) : 1;
    }
}
