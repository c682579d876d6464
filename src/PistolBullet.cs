/*
 * A homing projectile that follows its target every frame and damages it on arrival. Setting
 * Target records the target's BaseSoldierAI and Building and aims the bullet. Update moves the
 * bullet speed units per second toward the target's current position and calls Explode once within
 * 0.5 units. The bullet destroys itself when the target is gone, dead or destroyed, or when the
 * bullet reaches the ground.
 */
using UnityEngine;

[System.Obsolete]
public class PistolBullet : MonoBehaviour
{
	public GameObject	Instigator		= null;
	public float		speed			= 20.0f;

	private Vector3		targetPosition	= Vector3.zero;
	private GameObject	target			= null;
	protected BaseSoldierAI	unitTarget	= null;
	protected Building	buildingTarget	= null;
	private int 		damage			= 0;
	private bool		damagePlayerUnits = false;
	private Transform mTrans;

	//--------------------------------------------------------------------------
	//	Properties

	public int Damage
	{
		get { return damage; }
		set { damage = value; }
	}

	public bool DamagePlayerUnits
	{
		get { return damagePlayerUnits; }
		set { damagePlayerUnits = value; }
	}

	public Transform cachedTransform
	{
		// The Transform is looked up once and then reused.
		get { if (!mTrans) mTrans = transform; return mTrans; }
	}

	public GameObject Target
	{
		get { return target; }
		set 
		{
			target = value;
			if( target != null)
			{
				targetPosition = target.transform.position;
				cachedTransform.LookAt(targetPosition);
				unitTarget = target.GetComponent<BaseSoldierAI>();
				buildingTarget = target.GetComponent<Building>();
			}
			else
			{				
				// Assigning null destroys the bullet rather than leaving it without a target.
				GameObject.Destroy( gameObject );
			}
		}
	}
		
	//--------------------------------------------------------------------------

	void Update()
	{
		//destroy if lost target
		if (target == null)
		{
			Destroy( gameObject );
			// Destroy takes effect at the end of the frame, so the method returns here and skips
			// this frame's movement.
			return;
		}

		//destroy if target isn't alive (bullet is too fast to detect)
		if (unitTarget && !unitTarget.isAlive)
		{
			Destroy( gameObject );
			return;
		}

		//destroy if hitting dead building
		if (buildingTarget && buildingTarget.Destroyed)
		{
			Destroy( gameObject );
			return;
		}

		Transform t = cachedTransform;
		targetPosition = target.transform.position;
		t.LookAt(targetPosition);
		// At speed 20 and 60 frames per second each step is about 0.33 units, which is below the
		// 0.5 hit distance.
		t.position = t.position + t.forward * speed * Time.deltaTime;

		float distance = Vector3.Distance(t.position, targetPosition);
		if (distance <= 0.5f)
			Explode();
		else if (t.position.y <= 0.0f)
			Destroy( gameObject );
	}
	
	//--------------------------------------------------------------------------

	void Explode()
	{
		// A target with both components is hit as a unit.
		if (unitTarget != null)
			unitTarget.Takehit(Damage, eWeaponTypes.ARROW, Instigator, true);
		else if (buildingTarget != null)
			buildingTarget.Takehit(Damage, Instigator, eWeaponTypes.ARROW);

		Destroy( gameObject );
	}
}
