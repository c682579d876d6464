/*
 * Base class for tappable pickups. Awake hooks Collect to the touch release event, and OnDestroy
 * unhooks it and removes any tutorial hint keyed by this object's instance id. Start rolls the
 * gold amount from the configured range. Subclasses override Collect, AutoCollect and CollectFX;
 * the base CollectFX only destroys the object.
 */
using UnityEngine;
using System;

public class Pickup : TouchableObject
{
    public GameObject tapMeTarget = null;

    public string       m_CollectSfx = "SFX/pick_up_money";
    public GameObject   m_CollectParticleResource;

    public int m_GoldAmountMin;
    public int m_GoldAmountMax = 100;
    public int m_ItemLevel = 1;

    protected int           m_GoldAmount;
    protected int           m_OtherAmount;
    protected GameObject    m_ItemPrefab;

    void Awake()
    {
        RegisterEvents();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (GUIManager.Instance)  GUIManager.Instance.RemoveTutorialHint(gameObject.GetInstanceID());
        
        UnregisterEvents();
    }

    public override void Start()
    {
        base.Start();
        // The integer Random.Range excludes its max, so the defaults 0 and 100 give 0 to 99.
        // Values from ConfigureFromBuildingLevel only take effect if it runs before Start.
        m_GoldAmount = UnityEngine.Random.Range(m_GoldAmountMin, m_GoldAmountMax);
    }

    private void RegisterEvents()
    {
        onRelease               += Collect;
    }

    private void UnregisterEvents()
    {
        onRelease               -= Collect;
    }

    public virtual void     AutoCollect()
    {
    }

    protected virtual void  Collect(TouchableObject obj)
    {
    }

    public virtual void     CollectFX(int gold,int skulls)
    {
        GameObject.Destroy(this.gameObject);
    }

    public virtual void     ConfigureFromBuildingLevel(BuildingLevel data)
    {
        m_GoldAmountMin = data.pickupgoldmin;
        m_GoldAmountMax = data.pickupgoldmax;
    }
}
