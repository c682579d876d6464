using UnityEngine;

/// <summary>
/// Animation action that lands the damage its soldier set up: on a target (unit or building), as an
/// area hit around a position, or as a heal when the target is an ally unit. Do applies it once.
/// </summary>
public class ActionDoDamage : AnimAction
{
	public enum Mode
	{
		NONE,
		TARGET,
		AREA,
		HEAL
	}

	public Mode PendingMode { get; private set; }
	public int Amount { get; private set; }

	private Squad.TargetObjective target;
	private BaseSoldierAI healTarget;
	private Vector3 areaPosition;
	private float area;
	private eWeaponTypes weapon;
	private bool replayHit;

	public ActionDoDamage() : base(null, true)
	{
	}

	public void SetValues(Squad.TargetObjective newTarget, int damage, eWeaponTypes attackerWeapon, bool bReplayHit)
	{
		ResetValue();
		target = newTarget;
		Amount = damage;
		weapon = attackerWeapon;
		replayHit = bReplayHit;
		PendingMode = Mode.TARGET;
	}

	public void SetValues(Vector3 position, int damage, float radius, eWeaponTypes attackerWeapon)
	{
		ResetValue();
		areaPosition = position;
		Amount = damage;
		area = radius;
		weapon = attackerWeapon;
		PendingMode = Mode.AREA;
	}

	/// <summary>
	/// Healers hand their ally and the amount to restore.
	/// </summary>
	public void SetValues(BaseSoldierAI ally, int amount)
	{
		ResetValue();
		healTarget = ally;
		Amount = amount;
		PendingMode = Mode.HEAL;
	}

	public void ResetValue()
	{
		PendingMode = Mode.NONE;
		Amount = 0;
		target = null;
		healTarget = null;
		area = 0f;
		weapon = eWeaponTypes.NONE;
		replayHit = false;
	}

	private GameObject Attacker
	{
		get { return Parent != null ? Parent : (transform.parent != null ? transform.parent.gameObject : gameObject); }
	}

	public override void Do()
	{
		Mode mode = PendingMode;
		int amount = Amount;
		switch (mode)
		{
			case Mode.TARGET:
				if (target != null)
				{
					if (target.soldier)
					{
						if (target.soldier.isAlive)
							target.soldier.Takehit(amount, weapon, Attacker, true, replayHit);
					}
					else if (target.building)
					{
						if (!target.building.Destroyed)
							target.building.Takehit(amount, Attacker, weapon, replayHit);
					}
				}
				break;
			case Mode.AREA:
				new KongSmash(Attacker, areaPosition, area, amount, null, 0f, true, true);
				break;
			case Mode.HEAL:
				if (healTarget != null && healTarget.isAlive)
					healTarget.Heal(amount, Attacker, false);
				break;
		}
		ResetValue();
	}
}
