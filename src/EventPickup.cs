using UnityEngine;

/// <summary>
/// The Event pickup game object controls the orientation and movement of the spoils
/// box.
/// </summary>
public class EventPickup : Pickup {
	#region Member Variables

	// The "chest" object
	public GameObject				m_EventObj;

	// The particle system that appears when spoils box is tapped
	public GameObject               m_TapParticleResource;

	// The particle system that appears when the spoils box is instantiated
	public GameObject               m_SpawnParticleResource;

	// The sound that plays when spoils box is instantiated
	public string                   spawnSound;

	#endregion

	#region Unity Callbacks

	/// <summary>
	/// Start. Parent class start is called. Sets the other amount according to the
	/// event's treasure reward setting. The container object is raised 1 unit. The 
	/// container object is given the chest object as a child. The chest object is
	/// point towards the camera. An instance of the spoils box particle system is
	/// created.
	/// </summary>
	public override void Start() {
		// The base Start runs first so the pickup's own setup exists before the amounts are
		// overwritten.
		base.Start();

		// The event currency amount is fixed by the event's treasure reward, not set per pickup.
		m_OtherAmount = ( int )GameManager.Instance.eventTappableRewardTreasure;
		transform.position += Vector3.up;

		GameObject obj = GameObject.Instantiate( m_EventObj ) as GameObject;
		obj.transform.parent = transform;
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;

		// The chest aims at the main camera's position taken at the pickup's height so it faces
		// the camera on a level line.
		Transform camTransform = Camera.main.transform;
		Vector3 lookTarget = new Vector3( camTransform.position.x, transform.position.y, camTransform.position.z );
		obj.transform.LookAt( lookTarget );

		if ( m_SpawnParticleResource ) {
			GameObject go = Instantiate( m_SpawnParticleResource, transform.position + Vector3.up + Vector3.up, Quaternion.identity ) as GameObject;
			Destroy( go, 2f );
		}

		if ( !string.IsNullOrEmpty( spawnSound ) ) {
			AudioManager.sharedInstance.PlaySound( spawnSound, true );
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Collect. Ignores if a replay is playing. Records the event. Adds spoils box
	/// count. Increased event currency collected. Gold is added to the raid manager
	/// and quest manager. CollectFX is called.
	/// </summary>
	/// <param name="obj">
	/// A <see cref="TouchableObject"/>
	/// </param>
	protected override void Collect( TouchableObject obj ) {
		// During replay the recorded event plays back the collection, so collecting again here
		// would count it twice.
		if ( ReplayManager.Instance.IsReplaying() ) {
			return;
		}

		if ( ReplayManager.Instance.IsRecording() ) {
			ReplayManager.Instance.RecordEvent( new CollectPickupEvent( gameObject, m_GoldAmount, m_OtherAmount ) );
		}

		if ( RaidManager.Instance ) {
			RaidManager.Instance.IncreasePickedUpChests();
		}

		GameManager.Instance.EventAnimalTreasure += 1;
		// EventCurrencyCollected grows but SpecialCurrency does not change here.
		GameManager.Instance.EventCurrencyCollected += ( int )GameManager.Instance.eventTappableRewardTreasure;

		if ( m_GoldAmount > 0 ) {
			if ( RaidManager.Instance ) {
				RaidManager.Instance.AddGoldFromChest( m_GoldAmount );
			}

			if ( MissionManager.Instance ) {
				MissionManager.Instance.IncStat( MissionManager.StatsTypes.GOLD_COLLECTED, m_GoldAmount );
			}
		}

		// Skulls are passed as 0, so only gold is shown in the effects.
		CollectFX( m_GoldAmount, 0 );

		// Keeps this tap from also counting as a click for squad control.
		SquadManager.Instance.IgnoreClick();
	}

	/// <summary>
	/// CollectFX.
	/// </summary>
	/// <param name="gold">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <param name="skulls">
	/// A <see cref="System.Int32"/>
	/// </param>
	public override void CollectFX( int gold, int skulls ) {
		if ( AudioManager.sharedInstance ) {
			AudioManager.sharedInstance.PlaySound( m_CollectSfx, true );
		}

		if ( m_TapParticleResource ) {
			GameObject go = Instantiate( m_TapParticleResource, cachedTransform.position, Quaternion.identity ) as GameObject;
			Destroy( go, 2f );
		}

		if ( GUIManager.Instance == null ) {
			return;
		}

		Vector3 pos = cachedTransform.position;

		GameObject ex;
		if ( m_CollectParticleResource ) {
			ex = Instantiate( m_CollectParticleResource, pos, Quaternion.identity ) as GameObject;
			ex.transform.localScale = Vector3.one;
			Destroy( ex, 2f );
		}

		Vector3 offset = Vector3.zero;

		if ( gold > 0 ) {
			// The gold message is shifted 60 units down.
			offset.y -= 60;

			CollectMessage col = GUIManager.Instance.ShowCollectMessage3D( gold, "Skulls_128px", cachedTransform.position, Color.white, string.Empty, true );
			if ( col ) {
				col.SetOffset( offset );
			}
		}

		// Base effects also receive 0 skulls.
		base.CollectFX( gold, 0 );
	}

	#endregion
}
