using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Spaceship support barrage consumable
/// whenAttack at enemy -mesh missiles barrage damage just once
/// </summary>
public class ShipSupport : PlaceableItem
{
	//Spaceship which deals consumable damage.
	//Spawnable initial shoot effect
    [HeaderAttribute("Initial particle effects")]
    public Object initialPrefab;
	//Spawnable spaceship support air strike mesh.
    public Object smallPrefab;
    //this number of these small particles are spawned around the position of the initial shoot
    protected int ArtillyShells = 5;
	
	//How long the initial effect lives
	public float initialParticleDuration = 3.5f;
	
	//height to which process prefab is added
	public float initialParticleHeight = 6.0f;
	
	//This sound will be played at the start of the initial effect.
	public string initialSoundFile = string.Empty;

	//How long until we play at initial sound
	public float initialDestructionSoundWait = 3.5f;
	public string initialDestructionSoundFile = string.Empty;

	//Waiting a bit before and after firing

	//how long there is waiting before starts
	[HeaderAttribute("Small particle effects")]
	public float initialWait = 1.0f;
	
	//how long spawned prefab is alive
	public float smallParticleDuration = 0.3f;

	//Small particles will deal damage after this delay
	public float smallParticleDamageDelay = 0.3f;
	
	//How big radius of particle damage when smallParticleDamageDelay expires.
	public float smallParticleDamageRadius = 1.8f;
	
	//height to which small prefab is added
	public float smallParticleHeight = 6f;
	
	//These sounds will be played when small particle is spawned (random from the list)
	public List<string> smallSoundFileList = new List<string>();

	//Particles are spawned with a small amount of waiting in between.

	//How long to wait, at least?
	[HeaderAttribute("Waiting times are stacked, keep the high quite low")]
	public float smallParticleSpawnWaitLow = 0.05f;
	
	//How long to wait, at most?
	public float smallParticleSpawnWaitHigh = 0.15f;
	
	//How long until the small destruction sound is played
	public float smallDestructionSoundWait = 0.15f;
	public string smallDestructionSoundFile = string.Empty;
	//Randomly spawned waiting time between small particle spawns
	protected List<float> randomSpawnWaits = new List<float>();
	
	//Randomly spawned waiting time between small particle damage
	protected List<float> randomDestroyWaits = new List<float>();	
	
	//Randomly spawned positions
	protected List<Vector3> randomPositions = new List<Vector3>();
	
	/// <summary>
	/// Spends one charge, resolves shell count and timing, then starts the shell and damage
	/// coroutines, which share the same random table so each visual shell and its damage land
	/// together, and the two destruction sound coroutines.
	/// </summary>
	public override void ActualAction(Vector3 position)
	{
        if (ReplayManager.Instance == null || UnitManager.Instance == null) return;
        //After we'z started Action , reduce power item from inventory
        if(MissionManager.Instance != null && !ReplayManager.Instance.IsReplaying())
        {
            // Skipped during replay so watching a recorded raid never consumes inventory.
            MissionManager.Instance.UseConsumable (PowerupType.ShipSupport, 1);
        }

		// Damage event position
		hitPos = position;
		
		//How much artillery shells there is available
		ArtillyShells = (int) UnitManager.Instance.GetConsumableSpecialEffect(PowerupType.ShipSupport);
		
		//Clear lists
		randomSpawnWaits.Clear();
		// The lists are filled by index per shell, so they must be emptied before each use or old
		// entries would shift the indices.
		randomDestroyWaits.Clear();
		randomPositions.Clear();
		
		//max amount of seconds two particles both visible
		initialParticleDuration = Mathf.Min(initialParticleDuration, 10.0f);
		// The clamps run on every use and overwrite the inspector values, so a field set above its
		// cap is reduced permanently on this instance.
		initialParticleHeight = Mathf.Min (initialParticleHeight,15.0f);
		
		//max amount of seconds two particles both visible
		smallParticleDuration = Mathf.Min(smallParticleDuration, 10.0f);
		//Max amount of meters
		smallParticleDamageRadius = Mathf.Min(smallParticleDamageRadius, 1.0f);
		// The damage radius is capped at 1.0 here, so the 1.8 field default never takes effect.
		smallParticleHeight = Mathf.Min (smallParticleHeight,15.0f);
		//Maximum amount of seconds spaced between the particles
		smallParticleSpawnWaitHigh = Mathf.Min(smallParticleSpawnWaitHigh, 0.35f);

		// Keeps Random.Range given a low that never exceeds the high after the high was clamped,
		// e.g. low 0.5 and high 0.35 become 0.35 and 0.35.
		if (smallParticleSpawnWaitLow > smallParticleSpawnWaitHigh)
		{
			smallParticleSpawnWaitLow = smallParticleSpawnWaitHigh;
		}
		//seconds after initial particle until small particle
		initialWait = Mathf.Min (initialWait,6.0f);
		
		
		// Positions and waits must exist before the coroutines start, since both index the lists
		// by shell number.
		CalculateSmallParticleSpawnTimes();
		SpawnInitialParticle();
		StartCoroutine(SpawnParticles());
		StartCoroutine(DoDamage());
		StartCoroutine(PlayInitialEffectDestruction());
		StartCoroutine(PlaySmallEffectDestruction());
	}

	/// <summary>
	/// A fixed seed makes every barrage draw the same spread and timing, so a replay reproduces the
	/// live hits; it also resets Unity's global random state.
	/// </summary>
	private void CalculateSmallParticleSpawnTimes()
	{
		Random.seed = 1236;
		float totalSeconds = 0.0f;
		for (int e = 0; e < ArtillyShells; e++)
		{
			float randomTime = Random.Range(smallParticleSpawnWaitLow, smallParticleSpawnWaitHigh);
			totalSeconds += randomTime;
			randomSpawnWaits.Add(randomTime);
			randomDestroyWaits.Add(randomTime + smallParticleDamageDelay);
			Vector3 randomHit = hitPos;
			// Offsets are centered on the hit, so with m_Range 4 each shell lands within 2 units
			// on x and z.
			randomHit.x += Random.Range(0f, m_Range) - m_Range * 0.5f;
			randomHit.z += Random.Range(0f, m_Range) - m_Range * 0.5f;
			randomPositions.Add(randomHit);
		}
	}
	private void SpawnInitialParticle()
	{
		if (initialPrefab)
		{
			Quaternion rotation = Quaternion.identity;
			rotation.x = 0;
			rotation.y = 0;
			rotation.z = 0;
			// This raises hitPos itself, and later reads of hitPos see the raised height.
			hitPos.y += initialParticleHeight; //raise height
			GameObject particle = ObjectPoolManager.CreatePooledParticle(initialPrefab as GameObject, hitPos, rotation, 1, initialParticleDuration );
		}
		
		//Play sound
		if (AudioManager.sharedInstance != null && !string.IsNullOrEmpty(initialSoundFile))
		{
			AudioManager.sharedInstance.PlaySound(initialSoundFile, true);
		}
		
	}
	/// <summary>
	/// Draws one small effect per shell at its stored position, pausing the same wait that DoDamage
	/// uses for that shell.
	/// </summary>
	private IEnumerator SpawnParticles()
	{
		//Wait a bit
		yield return new WaitForSeconds(initialWait);
		
		for (int e = 0; e < ArtillyShells; e++)
		{
			if (smallPrefab)
			{
				Quaternion particlerotation = Quaternion.identity;
				particlerotation.x = 0;
				particlerotation.y = 0;
				particlerotation.z = 0;		
				Vector3 spawnPos = randomPositions[e];
				spawnPos.y += smallParticleHeight;
				GameObject particle = ObjectPoolManager.CreatePooledParticle(smallPrefab as GameObject, spawnPos, particlerotation, 1, smallParticleDuration );

			}
		    // The wait runs even without a prefab, so the effect timing still matches the damage
		    // timing.
		    yield return new WaitForSeconds(randomSpawnWaits[e]);
		}
		yield return null;
	}
	
	/// <summary>
	/// Uses the same start delay and per-shell waits as SpawnParticles, offset by
	/// smallParticleDamageDelay, so each hit lands that long after its shell appears.
	/// </summary>
	private IEnumerator DoDamage()
	{
		// Damage is read once at the start, so all shells deal the same amount even if the value
		// changes mid-barrage.
		int damage = UnitManager.Instance.GetConsumableEffect(PowerupType.ShipSupport);

		//Wait a bit
		yield return new WaitForSeconds(initialWait);
		yield return new WaitForSeconds(smallParticleDamageDelay);
		
		for (int e = 0; e < ArtillyShells; e++)
		{
			new ExplosiveDamage(null, randomPositions[e], smallParticleDamageRadius, damage,null);
			yield return new WaitForSeconds(randomSpawnWaits[e]);
		}
		yield return null;
	}

	private IEnumerator PlayInitialEffectDestruction()
	{
		yield return new WaitForSeconds(initialDestructionSoundWait);
		//destruction
		if (AudioManager.sharedInstance != null && !string.IsNullOrEmpty(initialDestructionSoundFile))
		{
			AudioManager.sharedInstance.PlaySound(initialDestructionSoundFile,true);
		}
		
	}
	
	/// <summary>
	/// Plays one destruction sound per shell on the same schedule as the shells, offset by
	/// smallDestructionSoundWait.
	/// </summary>
	private IEnumerator PlaySmallEffectDestruction()
	{
		yield return new WaitForSeconds(initialWait);
		yield return new WaitForSeconds(smallDestructionSoundWait);

		for (int e = 0; e < ArtillyShells; e++)
		{
			//destruction
			if (AudioManager.sharedInstance != null && !string.IsNullOrEmpty(smallDestructionSoundFile))
			{
				AudioManager.sharedInstance.PlaySound(smallDestructionSoundFile,true);
			}
		    yield return new WaitForSeconds(randomSpawnWaits[e]);
		}
		yield return null;
	}
}
