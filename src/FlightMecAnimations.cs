/*
 * Drives a flying unit's Animator from the unit's heading, and keeps a record of which soldier
 * animation was last requested. Start looks for an Animator on this object, then its parent, then
 * its children, and then arms a small flight state machine run by FixedUpdate. The first tick
 * after a state change runs that state's setup, and later ticks run its per-tick work; for IDLE
 * this banks the model into turns through the "Tilt" float. The Play and Is methods share one
 * state field. PlayAttack starts a coroutine that keeps firing a projectile action until that
 * state leaves ATTACK, the target is lost or the unit dies.
 */
using UnityEngine;
using System.Collections;

/**
 * Handling animations of soldiers.
 **/
public class FlightMecAnimations : MonoBehaviour, ISoldierAnimation
{
	private enum AirAnimStates
	{
		NONE = 0,
		IDLE,
	}
	
	private Transform 	   mTrans;
	private GameObject	   mObj;
	
	public Transform cachedTransform		
	{
		get
		{
			// Looked up once and reused; Unity's bool test also treats a destroyed object as
			// missing, so the lookup is redone in that case.
			if (!mTrans)	{	mTrans = transform;		}
			return mTrans;
		}
	}	
	public GameObject cachedGameObject	
	{
		get
		{
			if (!mObj)		{	mObj = gameObject;		}
			return mObj;
		}
	}



    private enum SoldierAnimations
    {
        IDLE,
        WALK,
        ATTACK,
        CHEER,
        SPECIAL_ATTACK,
    };

    /// <summary>
    /// Logical animation state read by the Is methods and by the attack loop; its value is never
    /// sent to the Animator.
    /// </summary>
    private SoldierAnimations _currentSoldierAnimation;
    private AirAnimStates _currentFlightState;
    /// <summary>
    /// Starts as NONE, the enum's zero value, which differs from the IDLE set in Start, so the
    /// first FixedUpdate runs InitIDLE before any DoIDLE.
    /// </summary>
    private AirAnimStates _previousFlightState;

    public SquadMemberAI squadMemberAI;
    public ActionFireProjectile _FireAction;
    public ActionSpawnSound _FireSound;
	
	public Animator anim;
	
	private float tiltingDirectionAngle;
	private float tiltingPercent;
	private Vector3 tiltingUpVector;
	private float tiltingSide;
	/** Temp info about forwad for IDLE */
	private Vector3 tiltingOldForward;
	/// <summary>
	/// Heading sampled this tick and compared with tiltingOldForward, which is then overwritten, so
	/// the tilt follows the turn made during one fixed step.
	/// </summary>
	private Vector3 tiltingCurrentForward;
	[Tooltip("Maximum tilting that is allowed between frames. Set value between 0 - 1")]
	public float tiltSlowness = 0.1f;
	/** Max angle of tilting at forward/backwards direction -1 for backwards 1 for forwards*/
	public float maxTilt = 1f;
	
	/** Steepness of maximum tilting */
	private float maxTiltingSteepness = 4f; 
	/// <summary>
	/// Last smoothed tilt, carried between ticks so each tick moves only a tiltSlowness fraction
	/// toward the new target.
	/// </summary>
	private float tiltingAngleOld;
	private float tiltingAngleNew;
	
	private int attackAnimHash;
	
	/** Attack state lenght */
	private float attackStateLength = 1f;
	
	private bool init = false;

    // Use this for initialization
    void Start()
    {
        squadMemberAI = GetComponent<SquadMemberAI>();

        // An Animator assigned in the Inspector skips the search; otherwise this object is tried
        // first, then the direct parent, then any child.
        if (anim == null)
        {
            anim = GetComponent<Animator>();
        }
        if (anim == null && transform.parent != null)
        {
            anim = transform.parent.GetComponent<Animator>();
        }
        if (anim == null)
        {
            anim = GetComponentInChildren<Animator>();
        }

		if (SetAnimHashes())
		{
			// Until init is set, FixedUpdate returns at once and no tilt is computed.
			init = true;
			_currentFlightState = AirAnimStates.IDLE;
		}
		
		// Clamps maxTilt into 0..1; a value of 0 turns tilting off in Tilting.
		maxTilt = Mathf.Min(1f, Mathf.Max(0, maxTilt));
    }
	
	void FixedUpdate()
	{
		if (!init)
		{
			return;
		}
		
		if (_currentFlightState != _previousFlightState)
		{
			switch (_currentFlightState)
			{
				case AirAnimStates.IDLE:
					InitIDLE();
					break;
			}
			
			_previousFlightState = _currentFlightState;
		}
		else
		{
			switch (_currentFlightState)
			{
				case AirAnimStates.IDLE:
					DoIDLE();
					break;
			}
		}
	}
	
	private void InitIDLE()
	{
		// Seeds the previous heading so the first DoIDLE measures the turn from this pose rather
		// than from a zero vector.
		tiltingOldForward = squadMemberAI.transform.forward;
		
		if (squadMemberAI is AirUnitAI)
		{
			// For air units, the per-tick turn that counts as full tilt is twice the AI's
			// rotationSpeed; other units keep the default of 4 degrees.
			maxTiltingSteepness = (squadMemberAI as AirUnitAI).rotationSpeed * 2;
		}
	}
	
	private void DoIDLE()
	{
		Tilting();
	}
	
	private void Tilting()
	{
		if (maxTilt == 0)
		{
			return;
		}
		
		if (squadMemberAI != null)
		{
			tiltingCurrentForward = squadMemberAI.transform.forward;
		}
		// Example with steepness 4: a 2° turn gives percent 0.5, and the sign of the cross
		// product's y picks the side, so the target is ±0.5. From an old tilt of 0 with
		// tiltSlowness 0.1, the new tilt is 0.05. Turns of 4° or more cap the percent at 1.
		tiltingDirectionAngle = Mathf.Min(Vector3.Angle(tiltingOldForward, tiltingCurrentForward), maxTiltingSteepness);
		tiltingPercent = Mathf.Abs(tiltingDirectionAngle / maxTiltingSteepness);
		tiltingUpVector = Vector3.Cross(tiltingOldForward.normalized, tiltingCurrentForward.normalized);
		tiltingSide = Mathf.Sign(tiltingUpVector.y);
		
		tiltingAngleNew = tiltingPercent * tiltingSide;

		// Reduce tilting power with slowness value
		tiltingAngleNew = tiltingAngleOld + ((tiltingAngleNew - tiltingAngleOld) * tiltSlowness);
		// The clamp is applied after smoothing, so maxTilt bounds the value actually sent to the
		// Animator.
		tiltingAngleNew = Mathf.Min(maxTilt, Mathf.Max(-maxTilt, tiltingAngleNew));
		
		tiltingAngleOld = tiltingAngleNew;
		
		if (anim)
		{
			anim.SetFloat("Tilt", tiltingAngleNew);
		}
		
		tiltingOldForward = tiltingCurrentForward;
	}

    private bool SetAnimHashes()
	{
		return true;
	}
	
	
	/// <summary>
	/// Forces the flight state to IDLE, re-enables the Animator and restarts the state named by
	/// attackAnimHash from its start on layer 0.
	/// </summary>
	public void PlayLoop8()
	{
		if (anim == null)
		{
			return;
		}
		_currentFlightState = AirAnimStates.IDLE;
		anim.enabled = true;
		anim.Play(attackAnimHash, 0, 0f);
	}

    public void PlayIdle()
    {
        _currentSoldierAnimation = SoldierAnimations.IDLE;
    }


    public void PlayWalk()
    {
        _currentSoldierAnimation = SoldierAnimations.WALK;
    }

    public void PlaySpecialAttack()
    {
        _currentSoldierAnimation = SoldierAnimations.SPECIAL_ATTACK;
    }
	
	/// <summary>
	/// Sets the same SPECIAL_ATTACK state as PlaySpecialAttack, so IsSpecialAttack cannot tell the
	/// two apart.
	/// </summary>
	public void PlaySpecialAttack2()
    {
        _currentSoldierAnimation = SoldierAnimations.SPECIAL_ATTACK;
    }

    public void PlayCheer()
    {
        _currentSoldierAnimation = SoldierAnimations.CHEER;
    }


    public bool IsIdle()
    {
        return _currentSoldierAnimation == SoldierAnimations.IDLE;
    }

    public bool IsWalk()
    {
        return _currentSoldierAnimation == SoldierAnimations.WALK;
    }

    public bool IsAttack()
    {
        return _currentSoldierAnimation == SoldierAnimations.ATTACK;
    }

    public bool IsSpecialAttack()
    {
        return _currentSoldierAnimation == SoldierAnimations.SPECIAL_ATTACK;
    }

    public bool IsCheering()
    {
        return _currentSoldierAnimation == SoldierAnimations.CHEER;
    }

    public void PauseAnimations()
    {
    }

    public void ResumeAnimations()
    {
    }
    

    public void SetAttackSpeed(float speed)
    {
    }

    public void PlayAttack()
    {
        if (anim == null)
        {
            return;
        }
				
        // Returning while already in ATTACK keeps a second Attack coroutine from starting; the
        // coroutine also guards itself with AttackCoroutineRunning.
        if (_currentSoldierAnimation == SoldierAnimations.ATTACK)
        {
            return;
        }

        _currentSoldierAnimation = SoldierAnimations.ATTACK;
		StartCoroutine(Attack());
    }
	
	/// <summary>
	/// True while the Attack loop runs, so a coroutine started on top of it exits immediately.
	/// </summary>
	bool AttackCoroutineRunning = false;
	
	IEnumerator Attack()
	{
		// Without a fire action the coroutine ends at once, but the state stays ATTACK, so
		// IsAttack reports true until another Play method is called.
		if (_FireAction == null || AttackCoroutineRunning)
		{
			yield break;
		}
		
		AttackCoroutineRunning = true;
			
		// The loop ends when another Play method changes the state; the check runs once per fire
		// delay.
		while (_currentSoldierAnimation == SoldierAnimations.ATTACK)
		{
			// Stop attack if there is not target or enemy already died
			if (!_FireAction.HasTarget || !squadMemberAI.isAlive)
			{
				// Clears the flag and leaves the ATTACK state before leaving so a later PlayAttack
				// can restart the loop.
				AttackCoroutineRunning = false;
				_currentSoldierAnimation = SoldierAnimations.IDLE;
				StopCoroutine(Attack());
				yield break;
			}
			
			_FireAction.Do();
			
            if (_FireSound != null)
            {
                // If no parent was set, the sound action is given this unit's object as its parent
                // on first use.
                if (_FireSound.Parent == null)
                {
                    _FireSound.Parent = this.gameObject;
                }
                _FireSound.Do();

            }
            // Fires one shot per _FireAction.Delay seconds, so a delay of 0.5 gives two shots a
            // second.
            yield return new WaitForSeconds(_FireAction.Delay);
		}
		
		AttackCoroutineRunning = false;
	}
}
