using UnityEngine;
using System.Reflection;

public class RatAI : TappableAnimal
{
	[Tooltip("Speed of the rat")]
	public float Speed = 5f;	//!< Speed of the rat
	[Tooltip("How fast the rat turns")]
	public float TurnSpeed = 30f;	//!< How fast the rat turns
	
	/**
	 * @brief Turn interval.
	 *
	 * Controls how often the rat turns.
	 * This is the minimum interval.
	 */
	[Tooltip("Turn interval.\nControls how often the rat turns.\nThis is the minimum interval.")]
	public float TurnIntervalMin = 1f;
	
	/**
	 * @brief Turn interval.
	 *
	 * Controls how often the rat turns.
	 * This is the maximum interval.
	 */
	[Tooltip("Turn interval.\nControls how often the rat turns.\nThis is the maximum interval.")]
	public float TurnIntervalMax = 2f;
	
	private float targetAngle;
	private float nextTurnTime;
	
	[HideInInspector]
	public Renderer cachedRenderer;

	/// <summary>
	/// Cached across all rats; -1 means the walkable area mask has not been computed yet.
	/// </summary>
	private static int NavMeshLayer = -1;
	// Use this for initialization
	public override void Start()
	{
		base.Start();
		// Rats only roam the player's own base; on any other level the object removes itself before
		// any setup runs.
		if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
		{
			Destroy(this.gameObject);
			return;
		}
		
		if(!cachedRenderer)
		{
			cachedRenderer = GetComponentInChildren<Renderer>();
		}

		if(NavMeshLayer == -1)
		{
			// GetAreaFromName gives an area index, so it is shifted into a bit mask for the
			// SamplePosition area filter.
			NavMeshLayer = 1 << NavMesh.GetAreaFromName("Walkable");
		}
		// Starts hidden with collider off at a random building; WakeFromSleep shows it later.
		Respawn();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Nothing turns or moves until the rat is visible and the map has enough buildings.
		if(!WakeFromSleep()) return;

		if(nextTurnTime < Time.time)
		{
            InitiateTurning();
		}
		
		UpdateRotation();
		UpdateMovement();
	}
	
	void InitiateTurning()
	{
		float curAngle = cachedTransform.rotation.eulerAngles.y;
		// Sign of a random value picks left or right, so every turn is exactly 45 degrees either
		// way.
		float turnAmount = 45.0f * Mathf.Sign(Random.Range(-1.0f, 1.0f));
		targetAngle = curAngle + turnAmount;
		nextTurnTime = Time.time + Random.Range(TurnIntervalMin, TurnIntervalMax);
	}
	
	void UpdateRotation()
	{
		float curAngle = cachedTransform.rotation.eulerAngles.y;
		
		// Within 1 degree of the target counts as arrived, which stops LerpAngle creeping forever.
		if(Mathf.Abs(targetAngle - curAngle) < 1.0f)
		{
			return;
		}
		
		// The interpolation factor is deltaTime * TurnSpeed; at 30 and 60 fps that is 0.5, so half
		// the remaining angle per frame.
		float newAngle = Mathf.LerpAngle(curAngle, targetAngle, Time.deltaTime * TurnSpeed);
		
		cachedTransform.rotation = Quaternion.Euler(0, newAngle, 0);
	}
	
	void UpdateMovement()
	{
		Vector3 newPos = cachedTransform.position + cachedTransform.forward * Speed * Time.deltaTime;
		
		NavMeshHit hit;
		// The step is accepted only if walkable ground lies within 0.25 units; walking off the
		// mesh sends the rat to a new building.
		if(NavMesh.SamplePosition(newPos, out hit, 0.25f, NavMeshLayer))
		{
			// Only height is taken from the mesh, so the rat follows the ground without sliding
			// sideways.
			newPos.y = hit.position.y;
			cachedTransform.position = newPos;
		}
		else
		{
			Respawn();
		}
	}
	
	protected override bool WakeFromSleep()
	{
		if(Sleeping)
			return false;

		if(TutorialsManager.Instance != null)
		{
			if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
				return(false);
		}			

		//don't spawn until we have a few buildings on map
		if(Building.AllInstances.Count < 5)
		{
			//try again a bit later
			wakeupTime = Time.time + SleepTime;			
			return false;
		}
		
		bool needsToWakeUp = false;
		
		if(cachedRenderer && !cachedRenderer.enabled)
		{
			cachedRenderer.enabled = true;
			needsToWakeUp = true;
		}
		
		if(cachedCollider && !cachedCollider.enabled)
		{
			cachedCollider.enabled = true;
			needsToWakeUp = true;
		}
		
		// Appear runs once per wake-up, only when renderer or collider had to be switched back on.
		if(needsToWakeUp)
		{
			Appear();
		}

		
		return true;
	}
	
	public override void Respawn()
	{
		// Tapping is refused until this time passes, so a freshly respawned rat cannot be popped
		// straight away.
		wakeupTime = Time.time + SleepTime;
		
		if(cachedRenderer)
		{
			cachedRenderer.enabled = false;
		}
		
		if(cachedCollider)
		{
			cachedCollider.enabled = false;
		}
		

		// With no buildings the rat stays hidden at its old spot.
		if(Building.AllInstances.Count == 0) return;
		//get a random building from the list
		int randIdx = Random.Range(0, Building.AllInstances.Count);
		Building toSpawnAt = Building.AllInstances[randIdx];
		
		if(toSpawnAt)
		{
			Vector3 spawnPos = toSpawnAt.cachedTransform.position;
			
			NavMeshHit hit;
			// The wide 100-unit radius finds walkable ground near the building's footprint; if
			// none is found the rat sits at the building position and the next move check respawns
			// it.
			if(NavMesh.SamplePosition(spawnPos, out hit, 100f, NavMeshLayer))
			{
				spawnPos = hit.position;
			}
			
			cachedTransform.position = spawnPos;
			// The target angle equals the new facing, so no turn is under way after respawn.
			targetAngle = UnityEngine.Random.Range(0f, 360f);
			cachedTransform.rotation = Quaternion.Euler(new Vector3(0, targetAngle, 0));
		}
		
	}

	[Obfuscation(Feature = "renaming")]
	public override void OnPress()
	{
		// Still inside the sleep window after a respawn; the tap is ignored.
		if(wakeupTime > Time.time)
		{
		    return;
		}

		//check if we are actually visible
		if(cachedRenderer && !cachedRenderer.enabled)
		{
			return;	//not visible, can't pop this
		}

		if(base.StatType == MissionManager.StatsTypes.RATS_POPPED)
		{
			// The reward is granted only for rats counted as popped; base.OnPress runs either way.
			DeltaDNA.Singleton<GameManager>.Instance.AddReward(RewardEventTypes.RAT, 0);
		}
		base.OnPress();
	}

	
}
