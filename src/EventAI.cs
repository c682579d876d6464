using UnityEngine;

/// <summary>
/// The Event animal's artificial intelligence. This code controls how an
/// event animal acts. He is relatively simple. Most of the work happens in
/// the TappableAnimal class.
/// </summary>
public class EventAI : TappableAnimal {
	#region Member Variables

	[Tooltip( "Speed of the event animal" )]
	public float Speed = 5;

	[Tooltip( "How fast the event animal turns" )]
	public float TurnSpeed = 30;

	[Tooltip( "Turn interval.\nControls how often the event animal turns.\nThis is the minimum interval." )]
	public float TurnIntervalMin = 1;

	[Tooltip( "Turn interval.\nControls how often the event animal turns.\nThis is the maximum interval." )]
	public float TurnIntervalMax = 2;

	[Tooltip( "Reward for catching an event animal." )]
	public int RewardPerCatch = 20;


	float targetAngle;
	float nextTurnTime;

	[HideInInspector]
	public Renderer cachedRenderer;

	public GameObject CollectParticleResource = null;

	#endregion


	#region Unity
	private static int NavMeshLayer = -1;

	/// <summary>
	/// MonoBehaviour Start() method.
	/// 
	/// Initializes the event animal object for Easter.
	/// </summary>
	public override void Start() {
		// The creature only exists while the Easter event runs and all main tutorials are done;
		// otherwise it removes itself before any base setup runs.
		if ( !GameManager.Instance.isEventRunning || GameManager.Instance.currentEvent != eEventType.EASTER ||
			TutorialsManager.Instance.AnyMainTutorialsLeftToDo() ) {
			Destroy( gameObject );
			return;
		}

		// Only the player's own home base gets the creature, so visiting or attacking other bases
		// never spawns it.
		if ( GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD ) {
			Destroy( gameObject );
			return;
		}

		base.Start();

		if ( !cachedRenderer ) {
			cachedRenderer = GetComponentInChildren<Renderer>();
		}

		// The area mask is static and computed once for all instances; -1 marks it as not yet
		// looked up.
		if ( NavMeshLayer == -1 ) {
			// SamplePosition takes a bit mask of areas, so the area index is turned into a single
			// bit here.
			NavMeshLayer = 1 << UnityEngine.NavMesh.GetAreaFromName( "Walkable" );
		}

		Respawn();
	}

	/// <summary>
	/// MonoBehaviour Update() method.
	/// 
	/// Wakes the animal up, if need be, then updates the rotation and movement.
	/// </summary>
	void Update() {
		if ( !WakeFromSleep() ) {
			return;
		}

		if ( nextTurnTime < Time.time ) {
			InitiateTurning();
		}

		UpdateRotation();
		UpdateMovement();
	}

	#endregion


	#region Methods

	/// <summary>
	/// Starts the event animal turning, then schedules the next turn.
	/// </summary>
	void InitiateTurning() {
		float currentAngle = cachedTransform.rotation.eulerAngles.y;

		// Sign of a random value in -1..1 picks left or right, so every turn is exactly 45 degrees
		// one way or the other.
		float randomAngle = 45 * Mathf.Sign( UnityEngine.Random.Range( -1f, 1f ) );
		targetAngle = currentAngle + randomAngle;

		// Abs keeps the interval positive even if the min and max are set negative in the
		// inspector.
		nextTurnTime = Time.time + Mathf.Abs( UnityEngine.Random.Range( TurnIntervalMin, TurnIntervalMax ) );
	}

	/// <summary>
	/// Lerps towards the target angle. When the event animal has turned far enough, it
	/// stops.
	/// </summary>
	void UpdateRotation() {
		float currentAngle = cachedTransform.rotation.eulerAngles.y;
		// Both angles are truncated to whole degrees, so the turn stops within about one degree of
		// the target.
		if ( System.Math.Abs( ( int )targetAngle - ( int )currentAngle ) < 1 ) {
			// Close enough, don't bother doing anything.
			return;
		}

		float result = Mathf.LerpAngle( currentAngle, targetAngle, Time.deltaTime * TurnSpeed );
		cachedTransform.rotation = Quaternion.Euler( new Vector3( 0, result, 0 ) );
	}

	/// <summary>
	/// Moves forwards. Checks to ensure the movement is valid. Turns around if not.
	/// </summary>
	void UpdateMovement() {
		Vector3 newPosition = cachedTransform.position + cachedTransform.forward * Speed * Time.deltaTime;

		UnityEngine.NavMeshHit targetNavPoint;
		// The step is only taken if a walkable navmesh point lies within 0.25 units; the y is
		// snapped to that point so the creature follows the ground.
		if ( UnityEngine.NavMesh.SamplePosition( newPosition, out targetNavPoint, 0.25f, NavMeshLayer ) ) {
			newPosition.y = targetNavPoint.position.y;
			cachedTransform.position = newPosition;
		} else {
			// Off the walkable area the creature does not move this frame and turns around
			// instead.
			InitiateTurnaround();
		}
	}

	/// <summary>
	/// Starts the event animal turning around, then schedules the next turn.
	/// </summary>
	void InitiateTurnaround() {
		float currentAngle = cachedTransform.rotation.eulerAngles.y;
		float randomAngle = 180;
		targetAngle = currentAngle + randomAngle;

		nextTurnTime = Time.time + Mathf.Abs( UnityEngine.Random.Range( TurnIntervalMin, TurnIntervalMax ) );
	}

	/// <summary>
	/// If the event animal is sleeping, this function will check to see if he should
	/// wake up and become visible.
	/// </summary>
	/// <returns>
	/// True if the event animal is awake and visible
	/// false otherwise.
	/// </returns>
	protected override bool WakeFromSleep() {
		if ( Sleeping ) {
			return false;
		}

		// With fewer than 5 buildings the creature keeps pushing its wake time forward and stays
		// hidden.
		if ( Building.AllInstances.Count < 5 ) {
			wakeupTime = Time.time + SleepTime;
			return false;
		}

		bool becameVisible = false;
		if ( cachedRenderer && !cachedRenderer.enabled ) {
			cachedRenderer.enabled = true;
			becameVisible = true;
		}

		if ( cachedCollider && !cachedCollider.enabled ) {
			cachedCollider.enabled = true;
			becameVisible = true;
		}

		// Appear only runs on the frame the renderer or collider is switched back on, not every
		// frame.
		if ( becameVisible ) {
			Appear();
		}

		return true;
	}

	/// <summary>
	/// Respawns the event animal. Will be re-scheduled to appear in a while. Will move
	/// the event animal to a random instanced building. Selects a random heading for
	/// the new movement pattern.
	/// </summary>
	public override void Respawn() {
		// Random.Range with ints excludes the max, so the delay runs from eventTappableMinTime up
		// to eventTappableMaxTime minus one second.
		int delay = UnityEngine.Random.Range( GameManager.Instance.eventTappableMinTime, GameManager.Instance.eventTappableMaxTime );
		wakeupTime = Time.time + delay;

		// Hiding both renderer and collider makes OnPress ignore taps until WakeFromSleep turns
		// them back on.
		if ( cachedRenderer ) {
			cachedRenderer.enabled = false;
		}
		if ( cachedCollider ) {
			cachedCollider.enabled = false;
		}

		if ( Building.AllInstances.Count == 0 ) {
			return;
		}

		// The int max is exclusive, so the last building in the list is never chosen; with one
		// building the index is always 0.
		int buildingIndex = UnityEngine.Random.Range( 0, Building.AllInstances.Count - 1 );
		Building randomBuilding = Building.AllInstances[ buildingIndex ];
		if ( randomBuilding ) {
			Vector3 targetPosition = randomBuilding.cachedTransform.position;

			UnityEngine.NavMeshHit targetNavPoint;
			// A wide 100 unit search radius lets the creature land on the navmesh even when the
			// building itself sits off it.
			if ( UnityEngine.NavMesh.SamplePosition( targetPosition, out targetNavPoint, 100, NavMeshLayer ) ) {
				targetPosition = targetNavPoint.position;
			}

			cachedTransform.position = targetPosition;
			targetAngle = UnityEngine.Random.Range( 0f, 360f );
			cachedTransform.rotation = Quaternion.Euler( new Vector3( 0, targetAngle, 0 ) );
		}
	}
	#endregion

	#region Events

	/// <summary>
	/// This is called when the event animal has been pressed. If the event animal is
	/// sleeping or  hidden; ignore this event. The current build will be tracked, then
	/// the player will be rewarded coins.
	/// 
	/// Note the attribute on this method. This attribute prevents Unity to obfuscate the code.
	/// The code in this method is also called by the replay code. If the code is obfuscated,
	/// weird shit is going to happen.
	/// </summary>
	[System.Reflection.ObfuscationAttribute( Feature = "renaming" )]
	public override void OnPress() {
		// Taps during the sleep delay are ignored so no reward is paid for an unseen creature.
		if ( wakeupTime > Time.time ) {
			// We're sleeping.
			return;
		}

		if ( cachedRenderer && !cachedRenderer.enabled ) {
			// We're hidden.
			return;
		}

		// The reward comes from GameManager's eventTappableRewardCatch, not from RewardPerCatch.
		GameManager.Instance.SpecialCurrency += GameManager.Instance.eventTappableRewardCatch;
		GameManager.Instance.EventCurrencyCollected += GameManager.Instance.eventTappableRewardCatch;

		if ( CollectParticleResource ) {
			GameObject go = Instantiate( CollectParticleResource, cachedTransform.position, Quaternion.identity ) as GameObject;
			go.transform.localScale = Vector3.one;
			Destroy( go, 2f );
		}

		CollectMessage col = GUIManager.Instance.ShowCollectMessage3D( GameManager.Instance.eventTappableRewardCatch, "Easter_Currency_Icon", cachedTransform.position, Color.white, string.Empty, false );
		if ( col ) {
			// The message is shifted 60 units down from the creature's position.
			col.SetOffset( new Vector3( 0, -60, 0 ) );
		}
		
		// The base call comes after the payout; what it does is not shown here.
		base.OnPress();
	}

	#endregion
}
