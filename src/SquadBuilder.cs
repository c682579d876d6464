/*
 * Prepares and launches squads for battle cards. SpawnUnits creates each card's units ahead of
 * time as inactive, far-off objects kept in m_unitsInStorage under their card and unit type.
 * AddMembers copies a card's stored units into the plan, held as both a list and a dictionary,
 * unless that card's squad is already spawned. On each touch release, CheckForSpawn asks the
 * Spawner on the TouchManager object to send the planned crew to the touched target, then reports
 * the number of squads through onSquadSpawnEvent. A static registry of instances lets plan counts
 * and resets span every builder.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
public class SquadBuilder : MonoBehaviour {
    public Squad m_Squad;
    public List<UnitTypes> m_SquadPlan = new List<UnitTypes>();
    public Dictionary<GameObject, UnitTypes> m_SquadPlanDict = new Dictionary<GameObject, UnitTypes>();
    public Dictionary<GameObject, KeyValuePair<eCardName, UnitTypes>> m_unitsInStorage = new Dictionary<GameObject, KeyValuePair<eCardName, UnitTypes>>();
    public eCardName squadCardName;
    public bool canSpawn = true;
    public static Action onReset;
    public Dictionary<eCardName, Action<Squad>> onSquadSpawnedDict = new Dictionary<eCardName, Action<Squad>>();
    public static Action<int> onSquadSpawnEvent;
    /// <summary>
    /// Created on first use by AllInstances or AddInstance; the static count methods treat a null
    /// list as zero.
    /// </summary>
    protected static List<SquadBuilder> allInstances;
    public static List<SquadBuilder> AllInstances {
        get {
            if (allInstances == null) {
                allInstances = new List<SquadBuilder>();
            }
            return allInstances;
        }
    }
    public static int UnitCountInPlans()
    {
        int currentPlansCount = 0;
        if (allInstances != null)
        {
            for (int i = 0; i < allInstances.Count; i++)
            {
                if (allInstances[i] != null && allInstances[i].GetUnitAmountInPlan() > 0)
                {
                    currentPlansCount += allInstances[i].GetUnitAmountInPlan();
                }
            }
        }
        return currentPlansCount;
    }
    public static int CertainUnitCountInPlans(UnitTypes type) {
        int currentPlansCount = 0;
        if (allInstances != null) {
            for (int i = 0; i < allInstances.Count; i++) {
                // A builder contributes only when its total plan is non-empty, then adds its count
                // of the given type.
                if (allInstances[i] != null && allInstances[i].GetUnitAmountInPlan() > 0) {
                    currentPlansCount += allInstances[i].GetCertainUnitAmountInPlan(type);
                }
            }
        }
        return currentPlansCount;
    }
    protected static void AddInstance(SquadBuilder item) {
        if (allInstances == null) {
            allInstances = new List<SquadBuilder>();
        }
        // Duplicate registrations are ignored.
        if (allInstances.Contains(item)) {
            return;
        }
        allInstances.Add(item);
    }
    protected static void RemoveInstance(SquadBuilder item) {
        if (allInstances == null) {
            allInstances = new List<SquadBuilder>();
        }
        if (allInstances.Contains(item) == false) {
            return;
        }
        allInstances.Remove(item);
    }
    void Awake() {
        // Registers through the property, which creates the list if needed.
        AllInstances.Add(this);
    }
    void OnDestroy() {
        AllInstances.Remove(this);
        // Stored units never spawned belong to this builder and are destroyed with it.
        if (m_unitsInStorage != null && m_unitsInStorage.Count > 0) {
            foreach (KeyValuePair<GameObject, KeyValuePair<eCardName, UnitTypes>> unit in m_unitsInStorage) {
                GameObject.Destroy(unit.Key);
            }
        }
        m_unitsInStorage.Clear();
    }
    void OnEnable() {
        // The release handler is bound only while the builder is enabled, so touches reach active
        // builders alone.
        TouchManager.onRelease += CheckForSpawn;
    }
    void OnDisable() {
        TouchManager.onRelease -= CheckForSpawn;
    }
    public void AddMembers(eCardName cardName) {
		// Any current squad selection is cleared before a new plan is built.
		SquadManager.Instance.ClearSelection();
        foreach (var unit in m_unitsInStorage) {
            if (unit.Key == null) {
                Debug.LogWarning("Member was destroyed too early from battle squad pool");
                continue;
            }
            // Only units stored under this card join the plan, and only while that card's squad is
            // not yet on the field.
            if (unit.Value.Key == cardName) {
                if (!SquadManager.Instance.IsSquadSpawned(unit.Value.Key))
                {
                    m_SquadPlan.Add(unit.Value.Value);
                    // Dictionary.Add throws if the same unit object is already planned, so the
                    // plan must be cleared between calls for one card.
                    m_SquadPlanDict.Add(unit.Key, unit.Value.Value);
                }
            }
        }
        // The card name is recorded only when the plan holds units; an empty plan leaves
        // squadCardName unchanged.
        if (m_SquadPlan.Count > 0) {
            squadCardName = cardName;
        }
    }

    public void InitUnits(UnitTypes[] unitTypes, eCardName cardName)
    {
        if (unitTypes == null)
        {
            return;
        }

        SpawnUnits(unitTypes, cardName);
    }
    public void RemoveMembers() {
        m_SquadPlan.Clear();
        m_SquadPlanDict.Clear();
        squadCardName = eCardName.NONE;
    }
    public bool CanAdd(UnitTypes type) {
        return true;
        
    }
    
    private void SpawnUnits(UnitTypes[] unitTypes, eCardName cardName)
    {
        CardData cardData = CardManager.GetCardData(cardName);
        for (int i = 0; i < unitTypes.Length; ++i)
        {
            // Level and count come from the card data at the card's current level; without card
            // data, one level-1 unit is created per type. A type with amount 4 yields four stored
            // instances.
            int storageLevel = cardData == null ? 1 : cardData.GetUnitLevel(unitTypes[i], CardManager.GetCardLevel(cardName));
            int maxUnitCount = cardData == null ? 1 : cardData.GetUnitAmount(unitTypes[i], CardManager.GetCardLevel(cardName));
            for (int j = 0; j < maxUnitCount; ++j) {
                int attachLevel;
                int type, level;
                // The same level selects the prefab variant and the attached weapon.
                type = level = attachLevel = storageLevel;
                GameObject prefab = UnitManager.Instance.GetPrefabForUnitType(unitTypes[i], GameManager.Instance.IsAlien(), type) as GameObject;
                if (prefab) {
                    // Units are created far from the map and deactivated after setup, so they stay
                    // out of play until spawned.
                    GameObject unit = Instantiate(prefab, new Vector3(10000, -10000, 10000), Quaternion.identity) as GameObject;
                    BaseSoldierAI soldierAI = unit.GetComponent<BaseSoldierAI>();
                    if (soldierAI != null) {
                        soldierAI.LoadStats(unitTypes[i], storageLevel, true);
                    }
                    UnitManager.Instance.AttachWeaponPrefabForUnitType(unitTypes[i], unit, attachLevel);
                    m_unitsInStorage.Add(unit, new KeyValuePair<eCardName, UnitTypes>(cardName, unitTypes[i]));
                    unit.SetActive(false);
                }
            }
        }
    }
    public void Reset(bool bDestroyUnits) {
        // Only the plan is cleared; stored units remain, and the static onReset fires once for
        // each builder reset.
        m_SquadPlan.Clear();
        m_SquadPlanDict.Clear();
        if (onReset != null){
            onReset();
        }
    }
    public static void ResetAll(bool bDestroyUnits) {
        // ResetAll therefore raises onReset once per registered builder.
        if (AllInstances.Count == 0) {
            return;
        }
        for (int i = 0; i < AllInstances.Count; i++) {
            AllInstances[i].Reset(bDestroyUnits);
        }
    }
    public int GetUnitAmountInPlan() {
        if (m_SquadPlanDict != null) {
            return m_SquadPlanDict.Count;    
        }
        // -2 marks a missing dictionary, distinct from an empty plan's 0.
        return -2;
    }
    public int GetCertainUnitAmountInPlan(UnitTypes type) {
        // Keeps the same -2 sentinel as GetUnitAmountInPlan.
        int count = -2;
        if (m_SquadPlanDict != null) {
            count = 0;
            foreach (KeyValuePair<GameObject, UnitTypes> sqUnit in m_SquadPlanDict) {
                if (sqUnit.Value == type) {
                    count += 1;
                }
            }
        }
        return count;
    }

    void CheckForSpawn(GameObject target)
    {
        // A release that ended a leader skill is consumed here; the flag is cleared so the next
        // release can spawn.
        if (SquadManager.Instance.m_LeaderUseSkill)
        {
            SquadManager.Instance.m_LeaderUseSkill = false;
            return;
        }
        if (TouchManager.Instance.TouchOnGUI)
            return;

        bool selectAll = BattleControl.Instance.AllSquadCardsSelected;
        // Spawning proceeds with a non-empty plan, or with no plan when every squad card is
        // selected.
        if (m_SquadPlanDict != null && m_SquadPlanDict.Count > 0 || selectAll){
            if (canSpawn && TouchManager.Instance != null && TouchManager.Instance.gameObject != null)
            {
                Spawner spawner = TouchManager.Instance.gameObject.GetComponent<Spawner>();
                if (spawner != null) {
                    List<Squad> spawnedSquads = spawner.SpawnCrewToTarget(this, target);
                    // A null result means nothing spawned, and listeners get 0.
                    if (spawnedSquads == null)
                    {
                        if (onSquadSpawnEvent != null)
                            onSquadSpawnEvent(0);//action for not spawning
                        return;
                    }

                    foreach (var squad in spawnedSquads)
                    {
                        if (squad != null && target != null) {
                            // Each spawned squad receives the touched object as its target.
                            squad.SetUserTarget(target);
                        }
                    }
                    if (selectAll)
                    {
                        // Keeps the select-all state after spawning by reselecting every squad.
                        SquadManager.Instance.SelectAllSquads(true);
                        BattleControl.Instance.OnSquadSelectAll();
                    }
                    if (onSquadSpawnEvent != null)
                        onSquadSpawnEvent(spawnedSquads.Count);
                }
            }
        }
        // Whenever canSpawn is set and no earlier return was taken, listeners get 0 here,
        // including after a spawn that already reported its count.
        if (canSpawn && onSquadSpawnEvent != null)
        {
            onSquadSpawnEvent(0);//action for not spawning
        }
    }
}
