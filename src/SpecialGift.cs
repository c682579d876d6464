using UnityEngine;
using System;

/// <summary>
/// Gift chest inside a base. In the player's own stronghold it is hidden until tapped, then
/// revealed and collected once; anywhere else it only plays the bury effects and shows the hidden
/// mark.
/// </summary>
public class SpecialGift : TouchableObject
{
	
	public GameObject m_CollectParticleResource;
	
	public Animation ChestAnimatorComponent;
	public GameObject ChestRoot;
	public Renderer HiddenMarkRenderer;
	public GameObject BuryParticleEffect;
	
	Building m_Building;
	
	
	public int amount = 1;
	public string m_CollectSfx = "SFX/pick_up_money";
	
	private bool m_Collectable = false;
	
	void Awake()
	{
		Debug.Log("Special gift Awake");
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		
		// Touch is registered only when collectable, so unregister only in that case to keep the
		// onPress subscription balanced.
		if ( m_Collectable ) {
			UnregisterEvents();
		}
	}

    public override void Start()
	{
		
		if ( ChestAnimatorComponent == null ) {
			Debug.LogWarning("No animator component. Let's just hide this thing");
			// Er, no animator no animation. Hide this object away
			if ( ChestRoot != null ) {
				// NOTE: We're moving this to outer space. This gift object
				// will be deleted once it's collected.
				ChestRoot.transform.localPosition = Vector3.one * -10000.0f;
			}
		} else {
			if ( ChestAnimatorComponent.GetClip("Build") ) {
				ChestAnimatorComponent.Play("Build");
			} else {
				Debug.LogWarning("Chect 'build' animation not found!");
			}
			
		}
		
		m_Building = NGUITools.FindInParents<Building>(gameObject);
		
		
		// Only the owner's own stronghold may collect; every other level type takes the bury path
		// and never registers touch.
		m_Collectable = DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD;
		
		// Start hides the chest far off-screen even though the Build clip was just played, so the
		// owner sees only the mark until tapping.
		if ( m_Collectable ) {
			// Hide the chest until startmove animation has completed
			if ( ChestRoot != null ) {
				// NOTE: We're moving this to outer space. This gift object
				// will be deleted once it's collected.
				ChestRoot.transform.localPosition = Vector3.one * -10000.0f;
			}
			// Register touch to us.
			RegisterEvents();
		} else {
			if ( HiddenMarkRenderer ) {
				HiddenMarkRenderer.enabled = false;
			}
			if ( AudioManager.sharedInstance ) {
				AudioManager.sharedInstance.playSfx("SFX/treasure_chest_bury", SoundInterruptType.DontInterrupt);
			}
			if ( BuryParticleEffect ) {
				GameObject clone = Instantiate(BuryParticleEffect, transform.position + Vector3.up, Quaternion.identity) as GameObject;
				Destroy( clone, 2.0f ); // We'll destroy this after 2 seconds.
			}
			float buildLength = 0.0f;
			if ( ChestAnimatorComponent != null && ChestAnimatorComponent["Build"] != null ) {
				buildLength = ChestAnimatorComponent["Build"].length;
			}
			// Delay equals the Build clip length, or 0 when there is no clip, so the mark appears
			// as soon as the bury animation ends.
			Invoke("ShowHiddenMark", buildLength);
		}
		
		base.Start();
	}

	
	private void RegisterEvents() {
		onPress += BeginCollect;
	}
	
	
	private void UnregisterEvents()
	{
		onPress -= BeginCollect;
	}
	
	void Update()
	{	
	}
	
	
	/// <summary>
	///  Play a reveal animation followed by an explosion particle effect.
	///  Send resources after animation ends
	/// </summary>
	public void BeginCollect(TouchableObject obj)
	{
		if ( !m_Collectable ) {
			return;
		}
		Debug.Log("Gift BeginCollect");
		
		if ( AudioManager.sharedInstance ) {
			AudioManager.sharedInstance.playSfx("SFX/treasure_chest_reveal", SoundInterruptType.DontInterrupt);
		}
		
		
		// Bring in the chest
		if ( ChestRoot != null ) {
			ChestRoot.transform.localPosition = Vector3.zero;
		}
		if ( HiddenMarkRenderer ) {
			HiddenMarkRenderer.enabled = false;
		}
		
		// Unsubscribing before the delayed Collect stops a second tap from queuing another Collect
		// and paying the currency twice.
		UnregisterEvents();
		
		if ( ChestAnimatorComponent != null && ChestAnimatorComponent.GetClip("Revealed") != null ) {
			ChestAnimatorComponent.Play("Revealed");
		}
		// Invoke the collecting after a second
		Invoke("Collect", 1.0f);
	}
	
	/// <summary>
	///  Animation has ended. Show the hidden mark
	/// </summary>
	private void ShowHiddenMark() {
		// the start move animation ended
		if ( HiddenMarkRenderer ) {
			HiddenMarkRenderer.enabled = true;
		}
		if ( ChestRoot != null ) {
			// NOTE: We're moving this to outer space. This gift object
			// will be deleted once it's collected.
			ChestRoot.transform.localPosition = Vector3.one * -10000.0f;
		}
	}
	/// <summary>
	///  Sends resources to the player before this object is destroyed
	/// </summary>
	private void Collect() {
		// Collect is reached only through Invoke; this guard repeats the check in case the flag
		// changed in between.
		if ( !m_Collectable ) {
			return;
		}
		Debug.Log("Gift Collect");
		
		if ( AudioManager.sharedInstance ) {
			AudioManager.sharedInstance.playSfx(m_CollectSfx, SoundInterruptType.DontInterrupt);
		}
		
		if ( GUIManager.Instance != null ) {
			string playerName = string.Empty;
			if ( m_Building ) {
				// Without a parent Building the author name stays empty and the message shows no
				// sender.
				playerName = Language.Get("TREASURE_CHEST_MESSAGE","Text").Replace("{X}", m_Building.Data.messageAuthorName);
			}
			// Zero or negative amounts pay nothing and show no popup, but the received-message
			// panel below still opens.
			if ( amount > 0 ) {
				// Add valentine's day resources
				DeltaDNA.Singleton<GameManager>.Instance.SpecialCurrency += amount;
				DeltaDNA.Singleton<GameManager>.Instance.SpecialReceived += 1;
				CollectMessage collectMessage = GUIManager.Instance.ShowCollectMessage3D(amount, "Valentine_Heart_Currency_Icon", cachedTransform.position, Color.white, playerName, false );
				if ( m_CollectParticleResource ) {
					GameObject particle = Instantiate(m_CollectParticleResource, Vector3.one, Quaternion.identity) as GameObject;
					particle.transform.parent = GUIManager.Instance.uiRoot.transform;
					// Scale starts at zero, presumably so the effect can grow in; position follows
					// the collect popup when one was created.
					particle.transform.localScale = Vector3.zero;
					particle.transform.localPosition = (collectMessage)? collectMessage.transform.localPosition : Vector3.zero;
					Destroy( particle, 2.0f ); // We'll destroy this after 2 seconds.
				}
			}
		}
		
		// Show the special gift received message panel.
		UIPanel panel = GUIManager.Instance.ShowInGamePanel( PanelContainer.ContainerID.RECEIVE_MESSAGE, true );
		if ( panel ) {
			ReceiveMessageDialog recieveMessage = panel.GetComponent<ReceiveMessageDialog>();
			if ( recieveMessage ) {
				recieveMessage.Init(m_Building);
			}
		}
		
	}
	
	private void ShowImportantMessage(string key) {
		// Try to show ok message near the pressed menu position
		float yOffset = 0;
		Vector2 pos = UICamera.lastEventPosition;
		float screenHeight = (float)Screen.height;
	    // Converts screen pixels to a 1536-high reference; on a 768-pixel screen the ratio is 2,
	    // so a tap 100 px above centre gives an offset of 200.
	    float ratio = 1536.0f / screenHeight;
	    if (pos.y < screenHeight * 0.5f)
	      yOffset = -(screenHeight * 0.5f - pos.y);
	    else if (pos.y > screenHeight * 0.5f)
	      yOffset = pos.y - screenHeight * 0.5f;
		yOffset *= ratio;
		
		string msg = Language.Get(key, "Sheet1");
		GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
	}
}
