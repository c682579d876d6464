/*
 * Runs one squad of SquadMemberAI units in a Unity battle. It keeps the member list, the squad's
 * colour, its UI button, its marker and its target reticle, and it decides where the members go.
 * Targets are TargetObjective values from three sources: a queue of override targets, a user
 * target set by touch, and an AI target picked by the highest-ranking member. GetTarget prefers
 * them in that order. Each new order restarts the members' AI in the FindPath state, Update
 * re-picks the AI target every frame, and LateUpdate recomputes the squad's median position. When
 * the last member is removed, the squad is parked far away and deactivated, and OnDisable then
 * unregisters it and destroys its button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DeltaDNA;

public class Squad : MonoBehaviour
{
    public static int s_SquadIndex = 0;

    /// <summary>
    /// Members in the order they joined. Entries can be null, dead or inactive, so most loops below
    /// skip those cases. IsDead looks only at whether this list is empty.
    /// </summary>
    public List<SquadMemberAI> m_Members = new List<SquadMemberAI>();

    /// <summary>
    /// Changed only through the attackGroup property, whose setter keeps the old group's
    /// membership, the clear button and the squad colour in step.
    /// </summary>
    [System.NonSerialized]
    private AttackGroup _attackGroup;

    /// <summary>
    /// Handed to the target reticle and to the battle-death event that is recorded when the squad
    /// becomes empty.
    /// </summary>
    internal eCardName cardName;

    /// <summary>
    /// Cached by ReAssignHighestSquadMember. This member's voice lines play on spawn, activation
    /// and orders, and its GetPotentialTarget supplies the AI target. It is null when no member is
    /// alive and active.
    /// </summary>
    private SquadMemberAI m_HighestRankingMember;

    /// <summary>
    /// Per-squad material copies made by MergeChildren. The list stays empty until that runs, so
    /// tinting and highlighting have no effect before then.
    /// </summary>
    private List<Material> SquadMaterials = new List<Material>();

    /// <summary>
    /// Static hook shared by every squad. After a user target order it is invoked once for each
    /// active member.
    /// </summary>
    internal static System.Action<SquadMemberAI> onUserTarget = null;

    /// <summary>
    /// Reticle prefab shared by all squads and loaded lazily by InitializeSquadMarkers. While it is
    /// null, ShowTargetReticle returns null and nothing is drawn.
    /// </summary>
    static GameObject TargetReticleRes = null;

    /// <summary>
    /// Radius around the touched ground point that is searched for a building, and then for an
    /// enemy unit, when the touched object is not a valid target itself.
    /// </summary>
    public float userTargetSearchRange = 1f;

    private GameObject TargetReticleObject;

    private TargetReticle TargetReticleComponent;

    private TargetObjective _aiTarget;
    public TargetObjective userTarget;

    /// <summary>
    /// Queue of forced targets. The OverrideTarget getter drops invalid entries from its front. The
    /// list is created in Awake, so it is null before Awake runs.
    /// </summary>
    private List<TargetObjective> overrideTarget;

    /// <summary>
    /// squadMaxHealth and squadMaxAmount are filled only on the first UpdateHP call, from the
    /// members active at that moment. squadMaxHealth then stays fixed as the denominator for
    /// Health.
    /// </summary>
    public int squadMaxHealth;
    public int squadMaxAmount;
    private bool squadMaxHealthInited = false;

    /// <summary>
    /// The squad's own colour, used while it is in no attack group. The SquadColor setter forces
    /// its alpha to 1.
    /// </summary>
    Color _squadColor;
    /// <summary>
    /// True while the Highlighting coroutine runs. OnDeactivate clears it, which ends the pulsing
    /// loops.
    /// </summary>
    bool bHighlighted = false;

    /// <summary>
    /// Set by SetUserTarget and SetReplayTarget and cleared only in Awake.
    /// </summary>
    public bool HasMoved { get; private set; }
    public bool IsEnemy { get; private set; }
    public bool IsReadyForExtraction { get; private set; }
    /// <summary>
    /// Set by Retreat. While it is true, SetUserTarget, SetOverrideTarget and RecalculateAiTarget
    /// ignore new targets.
    /// </summary>
    public bool IsRetreating { get; private set; }

    public AttackGroup attackGroup
    {
        get
        {
            return _attackGroup;
        }
        set
        {
            // Re-assigning the same group does nothing. Otherwise the old group is told to drop
            // this squad before the field changes.
            if (_attackGroup == value)
            {
                return;
            }
            if (_attackGroup)
            {
                _attackGroup.RemoveSquad(this);
            }

            // The clear-group button is visible only while a group is assigned.
            if (m_Button && m_Button.m_ClearAttackGroupButton)
            {
                NGUITools.SetActive(m_Button.m_ClearAttackGroupButton.gameObject, (value != null));
            }

            _attackGroup = value;
            // SquadColor returns the group's colour while grouped, so the button and the materials
            // are re-tinted after every change.
            RefreshColor();
        }
    }

    public void AddMember(SquadMemberAI member)
    {
        // A duplicate add keeps a single list entry but still reruns the setup below.
        if ( m_Members.Contains(member) == false )
        {
            m_Members.Add(member);
        }

        member.SetEnemy(IsEnemy);
        member.SetSquad(this);
        member.cachedTransform.parent = transform;
        // Count is read after the add. For example, the third member of type X in a squad named
        // "Squad_1" is named "Squad_1_X_3".
        member.name = name + "_" + member.unitType.ToString() + "_" + m_Members.Count;
        if (member.IsLeader())
        {
            SquadManager.Instance.SetLeader(member);
        }
        // Recomputed on every add, so a newcomer with a higher rank takes over the voice lines and
        // the choice of AI target.
        ReAssignHighestSquadMember();
    }

    public void RemoveMember(SquadMemberAI member)
    {
        if (!m_Members.Contains(member))
        {
            return;
        }
        // Without a SquadManager the method returns before the member is taken out of the list.
        if (SquadManager.Instance == null)
        {
            Debug.LogWarning("Squad.RemoveMember() No squadmanager");
            return;
        }
        // If the leader is lost, the manager's leader is cleared and the HUD is notified before
        // the member is removed.
        if (SquadManager.Instance.GetLeader() == member)
        {
            SquadManager.Instance.SetLeader(null);

            HUDPanel hudPanel = HUDPanel.instance;
            if (hudPanel != null)
            {
                hudPanel.LeaderKilled();
            }
        }

        m_Members.Remove(member);

        // The button is updated only for player squads, because RemoveUnitFromButton checks
        // IsEnemy.
        RemoveUnitFromButton(member.unitType);

        ReAssignHighestSquadMember();

        //If the current squad has no members left, deactivate it
        if (IsDead())
        {
            // The squad leaves its attack group and hides its reticle while still active.
            // SetActive(false) then triggers OnDisable, which unregisters the squad from
            // SquadManager, removes its marker and destroys its button.
            attackGroup = null;
            HideTargetReticle();
            transform.position = new Vector3(-2000, -2000, -2000);
            gameObject.name = gameObject.name + "_DESTROYED";
            gameObject.SetActive(false);

            PirateEventCreator.RecordBattleDie(cardName);
        }
    }

    /// <summary>
    /// Finds the highest ranking squad member (the one with the higher rank value).
    /// If two or more squad members have the same rank value, the first one found is considered
    /// the highest ranking.
    /// </summary>
    public void ReAssignHighestSquadMember()
    {
        SquadMemberAI currentHigestRankingMember = null;
        // Ranks must beat -100, so a member ranked -100 or lower is never picked. The result can
        // therefore be null even while living members remain.
        int highestRankValue = -100;

        for (int idx = 0; idx < m_Members.Count; idx++)
        {
            SquadMemberAI currentMember = m_Members[idx];
            if (currentMember == null || currentMember.isAlive == false)
            {
                continue;
            }
            // Members whose objects are inactive in the hierarchy are not eligible.
            if (currentMember.cachedGameObject.activeInHierarchy == false)
            {
                continue;
            }

            // The rank comes from UnitManager by unit type, so members of the same type always
            // tie.
            int memberRankValue = UnitManager.Instance.getRankValueForUnit(currentMember.unitType);

            if (memberRankValue > highestRankValue)
            {
                currentHigestRankingMember = currentMember;
                highestRankValue = memberRankValue;
            }
        }

        m_HighestRankingMember = currentHigestRankingMember;
    }

    /// <summary>
    /// Gets the member count.
    /// </summary>
    /// <returns>The member count.</returns>
    public int GetMemberCount()
    {
        return m_Members.Count;
    }

    /// <summary>
    /// Gets the member at the specified index from the squadList.
    /// If the index is out of range, the method returns null.
    /// </summary>
    /// <returns>The member at.</returns>
    /// <param name="idx">Index.</param>
    public SquadMemberAI GetMemberAt(int idx)
    {
        // Only the upper bound is checked.
        if (idx >= m_Members.Count)
        {
            return null;
        }

        return m_Members[idx];
    }

    /// <summary>
    /// Determines whether this squad is empty.
    /// </summary>
    /// <returns><c>true</c> if this instance is empty; otherwise, <c>false</c>.</returns>
    public bool IsDead()
    {
        // Dead members that are still listed keep the squad from counting as dead until
        // RemoveMember takes them out.
        return m_Members.Count == 0;
    }

    /// <summary>
    /// Places the squad's single reticle on the target and starts the coroutine that tracks the
    /// target. It returns the reticle, or null when the target is invalid, when no prefab is
    /// loaded, or when the instance has no TargetReticle.
    /// </summary>
    protected TargetReticle ShowTargetReticle(TargetObjective target)
    {
        if (target == null || target.IsValid == false)
        {
            return null;
        }
        if (TargetReticleRes == null)
        {
            return null;
        }

        // The reticle object is created once per squad and then reused for later targets.
        if (TargetReticleObject == null)
        {
            TargetReticleObject = GameObject.Instantiate(TargetReticleRes) as GameObject;
            TargetReticleObject.name += " " + name;
        }

        if (TargetReticleObject == null)
        {
            Debug.LogWarning("Cannot instantiate target reticle object!", this);
            return null;
        }

        // The component is looked up once, and the card name is passed on only at that first
        // lookup.
        if (TargetReticleComponent == null)
        {
            TargetReticleComponent = TargetReticleObject.GetComponent<TargetReticle>();
            TargetReticleComponent.SetCardName(cardName);
        }
        if (TargetReticleComponent == null)
        {
            Debug.LogWarning("Reticle object has no TargetReticle component attached!", this);
            TargetReticleObject.SetActive(false);
            return null;
        }

        // A Position target gets the ground reticle; Transform targets get the attack reticle.
        TargetReticleComponent.Type = (target.TargetObjectiveType == TargetObjective.ObjectiveType.Position) ? TargetReticle.ReticleType.Ground : TargetReticle.ReticleType.AttackTarget;
        TargetReticleComponent.SetColor(SquadColor);

        Transform reticleTransform = TargetReticleComponent.cachedTransform;
        // The reticle is detached so it stays where it is placed. SetUserTarget re-parents it to a
        // soldier target afterwards so that it follows the soldier.
        reticleTransform.parent = null;
        Vector3 pos = target.TargetPosition;
        // The position is snapped to the ground before placement, so the reticle sits on the
        // terrain rather than at the target's pivot height.
        ToolKit.DropToGround(ref pos, 100f, 0.025f);
        TargetReticleComponent.SetTargetName(target);
        TargetReticleComponent.SetPosition(pos);
        // The reticle gets a random yaw between -180 and 180 degrees.
        reticleTransform.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(-180f, 180f), 0f);

        TargetReticleComponent.Show();

        // Inside CheckUserTarget, the bCheckingTarget flag makes any copy started while another is
        // running exit at once.
        StopCoroutine(CheckUserTarget());
        StartCoroutine(CheckUserTarget());

        return TargetReticleComponent;
    }

    public void HideTargetReticle()
    {
        if (TargetReticleComponent == null)
        {
            return;
        }

        TargetReticleComponent.Hide();
    }

    /// <summary>
    /// Inside an attack group that has a master squad, the getter reads the master's AI target,
    /// while the setter always writes this squad's own field. An assignment therefore does not
    /// change what the getter returns while grouped.
    /// </summary>
    public TargetObjective aiTarget
    {
        get
        {
            if (attackGroup && attackGroup.masterSquad)
                return attackGroup.masterSquad._aiTarget;
            return _aiTarget;
        }
        set
        {
            _aiTarget = value;           
        }
    }

    /// <summary>
    /// The loop index never advances, so the list works as a queue. Each invalid entry at the front
    /// is removed until a valid one is returned or the list is empty. Example: for [dead soldier,
    /// live building], the soldier is removed, the building is returned and one entry is left.
    /// </summary>
    public TargetObjective OverrideTarget
    {
        get
        {
            if (overrideTarget.Count > 0)
            {
                for (int i = 0; i < overrideTarget.Count; )
                {
                    if (overrideTarget[i].IsValid)
                    {
                        return overrideTarget[i];
                    }
                    overrideTarget.Remove(overrideTarget[0]);
                }
            }

            return null;
        }
    }

    public void AddOverrideTarget(TargetObjective obj)
    {
        // Passing null is the way to clear the queue (see ResetOverrideTarget).
        if (obj == null)
        {
            overrideTarget.Clear();
            return;
        }

        // Contains uses TargetObjective.Equals, which matches on the same soldier or the same
        // building. Position objectives never compare equal, so each one is appended.
        if (overrideTarget.Contains(obj) == false)
        {
            overrideTarget.Add(obj);
        }
    }

    public void AddOverrideTarget(GameObject obj)
    {
        if (obj == null)
        {
            overrideTarget.Clear();
            return;
        }
        // The GameObject is wrapped as a Transform-type objective before being queued.
        TargetObjective newObj = new TargetObjective(obj);
        AddOverrideTarget(newObj);
    }

    public Transform centerObject { get; private set; }
    public Vector3 SquadPosition { get; private set; }
    /// <summary>
    /// Area mask for "Walkable". It is computed once in Awake, shared by all squads, and used by
    /// TargetObjective's NavMesh sampling.
    /// </summary>
    static int m_NavMeshLayer = -1;

    /// <summary>
    /// Sets SquadPosition to the per-axis median of the alive, active members' positions and moves
    /// centerObject there. Using the median keeps one straggler from dragging the centre.
    /// </summary>
    public void RefreshSquadPosition()
    {
        if (m_Members.Count == 0)
        {
            return;
        }

        List<float> xArray = new List<float>(m_Members.Count);
        List<float> yArray = new List<float>(m_Members.Count);
        List<float> zArray = new List<float>(m_Members.Count);
        for (int i = 0, im = m_Members.Count; i < im; ++i)
        {
            SquadMemberAI member = m_Members[i];
            if (member == null || member.isAlive == false)
                continue;
            if (member.cachedGameObject.activeInHierarchy == false)
                continue;
            Vector3 pos = member.cachedTransform.position;
            xArray.Add(pos.x);
            yArray.Add(pos.y);
            zArray.Add(pos.z);

        }

        Vector3 squadPosition; ;
        int count = xArray.Count;
        // With 3 positions the sorted middle index is 1. With 4, medianIndex is 2, and the middle
        // two (indices 1 and 2) are averaged below.
        int medianIndex = count / 2;
        if (count > 1)
        {
            xArray.Sort();
            yArray.Sort();
            zArray.Sort();
        }
        // When no member qualifies, count is 0 and falls through to the final return, so the
        // previous SquadPosition is kept.
        if (count == 1 || (count % 2)!=0)
        {
            squadPosition = new Vector3(xArray[medianIndex], yArray[medianIndex], zArray[medianIndex]);
        }
        else if (count > 1)
        {
            
            squadPosition = new Vector3((xArray[medianIndex] + xArray[medianIndex-1]) * 0.5f, 
                                        (yArray[medianIndex] + yArray[medianIndex - 1]) * 0.5f, 
                                        (zArray[medianIndex] + zArray[medianIndex - 1]) * 0.5f);
        }
        else
        {
            return;
        }

        SquadPosition = squadPosition;
        // centerObject is the transform the RTS camera can follow (see OnDisable).
        if(centerObject)
            centerObject.position = SquadPosition;
    }

    private bool bCheckingTarget = false;

    /// <summary>
    /// Fraction of the initial squad hit points left, clamped to 0–1.
    /// </summary>
    public float Health { get; private set; }
    /// <summary>
    /// Sums the hit points of non-null, active members and divides by the maximum captured on the
    /// first call. Example: two members with 100 maximum each give squadMaxHealth 200, and a later
    /// total of 150 gives Health 0.75.
    /// </summary>
    public void UpdateHP()
    {
        int maxHealth = 0;
        int Hp = 0;
        int AliveSoldiers = 0;
        for (var i = 0; i < m_Members.Count; ++i)
        {
            SquadMemberAI member = m_Members[i];
            if (member != null)
            {
                if (member.cachedGameObject.activeInHierarchy == false)
                {
                    continue;
                }
                Hp += member.m_iHitpoints;
                if (member.m_iHitpoints != 0) AliveSoldiers++;
                // These sums run only until squadMaxHealthInited is set, so members joining after
                // the first call never raise the maximum.
                if (squadMaxHealthInited == false)
                {
                    squadMaxAmount++;
                    maxHealth += member.maxHitpoints;
                }
            }
        }

        if (squadMaxHealthInited == false)
        {
            squadMaxHealth = maxHealth;
            squadMaxHealthInited = true;
        }

        // If the first call saw no active members, squadMaxHealth stays 0 and Health is always 0.
        Health = (squadMaxHealth != 0 ? Mathf.Clamp01(((float)Hp / (float)squadMaxHealth)) : 0f);
    }

    /// <summary>
    /// Returns the attack group's colour while grouped, otherwise the squad's own colour. Setting
    /// it changes only the own colour and re-tints right away.
    /// </summary>
    public Color SquadColor
    { 
        get
        {
            if (attackGroup)
                return attackGroup.groupColor;
            return _squadColor;
        }
        set
        {
            _squadColor = value;
            _squadColor.a = 1f;
            RefreshColor();
        }
    }

    /// <summary>
    /// Pulses the _HighLightColor of the squad materials after activation. A fade stage runs first,
    /// then a steady pulse until OnDeactivate clears bHighlighted, and finally the highlight and
    /// tint are restored.
    /// </summary>
    System.Collections.IEnumerator Highlighting()
    {
        // A second start while highlighting is running returns immediately.
        if (bHighlighted)
            yield break;

        bHighlighted = true;
        var wfs = Yielders.Get(0.05f);

        Color highlight = Color.white;
        for (int i = 0; i < SquadMaterials.Count; ++i)
        {
            Material mat = SquadMaterials[i];
            if (mat)
            {
                // The tint is brightened by 0.2 white for as long as the highlight lasts.
                mat.SetColor("_TintColor", SquadColor + Color.white * 0.2f);
            }
        }

        // The phase starts at 2π and drops by 0.2π per step, so this stage runs 10 steps of 0.05 s
        // (about 0.5 s), and |sin| gives two bright flashes.
        float FirstStage = 2f * Mathf.PI;
        while (bHighlighted && FirstStage > 0)
        {
            highlight = Color.white * Mathf.Abs(Mathf.Sin(FirstStage));
            for (int i = 0; i < SquadMaterials.Count; ++i)
            {
                Material mat = SquadMaterials[i];
                if (mat)
                {
                    mat.SetColor("_HighLightColor", highlight);
                }
            }
            FirstStage -= 0.1f * 2 * Mathf.PI;

            yield return wfs;
        }

        while (bHighlighted)
        {
            // The steady pulse ranges from 0 (sin = -1) to 0.5 (sin = 1) white and is driven by
            // level time, so every squad pulses in phase.
            highlight = Color.white * ((Mathf.Sin(Time.timeSinceLevelLoad * 4) + 1) * 0.25f);
            for (int i = 0; i < SquadMaterials.Count; ++i)
            {
                Material mat = SquadMaterials[i];
                if (mat)
                {
                    mat.SetColor("_HighLightColor", highlight);
                }
            }
            yield return wfs;
        }

        // Reached only after bHighlighted goes false. It clears the highlight and resets the tint
        // to SquadColor at its own alpha, not the 0.9 used by RefreshColor.
        for (int i = 0; i < SquadMaterials.Count; ++i)
        {
            Material mat = SquadMaterials[i];
            if (mat)
            {
                mat.SetColor("_HighLightColor", Color.black);
                mat.SetColor("_TintColor", SquadColor);
            }
        }
    }

    public void Awake()
    {
        if (centerObject == null)
        {
            // The centre object is created once and parented to the squad, so deactivating the
            // squad also deactivates it.
            centerObject = new GameObject("Squad Center").transform;
        }
        centerObject.parent = transform;

        if (m_NavMeshLayer == -1)
        {
            // Shifting by the area index turns it into a one-bit mask. For example, area index 0
            // gives mask 1.
            m_NavMeshLayer = 1 << NavMesh.GetAreaFromName("Walkable");
        }

        aiTarget = null;
        userTarget = null;

        // The override queue has to exist before any target call, because OverrideTarget and
        // AddOverrideTarget dereference it.
        overrideTarget = new List<TargetObjective>();

        HasMoved = false;
    }

    /// <summary>
    /// Loads the shared reticle prefab, but only for player squads in a hostile level outside
    /// replays. Until some squad passes these checks, no squad can show a reticle.
    /// </summary>
    private void InitializeSquadMarkers()
    {
        if (IsEnemy)
        {
            return;
        }
        if (ReplayManager.Instance.IsReplaying())
        {
            return;
        }
        var currentLevel = GameManager.Instance.CurrentLevel;
        if (currentLevel.IsHostile() == false)
        {
            return;
        }

        if (TargetReticleRes == null)
        {
            TargetReticleRes = Resources.Load("Misc/TargetReticle") as GameObject;
        }
    }

    /// <summary>
    /// Runs when the squad is deactivated, for example from RemoveMember. It unregisters the squad,
    /// drops its marker and button, and releases the camera.
    /// </summary>
    void OnDisable()
    {
        if ( SquadManager.Instance != null )
        {
            SquadManager.Instance.RemoveSquad( this );
        }

        RemoveSquadMarker();

        if (m_Button != null)
        {
            // The button is removed from the grid before it is destroyed so that the grid no
            // longer lists it.
            UIGrid grid = EnemyStronghold.instance ? EnemyStronghold.instance.squadButtons : null;
            if (grid)
            {
                grid.RemoveChild(m_Button.transform);
            }
            GameObject.Destroy(m_Button.gameObject);
            m_Button = null;
        }

        // The camera stops following if it was tracking this squad's centre, which goes inactive
        // with the squad.
        if (RtsCamera.instance && RtsCamera.instance.FollowTarget == centerObject)
        {
            RtsCamera.instance.EndFollow();
        }
    }

    /// <summary>
    /// Finds all unlinked renderers within the squad and adds them all to a single larger model
    /// </summary>
    public void MergeChildren()
    {
        // Adds a MeshMerger that combines the child renderers, then collects the merged renderers.
        MeshMerger merge = gameObject.AddComponent<MeshMerger>();
        merge.OptimizeChildren(true);

        SquadMaterials.Clear();
        for (int i = 0; i < merge.MergedMeshRenderers.Count; ++i)
        {
            SkinnedMeshRenderer smr = merge.MergedMeshRenderers[i];
            // Each merged renderer gets its own material copy, kept in SquadMaterials, so tinting
            // and highlighting affect only this squad.
            Material mat = Material.Instantiate(smr.material);
            smr.material = mat;
            SquadMaterials.Add(mat);
        }

        // The current squad colour is applied to the new materials.
        RefreshColor();
    }

    /// <summary>
    /// Plays the spawn voice, tells the button the squad exists, sets an initial position and loads
    /// the reticle prefab if allowed.
    /// </summary>
    public void OnSpawn()
    {
        if (m_HighestRankingMember != null)
        {
            m_HighestRankingMember.PlaySpawnSound();
        }

        if (m_Button)
        {
            m_Button.SquadCreated();
        }

        RefreshSquadPosition();
        // This must run before ShowTargetReticle can display anything, because it loads the shared
        // prefab.
        InitializeSquadMarkers();
    }

    public void OnActivate()
    {
        if (m_HighestRankingMember != null)
        {
            m_HighestRankingMember.PlayActivationSound();
        }

        // If highlighting is already running, the new coroutine exits at once because of
        // bHighlighted.
        StartCoroutine(Highlighting());
    }

    public void OnDeactivate()
    {
        bHighlighted = false;
    }

    SquadMarker squadMarker;
    /// <summary>
    /// Does nothing if a marker already exists, so repeated calls keep one marker per squad.
    /// </summary>
    public void CreateSquadMarker()
    {
        if (squadMarker != null)
        {
            return;
        }
        squadMarker = GUIManager.Instance.AddSquadMarker();
        squadMarker.squad = this;
        squadMarker.name = name + " Marker";
        squadMarker.UpdateInstance();
    }

    public void RemoveSquadMarker()
    {
        if (squadMarker)
        {
            GameObject.Destroy(squadMarker.gameObject);
            squadMarker = null;
        }
    }

    /// <summary>
    /// Shows the selection reticle. In order for it to be shown, the reticle must already be positioned in a prefab.
    /// </summary>
    /// <param name="show"></param>
    public void ShowReticle(bool show)
    {
        // Searches each member's direct children for one named "reticle" and toggles it. When
        // showing, it is tinted with SquadColor. Members without such a child are skipped.
        SquadMemberAI member = null;
        Transform childObject = null;
        Transform reticle = null;
        Renderer reticleRenderer = null;

        for (int idx = 0; idx < m_Members.Count; idx++)
        {
            member = m_Members[idx];
            if (member == null)
            {
                continue;
            }

            reticle = null;
            for (int jdx = 0; jdx < member.gameObject.transform.childCount; jdx++)
            {

                childObject = member.gameObject.transform.GetChild(jdx);
                // Only direct children are searched, and the first match is used.
                if (childObject != null && childObject.gameObject.name == "reticle")
                {
                    reticle = childObject;
                    break;
                }
            }

            if (reticle == null)
            {
                continue;
            }

            reticle.gameObject.SetActive(show);

            if (show)
            {
                reticleRenderer = reticle.gameObject.GetComponent<Renderer>();
                if (reticleRenderer != null && reticleRenderer.material != null)
                {
                    reticleRenderer.material.color = SquadColor;
                }
            }
        }
    }

    /// <summary>
    /// AddMember copies IsEnemy into each new member, so members added before this call keep their
    /// earlier setting.
    /// </summary>
    public void SetEnemy()
    {
        IsEnemy = true;
    }

    #region UNITY
    /// <summary>
    /// Does nothing for empty squads or outside hostile levels.
    /// </summary>
    public void Update()
    {
        if (IsDead())
        {
            return;
        }

        if (GameManager.Instance == null || GameManager.Instance.CurrentLevel.IsHostile() == false)
        {
            return;
        }

        // Clears a positional user target once every active member is waiting for orders.
        CheckForUnitsWaiting();

        // during a replay we get our target from a separate function
        if (ReplayManager.Instance.IsReplaying() == false)
        {
           // With the default replacePrevious of false, a still-valid AI target is kept, so a new
           // one is chosen only after the old one becomes invalid.
           RecalculateAiTarget();
        }
    }

    /// <summary>
    /// Checks to see if all units in the squad are waiting, and if so resets the squad user target.
    /// </summary>
    public void CheckForUnitsWaiting()
    {
        // If no member is alive and active, allWaiting stays true and a positional target is
        // cleared.
        bool allWaiting = true;
        for (int idx = 0; idx < m_Members.Count; idx++)
        {
            SquadMemberAI member = m_Members[idx];
            if (member == null || member.isAlive == false)
            {
                continue;
            }

            if (member.cachedGameObject.activeInHierarchy == false)
            {
                continue;
            }

            if (member.GetCurrentState() != SquadMemberAI.States.WaitForOrders)
            {
                allWaiting = false;
                break;
            }
        }

        if (allWaiting == true)
        {
            // With positionalOnly set to true, attack targets on a building or soldier survive,
            // because ResetUserTarget returns early for Transform-type targets.
            ResetUserTarget(true);
        }
    }

    public void LateUpdate()
    {
        // Runs after the frame's updates so SquadPosition reflects where the members moved this
        // frame.
        RefreshSquadPosition();
    }

    #endregion

    /// <summary>
    /// Smallest attack range among non-null, active members, so the squad engages at a distance all
    /// of them can reach. It is float.MaxValue when none qualify.
    /// </summary>
    public float AttackRange
    {
        get 
        {
            float res = float.MaxValue;
            for (int idx = 0; idx < m_Members.Count; idx++)
            {
                SquadMemberAI member = m_Members[idx];
                if (! member)
                {
                    continue;
                }
                if (! member.cachedGameObject.activeInHierarchy)
                {
                    continue;
                }
                if (member.AttackRange < res)
                {
                    res = member.AttackRange;
                }
            }
            return res;
        }
    }

    /// <summary>
    /// Sets the user target for the squad.
    /// This method will try to find a target if none is given (and the targeted is over an enemy).
    /// </summary>
    /// <param name="target">The target.</param>
    public void SetUserTarget(GameObject target)
    {

        if (target == null)
        {
            return;
        }
        var curLevel = GameManager.Instance.CurrentLevel;

        if (curLevel.IsHostile() == false ||
            ReplayManager.Instance.IsReplaying() == true ||
            this.enabled == false)
        {
            return;
        }

        if (IsDead() == true)
        {
            return;
        }

        if (IsEnemy == true)
        {
            return;
        }

        if (IsRetreating == true)
        {
            return;
        }

        if (target == null)
        {
            return;
        }
        // The touched point on the ground, used both for the nearby search and for ground move
        // orders.
        Vector3 positionTarget = TouchManager.Instance.HitPointGround;
        Building hitBuilding = target.GetComponent<Building>();
        BaseSoldierAI hitSoldier = target.GetComponent<BaseSoldierAI>();
        // The raw hit components are kept in hitBuilding and hitSoldier, because the else-if chain
        // below distinguishes touching an invalid unit from touching open ground.
        Building buildingTarget = hitBuilding;
        BaseSoldierAI soldierTarget = hitSoldier;

        if (buildingTarget)
        {
            if (buildingTarget.enemyBuilding == false ||
                buildingTarget.Attackable(false) == false ||
                buildingTarget.Destroyed == true)
            {
                buildingTarget = null;
            }
        }
        if (soldierTarget)
        {
            if (soldierTarget.m_Enemy == false ||
                soldierTarget.isAlive == false)
            {
                soldierTarget = null;
            }
        }

        // The search tries a building first and looks for an enemy unit only when no building is
        // within userTargetSearchRange.
        if (buildingTarget == null && soldierTarget == null)
        {
            buildingTarget = SquadManager.Instance.GetClosestBuildingFromPosition(positionTarget, userTargetSearchRange);
            if (!buildingTarget)
            {
                soldierTarget = SquadManager.Instance.GetClosestEnemyUnitFromPosition(positionTarget, userTargetSearchRange);
            }
        }

        if (buildingTarget != null && buildingTarget.Attackable(false) == true && buildingTarget.Destroyed == false)
        {
            ResetOverrideTarget();

            // Tapping the current target again returns before the reticle, the voice line or
            // re-pathing.
            if (userTarget != null && buildingTarget.cachedGameObject.transform.position == userTarget.TargetPosition)
            {
                return;
            }
            userTarget = new TargetObjective(buildingTarget.cachedGameObject);
            ShowTargetReticle(userTarget);
        }
        else if (soldierTarget != null && soldierTarget.isAlive == true)
        {
            ResetOverrideTarget();

            if (userTarget != null && soldierTarget.cachedGameObject.transform.position == userTarget.TargetPosition)
            {
                return;
            }
            userTarget = new TargetObjective(soldierTarget.cachedGameObject);
            TargetReticle targetReticle = ShowTargetReticle(userTarget);
            // The reticle is parented to the soldier so that it moves along with it.
            if (targetReticle)
                targetReticle.cachedTransform.parent = userTarget.TargetTransform;
        }
        else if (hitBuilding == null && hitSoldier == null)
        {
            NavMeshHit meshHit;
            // The touched point must lie within 0.5 of the walkable NavMesh; otherwise no order is
            // given.
            if (NavMesh.SamplePosition(positionTarget, out meshHit, 0.5f, m_NavMeshLayer) == false)
            {
                return;
            }

            ResetOverrideTarget();

            if (userTarget != null && meshHit.position == userTarget.TargetPosition)
            {
                return;
            }
            Debug.LogWarning("New user target position " + meshHit.position);
            userTarget = new TargetObjective(meshHit.position);
            ShowTargetReticle(userTarget);

        }
        else
        {
            if (hitBuilding != null)
            {
                Debug.LogWarning("Tried to target " + hitBuilding.name + ". Attackable:" + hitBuilding.Attackable(false) + " Destroyed:" + hitBuilding.Destroyed);
            }
            if (hitSoldier != null)
            {
                Debug.LogWarning("Tried to target " + hitSoldier.name + ". isAlive:" + hitSoldier.isAlive);
            }
            return;
        }

        if (m_HighestRankingMember != null && AudioManager.sharedInstance != null)
        {
			// Attack targets play the attack-order line, and ground targets play the plain
			// response line.
			if (userTarget != null && userTarget.TargetObjectiveType == TargetObjective.ObjectiveType.Transform)
			{
				m_HighestRankingMember.PlayAttackOrderSound();
			}
			else
			{
				m_HighestRankingMember.PlayResponseSound();
			}
		}

        HasMoved = true;

        // Every active member restarts its AI and is put into FindPath so that it paths toward the
        // new target.
        for (int i = 0; i < m_Members.Count; ++i)
        {
            SquadMemberAI member = m_Members[i];
            if (member == null)
            {
                continue;
            }
            if (member.cachedGameObject.activeInHierarchy == false)
            {
                continue;
            }
            member.StartAI();
            SquadMemberAI.States state = member.GetCurrentState();
            if (state != SquadMemberAI.States.FindPath)
            {
                member.ChangeState(SquadMemberAI.States.FindPath);
            }

            if(onUserTarget != null)
            {
                onUserTarget(member);
            }
        }
    }
    
    /// <summary>
    /// Replay counterpart of SetUserTarget. It takes only a building target, shows no reticle and
    /// plays no sound. If the building is invalid, the user target is left unchanged, but the
    /// members still re-path.
    /// </summary>
    public void SetReplayTarget(GameObject target)
    {
        HasMoved = true;

        Building buildingTarget = target.GetComponent<Building>();

        if (buildingTarget)
        {
            if (buildingTarget.enemyBuilding == false ||
                buildingTarget.Attackable(false) == false ||
                buildingTarget.Destroyed == true)
            {
                buildingTarget = null;
            }
        }

        if (buildingTarget != null && buildingTarget.Attackable(false) == true && buildingTarget.Destroyed == false)
        {
            ResetOverrideTarget();
            userTarget = new TargetObjective(buildingTarget.cachedGameObject);
        }
        for (int idx = 0; idx < m_Members.Count; idx++)
        {
            SquadMemberAI member = m_Members[idx];
            if (member == null)
            {
                continue;
            }
            if (member.cachedGameObject.activeInHierarchy == false)
            {
                continue;
            }
            member.StartAI();
            SquadMemberAI.States state = member.GetCurrentState();
            if (state != SquadMemberAI.States.FindPath)
            {
                member.ChangeState(SquadMemberAI.States.FindPath);
            }
        }
    }

    /// <summary>
    /// Resets the user target.
    /// </summary>
    public void ResetUserTarget(bool positionalOnly = false)
    {
        // With positionalOnly set, only a null or Position-type target is cleared.
        if (positionalOnly == true)
        {
            if (userTarget != null && userTarget.TargetObjectiveType != TargetObjective.ObjectiveType.Position)
            {
                return;
            }
        }

        userTarget = null;
        StopCoroutine(CheckUserTarget());
        HideTargetReticle();
    }

    /// <summary>
    /// Tracks the user target after the reticle is shown. It keeps a soldier's reticle on the
    /// soldier, stops when a unit target becomes invalid or the squad empties, and then hides the
    /// reticle.
    /// </summary>
    IEnumerator CheckUserTarget()
    {
        if (bCheckingTarget)
            yield break;
        bCheckingTarget = true;
        // Waits one frame before the first check.
        yield return null;
        while (userTarget != null)
        {
            // Position targets never end the loop by themselves; they end only when userTarget is
            // cleared or the squad dies.
            if (userTarget.TargetObjectiveType == TargetObjective.ObjectiveType.Position)
            {
            }
            else if (userTarget.TargetObjectiveType == TargetObjective.ObjectiveType.Transform)
            {
                if (userTarget.IsValid == false)
                {
                    break;
                }
                // Only soldier targets are repositioned each frame, since buildings do not move.
                if (userTarget.soldier)
                    TargetReticleComponent.SetPosition(userTarget.TargetPosition);
            }
            if (IsDead() == true)
            {
                break;
            }
            yield return null;
        }

        HideTargetReticle();
        bCheckingTarget = false;

        yield break;
    }

    /// <summary>
    /// Queues a forced target and makes every active member re-path. Destroyed buildings and dead
    /// soldiers are rejected, and a retreating squad accepts nothing.
    /// </summary>
    public void SetOverrideTarget(GameObject target)
    {
        if (target == null)
        {
            return;
        }
        Building buildingTarget = target.GetComponent<Building>();
        if (buildingTarget && buildingTarget.Destroyed)
        {
            Debug.LogWarning("Target given was destroyed already", this);
            return;
        }

        BaseSoldierAI soldierTarget = target.GetComponent<BaseSoldierAI>();
        if (soldierTarget && soldierTarget.isAlive == false)
        {
            Debug.LogWarning("Target given was destroyed already", this);
            return;
        }

        if (IsRetreating == true)
        {
            return;
        }
        // Queued behind any existing override targets. Because of the Equals check, an entry for
        // the same unit is not added twice.
        AddOverrideTarget(target);

        for (int idx = 0; idx < m_Members.Count; idx++)
        {
            SquadMemberAI member = m_Members[idx];
            if (member == null)
            {
                continue;
            }
            if (member.cachedGameObject.activeInHierarchy == false)
            {
                continue;
            }
            member.StartAI();
            SquadMemberAI.States state = member.GetCurrentState();
            if (state != SquadMemberAI.States.FindPath)
            {
                member.ChangeState(SquadMemberAI.States.FindPath);
            }
        }
    }

    public void ResetOverrideTarget()
    {
        AddOverrideTarget((TargetObjective)null);
    }

    /// <summary>
    /// Clears each of the three targets that has become invalid. The aiTarget check reads the
    /// master squad's target while grouped, but the null assignment clears only this squad's field.
    /// </summary>
    public void ResetInvalidTargets()
    {
        if (OverrideTarget != null && OverrideTarget.IsValid == false)
        {
            ResetOverrideTarget();
        }
        if (userTarget != null && userTarget.IsValid == false)
        {
            ResetUserTarget();
        }
        if (aiTarget != null && aiTarget.IsValid == false)
        {
            aiTarget = null;
        }
    }

    /// <summary>
    /// Determines and sets the AI target of the squad. If replacePrevious is set to true, it will always update the target. If replacePrevious is set to false, it will still update the target until it has an existing target.
    /// </summary>
    /// <param name="replacePrevious">If set to <c>true</c> replace previous.</param>
    /// <returns>True if target repathing was performed leading to targets change. False otherwise.</returns>
    public bool RecalculateAiTarget(bool replacePrevious = false)
    {
        if (aiTarget != null && aiTarget.IsValid == false)
        {
            aiTarget = null;
        }
        if (m_Members.Count == 0)
        {
            return false;
        }
        if (IsRetreating == true)
        {
            return false;
        }

        GameObject draggedTarget = null;
        if (aiTarget != null)
        {
            if (replacePrevious == false)
            {
                return false;
            }
            draggedTarget = aiTarget.TargetGameObject;
        }

        if (m_HighestRankingMember == null)
        {
            // The ranking is recomputed when the cached member is gone, for example after
            // RemoveMember.
            ReAssignHighestSquadMember();
        }
        SquadMemberAI currentMember = m_HighestRankingMember;
        if(currentMember == null) // happens when there are no members
        {
            return false;
        }
        GameObject target = currentMember.GetPotentialTarget();

        if (target == null )
        {
            return false;
        }

        // aiTarget is updated even when a user or override target wins, so it is ready once that
        // target ends.
        aiTarget = new TargetObjective(target);

        if (userTarget != null && userTarget.IsValid == true ||
            OverrideTarget != null && OverrideTarget.IsValid == true)
        {
            return false;
        }
        ResetOverrideTarget();
        ResetUserTarget(false);

        if (replacePrevious == false && draggedTarget != null && draggedTarget == aiTarget.TargetGameObject)
        {
            return false;
        }
        else
        {
            FindNewPath();
            return true;
        }
    }

    /// <summary>
    /// Order of priority: a valid override target, then a valid user target, and otherwise the AI
    /// target, which may be null or invalid.
    /// </summary>
    public TargetObjective GetTarget()
    {
        if (OverrideTarget != null && OverrideTarget.IsValid == true)
        {
            return OverrideTarget;
        }
        else if (userTarget != null && userTarget.IsValid == true)
        {
            return userTarget;
        }
        else
        {
            return aiTarget;
        }
    }
  
    public void FindNewPath()
    {
        // Unlike the order methods, this does not call StartAI; it only moves already-running
        // members into FindPath.
        for (int idx = 0; idx < m_Members.Count; idx++)
        {
            SquadMemberAI member = m_Members[idx];
            if (member == null)
            {
                continue;
            }
            if (member.cachedGameObject.activeInHierarchy == false)
            {
                continue;
            }

            // A defensive unit is always sent back to FindPath. Any other unit is only re-pathed
            // when it is already busy; units that are idle (uninitialised ones report idle), waiting
            // or already finding a path are left alone.
            if (member.isDefensiveUnit || (member.GetCurrentState() != SquadMemberAI.States.Idle &&
                member.GetCurrentState() != SquadMemberAI.States.WaitForOrders &&
                member.GetCurrentState() != SquadMemberAI.States.FindPath))
            {
                member.ChangeState(SquadMemberAI.States.FindPath);
            }
        }
    }

    /// <summary>
    /// Button created by CreateButton and destroyed in OnDisable. It stays null for enemy squads,
    /// replays and non-hostile levels.
    /// </summary>
    [HideInInspector]
    public SquadButton m_Button;

    /// <summary>
    /// Creates the squad's UI button once, links it back to the squad and adds it to the
    /// stronghold's squad grid. A missing grid or resource is logged and no button is made.
    /// </summary>
    public void CreateButton()
    {
        if (m_Button)
        {
            return;
        }
        var curLevel = GameManager.Instance.CurrentLevel;
        if (IsEnemy || curLevel.IsHostile() == false || ReplayManager.Instance.IsReplaying()==true)
        {
            return;
        }

        EnemyStronghold stronghold = EnemyStronghold.instance;
        UIGrid grid = stronghold ? stronghold.squadButtons : null;
        if (grid == null)
        {
            Debug.LogError("No SquadButtons");
            return;
        }
        UnityEngine.Object res = Resources.Load("GUI/Buttons/SquadButton");
        if (! res)
        {
            Debug.LogError("Failed to load SquadButton resource.");
            return;
        }
        GameObject obj = GameObject.Instantiate(res) as GameObject;
        m_Button = obj.GetComponent<SquadButton>();
        if (m_Button)
        {
            m_Button.m_Squad = this;
        }
        Transform tform = obj.transform;
        grid.AddChild(tform);
        tform.localScale = Vector3.one;

        // Asks the grid to lay out its children again now that it holds the new button.
        grid.repositionNow = true;
    }

    public void RefreshColor()
    {
        if (m_Button)
        {
            m_Button.SetSquadColor(SquadColor);
        }

        Color tintColor = SquadColor;
        // Materials are tinted at alpha 0.9, while the button gets SquadColor unchanged.
        tintColor.a = 0.9f;
        for (int i = 0; i < SquadMaterials.Count; ++i)
        {
            Material mat = SquadMaterials[i];
            if (mat)
            {
                mat.SetColor("_TintColor", tintColor);
            }
        }
    }

    internal void AddUnitToButton(UnitTypes type)
    {
        if (m_Button != null)
        {
            m_Button.AddUnit(type);
        }   
    }

    internal void RemoveUnitFromButton(UnitTypes type)
    {
        if (m_Button != null && IsEnemy == false)
        {
            m_Button.RemoveUnit(type);
        }
    }

    /// <summary>
    /// Retreat this instance.
    /// </summary>
    public void Retreat()
    {
        IsRetreating = true;

        foreach (SquadMemberAI member in m_Members)
        {
            member.Retreat();
        }

        StartCoroutine(CheckReadyForExtraction());
    }

    IEnumerator CheckReadyForExtraction()
    {
        while (AllUnitsReadyForExtraction() == false)
        {
            // The check repeats every 0.5 s, and IsReadyForExtraction is set when all members are
            // ready.
            yield return Yielders.Get(0.5f);
        }

        IsReadyForExtraction = true;
        yield break;
    }

    /// <summary>
    /// Dead members are skipped, so an empty squad or a squad with only dead members counts as
    /// ready.
    /// </summary>
    bool AllUnitsReadyForExtraction()
    {
        for (int idx = 0; idx < m_Members.Count; idx++)
        {
            SquadMemberAI member = m_Members[idx];
            if (member.isAlive == false)
            {
                continue;
            }

            if (member.ReadyForExtraction == false)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Determines whether the squad contains any unit that is not of a unit type given. That is needed since the healing unit is pretty much defenseless.
    /// </summary>
    /// <returns><c>true</c> if this instance contains healing ground unit; otherwise, <c>false</c>.</returns>
    public bool ContainsNonHealerUnit()
    {
        for (int idx = 0; idx < m_Members.Count; idx++)
        {
            SquadMemberAI member = m_Members[idx];
            if (member.isAlive == false)
            {
                continue;
            }

            // The type comparison is exact, so an instance of a class derived from
            // HealingGroundUnitAI counts as a non-healer.
            if (member.GetType() != typeof(HealingGroundUnitAI))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Describes one target: a fixed ground position, or a GameObject with its transform, collider
    /// and building or soldier component. It also provides the validity checks, positions and
    /// distances that members use to reach the target.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    [System.Serializable]
    public class TargetObjective
    {
        public enum ObjectiveType
        {
            None = 0,
            Position = 1,
            Transform = 2,
        }

        /// <summary>
        /// Stays None when a constructor receives null, so such objectives are never valid and
        /// their TargetPosition logs an error and returns zero.
        /// </summary>
        public ObjectiveType TargetObjectiveType;

        public GameObject TargetGameObject { get; private set; }
        public Transform TargetTransform { get; private set; }
        public Collider TargetCollider { get; private set; }
        public BaseSoldierAI soldier { get; private set; }
        public Building building { get; private set; }
        private Vector3 _targetPosition;
        /// <summary>
        /// For Transform targets the position is read live from the transform, so it follows a
        /// moving soldier.
        /// </summary>
        public Vector3 TargetPosition
        {
            get
            {
                if (TargetObjectiveType == ObjectiveType.None)
                {
                    Debug.LogError("Target none");
                    return Vector3.zero;
                }
                else if (TargetObjectiveType == ObjectiveType.Position)
                {
                    return _targetPosition;
                }
                else if (TargetTransform)
                {
                    return TargetTransform.position;
                }
                else
                {
                    Debug.LogError("Target had no transform");
                    return Vector3.zero;
                }
            }
            private set
            {
                _targetPosition = value;
            }
        }

        /// <summary>
        /// A building supplies its AiCollider as the collider. Only objects without a Building
        /// component get a plain Collider and a soldier lookup, so soldier stays null for
        /// buildings.
        /// </summary>
        public TargetObjective(GameObject target)
        {
            if (target == null)
            {
                Debug.LogWarning("Target GameObject is null");
                return;
            }

            TargetObjectiveType = ObjectiveType.Transform;
            TargetGameObject = target;
            TargetTransform = target.transform;
            building = TargetTransform.GetComponent<Building>();
            if(building)
            {
                TargetCollider = building.AiCollider;
            }
            else
            {
                TargetCollider = TargetTransform.GetComponent<Collider>();
                soldier = TargetTransform.GetComponent<BaseSoldierAI>();
            }
        }

        public TargetObjective(Transform target)
        {
            if (target == null)
            {
                Debug.LogWarning("Target Transform is null");
                return;
            }

            TargetObjectiveType = ObjectiveType.Transform;
            TargetTransform = target;
            TargetGameObject = target.gameObject;
            building = TargetTransform.GetComponent<Building>();
            if (building)
            {
                TargetCollider = building.AiCollider;
            }
            else
            {
                TargetCollider = TargetTransform.GetComponent<Collider>();
                soldier = TargetTransform.GetComponent<BaseSoldierAI>();
            }
        }

        /// <summary>
        /// A ground position: every object reference is null and only the stored position is used.
        /// </summary>
        public TargetObjective(Vector3 target)
        {
            TargetObjectiveType = ObjectiveType.Position;
            TargetTransform = null;
            TargetGameObject = null;
            TargetCollider = null;
            building = null;
            soldier = null;
            TargetPosition = target;
        }

        private TargetObjective()
        {
            TargetObjectiveType = ObjectiveType.None;
        }

        /// <summary>
        /// Position targets are always valid. A Transform target is valid only while its GameObject
        /// exists and its soldier is alive or its building is not destroyed. Any other object
        /// yields false.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (TargetObjectiveType == ObjectiveType.None)
                {
                    return false;
                }
                else if (TargetObjectiveType == ObjectiveType.Position)
                {
                    return true;
                }

                if (TargetGameObject == null)
                {
                    return false;
                }
                if (soldier != null)
                {
                    return soldier.isAlive;
                }
                else if (building != null)
                {
                    return building.Destroyed == false;
                }

                return false;
            }
        }

        /// <summary>
        /// With a collider, this returns the point on its bounds nearest to the source, for
        /// approaching large targets; otherwise it returns the target position.
        /// </summary>
        public Vector3 GetClosestTargetPositionOnBounds(Vector3 sourcePosition)
        {
            if (TargetCollider != null)
            {
                return TargetCollider.ClosestPointOnBounds(sourcePosition);
            }
            else
            {
                return TargetPosition;
            }
        }

        /// <summary>
        /// Finds a walkable point near the target, writing destinationPosition only on success. It
        /// tries, in order: the bounds point nearest the source (pulled back by distanceOffset),
        /// then probes 5 units out in 4 or 8 directions keeping the hit nearest the source, then
        /// one wide sample around the target. Objectives without a collider or building sample just
        /// TargetPosition.
        /// </summary>
        public bool GetClosestPositionOnNavMesh(Vector3 sourcePosition, ref Vector3 destinationPosition, float samplingRange = 0.25f, float distanceOffset = 0f, bool intercardinalDirections = true)
        {
            NavMeshHit hit;
            if (TargetCollider != null || building != null)
            {
                Vector3 nearestPoint = TargetCollider.ClosestPointOnBounds(sourcePosition);
                Debug.DrawLine(sourcePosition, nearestPoint, Color.red, 5f);

                // The point is pulled back toward the source by distanceOffset along the direction
                // that NormalizeXZ returns.
                if (distanceOffset > 0)
                {
                    Vector3 vctrDirNormalized = (nearestPoint - sourcePosition).NormalizeXZ();
                    nearestPoint -= vctrDirNormalized * distanceOffset;
                    Debug.DrawLine(sourcePosition, nearestPoint, Color.green, 5f);
                }
                ToolKit.DropToGround(ref nearestPoint, 100f, 0.025f);
                if (NavMesh.SamplePosition(nearestPoint, out hit, samplingRange, m_NavMeshLayer) == true)
                {
                    destinationPosition = hit.position;
                    return true;
                }
                else
                {
                    Vector3[] vctrDirs = new[] 
                    {
                        new Vector3(0f, 0f, -1f), //N
                        new Vector3(-1f, 0f, 0f), //E
                        new Vector3(0f, 0f, 1f), //S
                        new Vector3(1f, 0f, 0f), //W

                        new Vector3(-0.707107f, 0f, -0.707107f), //NW
                        new Vector3(0.707107f, 0f, -0.707107f), //NE
                        new Vector3(0.707107f, 0f, 0.707107f), //SE
                        new Vector3(-0.707107f, 0f, 0.707107f) //SW
                    };
                    bool bFound = false;
                    float fMinSqrDistance = float.MaxValue;
                    Vector3 bestPosition = Vector3.zero;
                    // intercardinalDirections chooses between the first 4 and all 8 probe
                    // directions.
                    int count = intercardinalDirections ? 8 : 4;
                    for (int i = 0; i < count; ++i)
                    {
                        nearestPoint = TargetCollider.ClosestPointOnBounds(TargetTransform.position + vctrDirs[i] * 5);

                        if (distanceOffset > 0)
                        {
                            Vector3 vctrDirNormalized = (nearestPoint - sourcePosition).NormalizeXZ();
                            nearestPoint -= vctrDirNormalized * distanceOffset;
                        }

                        Debug.DrawLine(sourcePosition, nearestPoint, Color.cyan, 5f);
                        ToolKit.DropToGround(ref nearestPoint, 100f, 0.025f);
                        if (NavMesh.SamplePosition(nearestPoint, out hit, samplingRange, m_NavMeshLayer) == true)
                        {
                            float fDist = 0;
                            // fDist comes from NormalizeXZ's ref output and is the value compared
                            // to pick the probe hit nearest the source.
                            VectorExtensions.NormalizeXZ(hit.position - sourcePosition, ref fDist);
                            if (fDist < fMinSqrDistance)
                            {
                                bestPosition = hit.position;
                                fMinSqrDistance = fDist;
                                bFound = true;
                            }
                        }
                    }
                    if (bFound == true)
                    {
                        destinationPosition = bestPosition;
                        Debug.DrawLine(sourcePosition, destinationPosition, Color.yellow, 10f);
                        return true;
                    }

                    float fDistance;
                    // The fallback radius covers the footprint. Example: bounds 4 by 6 with offset
                    // 0 give a radius of 6 + 0.2 = 6.2.
                    fDistance = Mathf.Max(TargetCollider.bounds.size.x, TargetCollider.bounds.size.z) + Mathf.Max(0.2f, distanceOffset);
                    if (NavMesh.SamplePosition(TargetPosition, out hit, fDistance, m_NavMeshLayer) == true)
                    {
                        destinationPosition = hit.position;
                        Debug.DrawLine(sourcePosition, destinationPosition, Color.white, 10f);
                        return true;
                    }
                }
            }
            else
            {
                if (NavMesh.SamplePosition(TargetPosition, out hit, samplingRange, m_NavMeshLayer) == true)
                {
                    destinationPosition = hit.position;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With a collider, the source is moved to the target's height and the squared distance to
        /// the bounds is returned, or 0 when the source lies inside them. Without one, the 2D
        /// squared distance to TargetPosition is returned.
        /// </summary>
        public float GetSqrDistanceToTarget(Vector3 sourcePosition, bool melee)
        {
            if (TargetCollider != null)
            {
                sourcePosition.y = TargetTransform.position.y;
                Bounds bound = TargetCollider.bounds;
                if (bound.Contains(sourcePosition))
                {
                    return 0;
                }
                return TargetCollider.bounds.SqrDistance(sourcePosition);
            }
            else
            {
                return ToolKit.SqrDistance2D(TargetPosition, sourcePosition);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            TargetObjective objAsPart = obj as TargetObjective;
            return Equals(objAsPart);
        }

        /// <summary>
        /// Two objectives are equal only when they share a non-null soldier or building. Position
        /// objectives are therefore never equal to anything, not even themselves.
        /// </summary>
        public bool Equals(TargetObjective obj)
        {
            if (obj == null)
                return false;

            if (soldier != null && soldier == obj.soldier)
                return true;

            if (building != null && building == obj.building)
                return true;

            return false;
        }
    }
}
