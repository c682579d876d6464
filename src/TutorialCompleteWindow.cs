/*
 * Drives the end-of-tutorial window. Start hides the rewards, attaches a reward particle and asks
 * ChestManager for the tutorial chest. The chest callback requests the experience parameter from
 * the server, and that reply adds XP and units before the window destroys itself. Destroying the
 * window marks TutorialProgress complete and removes it. ShowChest, OpenChest and ShowRewards
 * spawn chest particles and swap the chest for the rewards panel; OpenChest expects ShowChest to
 * have run first, because it deactivates the glow particle that ShowChest creates.
 */
using UnityEngine;

/// <summary>
/// Window showing at the end of the tutorial.
/// </summary>
public class TutorialCompleteWindow : MonoBehaviour
{
	public GameObject tutorialCompleteParticleAnchor;
	public Transform lockTransform;
	public Transform glowTransform;
	public Transform lidTransform;
	public Transform chestTransform;

	public GameObject needAnimationLabel;
	public GameObject chest;
	public GameObject rewards;

	public Animator _chestAnimator = null;
	public Animator _idleAnimator = null;

	private GameObject _sparkleParticle;
	private GameObject _glowParticle;
	private GameObject _rewardParticle;

	private void OnDestroy()
	{
		if( _chestAnimator )
			Destroy( _chestAnimator );

		if( TutorialProgress.instance )
		{
			TutorialProgress.instance.Complete();
			Destroy( TutorialProgress.instance.gameObject );
		}
	}

	// Use this for initialization
	private void Start()
	{
		rewards.SetActive( false );

		_rewardParticle = Instantiate( Resources.Load( "Particles/Misc/TutorialCompleteParticle" ) ) as GameObject;
		// Each spawned particle is reparented and zeroed only when both it and its anchor exist;
		// otherwise it stays where Instantiate placed it.
		if( _rewardParticle && tutorialCompleteParticleAnchor )
		{
			_rewardParticle.transform.parent = tutorialCompleteParticleAnchor.transform;
			_rewardParticle.transform.localPosition = Vector3.zero;
		}

		GiveChest();
	}

	private void GiveChest()
	{
		AudioManager.sharedInstance.playSfx( "SFX/chest_open" );

		ChestManager.GetFtueChest( OnFinish );
	}

	/*
	 * Finishes the tutorial
	 */
	private void OnFinish()
	{

		// The chain runs Start, GiveChest, OnFinish, CollectReward, with the server's reply string
		// handed to CollectReward.
		NetworkManager.Instance.SecureRequest( new GameParameterRequest(
				"TUTORIAL_COMPLETE_EXPERIENCE",
				CollectReward, true ) );
	}

	private void ShowChest()
	{
		GameObject chestShow = Instantiate( Resources.Load( "Particles/TutorialChest/TutorialChestShowParticle" ) ) as GameObject;
		if( chestShow && chestTransform )
		{
			chestShow.transform.parent = chestTransform;
			chestShow.transform.localPosition = Vector3.zero;
		}

		_glowParticle = Instantiate( Resources.Load( "Particles/TutorialChest/TutorialChestGlowParticle" ) ) as GameObject;
		if( _glowParticle && glowTransform )
		{
			_glowParticle.transform.parent = glowTransform;
			_glowParticle.transform.localPosition = Vector3.zero;
		}

		_sparkleParticle = Instantiate( Resources.Load( "Particles/TutorialChest/TutorialChestSparksParticle" ) ) as GameObject;
		if( _sparkleParticle && lockTransform )
		{
			_sparkleParticle.transform.parent = lockTransform;
			_sparkleParticle.transform.localPosition = Vector3.zero;
		}

		AudioManager.sharedInstance.playSfx( "SFX/level_up" );
	}

	private void OpenChest()
	{
		_glowParticle.SetActive( false );
		Destroy( _glowParticle );

		GameObject chestOpen = Instantiate( Resources.Load( "Particles/TutorialChestOpenParticle" ) ) as GameObject;
		if( chestOpen && lidTransform )
		{
			chestOpen.transform.parent = lidTransform;
			chestOpen.transform.localPosition = Vector3.zero;
		}
	}

	private void CollectReward( string data )
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject( data );

		// Reads the integer under "value", passing 15 as the default, and adds it to XP.
		int val = json.GetInt( "value", 15 );

		// add xp
		GameManager.Instance.XP += val;

		// add reward unit
		UnitManager.Instance.CheatUnit( UnitTypes.SCALLYWAG, 10, true );

		// The window lingers one second before Destroy, which then runs OnDestroy and completes
		// TutorialProgress; the reward particle goes at once.
		Destroy( gameObject, 1f );
		Destroy( _rewardParticle );
	}

	private void ShowRewards()
	{
		needAnimationLabel.SetActive( false );
		chest.SetActive( false );
		rewards.SetActive( true );
	}
}
