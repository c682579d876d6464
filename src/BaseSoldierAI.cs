/*
 * Runs the shared runtime behaviour of a battle unit on a Unity GameObject. Awake sets up the
 * NavMeshAgent, collider and buff-refresh subscription. Start then registers the unit in a static
 * player or enemy list and, for enemies, loads stats. After that, hits, heals, stuns, slowdowns
 * and speed-ups change hit points and agent speed. Target searches scan those static lists and
 * Building.AllInstances, and damage, heals, moves and cheers are recorded for replay. Death goes
 * through Remove, which hides and deactivates the object before UnitDied fires.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Base component for units of both sides, with virtual lifecycle, hit, heal and movement methods
/// for subclasses. The side comes from m_Enemy, which has to be set before Start because Start uses
/// it to choose the instance list and whether to load stats.
/// </summary>
public class BaseSoldierAI : MonoBehaviour {

	//============================================================
	// Instance properties
	//============================================================

	private Transform mTrans;
	private GameObject mGo;

	/// <summary>
	/// The Unity null check re-fetches the transform if the cached reference is missing or
	/// destroyed; cachedGameObject below works the same way.
	/// </summary>
	public Transform cachedTransform {
		get {
			if (!mTrans) mTrans = transform;
			return mTrans;
		}
	}

	public GameObject cachedGameObject {
		get {
			if (!mGo) mGo = gameObject;
			return mGo;
		}
	}

	//============================================================
	// Other properties
	//============================================================

	public ActionDoDamage[] DamageEvent;
	public ActionFireProjectile[] ProjectileEvent;

	/// <summary>
	/// Set to true in Start only when child ActionDoDamage components are found; the projectile
	/// flag works the same way with ActionFireProjectile.
	/// </summary>
	protected bool bUseDamageEvents = false;
	protected bool bUseProjectileEvents = false;

	// static list of player unit instances
	protected static List<BaseSoldierAI> playerInstances;
	/// <summary>
	/// Static and created lazily, so the list is shared by every unit and outlives any single one;
	/// entries are added in Start by side.
	/// </summary>
	public static List<BaseSoldierAI> PlayerInstances {
		get {
			if (playerInstances == null) {
				playerInstances = new List<BaseSoldierAI>();
			}
			return playerInstances;
		}
	}
	/// <summary>
	/// Adding a unit that is already listed does nothing, so repeated Start-time registration
	/// cannot create duplicates.
	/// </summary>
	public static void AddPlayerInstance(BaseSoldierAI item) {
		if (playerInstances == null) {
			playerInstances = new List<BaseSoldierAI>();
		}
		if (playerInstances.Contains(item)) {
			return;
		}
		playerInstances.Add(item);
	}
	/// <summary>
	/// Removing a unit that is not listed returns silently; the log only fires on a real removal.
	/// </summary>
	public static void RemovePlayerInstance(BaseSoldierAI item) {
		if (playerInstances == null) {
			playerInstances = new List<BaseSoldierAI>();
		}
		if (!playerInstances.Contains(item)) {
			return;
		}
		Debug.Log("Remove instance " + item.name);
		playerInstances.Remove(item);
	}

	// static list of enemy unit instances
	protected static List<BaseSoldierAI> enemyInstances;
	public static List<BaseSoldierAI> EnemyInstances {
		get {
			if (enemyInstances == null) {
				enemyInstances = new List<BaseSoldierAI>();
			}
			return enemyInstances;
		}
	}
	/// <summary>
	/// Mirrors AddPlayerInstance for the enemy list; duplicates are ignored.
	/// </summary>
	public static void AddEnemyInstance(BaseSoldierAI item) {
		if (enemyInstances == null) {
			enemyInstances = new List<BaseSoldierAI>();
		}
		if (enemyInstances.Contains(item)) {
			return;
		}
		enemyInstances.Add(item);
	}
	/// <summary>
	/// Mirrors RemovePlayerInstance for the enemy list.
	/// </summary>
	public static void RemoveEnemyInstance(BaseSoldierAI item) {
		if (enemyInstances == null) {
			enemyInstances = new List<BaseSoldierAI>();
		}
		if (!enemyInstances.Contains(item)) {
			return;
		}
		Debug.Log("Remove instance " + item.name);
		enemyInstances.Remove(item);
	}

	//--- Static events -------------
	public static Action<BaseSoldierAI> UnitDied;

	//--- Attacking -------------
	public float AttackRange = 2.0f;
	protected bool m_bAttacking = false;

	//--- Hit points -------------
	public int m_iHitpoints = 100;
	/// <summary>
	/// Start copies this into m_iHitpoints, and LoadStats or LoadLeaderStats overwrite both with
	/// table values.
	/// </summary>
	public int maxHitpoints = 100;

	/// <summary>
	/// Takehit clamps hit points to 0..maxHitpoints, so zero is the dead state.
	/// </summary>
	public bool isAlive {
		get { return (m_iHitpoints > 0); }
	}
	

	// Base mitigation (100 percent)
	public bool mitigate = false;

	//--- Damage -------------
	public int baseDamage = 10;

	//--- Attack speed -------------
	public float attackSpeed = 1.0f;

	//--- Walk speed -------------
	public float walkSpeed = 1.0f;	

	//--- Status effects -------------
	public bool stunned = false;
	public bool disableAttacking = false;
	public float cliffSpeedMultiplier = 0.5f;

	/// <summary>
	/// Per-target-category multipliers, all overwritten from the unit level stat row in LoadStats;
	/// LoadLeaderStats copies all of them except leaderMul.
	/// </summary>
	public float militaryMul = 1.0f;
	public float economyMul = 1.0f;
	public float defensiveMul = 1.0f;
	public float wallMul = 1.0f;
	public float constructionMul = 1.0f;
	public float importantMul = 1.0f;
	public float shieldDamageMul = 1.0f;
	public float leaderMul = 1.0f;

	public float duration = 1.0f;
	public float area = 1.0f;
	/// <summary>
	/// Applied to incoming damage in Takehit only while mitigate is true; for example 0.8 turns 50
	/// damage into 40. SetMitigate puts it back to 1 when turning mitigation off.
	/// </summary>
	public float mitigation = 1.0f;
	
	/// <summary>
	/// Always compared as a square against squared 2D distances, so 20 becomes 400.
	/// </summary>
	public float TargetingRange = 20.0f;

	public UnitTypes unitType = UnitTypes.SCOUNDRELL;

	protected bool cheering = false;

	/// <summary>
	/// Set once a hit brings hit points to zero; after that, Takehit and Heal return immediately.
	/// </summary>
	protected bool m_bDead = false;
	public int RagdollTime = 5;

	// NavMesh agent and base offset
	protected NavMeshAgent navAgent;

	/// <summary>
	/// Upper bound applied by SetNavAgentSpeed; float.MaxValue means no cap.
	/// </summary>
	float _walkSpeedLimit = float.MaxValue;
	/// <summary>
	/// Reapplies walkSpeed through the new cap at once unless stunned; a stunned unit gets the cap
	/// when the stun coroutine restores its speed.
	/// </summary>
	public void SetSpeedLimit(float limit) {
		_walkSpeedLimit = limit;
		if (!stunned) SetNavAgentSpeed((walkSpeed));
	}
	public void ResetSpeedLimit() {
		_walkSpeedLimit = float.MaxValue;
		if (!stunned) SetNavAgentSpeed((walkSpeed));
	}

	float originalBaseOffset = 0.0f;
	/// <summary>
	/// Always offsets from the value captured in Awake, so repeated calls replace rather than add
	/// to each other.
	/// </summary>
	public void SetBaseOffset(float offset) {
		if (navAgent) navAgent.baseOffset = originalBaseOffset + offset;
	}
	public void ResetBaseOffset() {
		if (navAgent) navAgent.baseOffset = originalBaseOffset;
	}

	/// <summary>
	/// Only the agent speed is capped, never walkSpeed itself; with walkSpeed 3 and a limit of 1.5
	/// the agent moves at 1.5, and after ResetSpeedLimit it moves at 3.
	/// </summary>
	public void SetNavAgentSpeed(float speed) {
		if (navAgent) navAgent.speed = Mathf.Min(speed, _walkSpeedLimit);
	}

	public bool IsCheering() {
		return cheering;
	}

	public NavMeshAgent GetNavAgent() {
		return navAgent;
	}

	/// <summary>
	/// A negative index from LeaderManager means the unit type is not a leader type.
	/// </summary>
	public bool IsLeader() {
		return LeaderManager.LeaderTypeToIndex(unitType) >= 0;
	}

	public bool IsEnemy() {
		return m_Enemy;
	}

	public void SetEnemy(bool b) {
		m_Enemy = b;
	}

	public bool UsePrimarySpecialAnimation() {
		return m_bPrimarySpecialAttack;
	}

	/// <summary>
	/// On PLAYER_STRONGHOLD and FRIEND_STRONGHOLD levels every unit counts as defensive. Elsewhere only
	/// enemies do.
	/// </summary>
	public bool isDefensiveUnit {
		// Start reads this to pick country buffs, GetClosestUnit uses it to force line-of-sight
		// checks and skip idle targets, and GetClosestBuilding returns null when it is true.
		get {
			if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null) {
				if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD 
				    || GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD) { // enemies also get the defensive buff in their stronghold level
					return true;
				}
			}
			return m_Enemy;
		}
	}

	/// <summary>
	/// Created on the first hit or heal and released in Remove or OnDestroy.
	/// </summary>
	protected HealthBar healthBar;
	protected ISoldierAnimation anims = null;
	public GameObject DeathParticle;
	public GameObject AttackSequence;
	protected bool m_bSpecialAttacking = false;
	protected bool m_bPrimarySpecialAttack = true;

	// is the unit and its shadow merged?
	bool bMerged = false;

	// Mesh merger (if the unit was merged)
	MeshMerger m_MeshMerger;

	/// <summary>
	/// The setter ignores its value, so merging can only be switched on through SetMerged.
	/// </summary>
	public bool merged {
		get { return bMerged; }
		set { }
	}

	/// <summary>
	/// The merger is kept so that Remove, Revive and OnDestroy can hide, show or free this unit's
	/// merged mesh.
	/// </summary>
	public virtual void SetMerged(MeshMerger mm = null) {
		bMerged = true;
		m_MeshMerger = mm;
	}

	/// <summary>
	/// Makes LoadStats take effect only once per instance, even when its stat lookup failed.
	/// </summary>
	bool statsLoaded = false;

	/// <summary>
	/// The additive damage or heal popup. It is reused while its lifeTime is above zero, so quick
	/// hits and heals add into one number.
	/// </summary>
	[System.NonSerialized]
	DamageMessage currentDamage;

	public bool ignoringWalls = false;

	/// <summary>
	/// Hit point bonus from the vest buff, kept in whole points so UpdateBuffManagerBuff can
	/// subtract exactly that amount when the buff ends.
	/// </summary>
	protected int KelpLarVestsHealthIncAmount = 0;
	protected float KelpLarVestsHealthMul = 1.0f;
	/// <summary>
	/// Damage buffs are stored as the fraction above 1, so a 1.2 buff is kept as 0.2.
	/// </summary>
	protected float SharpenSwordsDamageInc = 0;
	protected float EnragePotionDamageInc = 0;
	/// <summary>
	/// Added to the damage-taken multiplier in Takehit; ZombiePowderDamageTaken is subtracted from
	/// it.
	/// </summary>
	protected float EnragePotionDamageTaken = 0;
	protected float ZombiePowderDamageInc = 0;
	protected float ZombiePowderDamageTaken = 0;

	// isEnemy ? Country_defensive_buff at start of level
	protected float Country_defensive_buff = 0;
	/// <summary>
	/// Both country buffs are set once in Start as the buff amount minus 1; for example 1.15 is
	/// stored as 0.15.
	/// </summary>
	protected float Country_offensive_buff = 0;
	
	/// <summary>
	/// Set by GetClosestBuilding when an enemy unit picks a controlled building; nothing in this
	/// class clears it.
	/// </summary>
	public bool attackControlledTower = false;

	/// <summary>
	/// walkSpeed is multiplied by slowdownAmount when a slow starts and divided by it when the
	/// timer runs out, so the factor must stay the same for the whole slow.
	/// </summary>
	private bool isSlowedDown = false;
	private float slowdownAmount = 1.0f;
	private float slowdownDuration = 0.0f;

	/// <summary>
	/// Same undo scheme as the slowdown, driven by SetEnrageZombie.
	/// </summary>
	private bool isSpedUp = false;
	private float speedUpAmount = 1.0f;
	private float speedUpDuration = 0.0f;

	/// <summary>
	/// Loaded on the first stun and shared by all units after that.
	/// </summary>
	static UnityEngine.Object stunParticleResource;

	//-------------------------

	public static int m_NavMeshLayer = -1;
	/// <summary>
	/// -1 means not built yet; the first Awake of any unit builds both masks, and IgnoreWalls
	/// switches the agent between them.
	/// </summary>
	public static int m_NavMeshLayerWithWalls = -1;

	public virtual void Awake() {
		
		// Each area index becomes one bit, and masking the index with 0x1F keeps the shift in
		// 0..31. For example, area index 3 sets bit value 8.
		if (m_NavMeshLayer == -1) {
			// assuming "Walkable" is the first area defined, left shifting by the area index
			m_NavMeshLayer = 1 << NavMesh.GetAreaFromName("Walkable");
			// Adding Cliff layer to areas that agent can side step on
			m_NavMeshLayer |= 1 << (NavMesh.GetAreaFromName("Cliff") & 0x1F);
		}
		

		// The same as m_NavMeshLayer plus the Wall area, so agents using it can path through
		// walls.
		if (m_NavMeshLayerWithWalls == -1) {
			// assuming "Walkable" is the first area defined, left shifting by the area index
			m_NavMeshLayerWithWalls = 1 << NavMesh.GetAreaFromName("Walkable");
			// Adding Cliff layer to areas that agent can side step on
			m_NavMeshLayerWithWalls |= 1 << (NavMesh.GetAreaFromName("Cliff") & 0x1F);
			// Adding Wall layers to areas that agent can side step on
			m_NavMeshLayerWithWalls |= 1 << (NavMesh.GetAreaFromName("Wall") & 0x1F);
		}

		// These are global NavMesh settings, written only when they differ from the wanted values.
		if (NavMesh.avoidancePredictionTime != 0.5f) {
			NavMesh.avoidancePredictionTime = 0.5f;
		}
		if (NavMesh.pathfindingIterationsPerFrame != 200) {
			NavMesh.pathfindingIterationsPerFrame = 200;
		}
		
		// collider multiplier to sell the fighting
		float toolMul = 2.0f;
		
		// get the nav agent, if there is one
		navAgent = GetComponent<NavMeshAgent>();
		// Huge angular speed and acceleration make turning and starting almost instant. Auto
		// repath and off-mesh link traversal are off, so path changes come from explicit
		// SetDestination or StopCurrentPath calls.
		if (navAgent){
			navAgent.angularSpeed = 100000;
			navAgent.acceleration = 100000;
			navAgent.stoppingDistance = 0.1f;
			navAgent.autoBraking = false;
			navAgent.autoRepath = false;
			navAgent.autoTraverseOffMeshLink = false;
			// Uses the inspector walkSpeed for now; stat loading later sets the real speed.
			SetNavAgentSpeed(walkSpeed);
			navAgent.areaMask = m_NavMeshLayer;
			// Captured before any SetBaseOffset call so offsets are always relative to the prefab
			// value.
			originalBaseOffset = navAgent.baseOffset;
		}
		
		// rigidbody, to bring back the physic collider
		Rigidbody rb = this.gameObject.GetComponent<Rigidbody>();
		// A kinematic Rigidbody lets the unit's collider take part in physics queries and trigger
		// events without being pushed by physics.
		if (!rb) {
			rb = cachedGameObject.AddComponent<Rigidbody>();
			rb.isKinematic = true;
		}
		
		// copy colliders over, and delete the character controller
		CharacterController cc = GetComponent<CharacterController>();
		CapsuleCollider cap = GetComponent<CapsuleCollider> ();
		
		// The CharacterController is turned into a CapsuleCollider of the same size. It is
		// disabled before Destroy because Destroy only takes effect at the end of the frame.
		if (cc) {
			//BasePrefabs get removed of their colliders at runtime, avoiding the ugly (stair-like) pivots
			if (cap == null) {
				cap = cachedGameObject.AddComponent<CapsuleCollider> ();
				cap.radius = cc.radius;
				cap.height = cc.height;
				cap.center = cc.center;
			}
			cc.enabled = false;
			Destroy(cc);
		}
		
		// enlarge collider footprint
		if (cap) {
			// Every unit type except the sapper doubles its radius, so 0.5 becomes 1.0.
			if (unitType != UnitTypes.SAPPER) {
				cap.radius = cap.radius * toolMul;
			}

			// Air units keep a solid collider; all other units use trigger colliders.
			if(!(this is AirUnitAI)){
				cap.isTrigger = true;
			}
			// All unit colliders are disabled on PLAYER_STRONGHOLD levels. This assumes GameManager.Instance
			// is already set when Awake runs.
			if (GameManager.Instance.CurrentLevel != null) {
				// On PLAYER_STRONGHOLD levels the collider is disabled after being resized.
				if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD) {
					cap.enabled = false;
				}
			}
		}

		// Subscribes to a static event, which keeps a reference to this component; OnDestroy
		// removes the handler.
		BuffManager.OnRefresh += UpdateBuffManagerBuff;
	}

	// Use this for initialization
	public virtual void Start () {

		// Warp puts the agent on the transform's position without pathing there.
		if (navAgent) {
			navAgent.Warp(cachedTransform.position);
		}
		isSlowedDown = false;
		slowdownDuration = 0.0f;

		// Resets to full health. For enemies, LoadStats below sets it again from the table; player
		// units get no stats load here.
		m_iHitpoints = maxHitpoints;

		DamageEvent = GetComponentsInChildren<ActionDoDamage>();
		if (DamageEvent != null && DamageEvent.Length > 0) {
			bUseDamageEvents = true;
		}

		ProjectileEvent = GetComponentsInChildren<ActionFireProjectile>();
		if (ProjectileEvent != null && ProjectileEvent.Length > 0) {
			bUseProjectileEvents = true;
		}

		anims = GetComponent<ISoldierAnimation>();

		// Enemies load level 1 stats without building bonuses.
		if (m_Enemy) {
			AddEnemyInstance(this);
			LoadStats(unitType, 1, false);
		}
		else {
			AddPlayerInstance(this);
		}

		// Only defensive enemy units get a defensive value and only non-defensive player units get
		// an offensive value; every other case leaves both at zero.
		if (BuffManager.Instance != null) {
			if (isDefensiveUnit) {
				if (IsEnemy ()) {
					Country_defensive_buff = BuffManager.Instance.GetBuffAmountByType (false, buffYieldType.DEFENSIVE_UNIT_DAMAGE) - 1.0f;
				}
			} else {
				if(!IsEnemy ()){
					Country_offensive_buff = BuffManager.Instance.GetBuffAmountByType (true, buffYieldType.OFFENSIVE_UNIT_DAMAGE) - 1.0f;
				}
			}
		}
	}

	/// <summary>
	/// Each timer counts down by frame time. When it expires, walkSpeed is divided by the stored
	/// factor to undo the multiply: a 0.5 slow turns 4 into 2, and expiry turns 2 back into 4.
	/// </summary>
	void Update() {

		// used to update counters for slowdown duration
		float deltaTime = Time.deltaTime;

		if (isSlowedDown) {
			slowdownDuration -= deltaTime;
			if (slowdownDuration <= 0.0f) {
				this.walkSpeed = walkSpeed / slowdownAmount;
				if (!stunned) SetNavAgentSpeed(walkSpeed);
				isSlowedDown = false;
			}
		}
		// When the speed-up ends, the zombie powder damage modifiers are cleared as well.
		if (isSpedUp) {
			speedUpDuration -= deltaTime;
			if (speedUpDuration <= 0.0f) {
				walkSpeed = walkSpeed / speedUpAmount;
				if (!stunned) SetNavAgentSpeed(walkSpeed);
				ZombiePowderDamageInc = 0.0f;
				ZombiePowderDamageTaken = 0.0f;
				isSpedUp = false;
			}
		}
	}

	/// <summary>
	/// Runs after movement so the bar follows the unit's final position this frame, 1.5 units above
	/// its pivot and turned into screen coordinates.
	/// </summary>
	protected virtual void LateUpdate() {
		if (healthBar != null && healthBar.cachedGameObject.activeSelf) {
			// move healthbars together with the unit
			Vector3 v = ToolKit.GetPositionOnScreen(cachedTransform.position + (Vector3.up * 1.5f));
			healthBar.cachedTransform.localPosition = new Vector3(v.x, v.y, 0f);
		}
	}

	// should be used by Cannoneer throw, to move unit out of view
	public virtual void Remove() { // used
		// The health bar goes back to GUIManager; the next hit or heal creates a new one.
		if(healthBar) {
			GUIManager.Instance.RemoveHealthBar(healthBar);
			healthBar = null;
		}

		// Parks the object far outside the play area, hides its merged mesh and shadow, then
		// deactivates it, renames it, puts it on layer 0 and disables this component.
		cachedTransform.position = new Vector3(-2000f, -2000f, -2000f);
		if (m_MeshMerger != null) {
			// hide unit and its shadow from the mesh merge
			m_MeshMerger.SetVisible(cachedGameObject, false);
		}

		// disable his actual shadow
		UnitShadow us = GetComponent<UnitShadow>();
		if (us && us.skinnedMeshRenderer) {
			us.skinnedMeshRenderer.enabled = false;
		}

		cachedGameObject.SetActive(false);
		cachedGameObject.name += "_DESTROYED";
		cachedGameObject.layer = 0;
		enabled = false;
	}

	/// <summary>
	/// Reverses the visibility changes of Remove, but not its position, name suffix or layer, and
	/// it does not change m_bDead or hit points.
	/// </summary>
	public virtual void Revive() { // used
		if (m_MeshMerger != null) {
			// show unit and its shadow again
			m_MeshMerger.SetVisible(cachedGameObject, true);
		}

		// enable his actual shadow again
		UnitShadow us = GetComponent<UnitShadow>();
		if (us && us.skinnedMeshRenderer) {
			us.skinnedMeshRenderer.enabled = true;
		}

		// Remove sets healthBar to null, so after a Remove this branch does nothing and the next
		// hit creates a fresh bar.
		if (healthBar != null && !healthBar.cachedGameObject.activeInHierarchy){
			NGUITools.SetActive(healthBar.cachedGameObject, true);
		}

		cachedGameObject.SetActive(true);
		enabled = true;
	}

	/// <summary>
	/// GUIManager may already be gone during scene teardown, so it is checked here while Remove
	/// does not check it.
	/// </summary>
	protected virtual void OnDestroy() {
		BuffManager.OnRefresh -= UpdateBuffManagerBuff;
		if(healthBar) {
			if (GUIManager.Instance) {
				GUIManager.Instance.RemoveHealthBar(healthBar);
			}
			healthBar = null;
		}
		if(m_MeshMerger != null) {
			// remove mesh (to delete mesh data)
			m_MeshMerger.RemoveMesh(cachedGameObject);
		}
	}

	/// <summary>
	/// Only the first call has any effect. A missing stat row logs a warning, and later calls still
	/// return early.
	/// </summary>
	public void LoadStats(UnitTypes type, int level, bool useBuffs) {
		if(statsLoaded) {
			return;
		}
		statsLoaded = true;
		
		// These three stay zero in this method, so they add nothing to the results below.
		int buffAttack = 0;
		float buffMovement = 0.0f;
		int buffHitpoints = 0;

		UnitLevelStat stat = UnitManager.Instance.GetUnitLevelStats(type, level);
		if (stat != null) {
			AttackRange = stat.attackRange;
			// Keeps attack range above the agent radius; a radius of 0.5 with a range of 0.4 gives
			// a range of 0.7.
			if(navAgent && AttackRange <= navAgent.radius) {
				Debug.LogWarning("Attack range is smaller than the agent radius. Problems ahead. " + this.name, this);
				AttackRange = navAgent.radius + 0.2f; // fix attack range to be larger than agents radius
			}
			
			// The first argument is true for player units. With a 1.25 multiplier and 200 base hit
			// points, the stored bonus is 50.
			if (BuffManager.Instance) {
				KelpLarVestsHealthMul = BuffManager.Instance.GetBuffAmountByID(!IsEnemy(), BuffID.KELPLAR_VESTS);
				KelpLarVestsHealthIncAmount = (int)((stat.maxHitpoints * KelpLarVestsHealthMul) - stat.maxHitpoints);
			}
			
			// Building bonuses multiply hit points and damage, and the movement bonus is a
			// fraction of base speed. For example, base speed 2 with a bonus of 0.1 gives 2 + 0 +
			// 0.2 = 2.2.
			if (useBuffs) {
				maxHitpoints = (int)(stat.maxHitpoints * BuildingManager.Instance.GetUnitHitpointBonus(type)) + KelpLarVestsHealthIncAmount + buffHitpoints;
				baseDamage = (int)(stat.damage * BuildingManager.Instance.GetUnitDamageBonus(type)) + buffAttack;
				float additional_speed = stat.walkSpeed * (buffMovement / 100.0f);
				float speedBonus = stat.walkSpeed * BuildingManager.Instance.GetMovementSpeedBonus();
				walkSpeed= stat.walkSpeed + additional_speed + speedBonus;
				SetNavAgentSpeed(walkSpeed);
			} else {
				// Without buffs the vest bonus computed above is not added to maxHitpoints.
				maxHitpoints = stat.maxHitpoints + buffHitpoints;
				baseDamage = stat.damage + buffAttack;
				float additional_speed = stat.walkSpeed * (buffMovement / 100.0f);
				walkSpeed= stat.walkSpeed + additional_speed;
				SetNavAgentSpeed(walkSpeed);
			}
			
			attackSpeed = stat.attackSpeed;
			militaryMul = stat.militaryMul;
			economyMul = stat.economyMul;
			defensiveMul = stat.defensiveMul;
			wallMul = stat.wallMul; 
			constructionMul = stat.constructionMul;
			importantMul = stat.importantMul;
			leaderMul = stat.leaderMul;
			shieldDamageMul = stat.shieldDamageMul;
			
			// Stored as the fraction above 1, matching UpdateBuffManagerBuff.
			if (BuffManager.Instance) {
				SharpenSwordsDamageInc = BuffManager.Instance.GetBuffAmountByID(!IsEnemy(), BuffID.SHARPEN_SWORDS) - 1.0f;
			}
			
			duration = stat.duration;
			area = stat.area;
			
			unitType = type;

			// Full health after the new maximum is set.
			m_iHitpoints = maxHitpoints;
		} else {
			Debug.LogWarning("Stats null for " + type.ToString());
		}
	}
	
	/// <summary>
	/// Pulls the leader's damage, speed and hit points from LeaderManager.
	/// </summary>
	public void LoadLeaderStats() {
		LoadLeaderStats(LeaderManager.Instance.Leader_Damage, LeaderManager.Instance.Leader_Speed, LeaderManager.Instance.Leader_Hitpoints);
	}

	/// <summary>
	/// The locals share the field names, so only the this.-qualified writes change the unit. This
	/// method does not check or set statsLoaded, so it can be applied again.
	/// </summary>
	public void LoadLeaderStats(int Damage, float Speed, int HitPoints){

		// load leader stat and update according to leader progression level
		UnitTypes type = LeaderManager.Instance.Leader;
		int baseDamage = Damage;
		float walkSpeed = Speed;
		int maxHitpoints = HitPoints;
		
		float buffAttack = LeaderManager.Instance.GetLeaderDamageBuffPercents(type);
		float buffMovement = 0.0f;
		float buffHitpoints = LeaderManager.Instance.GetLeaderHitpointsBuffPercents(type);
		
		// The buff percents act as multipliers and the result is cut to an integer; 200 hit points
		// with 1.1 gives 220.
		this.maxHitpoints = (int)(maxHitpoints * buffHitpoints);
		this.baseDamage = (int)(baseDamage * buffAttack);
		
		this.walkSpeed= walkSpeed * (1 + buffMovement / 100.0f);
		SetNavAgentSpeed(this.walkSpeed);
		
		m_iHitpoints = this.maxHitpoints;
		
		// A multiplier below 1 turns mitigation on, so 0.9 scales incoming damage to 90 percent. A
		// value of 1 or more turns it off and resets mitigation to 1.
		float leaderArmorMul = LeaderManager.Instance.GetLeaderArmorBuffPercents(type);
		SetMitigate(leaderArmorMul, (leaderArmorMul < 1.0f));
		
		// loading stats for "leader" type unit with level 0
		UnitLevelStat stat = UnitManager.Instance.GetUnitLevelStats(type, 0);
		if (stat != null) {
			AttackRange = stat.attackRange;
			// fix attack range of any unit that is too small to auto-attack
			if(navAgent && AttackRange <= navAgent.radius) {
				Debug.LogWarning("Attack range is smaller than the agent radius. Problems ahead. " + this.name, this);
				AttackRange = navAgent.radius + 0.2f; // fix attack range to be larger than agents radius
			}
			attackSpeed = stat.attackSpeed;
			militaryMul = stat.militaryMul;
			economyMul = stat.economyMul;
			defensiveMul = stat.defensiveMul;
			wallMul = stat.wallMul; 
			constructionMul = stat.constructionMul;
			importantMul = stat.importantMul;
			shieldDamageMul = stat.shieldDamageMul;
			duration = stat.duration;
			area = stat.area;
			unitType = type;

			Debug.Log("Stats loaded type " + type + " stats: " + stat);
		} else {
			Debug.LogError("Error loading stats " + type.ToString());
		}
	}

	/// <summary>
	/// Duration adds up on every call, but the speed factor is applied only by the first call. For
	/// example, 0.5 for 2s followed by 0.7 for 3s halves the speed for 5s, and expiry divides by
	/// 0.5.
	/// </summary>
	public virtual void Slowdown(float amount, float duration) {

		this.slowdownDuration += duration;
		if (isSlowedDown) {
			// return without stacking effect
			return;
		}

		this.walkSpeed *= amount;
		this.slowdownAmount = amount;
		isSlowedDown = true;
		SetNavAgentSpeed(walkSpeed);
	}

	/// <summary>
	/// The guards run in order: a dead unit, a missing or finished raid, and then replay rules. Any
	/// of them drops the hit before it has an effect.
	/// </summary>
	public virtual void Takehit(int damage, eWeaponTypes attackerWeapon, GameObject instigator = null, bool showDamageMessage = true, bool bReplayHit = false) { // called on building hit and unit attack
		
		if (m_bDead) { // do not allow corpses to take more damage
			return;
		}

		if ((RaidManager.Instance == null) || RaidManager.Instance.IsRaidFinished(true)) { // already ended -> ignore hit
			return;
		}

		// Without a ReplayManager every hit is dropped. During replay, only hits passed in with
		// bReplayHit apply.
		if (ReplayManager.Instance == null || (ReplayManager.Instance.IsReplaying() && !bReplayHit)) { // ignore hit during replay
			return;
		}

		if (healthBar == null && GUIManager.Instance != null) {
			healthBar = GUIManager.Instance.AddHealthBar(m_Enemy ? Color.red : Color.green, 0.0f, maxHitpoints, m_iHitpoints);
		}

		// Enrage adds and zombie powder subtracts, and the result is used only above 1, so a net
		// reduction is ignored. Enrage 0.3 with zombie 0.1 gives 1.2, so 50 damage becomes 60.
		float damageMul = 1.0f + EnragePotionDamageTaken - ZombiePowderDamageTaken;
		if (damageMul > 1.0f) {
			damage = (int)(damage * damageMul);
		}

		// Mitigation is applied after that multiplier and truncated: 60 times 0.8 gives 48.
		if (mitigate) {
			damage = (int)(mitigation * damage);
		}

		bool attackerIsEnraged = false;
		SquadMemberAI SMAI = (instigator != null) ? instigator.GetComponent<SquadMemberAI>() : null;
		if (SMAI){
			attackerIsEnraged = SMAI.IsEnraged();
		}

		// The popup shows at most the remaining hit points; 30 hit points taking 48 damage shows
		// 30.
		int visualDamage = Mathf.Min(m_iHitpoints, damage);
		Color damageColor = m_Enemy ? Color.white : Color.red;

		// Clamping also keeps a negative damage value from raising hit points above the maximum.
		m_iHitpoints = Mathf.Clamp(m_iHitpoints-damage, 0, maxHitpoints);

		// show damage message (optional)
		if (showDamageMessage) {
			if(m_iHitpoints <= 0) {
				visualDamage = maxHitpoints; // If he died, show all damage
			}

			// Hits keep adding into the live popup up to maxHitpoints; once its lifeTime has run
			// out, a new popup starts.
			if (DamageMessage.useAdditiveMessages) {
				if (currentDamage == null || currentDamage.lifeTime <= 0.0f) { // add new message
					currentDamage = DamageMessage.Init(cachedTransform, visualDamage);
					if (currentDamage) {
						currentDamage.SetColor(damageColor);
					}
				} else { // add to an existing one
					int totalDamage = Mathf.Min(currentDamage.currentAmount + visualDamage, maxHitpoints);
					currentDamage.SetAmount(totalDamage);
				}

				if (currentDamage != null) {
					if (attackerIsEnraged) {
						currentDamage.SetColor(Color.yellow);
					}

					// On a killing hit the popup stops following the unit, grows and fades more
					// slowly, since the unit is about to be hidden.
					if (m_iHitpoints <= 0) {
						currentDamage.lifeTime = 0.5f;
						currentDamage.scale = 1.25f;
						currentDamage.fadeOutSpeed *= 0.5f;
						currentDamage.speedY *= 0.25f;
						currentDamage.SetFollowTarget(null);
					}
				}
			} else {
				DamageMessage go = DamageMessage.Init(cachedTransform, visualDamage);
				if (go != null) {
					go.SetColor(damageColor);
				}
			}
		}
		

		// during replay only a recorded lethal hit may kill the unit
		if ((ReplayManager.Instance.IsReplaying()) && (m_iHitpoints <= 0) && damage<99999) {
			// A killing hit is recorded as 99999, so during replay a smaller hit leaves the unit
			// at 1 hit point and only the recorded killing event can kill it.
			m_iHitpoints = 1;
		}
		
		UpdateHealthBar();

		if (ReplayManager.Instance.IsRecording()) {
			// The 99999 marker is written whenever hit points ended at zero, whatever the real
			// damage was.
			ReplayManager.Instance.RecordEvent(new TakeHitUnitEvent(cachedGameObject, (m_iHitpoints == 0) ? 99999 : damage, attackerWeapon));
		}

		if (m_iHitpoints <= 0) { // kill this unit
			// The raid counters run once per death, because m_bDead is still false here and is set
			// below.
			if (!m_bDead && (RaidManager.Instance != null)) {
				if (IsEnemy()) {
					RaidManager.Instance.KilledEnemySoldiers++;
					RaidManager.Instance.AddRewardBySoldierType(this); // add berries
				}
				else {
					RaidManager.Instance.UnitLost(unitType);
				}
			}
		
			// create death smoke explosion
			if (DeathParticle != null) {
				ObjectPoolManager.CreatePooledParticle(DeathParticle, cachedTransform.position, cachedTransform.rotation, 1f, 6f);
			}

			// When a leader dies, the squad is told no leader is spawned.
			if ((LeaderManager.Instance != null) 
				&& (SquadManager.Instance != null) 
				&& LeaderManager.Instance.UnitIsLeader(unitType))
				SquadManager.Instance.IsLeaderSpawned = false;

			// Raise Unit Killed Event and Prepare for Destorying
			m_bDead = true;
			// m_bDead is already set before Remove and UnitDied, so any hit reaching this unit
			// from those calls returns at the first guard.
			Remove();
			
			if (UnitDied != null) { // notify listeners (e.g. unit queue logic)
				// Listeners get the unit after Remove, when its object is already inactive.
				UnitDied(this);
			}

		} else {
			// play a random sound
			PlayTakeHitSound();
		}
	}

	/// <summary>
	/// The full-health check comes before the replay check, so a heal on a full unit shows nothing
	/// and records nothing.
	/// </summary>
	public virtual void Heal(int amount, GameObject source = null, bool bReplayHit = false) { //used
		if (m_bDead) { // do not allow corpses
			return;
		}

		if (m_iHitpoints >= maxHitpoints) { // already at full health
    		return;
		}

		if (ReplayManager.Instance && ReplayManager.Instance.IsReplaying() && !bReplayHit) { // ignore during replay
			return;
		}

		if(healthBar == null && GUIManager.Instance != null) {
			healthBar = GUIManager.Instance.AddHealthBar(m_Enemy ? Color.red : Color.green, 0.0f, maxHitpoints, m_iHitpoints);
		}

		// The popup shows only the missing health; 80 of 100 healed by 50 shows 20.
		int visualDamage = Mathf.Min(maxHitpoints - m_iHitpoints, amount); // how much health will actually be restored

		// show heal message (optional)
		if (DamageMessage.useAdditiveMessages) {
			if (currentDamage == null || currentDamage.lifeTime <= 0.0f) { // add new message
				// Heals are passed as negative amounts, so the additive popup subtracts them from
				// any damage shown: 30 damage shown plus a 20 heal shows 10.
				currentDamage = DamageMessage.Init(cachedTransform, -visualDamage);
				if (currentDamage) {
					currentDamage.SetColor(Color.green);
					currentDamage.speedY = 1.0f;
				}
			} else { // add to an existing one
				int totalDamage = currentDamage.currentAmount - visualDamage;
				currentDamage.SetAmount(totalDamage);
			}
		} else {
			// This path uses the returned message without a null check.
			DamageMessage go = DamageMessage.Init(cachedTransform, -visualDamage);
			go.SetColor(Color.green);
			go.speedY = 1.0f;
		}

		m_iHitpoints = Mathf.Min(m_iHitpoints + amount, maxHitpoints);

		UpdateHealthBar();

		if (ReplayManager.Instance && ReplayManager.Instance.IsRecording()) {
			// The heal event stores the resulting hit points, not the amount healed.
			ReplayManager.Instance.RecordEvent(new HealUnitEvent(cachedGameObject, m_iHitpoints));
		}

		PlayHealingSound();
	}

	/// <summary>
	/// bPlayer true searches player units and false searches enemies. It returns the nearest valid
	/// unit within TargetingRange by squared 2D distance, or null.
	/// </summary>
	protected BaseSoldierAI GetClosestUnit(bool bPlayer, bool bCheckLOS = false, bool bIncludeAirUnits = false) { // called in attack
		
		List<BaseSoldierAI> list = null;
		if (bPlayer) {
			list = PlayerInstances;
		} else {
			list = EnemyInstances;
		}
		if (list == null || list.Count <= 0) {
			return null;
		}
		
		// Scoundrel types always consider air units, whatever the caller passed.
		if (unitType == UnitTypes.SCOUNDRELL || unitType == UnitTypes.EVIL_SCOUNDREL) { // special case
			bIncludeAirUnits = true;
		}

		// added sapper on defensive units
		bool scallywag = (unitType == UnitTypes.DEFENSIVE_SCALLYWAG);
		bool cCanneoner = (unitType == UnitTypes.DEFENSIVE_CRAZY_CANNONEER);
		// Defensive units always require line of sight.
		if (isDefensiveUnit) { // special case
			bCheckLOS = true;
		}

		Vector3 myPos = cachedTransform.position;
		float maxValue = float.MaxValue;

		float tRange = TargetingRange * TargetingRange;

		BaseSoldierAI closest = null;
		for (int i = 0; i < list.Count; i++) {
			// Find closest unit
			SquadMemberAI other = list[i] as SquadMemberAI;
			if (!other) {
				Debug.LogWarning("squadMemberAI null");
				continue;
			}

			// This is an exact type comparison, so classes derived from AirUnitAI are not
			// excluded.
			if (!bIncludeAirUnits && other.GetType() == typeof(AirUnitAI)) {
				continue;
			}
			
			// Defensive units skip targets that are idle.
			if (isDefensiveUnit && (other.GetCurrentState() == SquadMemberAI.States.Idle)) { // don't attack when idle, only attack running
				continue;
			}

			if (!other.isAlive) { // unit is dead
				continue;
			}
			if (!other.cachedGameObject.activeInHierarchy) { // still loading into the scene
				continue;
			}
			if(cCanneoner && other.stunned) { // ignore still stunned ones
				continue;
			}

			// HACK make defensive scallywag prefer attacking leader
			if(scallywag && other.IsLeader()) {
				// A defensive scallywag takes the first visible leader it meets and ends the scan,
				// ignoring distance and TargetingRange.
				if (bCheckLOS && !CanSee(other)) {
					continue;
				}
				closest = other;
				break;
			}

			float distanceToOther = ToolKit.SqrDistance2D(myPos, other.cachedTransform.position); // use 2d distance to ignore height
			if (distanceToOther > tRange) { // too far away
				continue;
			}
			// Line of sight is tested only for units closer than the current best, which keeps
			// capsule casts to a minimum.
			if (distanceToOther < maxValue) {
				// check LOS and use this unit if in sight
				if (bCheckLOS && !CanSee(other)) {
					continue;
				}
				maxValue = distanceToOther;
				closest = other;
			}
		}

		return closest;
	}

	//--------------------------------------
	// Use this for line-of-sight checks
	protected bool CanSee(BaseSoldierAI other) {
		// Range is checked first with squared 2D distance. A capsule then sweeps from 1 below to 2
		// above the unit's position toward the target, against the Buildings layer only.
		if (other == null || other.m_bDead) {
			return false;
		}

		float distanceToOtherSQ = ToolKit.SqrDistance2D(cachedTransform.position, other.cachedTransform.position); // use 2d distance to ignore height
		float tRangeSQ = TargetingRange * TargetingRange;
		if (distanceToOtherSQ > tRangeSQ) { // too far away
			return false;
		}

		Vector3 myPos = cachedTransform.position;
		Vector3 otherPos = other.cachedTransform.position;
		Vector3 delta = otherPos - myPos;
		float distance = delta.magnitude;
		int layerMask = 1 << LayerMask.NameToLayer("Buildings");

		Vector3 targPos = myPos;
		targPos.y -= 1.0f; // move ground downwards as the cast does not seem to reach it?
		Vector3 sourcePos = myPos;
		sourcePos.y += 2.0f;

		// The capsule radius is 0.15 and its length is the full 3D distance, so a building
		// anywhere between the two units can block the view.
		RaycastHit[] hits = Physics.CapsuleCastAll(targPos, sourcePos, 0.15f, delta.normalized, distance, layerMask);
		for (int i = 0; i < hits.Length; i++) {
			Collider c = hits[i].collider;
			if (!c || !c.enabled) {
				continue;
			}
			// always cull Building objects
			Building b = c.GetComponent<Building>();
			// Any non-defensive building hit blocks the view, while defensive buildings are passed
			// through. Enemy units never block line of sight here.
			if (b != null) {
				// Scallywags for example blow over regular towers
				DefensiveBuilding db = b as DefensiveBuilding;
				if(db) {
					continue;
				}
				Debug.DrawLine(myPos, hits[i].point, Color.red, 0.2f);
				return false;
			}
		}
		Debug.DrawLine(myPos, myPos + delta, Color.green, 0.1f);
		return true;
	}

	/// <summary>
	/// Returns the reachable building with the shortest NavMesh path, or the smallest squared 2D
	/// distance when there is no agent. Defensive units always get null.
	/// </summary>
	protected Building GetClosestBuilding(bool checkRange, bool bIgnoreWalls = false, bool bPlayerBuildings = true, bool bEnemyBuildings = true, bool bIgnoreCanAttack = false) {
		if (isDefensiveUnit) { // don't attack buildings
			return null;
		}

		List<Building> bList = Building.AllInstances;
		if (bList.Count <= 0) {
			return null;
		}

		// This path mask includes Wall, so paths may lead through walls.
		int layerMask = 1 << NavMesh.GetAreaFromName("Walkable");
		layerMask |= 1 << (NavMesh.GetAreaFromName("Wall") & 0x1F);
		// One path object is reused for every building in the loop.
		NavMeshPath pathResult = new NavMeshPath();

		bool m_useNavMesh = navAgent != null;

		// remember my parameters
		Vector3 myPos = cachedTransform.position;
		float myMaxValue = float.MaxValue;

		float tRange = TargetingRange * TargetingRange;
		Building closestBuilding = null;

		bool originalPlayerBuildings = bPlayerBuildings;
		bool originalEnemyBuildings = bEnemyBuildings;

		float distanceToOtherSQ = 0;

		for (int b = 0; b < bList.Count; b++) {
			Building other = bList[b];
			if (other == null) {
				continue;
			}

			if (other.buildingType == eBuildingType.BRAWL_MERMAID) { // Don't attack mermaids
				continue;
			}
			
			if (!other.cachedGameObject.activeInHierarchy) { // still loading into the scene
				continue;
			}

			// For an enemy unit, a controlled building flips the side filters for that building
			// only. With player buildings true and enemy buildings false, a controlled enemy
			// building is the one that gets considered.
			if(m_Enemy && other.IsControlled) {
				bPlayerBuildings = !originalPlayerBuildings;
				bEnemyBuildings = !originalEnemyBuildings;
			} else {
				bPlayerBuildings = originalPlayerBuildings;
				bEnemyBuildings = originalEnemyBuildings;
			}

			// ignore dead/inactive or indestructible or when not targeting building of same type
			if(!bIgnoreCanAttack && !other.Attackable(false)) {
				continue;
			}
			// enemyBuilding picks which of the two side filters applies.
			if(other.enemyBuilding && !bEnemyBuildings) { continue; }
			if(!other.enemyBuilding && !bPlayerBuildings) { continue; }

			if (other.Destroyed || (bIgnoreWalls && other.buildingClass == eBuildingClass.WALL)) {
				continue;
			}

			// not attacking defensive towers
			if (other.GetComponent<DefensiveBuilding>() != null) {
				continue;
			}
			
			Vector3 pos = other.cachedTransform.position;
			
			float dist = Mathf.Infinity;

			if (m_useNavMesh) {
				// Sample position to make sure we can reach it
				NavMeshHit hit;
				// The building's position is sampled within 0.25 first and then within 4;
				// buildings whose centre is further than that from the allowed areas are skipped.
				if (!NavMesh.SamplePosition(pos, out hit, 0.25f, layerMask))
				{
					if (!NavMesh.SamplePosition(pos, out hit, 4f, layerMask)) {
						continue; // some building with it's center inside areas of mesh the unit cannot cross -> ignore
					}
				}
				pos = hit.position;

				// The range check uses the sampled point, not the building pivot.
				if (checkRange) {
					distanceToOtherSQ = ToolKit.SqrDistance2D(myPos, pos);
					if (distanceToOtherSQ > tRange) { // too far away
						continue;
					}
				}

				// Calc path
				if (!NavMesh.CalculatePath(myPos, pos, layerMask, pathResult)) {
					// Buildings are skipped when no path is found or the path is invalid; partial
					// paths are still accepted.
					continue;
				}
				// Verify building is reachable
				if (pathResult.status == NavMeshPathStatus.PathInvalid) {
					continue;
				}

				// Path length and squared distance are different units, but m_useNavMesh is fixed
				// for the whole call, so all comparisons in one call use the same one.
				dist = ToolKit.GetPathLength(pathResult);
			} else {
				// use distance instead of path length if no navMesh available
				dist = ToolKit.SqrDistance2D(myPos, pos);
				if (checkRange && dist > tRange) { // too far away
					continue;
				}
			}
			
			if (dist < myMaxValue) {
				myMaxValue = dist;
				closestBuilding = other;
			}

			// For enemy units, a controlled building overrides the nearest choice; the last
			// controlled building in the list wins.
			if (other.IsControlled && m_Enemy) {
				attackControlledTower = true;
				closestBuilding = other;
			}
		}

		return closestBuilding;
	}

	/// <summary>
	/// Hit points are clamped in both directions. Unlike Heal, this does not check m_bDead or show
	/// a popup, and it records absolute hit points as a heal event.
	/// </summary>
	public virtual void AddHitpoints(int amount, bool bReplayHit = false) {
		if (ReplayManager.Instance.IsReplaying() && !bReplayHit) {
			return;
		}
		int newHitpoints = Mathf.Clamp(m_iHitpoints + amount, 0, maxHitpoints);
		Debug.Log("grog : " + newHitpoints);
		m_iHitpoints = newHitpoints;
		
		// Pseudo-heal
		if (ReplayManager.Instance.IsRecording()) {
			ReplayManager.Instance.RecordEvent(new HealUnitEvent(cachedGameObject, m_iHitpoints));
		}
		
		UpdateHealthBar();
	}

	public void UpdateHealthBar() {
		if(healthBar != null) {
			healthBar.UpdateBar(m_iHitpoints);
		}
	}

	/// <summary>
	/// Replaces any earlier enrage values instead of adding to them; Takehit reads the damage-taken
	/// part.
	/// </summary>
	internal void SetEnrage(float damageInc, float damageTaken) {
		EnragePotionDamageInc = damageInc;
		EnragePotionDamageTaken = damageTaken;
	}

	/// <summary>
	/// Reacts only when the event's side matches this unit, because the condition is the same as
	/// IsEnemy() == isEnemy. When vests are disabled, the recorded bonus comes off the maximum and
	/// current hit points are clamped; enabling them only refreshes the multiplier.
	/// </summary>
	internal void UpdateBuffManagerBuff(BuffID buffID, bool enabled, bool isEnemy) {
		if (BuffManager.Instance != null) {
			if ((IsEnemy() && (isEnemy != false)) || (!IsEnemy() && isEnemy == false)) {
				if (buffID == BuffID.SHARPEN_SWORDS) {
					SharpenSwordsDamageInc = BuffManager.Instance.GetBuffAmountByID(!isEnemy,BuffID.SHARPEN_SWORDS) - 1.0f;
				} 
				if (buffID == BuffID.KELPLAR_VESTS) {
					KelpLarVestsHealthMul = BuffManager.Instance.GetBuffAmountByID(!isEnemy,BuffID.KELPLAR_VESTS);
					if (!enabled) {
						maxHitpoints -= KelpLarVestsHealthIncAmount;
						if (m_iHitpoints > maxHitpoints) {
							m_iHitpoints = maxHitpoints;
						}
						KelpLarVestsHealthIncAmount = 0;
					}
				}
			}
		}
	}

	// SPEED UP ZOMBIE POWDER !!
	internal void SetEnrageZombie(float damageMul, float damageTaken, float speedUp, float duration) {
		// The damage bonus is stored as the fraction above 1. As with Slowdown, the duration adds
		// up while the speed factor is applied only once.
		ZombiePowderDamageInc = damageMul - 1.0f;
		ZombiePowderDamageTaken = damageTaken;

		speedUpDuration += duration;
		if (isSpedUp) {
			return;
		}
		this.walkSpeed *= speedUp;
		this.speedUpAmount = speedUp;
		isSpedUp = true;
		if (!stunned) SetNavAgentSpeed(walkSpeed);
	}

	public void SetMitigate(float value, bool activate) {
		mitigate = activate;
		if (mitigate) {
			mitigation = value;
		} else {
			mitigation = 1.0f;
		}
	}

	/// <summary>
	/// Ignored while already stunned, so stun durations never overlap or extend each other.
	/// </summary>
	public void SetStunned(float fTime) {
		if (!stunned) {
			StartCoroutine(Stunned(fTime));
		}
	}

	/// <summary>
	/// Zeroes the agent's speed and afterwards restores it from the current walk speed, so any limit
	/// or slowdown in effect then is applied. The particle prefab is loaded once and shared by all units.
	/// </summary>
	private IEnumerator Stunned (float fTime) {
		stunned = true;

		// stop rotation & animations while stunned
		if (anims != null) {
			anims.PauseAnimations();
		}
		float originalSpeed = walkSpeed;
		if (navAgent) { 
			originalSpeed = navAgent.speed;
			navAgent.speed = 0;
		}

		// The first stun waits for an asynchronous load before spawning the particle.
		if (stunParticleResource == null){
			ResourceRequest request = UnityEngine.Resources.LoadAsync("Particles/StunParticleUnit");
			yield return request;
			stunParticleResource = request.asset;
		}

		if (stunParticleResource != null) {
			GameObject StunParticle = Instantiate(stunParticleResource) as GameObject;
			if(StunParticle) {
				StunParticle.transform.parent = cachedTransform;
				StunParticle.transform.localPosition = Vector3.zero; 
				// The particle is parented to the unit and destroyed after the stun time.
				Destroy(StunParticle, fTime);
			}
		}

		// keep the unit stunned for time
		yield return Yielders.Get(fTime);
		
		if (anims != null) {
			anims.ResumeAnimations();
		}
		
		// Speed comes back from walkSpeed through the cap, so slowdowns or limits that changed
		// during the stun take effect.
		if(navAgent) {
			SetNavAgentSpeed(walkSpeed);
		}
		stunned = false;
	}

	/// <summary>
	/// Restores speed and animations at once. A Stunned coroutine that is still running will still
	/// finish its wait, reapply speed and clear stunned again.
	/// </summary>
	public void UnStun() {
		float originalSpeed = walkSpeed;

		if (anims != null) {
			anims.ResumeAnimations();
		}
		
		if(navAgent) {
			SetNavAgentSpeed(originalSpeed);
		}
		stunned = false;
	}

	/// <summary>
	/// The event is recorded before cheering starts. Ground units then disable this component,
	/// which stops Update and its slowdown and speed-up timers.
	/// </summary>
	public virtual void StartCheering() { // used

		if (ReplayManager.Instance.IsRecording()) {
			ReplayManager.Instance.RecordEvent(new CheerUnitEvent(cachedGameObject));
		}

		cheering = true;
		if (anims != null) {
			anims.PlayCheer();
		}

		if(!(this is AirUnitAI)) {
			enabled = false;
		}
	}

	/// <summary>
	/// The side flag. It has to be set before Start because the instance list and stat loading
	/// depend on it.
	/// </summary>
	public bool m_Enemy = false;

	/// <summary>
	/// Only acts when the agent is enabled and has a path; reset false keeps the path so it can be
	/// resumed.
	/// </summary>
	public virtual void StopCurrentPath(bool reset = true) { // used
		if (navAgent == null) {
			return;
		}

		// Only stop if still enabled
		if (navAgent.enabled && navAgent.hasPath) {
			navAgent.Stop();
			if(reset) {
				navAgent.ResetPath();
			}
		}
	}

	/// <summary>
	/// Switches the agent between the masks built in Awake.
	/// </summary>
	public void IgnoreWalls(bool ignore) {
		ignoringWalls = ignore;
		if (navAgent) {
			navAgent.areaMask = ignore ? m_NavMeshLayerWithWalls : m_NavMeshLayer;
		}
	}

	/// <summary>
	/// A unit off the mesh is first warped to the nearest point within 10 units on the mask that
	/// includes walls. startMoving false sets the path but keeps the agent stopped.
	/// </summary>
	public virtual bool SetDestination(Vector3 destination, bool startMoving = true) { // used
		if (navAgent == null) {
			return false;
		}

		if (!navAgent.isOnNavMesh) {
						NavMeshHit info;
						if (NavMesh.SamplePosition(cachedTransform.position, out info, 10f, m_NavMeshLayerWithWalls)) {
								navAgent.Warp(info.position);
						} else {
								Debug.LogError("Unit not on navmesh " + this.name + " pos:" + cachedTransform.position.ToString());
						}
		}
		bool result = navAgent.SetDestination(destination);

		if (!startMoving) {
			navAgent.Stop();
		}
		else {
			navAgent.Resume();
		}

		// Every destination request is recorded, even one whose SetDestination returned false.
		if (ReplayManager.Instance.IsRecording()) {
			ReplayManager.Instance.RecordEvent(new MoveToUnitEvent(cachedGameObject, destination, startMoving));
		}
		
		return result;
	}

	public string TakehitSounds;
	public List<string> AttackSounds;
	public List<string> BuildingAttackSounds;
	public List<string> DeadSounds;
	public string CheerSound;
	public string SpawnSounds;
	public string HealingSounds;

	List<string> TakeHitSoundList;
	List<string> AttackSoundList;
	List<string> BuildingAttackSoundList;
	List<string> DeadSoundList;
	List<string> SpawnSoundList;
	List<string> CheerSoundList;
	List<string> HealingSoundList;

	public void PlayTakeHitSound() {
		PlaySound(TakehitSounds, ref TakeHitSoundList, 1.0f, SoundInterruptType.DontInterrupt);
	}

	/// <summary>
	/// Random.Range with int bounds excludes the maximum, so a list of 3 gives an index of 0 to 2.
	/// </summary>
	public void PlayAttackSound(bool buildingTarget = false) {
		if(buildingTarget) {
			if (BuildingAttackSounds.Count > 0) {
				int i = UnityEngine.Random.Range(0, BuildingAttackSounds.Count);
				PlaySound(BuildingAttackSounds[i], ref BuildingAttackSoundList, 1.0f, SoundInterruptType.DontInterrupt);
			}
		}
		else if (AttackSounds.Count > 0) {
			int i = UnityEngine.Random.Range(0, AttackSounds.Count);
			PlaySound(AttackSounds[i], ref AttackSoundList, 1.0f, SoundInterruptType.DontInterrupt);
		}
	}

	/// <summary>
	/// Death sounds use DontCare while hit, attack and heal sounds use DontInterrupt.
	/// </summary>
	public void PlayDeathSound() { // used
		if (DeadSounds.Count > 0) {
			int i = UnityEngine.Random.Range(0, DeadSounds.Count);
			PlaySound(DeadSounds[i], ref DeadSoundList, 1.0f, SoundInterruptType.DontCare); // original
		}
	}

	public void PlaySpawnSound() { // used
		PlaySound(SpawnSounds, ref SpawnSoundList, 1f, SoundInterruptType.DontCare); // original
	}

	public void PlayHealingSound() { 
		PlaySound(HealingSounds, ref HealingSoundList, 1.0f, SoundInterruptType.DontInterrupt);
	}

	/// <summary>
	/// An empty name, a missing AudioManager or a volume of zero or less returns without playing
	/// anything.
	/// </summary>
	protected void PlaySound(string soundName, ref List<string> SoundList, float volume = 1, SoundInterruptType interrupt = SoundInterruptType.DontCare) { 
		if (string.IsNullOrEmpty(soundName)) { // having no sound is not a problem. so lets not error...
			return;
		}
		if (AudioManager.sharedInstance == null || volume <= 0) {
			return;
		}

		AudioManager.sharedInstance.playSfx(soundName, volume, interrupt);
	}
}
