/*
 * Drives the squad leader's special-skill button during a raid. OnEnable binds to the current
 * leader. When a passive talent is already known and a replay is recording, it records that
 * passive and starts its effect. SetActiveTalent then fills the shared talent values, cooldown and
 * sprites, using the leader that OnEnable fetched. On activation, most talents fire at once from
 * the leader. BUCKSHOT, CURSED_SOIL and ZOMBIE_POWDER instead wait for a touch press and release,
 * with bullet time on while the finger is down, and fire at the release point if it lies within
 * range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the talent numbers handed to talent effects and replay events. The button keeps one
/// instance and overwrites its fields on each setup and activation. Passive talents each build a
/// fresh instance with only a few fields set.
/// </summary>
public class LeaderTalentValues
{
	public TalentTypes talent;
	public float baseDamage;
	public float heal;
	public float receivedDamage;
	public float area;
	public float cooldown;
	public float damage;
	public float duration;
	public float range;
	public float speedUp;
	public int hitpoints;
	public int amount;
	public int finalDamage;
}

public class LeaderSkillUseButton : Item
{
	/// <summary>
	/// True from a press that StartTracking accepted until the release or the leader's death. It
	/// stops a second press from being handled and tells LeaderDied whether tracking state must be
	/// undone.
	/// </summary>
	private bool m_TrackingFinger;

	/// <summary>
	/// Captured in OnEnable; SetUpSprites uses it to decide whether this unit may use leader skills
	/// at all.
	/// </summary>
	private UnitTypes leaderType;

	/// <summary>
	/// Created lazily by CreateActiveTalentEffect and reused on later activations. It stays null
	/// for talents the switch has no case for.
	/// </summary>
	private TalentEffectBase _activeTalentEffect;

	private SquadMemberAI m_Leader;

	public TalentTypes m_ActiveTalent { get; private set; }

	/// <summary>
	/// Copied from LeaderManager in SetUpSprites and NONE until then, which keeps OnEnable from
	/// starting any passive effect.
	/// </summary>
	public TalentTypes m_PassiveTalent { get; private set; }

	public LeaderTalentValues leaderTalentValues { get; private set; }

	protected override void Awake()
	{
		IsCombatItem = true;
		base.Awake();
		this.m_ActiveTalent = TalentTypes.NONE;
		this.m_PassiveTalent = TalentTypes.NONE;
		this.leaderTalentValues = new LeaderTalentValues();
	}

	/// <summary>
	/// Must follow OnEnable, because SetUpSprites and SetupTalentValues read the leader and leader
	/// type that OnEnable fetches.
	/// </summary>
	public void SetActiveTalent(TalentTypes talent)
	{
		this.m_ActiveTalent = talent;
		this.SetUpSprites();
	}

	protected override void OnEnable()
	{
		SquadManager.onLeaderDied = (Action)Delegate.Combine(SquadManager.onLeaderDied, new Action(this.LeaderDied));
		this.m_Leader = SquadManager.Instance.GetLeader();
		this.leaderType = this.m_Leader.unitType;
		base.OnEnable();
		// Passive setup runs only on an enable after SetActiveTalent has copied in a passive
		// talent, and only while a replay is being recorded.
		if (this.m_PassiveTalent == TalentTypes.NONE)
		{
			return;
		}
		if (!ReplayManager.Instance.IsRecording())
		{
			return;
		}
		this.SetupPassiveTalentsForReplays();
	}

	/// <summary>
	/// Handles four passive talents. Each reads its numbers for this leader type from
	/// LeaderManager's dictionary, records them as a special-attack event at the origin, then
	/// spawns a new GameObject with the matching effect and runs it on the leader. Any other
	/// passive does nothing here. The dictionary indexers throw KeyNotFoundException if a needed
	/// modifier is missing.
	/// </summary>
	private void SetupPassiveTalentsForReplays()
	{
		if (this.m_PassiveTalent == TalentTypes.AND_GROG_FOR_ALL)
		{
			Dictionary<SkillModifierType, float> talent = LeaderManager.Instance.GetTalent(TalentTypes.AND_GROG_FOR_ALL, this.leaderType);
			float heal = talent[SkillModifierType.RANGE_HEAL_PERCENT];
			float range = talent[SkillModifierType.SPECIAL_RANGE_VALUE];
			LeaderTalentValues leaderTalentValues = new LeaderTalentValues
			{
				range = range,
				heal = heal,
				talent = this.m_PassiveTalent
			};
			LeaderSpecialAttackEvent e = new LeaderSpecialAttackEvent(this.m_Leader.gameObject, Vector3.zero, leaderTalentValues);
			ReplayManager.Instance.RecordEvent(e);
			new GameObject("GROG_FOR_ALL").AddComponent<GrogForAll>().ActualAction(this.m_Leader.gameObject, Vector3.zero, leaderTalentValues);
		}
		else if (this.m_PassiveTalent == TalentTypes.TACTICIAN)
		{
			Dictionary<SkillModifierType, float> talent2 = LeaderManager.Instance.GetTalent(TalentTypes.TACTICIAN, this.leaderType);
			float receivedDamage = talent2[SkillModifierType.RECEIVED_DAMAGE_PERCENT];
			float range2 = talent2[SkillModifierType.SPECIAL_RANGE_VALUE];
			LeaderTalentValues leaderTalentValues2 = new LeaderTalentValues
			{
				range = range2,
				receivedDamage = receivedDamage,
				talent = this.m_PassiveTalent
			};
			LeaderSpecialAttackEvent e2 = new LeaderSpecialAttackEvent(this.m_Leader.gameObject, Vector3.zero, leaderTalentValues2);
			ReplayManager.Instance.RecordEvent(e2);
			new GameObject("TACTICIAN").AddComponent<Tactician>().ActualAction(this.m_Leader.gameObject, Vector3.zero, leaderTalentValues2);
		}
		else if (this.m_PassiveTalent == TalentTypes.FEAST_OF_VITALITY)
		{
			Dictionary<SkillModifierType, float> talent3 = LeaderManager.Instance.GetTalent(TalentTypes.FEAST_OF_VITALITY, this.leaderType);
			float heal2 = talent3[SkillModifierType.RANGE_HEAL_PERCENT];
			LeaderTalentValues leaderTalentValues3 = new LeaderTalentValues
			{
				heal = heal2,
				talent = this.m_PassiveTalent
			};
			LeaderSpecialAttackEvent e3 = new LeaderSpecialAttackEvent(this.m_Leader.gameObject, Vector3.zero, leaderTalentValues3);
			ReplayManager.Instance.RecordEvent(e3);
			new GameObject("FEAST_OF_VITALITY").AddComponent<FeastOfVitality>().ActualAction(this.m_Leader.gameObject, Vector3.zero, leaderTalentValues3);
		}
		else if (this.m_PassiveTalent == TalentTypes.FEAST_OF_SOULS)
		{
			Dictionary<SkillModifierType, float> talent4 = LeaderManager.Instance.GetTalent(TalentTypes.FEAST_OF_SOULS, this.leaderType);
			float cooldown = talent4[SkillModifierType.SPECIAL_COOLDOWN_REDUCE_VALUE];
			LeaderTalentValues leaderTalentValues4 = new LeaderTalentValues
			{
				cooldown = cooldown,
				talent = this.m_PassiveTalent
			};
			LeaderSpecialAttackEvent e4 = new LeaderSpecialAttackEvent(this.m_Leader.gameObject, Vector3.zero, leaderTalentValues4);
			ReplayManager.Instance.RecordEvent(e4);
			FeastOfSouls feastOfSouls = new GameObject("FEAST_OF_SOULS").AddComponent<FeastOfSouls>();
			// Unlike the other passives, this effect is handed a reference to this button before
			// it acts.
			feastOfSouls.skillButton = this;
			feastOfSouls.ActualAction(this.m_Leader.gameObject, Vector3.zero, leaderTalentValues4);
		}
	}

	private void SetUpSprites()
	{
		// A button already marked as a leader skill but currently disabled shows the active
		// talent's icon on its disabled sprite.
		if (!this.m_Enabled && this.m_leaderSkill)
		{
			this.m_DisabledSprite.spriteName = LeaderManager.LeaderSkillSpriteNamesPerType[this.m_ActiveTalent];
		}
		// A unit that isn't a leader type gets a disabled button. It shows the first slot's icon
		// only when no active talent was picked and a leader is set.
		if (!LeaderManager.IsLeader(this.leaderType))
		{
			this.SetEnabled(false, true);
			if (this.m_DisabledSprite != null && LeaderManager.Instance.Leader != UnitTypes.NONE && this.m_ActiveTalent == TalentTypes.NONE)
			{
				this.m_DisabledSprite.spriteName = LeaderManager.LeaderSkillSpriteNamesPerType[LeaderManager.Instance.Active_Talent_1];
			}
			Debug.LogError("Not an acceptable leader type");
			return;
		}
		this.m_leaderSkill = true;
		this.m_PassiveTalent = LeaderManager.Instance.Passive_Talent;
		// A talent in a slot with zero or fewer points leaves the button disabled, showing that
		// slot's icon. Values and cooldown are then not loaded. Slot 2 is checked the same way
		// below.
		if (this.m_ActiveTalent == LeaderManager.Instance.Active_Talent_1 && LeaderManager.Instance.Leader_Points_Active1 <= 0)
		{
			this.SetEnabled(false, true);
			this.m_DisabledSprite.spriteName = LeaderManager.LeaderSkillSpriteNamesPerType[LeaderManager.Instance.Active_Talent_1];
			Debug.LogWarning("HUD: No active skill selected by user");
			return;
		}
		if (this.m_ActiveTalent == LeaderManager.Instance.Active_Talent_2 && LeaderManager.Instance.Leader_Points_Active2 <= 0)
		{
			this.SetEnabled(false, true);
			this.m_DisabledSprite.spriteName = LeaderManager.LeaderSkillSpriteNamesPerType[LeaderManager.Instance.Active_Talent_2];
			Debug.LogWarning("HUD: No active skill selected by user");
			return;
		}
		this.SetupTalentValues();
		this.m_DisabledSprite.spriteName = (this.m_SelectedSprite.spriteName = (this.m_Sprite.spriteName = LeaderManager.LeaderSkillSpriteNamesPerType[this.m_ActiveTalent]));
	}

	/// <summary>
	/// isFirstActive tells GetTalentModifier whether the talent sits in the first active slot;
	/// every category is read for that slot.
	/// </summary>
	private void SetupTalentValues()
	{
		bool isFirstActive = this.m_ActiveTalent == LeaderManager.Instance.Active_Talent_1;
		this.leaderTalentValues.baseDamage = LeaderManager.Instance.GetTalentModifier(this.m_Leader.unitType, LeaderManager.SkillModifierCategorys.BASEDAMAGE, isFirstActive);
		this.leaderTalentValues.cooldown = LeaderManager.Instance.GetTalentModifier(this.m_Leader.unitType, LeaderManager.SkillModifierCategorys.COOLDOWN, isFirstActive);
		this.leaderTalentValues.damage = LeaderManager.Instance.GetTalentModifier(this.m_Leader.unitType, LeaderManager.SkillModifierCategorys.DAMAGE, isFirstActive);
		this.leaderTalentValues.duration = LeaderManager.Instance.GetTalentModifier(this.m_Leader.unitType, LeaderManager.SkillModifierCategorys.DURATION, isFirstActive);
		this.leaderTalentValues.heal = LeaderManager.Instance.GetTalentModifier(this.m_Leader.unitType, LeaderManager.SkillModifierCategorys.RANGE_HEAL, isFirstActive);
		this.leaderTalentValues.range = LeaderManager.Instance.GetTalentModifier(this.m_Leader.unitType, LeaderManager.SkillModifierCategorys.RANGE, isFirstActive);
		this.leaderTalentValues.area = LeaderManager.Instance.GetTalentModifier(this.m_Leader.unitType, LeaderManager.SkillModifierCategorys.AREA, isFirstActive);
		this.leaderTalentValues.receivedDamage = LeaderManager.Instance.GetTalentModifier(this.m_Leader.unitType, LeaderManager.SkillModifierCategorys.RECEIVED_DAMAGE, isFirstActive);
		this.leaderTalentValues.speedUp = LeaderManager.Instance.GetTalentModifier(this.m_Leader.unitType, LeaderManager.SkillModifierCategorys.SPEEDUP, isFirstActive);
		// The casts truncate, so a hitpoints modifier of 2.9 becomes 2.
		this.leaderTalentValues.hitpoints = (int)LeaderManager.Instance.GetTalentModifier(this.m_Leader.unitType, LeaderManager.SkillModifierCategorys.HITPOINTS, isFirstActive);
		this.leaderTalentValues.amount = (int)LeaderManager.Instance.GetTalentModifier(this.m_Leader.unitType, LeaderManager.SkillModifierCategorys.AMOUNT, isFirstActive);
		// StartCoolDown reads this copy, so the cooldown modifier takes effect only through this
		// line.
		this.m_CoolDownTime = this.leaderTalentValues.cooldown;
	}

	public override void OnDeactivate()
	{
		base.OnDeactivate();
	}

	public override void OnActivate()
	{
		// Activation is refused while the button is disabled, while targeting is already underway,
		// or after a retreat order. The later checks require a leader index of zero or more, an
		// unfinished raid, and a leader that exists and isn't stunned. Only the raid and stun
		// refusals deselect the button.
		if (!this.m_Enabled || this.IsActive || SquadManager.Instance.RetreatOrderGiven)
		{
			return;
		}
		if (LeaderManager.LeaderTypeToIndex(LeaderManager.Instance.Leader) < 0)
		{
			return;
		}
		if (RaidManager.Instance.IsRaidFinished(true))
		{
			this.SetSelected(false);
			return;
		}
		this.m_Leader = SquadManager.Instance.GetLeader();
		if (!this.m_Leader)
		{
			return;
		}
		if (this.m_Leader.stunned)
		{
			this.SetSelected(false);
			return;
		}
		Debug.Log(string.Concat(new object[]
		{
			this,
			"Activated"
		}), null);
		// IsTargettable is false only for the three ground-targeted talents. True fires the talent
		// immediately; false starts touch targeting.
		if (this.IsTargettable())
		{
			this.ApplyNonTargettableTalent();
		}
		else
		{
			this.InitTalentTargetting();
		}
	}

	private bool IsTargettable()
	{
		return this.m_ActiveTalent != TalentTypes.BUCKSHOT && this.m_ActiveTalent != TalentTypes.CURSED_SOIL && this.m_ActiveTalent != TalentTypes.ZOMBIE_POWDER;
	}

	/// <summary>
	/// Checks run before anything is recorded or started. IRONBEARD gets its own numbers, and SMASH
	/// and TRUE_SHOT need a building or soldier target in attack range. The effect then runs at the
	/// origin, and the button is deselected and starts its cooldown.
	/// </summary>
	private void ApplyNonTargettableTalent()
	{
		string msg = string.Empty;
		// Final damage is the leader's base damage times the damage modifier, truncated. Base 40
		// with 1.25 gives 50; with 1.33 it gives 53.
		this.leaderTalentValues.finalDamage = (int)((float)this.m_Leader.baseDamage * this.leaderTalentValues.damage);
		this.leaderTalentValues.talent = this.m_ActiveTalent;
		if (this.m_ActiveTalent == TalentTypes.IRONBEARD)
		{
			// These values overwrite those from SetupTalentValues and stay in the shared values
			// object for later activations.
			this.InjectIronbeardValues();
		}
		if (this.m_ActiveTalent == TalentTypes.SMASH || this.m_ActiveTalent == TalentTypes.TRUE_SHOT)
		{
			Squad.TargetObjective target = this.m_Leader.GetSquad().GetTarget();
			// True here means there is no usable target, so the skill is refused with an error.
			if (this.IsTargetValid(target))
			{
				msg = Language.Get("ERROR_TARGET_REQUIRED", "Errors");
				GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
				this.SetSelected(false);
				return;
			}
			if (target != null && target.TargetGameObject != null && !this.m_Leader.IsInAttackRange())
			{
				msg = Language.Get("ERROR_TARGET_OUT_OF_RANGE", "Errors");
				GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
				this.SetSelected(false);
				return;
			}
		}
		// Recorded only once the checks above pass, so a replay holds no refused attack.
		if (ReplayManager.Instance.IsRecording())
		{
			LeaderSpecialAttackEvent e = new LeaderSpecialAttackEvent(this.m_Leader.gameObject, Vector3.zero, this.leaderTalentValues);
			ReplayManager.Instance.RecordEvent(e);
		}
		bool isFirstActive = this.m_ActiveTalent == LeaderManager.Instance.Active_Talent_1;
		this.m_Leader.StartSpecialAttack(isFirstActive);
		if (this._activeTalentEffect == null)
		{
			this.CreateActiveTalentEffect();
		}
		// A talent without a case in CreateActiveTalentEffect still starts the special attack and
		// the cooldown, but runs no effect.
		if (this._activeTalentEffect != null)
		{
			this._activeTalentEffect.ActualAction(this.m_Leader.gameObject, Vector3.zero, this.leaderTalentValues);
		}
		this.SetSelected(false);
		this.StartCoolDown(this.m_CoolDownTime);
	}

	private void InitTalentTargetting()
	{
		string msg = Language.Get("USE_CONSUMABLE", "Sheet1");
		GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
		if (this._activeTalentEffect == null)
		{
			this.CreateActiveTalentEffect();
		}
		// When targeting is already active, handlers are not registered twice; the button is
		// deselected instead.
		if (!this.IsActive)
		{
			this.RegisterEvents();
		}
		else
		{
			this.SetSelected(false);
			return;
		}
		this.m_Leader.ShowSpecialRange();
		Vector3 vector = this.m_Leader.transform.lossyScale;
		// Scale is the inverse of the leader's world scale times twice the range, a diameter. With
		// leader scale 2 and range 5, each axis gets (1/2) × 5 × 2 = 5.
		vector = new Vector3(1f / vector.x, 1f / vector.y, 1f / vector.z) * this.leaderTalentValues.range * 2f;
		this.m_Leader.m_SpecialRangeIndicator.transform.localScale = vector;
	}

	/// <summary>
	/// Overwrites base damage, speed-up, range and hitpoints from IRONBEARD's dictionary. A missing
	/// key makes TryGetValue write zero into that field, and a null dictionary leaves the old
	/// values.
	/// </summary>
	private void InjectIronbeardValues()
	{
		//Calculate the values
		Dictionary<SkillModifierType, float> talent = LeaderManager.Instance.GetTalent(TalentTypes.IRONBEARD, m_Leader.unitType);
		if (null != talent)
		{
			talent.TryGetValue(SkillModifierType.BASEDAMAGE_VALUE, out leaderTalentValues.baseDamage);
			talent.TryGetValue(SkillModifierType.SPEED_VALUE, out leaderTalentValues.speedUp);
			talent.TryGetValue(SkillModifierType.SPECIAL_RANGE_VALUE, out leaderTalentValues.range);
			float value = 0f;
			talent.TryGetValue(SkillModifierType.HITPOINTS_VALUE, out value);
			leaderTalentValues.hitpoints = (int)value;
		}
	}

	private bool IsTargetValid(Squad.TargetObjective target)
	{
		return target == null || target.TargetGameObject == null || (target.TargetGameObject.GetComponent<Building>() == null && target.TargetGameObject.GetComponent<BaseSoldierAI>() == null);
	}

	/// <summary>
	/// Each listed talent gets a fresh GameObject named after it, carrying its effect component.
	/// Any other talent leaves the field unchanged.
	/// </summary>
	private void CreateActiveTalentEffect()
	{
		switch (this.m_ActiveTalent)
		{
		case TalentTypes.BUCKSHOT:
			this._activeTalentEffect = new GameObject("BUCKSHOT").AddComponent<Buckshot>();
			break;
		case TalentTypes.ZOMBIE_POWDER:
			this._activeTalentEffect = new GameObject("ZOMBIE_POWDER").AddComponent<ZombiePowder>();
			break;
		case TalentTypes.CURSED_SOIL:
			this._activeTalentEffect = new GameObject("CURSED_SOIL").AddComponent<CursedGround>();
			break;
		case TalentTypes.SMASH:
			this._activeTalentEffect = new GameObject("SMASH").AddComponent<Smash>();
			break;
		case TalentTypes.STUN:
			this._activeTalentEffect = new GameObject("STUN").AddComponent<Stun>();
			break;
		case TalentTypes.TRUE_SHOT:
			this._activeTalentEffect = new GameObject("TRUESHOT").AddComponent<Trueshot>();
			break;
		case TalentTypes.GROGSHOT:
			this._activeTalentEffect = new GameObject("GROGSHOT").AddComponent<Grogshot>();
			break;
		case TalentTypes.SHIELD_OTHERS:
			this._activeTalentEffect = new GameObject("SHIELD_OTHERS").AddComponent<ShieldOthers>();
			break;
		case TalentTypes.FRUIT_BASKET:
			this._activeTalentEffect = new GameObject("FRUIT_BASKET").AddComponent<FruitBasket>();
			break;
		case TalentTypes.IRONBEARD:
			this._activeTalentEffect = new GameObject("IRONBEARD").AddComponent<Ironbeard>();
			break;
		}
	}

	/// <summary>
	/// Subtracts directly from the running cooldown counter.
	/// </summary>
	public void ReduceCooldown(float reduce)
	{
		this.m_CoolDown -= reduce;
	}

	protected void OnDisable()
	{
		// Removing a newly built delegate works because delegates to the same method on the same
		// object compare equal.
		SquadManager.onLeaderDied = (Action)Delegate.Remove(SquadManager.onLeaderDied, new Action(this.LeaderDied));
		if (this.IsActive)
		{
			this.UnregisterEvents();
		}
	}

	/// <summary>
	/// IsActive blocks double subscription, and SquadManager is flagged that the leader skill is in
	/// use.
	/// </summary>
	private void RegisterEvents()
	{
		if (this.IsActive)
		{
			return;
		}
		this.IsActive = true;
		SquadManager.Instance.m_LeaderUseSkill = true;
		TouchManager.onPress = (Action<GameObject>)Delegate.Combine(TouchManager.onPress, new Action<GameObject>(this.StartTracking));
		TouchManager.onRelease = (Action<GameObject>)Delegate.Combine(TouchManager.onRelease, new Action<GameObject>(this.StopTracking));
	}

	public override void UnregisterEvents()
	{
		if (!this.IsActive)
		{
			return;
		}
		this.IsActive = false;
		TouchManager.onPress = (Action<GameObject>)Delegate.Remove(TouchManager.onPress, new Action<GameObject>(this.StartTracking));
		TouchManager.onRelease = (Action<GameObject>)Delegate.Remove(TouchManager.onRelease, new Action<GameObject>(this.StopTracking));
	}

	/// <summary>
	/// Undoes what StartTracking turned on, plus the shared reference plane and camera freeze, but
	/// only if a finger was being tracked. It then always ends targeting and deselects.
	/// </summary>
	private void LeaderDied()
	{
		if (this.m_TrackingFinger)
		{
			RaidManager.Instance.BulletTime(false);
			SquadManager.Instance.cancelTouch = false;
			SquadManager.Instance.m_bIgnoreRelease = false;
			if (Item.referencePlane)
			{
				Item.referencePlane.SetActive(false);
			}
			Item.m_bFreezeCamera = false;
			this.m_TrackingFinger = false;
		}
		this.UnregisterEvents();
		this.SetSelected(false);
	}

	/// <summary>
	/// Only the first press after targeting starts is handled. m_Range takes the talent area before
	/// the reference-plane coroutine starts.
	/// </summary>
	private void StartTracking(GameObject obj)
	{
		if (!this.m_TrackingFinger)
		{
			RaidManager.Instance.BulletTime(true);
			SquadManager.Instance.m_bIgnoreRelease = true;
			SquadManager.Instance.cancelTouch = true;
			this.SetSelected(true);
			this.m_Range = this.leaderTalentValues.area;
			base.StartCoroutine(this.UpdateReferencePlane(ReferenceColor));
			this.m_TrackingFinger = true;
		}
	}

	/// <summary>
	/// Bullet time, touch flags and handlers are cleared on every release, and only a tracked press
	/// goes on to fire. A finished raid or a release over the GUI cancels. Otherwise the release
	/// point, dropped to the ground, is the target.
	/// </summary>
	private void StopTracking(GameObject obj)
	{
		this.m_Leader = SquadManager.Instance.GetLeader();
		if (this.m_Leader)
		{
			this.m_Leader.HideSpecialRange();
		}
		RaidManager.Instance.BulletTime(false);
		SquadManager.Instance.cancelTouch = false;
		SquadManager.Instance.m_bIgnoreRelease = false;
		this.UnregisterEvents();
		if (!this.m_TrackingFinger)
		{
			return;
		}
		this.m_TrackingFinger = false;
		if (RaidManager.Instance.IsRaidFinished(true))
		{
			this.SetSelected(false);
			return;
		}
		if (TouchManager.Instance.TouchOnGUI)
		{
			this.SetSelected(false);
			return;
		}
		Vector3 hitPointOnRelease = TouchManager.Instance.HitPointOnRelease;
		ToolKit.DropToGround(ref hitPointOnRelease);
		if (this.m_Leader)
		{
			// Distance is measured from the leader to the grounded point and compared strictly.
			// With range 8, a point 7.9 away fires, while one exactly 8 away shows the
			// out-of-range error.
			float num = (this.m_Leader.transform.position - hitPointOnRelease).magnitude;
			Debug.LogWarning(this.m_ActiveTalent + " " + this.m_Leader.unitType, null);
			if (num < this.leaderTalentValues.range)
			{
				bool isFirstActive = this.m_ActiveTalent == LeaderManager.Instance.Active_Talent_1;
				this.m_Leader.StartSpecialAttack(isFirstActive);
				this.leaderTalentValues.finalDamage = (int)((float)this.m_Leader.baseDamage * this.leaderTalentValues.damage);
				if (ReplayManager.Instance.IsRecording())
				{
					// Unlike the immediate talents, this event carries the release point instead
					// of the origin.
					ReplayManager.Instance.RecordEvent(new LeaderSpecialAttackEvent(this.m_Leader.gameObject, hitPointOnRelease, this.leaderTalentValues));
				}
				if (this._activeTalentEffect)
				{
					this._activeTalentEffect.ActualAction(this.m_Leader.cachedGameObject, hitPointOnRelease, this.leaderTalentValues);
				}
			}
			else
			{
				string msg = Language.Get("ERROR_TARGET_OUT_OF_RANGE", "Errors");
				GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			}
			this.SetSelected(false);
			// Cooldown starts only when the skill fired, so an out-of-range release costs no
			// cooldown.
			if (num < this.leaderTalentValues.range)
			{
				this.StartCoolDown(this.m_CoolDownTime);
			}
		}
		this.SetSelected(false);
	}
}
