/*
 * Shows a tutorial guide character with a speech bubble, drives its Animator states and turns
 * clicks into dismissal. Init resets state and starts the entrance or idle animation, SetText
 * fills the bubble, and SetType loads the character texture and name for a faction or event.
 * OnClick raycasts from the last touch to find a UI or world object highlighted by the tutorial,
 * stores it, and dismisses the guide. Update then waits for a dismiss-type animator state,
 * notifies TutorialsManager and replays the stored click through CheckForMessages. Finally it
 * keeps or destroys the guide according to CharacterStay. TutorialGuide adds nothing to the base
 * class.
 */
using UnityEngine;

public class TutorialGuide : TutorialGuideBase
{
}

public class TutorialGuideBase : MonoBehaviour
{
	public UIPanel _panel;
	public UILabel tutorialTextLbl;
	public UILabel nameLbl;
	public GameObject gradientBackground;
	public GameObject nextArrow;
	/// <summary>
	/// Set by DismissClicked to block repeated dismissals. It is cleared by Init, or when a staying
	/// character reaches a dismiss-type state.
	/// </summary>
	bool isDismissed = false;
	public string Idle;
	public string AnimInInitial;
	public string AnimIn;
	public string AnimOut;
	public string BubbleIn;
	public string BubbleOut;
	/// <summary>
	/// The last raycast hit from OnClick. CheckForMessages reuses it as the hit data handed to
	/// TouchManager.
	/// </summary>
	private RaycastHit Hit;
	/// <summary>
	/// OnClick sets at most one of targetCollider (UI hit) and targetGameObject (world hit).
	/// CheckForMessages tries the collider first and then clears both.
	/// </summary>
	private Collider targetCollider;
	private GameObject targetGameObject;
	public UITexture characterTexture;
	public Transform ESD_icon;
	public UIAnchor thisAnchor;
	public UIAnchor ESD_Anchor;
	public Transform incomingIcon;
	Animator animator;
	/// <summary>
	/// Clicks are ignored until this is true, which happens when Update sees the Idle state or when
	/// Init plays Idle directly.
	/// </summary>
	bool inIdle = false;
	/// <summary>
	/// Recomputed every frame in Update. It is true only while a Dismiss, Stay or Bubble_Out state
	/// is playing.
	/// </summary>
	public bool ReadyForAdvancement = false;
	/// <summary>
	/// Stays true until SetText runs with a text label present. Together with
	/// previousCharacterStay, it decides whether Init skips the entrance animation.
	/// </summary>
	bool firstDisplay = true;
	bool characterStay = false;
	/// <summary>
	/// Holds the characterStaying value from the previous Init.
	/// </summary>
	bool previousCharacterStay = false;
    bool doInAnims = true; // dont run in anims if it's a bubble goto and the last one was a goto
	/// <summary>
	/// Carries DismissClicked's argument to Update, which notifies TutorialsManager only when it is
	/// true.
	/// </summary>
	bool NotifyManager = true;
	public virtual eTutorialGuide guideType { get; private set; }

    public bool CharacterStay { get { return characterStay; } set { characterStay = value; } }

	protected virtual void Awake()
	{
        // Starts at NONE, so the first SetType call with any other type loads its resources.
        guideType = eTutorialGuide.NONE;
		if(characterTexture == null) characterTexture = this.GetComponentInChildren<UITexture>();
		// HUD buttons stay hidden while the guide exists, and DestroyObj shows them again.
		HUDElement.HideAllHudButtons();
        _panel = GetComponent<UIPanel>();
	}

	public void Flip()
	{
		// A guide that is already mirrored is left alone, so calling Flip twice does not flip it
		// back.
		if(transform.localScale.x < 0) return;

		Vector3 scale = transform.localScale;
		scale.x *= -1;
		transform.localScale = scale;

		//also update the text, if available
        Vector3 position = Vector3.zero;
		if(tutorialTextLbl)
		{
			scale = tutorialTextLbl.cachedTransform.localScale;
			scale.x *= -1;
            position = tutorialTextLbl.cachedTransform.localPosition;

            // After negation, a positive x means the label was mirrored before, so it shifts left
            // by its width; otherwise it shifts right. Example: width 200 at x 0 with scale 1 ends
            // at scale -1 and x 200.
            if (scale.x > 0)
            {
                position.x -= tutorialTextLbl.width;
            }
            else
            {
                position.x += tutorialTextLbl.width;
            }
            
            tutorialTextLbl.cachedTransform.localScale = scale;
            tutorialTextLbl.cachedTransform.localPosition = position;
		}

        if (nameLbl)
        {
            scale = nameLbl.cachedTransform.localScale;
            scale.x *= -1;
            position = nameLbl.cachedTransform.localPosition;

            // Same mirroring and width offset as the text label, applied to the name label.
            if (scale.x > 0)
            {
                position.x -= nameLbl.width;
            }
            else
            {
                position.x += nameLbl.width;
            }
            
            nameLbl.cachedTransform.localScale = scale;
            nameLbl.cachedTransform.localPosition = position;
        }
		//flip the icon
		if(ESD_icon)
		{
			scale = ESD_icon.localScale;
			scale.x *= -1;
			ESD_icon.localScale = scale;
		}
		//flip the icon
		if(incomingIcon)
		{
			scale = incomingIcon.localScale;
			scale.x *= -1;
			incomingIcon.localScale = scale;
		}
		//flip the anchor
		if(ESD_Anchor)
		{
			// Any side other than Left becomes Left.
			if(ESD_Anchor.side == UIAnchor.Side.Left) ESD_Anchor.side = UIAnchor.Side.Right;
			else ESD_Anchor.side = UIAnchor.Side.Left;
		}
		// Any side other than BottomLeft becomes BottomLeft. thisAnchor has no null check here, so
		// it must be assigned.
		if(thisAnchor.side == UIAnchor.Side.BottomLeft) thisAnchor.side = UIAnchor.Side.BottomRight;
		else thisAnchor.side = UIAnchor.Side.BottomLeft;
	}

    /// <summary>
    /// Sets the actual on/off state of background and the arrow
    /// To be used mostly by other scripts so that they can hide the background, etc without destroying the entire dialog
    /// </summary>
    public void ShowBackground(bool status)
    {
        if (gradientBackground)
        {
            NGUITools.SetActive(gradientBackground, status);
        }

        if (nextArrow)
        {
            NGUITools.SetActive(nextArrow, status);
        }
    }

	internal void Init(string text, bool characterStaying)
	{
		isDismissed = false;
		inIdle = false;
		ReadyForAdvancement = false;
        NotifyManager = true;

		animator = base.gameObject.GetComponent<Animator>();
		// An Animator is added when missing, so the checks below always find one.
		if(animator == null) animator = base.gameObject.AddComponent<Animator>();

		// A staying character shown again skips its entrance. For example, if the last Init had
		// characterStaying true and SetText has run since, doInAnims becomes false and Idle plays,
		// so clicks are accepted at once.
		if (previousCharacterStay && !firstDisplay)
			doInAnims = false;
		else
			doInAnims = true;

		if(animator)
		{
			if(doInAnims)
			{
				animator.Play (AnimIn);
			}
			else if(Idle != string.Empty)
			{
				animator.Play (Idle);
				inIdle = true;
			}
		}

		characterStay = characterStaying;
		// Remembered for the next Init call.
		previousCharacterStay = characterStay;

		SetText (text);
	}

	protected void OnClick() 
	{
		// Ignores clicks during entrance or exit animations and after a dismissal has started.
		if(!inIdle) return;
		if(isDismissed) return;

		// Turns off the guide's own collider so the raycasts below can reach what lies beneath it.
		if(GetComponent<Collider>()) GetComponent<Collider>().enabled = false;

		if(GUIManager.Instance && GUIManager.Instance.uiCamera)
		{
			// Only the NGUI layer is tested against the UI camera. A hit counts only if the
			// tutorial highlights that object's instance ID.
			int layerMask = 1 << LayerMask.NameToLayer("NGUI");
			var ray = GUIManager.Instance.uiCamera.ScreenPointToRay(UICamera.lastEventPosition);
			if(Physics.Raycast(ray, out Hit, Mathf.Infinity, layerMask))
			{
				//a UI item was clicked - check if it's a valid one ...
                if (Hit.collider != null && Hit.collider.gameObject != null && GUIManager.Instance.IsHighlightedByTutorial(Hit.collider.gameObject.GetInstanceID()))
				{
					targetCollider = Hit.collider;
					DismissClicked(true);
					return;
				}
			}
			// The main-camera ray tests all layers. It accepts the hit object, or its first child,
			// if either is highlighted.
			if(Camera.main != null)
			{
				//also check the main camera just in case
				ray = Camera.main.ScreenPointToRay(UICamera.lastEventPosition);
				if(Physics.Raycast(ray, out Hit, Mathf.Infinity))
				{
					
					//a world item was clicked - check if it's a valid one ...
                    if(Hit.collider != null && Hit.collider.gameObject != null)
					{
						if(GUIManager.Instance.IsHighlightedByTutorial(Hit.collider.gameObject.GetInstanceID()))
						{
							targetGameObject = Hit.collider.gameObject;

							DismissClicked(true);
							return;
						}
						//also check if this object has a child panel that's highlighted ...
						if(Hit.collider.gameObject.transform != null && Hit.collider.gameObject.transform.childCount > 0 &&
						   Hit.collider.gameObject.transform.GetChild(0).gameObject != null &&
						   GUIManager.Instance.IsHighlightedByTutorial(Hit.collider.gameObject.transform.GetChild(0).gameObject.GetInstanceID()))
						{
							targetGameObject = Hit.collider.gameObject;

							DismissClicked(true);
							return;
						}
					}
				}
			}
		}

		//if not ... dismiss anyway ...
		DismissClicked(true);
		// Reached only when no highlighted target was found. The guide is still dismissed, but
		// there is no click to forward, and the collider is turned back on.
		if(GetComponent<Collider>()) GetComponent<Collider>().enabled = true;
	}

	/// <summary>
	/// Replays the stored click on its target: NGUI targets get OnClick, world targets get the
	/// press/release pair so TouchManager sees a full tap. The target is then forgotten.
	/// </summary>
	public void CheckForMessages()
	{
		if (targetCollider != null)
		{
			// This uses SendMessage's default option, which reports an error if nothing handles
			// OnClick. The world branch below tolerates a missing receiver instead.
			targetCollider.SendMessage ("OnClick");
		}
		else if(targetGameObject != null)
		{
			//forward the click to the target
			if(TouchManager.onPress != null)
			{
				// TouchManager is given the stored hit before each callback, so press and release
				// refer to the raycast from OnClick.
				TouchManager.Instance.OverrideHitData(Hit);
				TouchManager.onPress(targetGameObject);
			}
			
			targetGameObject.SendMessage("OnPress", SendMessageOptions.DontRequireReceiver);
			
			if(TouchManager.onRelease != null)
			{
				TouchManager.Instance.OverrideHitData(Hit);
				TouchManager.onRelease(targetGameObject);
			}
			
			targetGameObject.SendMessage("OnRelease", SendMessageOptions.DontRequireReceiver);
		}
		// Cleared so a later dismissal cannot replay the same click.
		targetCollider = null;
		targetGameObject = null;
	}

	void Update()
	{
		// Escape acts like a click on the guide and is subject to the same idle and dismissed
		// checks.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnClick();
		}
		// Reset every frame and set again below only while a dismiss-type state plays.
		ReadyForAdvancement = false;
		if(animator != null)
		{
			AnimatorStateInfo animState = animator.GetCurrentAnimatorStateInfo (0);
			// These are fixed state names, separate from the configurable Idle and AnimOut fields.
			if(animState.IsName("Idle"))
			{
				inIdle = true;
			}
			else if(animState.IsName("Dismiss") || animState.IsName("Stay") || animState.IsName ("Bubble_Out"))
			{
				ReadyForAdvancement = true;
				inIdle = false;
				// Completes a dismissal once the animator reaches a dismiss-type state: it
				// notifies the manager if requested and then replays the stored click.
				if(isDismissed)
				{
					if(NotifyManager)
					{
						TutorialElementDescriptor guideDismiss = new TutorialElementDescriptor();
						guideDismiss.element = eHLElement.GUIDE_DISMISSED_BUTTON;
						if(TutorialsManager.Instance != null) TutorialsManager.Instance.TutorialElementClicked(guideDismiss);
					}
					CheckForMessages();
					// A staying character is re-armed for the next click instead of being
					// destroyed.
					if(CharacterStay)
					{
						isDismissed = false;
						if(GetComponent<Collider>()) GetComponent<Collider>().enabled = true;
					}
					else
					{
						// Deactivated first so it disappears this frame, since Destroy only takes
						// effect at the end of the frame.
						NGUITools.SetActive(this.gameObject, false);
						DestroyObj();
					}
				}
			}
			else
			{
				inIdle = false;
			}
		}
	}

	public virtual void DismissClicked(bool notifyManager)
	{
		// Only the first dismissal counts until the flag is cleared.
		if(isDismissed) return;
		isDismissed = true;
		bool exitAnimation = false;
		NotifyManager = notifyManager;

		// Only a guide that leaves plays an exit animation. Update then finishes the dismissal
		// when the animator reaches a dismiss-type state.
		if(animator != null && !CharacterStay && AnimOut != null)
		{
			exitAnimation = true;
			animator.Play(AnimOut);
		}
		// Without an exit animation, the notification, click replay and destruction happen
		// immediately.
		if(!exitAnimation)
		{
			TutorialElementDescriptor guideDismiss = new TutorialElementDescriptor();
			guideDismiss.element = eHLElement.GUIDE_DISMISSED_BUTTON;
			if(TutorialsManager.Instance != null) TutorialsManager.Instance.TutorialElementClicked(guideDismiss);
			CheckForMessages();
			if(!characterStay)
				DestroyObj();
		}
	}

	void DestroyObj()
	{
		GameObject.Destroy (gameObject);
		// Restores the HUD buttons hidden in Awake.
		HUDElement.ShowAllHudButtons();
	}

	public void SetText(string text)
	{
		if(tutorialTextLbl != null)
		{
			tutorialTextLbl.text = text;

			AnimatorStateInfo animState = animator.GetCurrentAnimatorStateInfo (0);
			// The bubble animation plays only when entrance animations are on and AnimIn is not
			// currently playing, so a text change during the entrance does not cut it short.
			if(doInAnims && !animState.IsName(AnimIn) && animator != null && BubbleIn != null)
				animator.Play (BubbleIn);

			// Records that a message has been shown, which lets a later Init skip the entrance for
			// a staying character.
			firstDisplay = false;
		}
	}

	internal static eTutorialGuide GetFactionTutorialType() 
	{
		// Any faction other than ALIENS gives the human guide.
		eTutorialGuide type = eTutorialGuide.HUMAN_FACTION;
		if(DeltaDNA.Singleton<GameManager>.Instance.Faction == global::Faction.ALIENS) type = eTutorialGuide.ALIEN_FACTION;

		return type;
	}

	//only run the setting up of resources if it's DIFFERENT from what we already were
	public void SetType(eTutorialGuide type)
	{
		// Setting the same type again does nothing, so the texture load and localScale
		// multiplication below are not repeated for it.
		if(type == guideType) return;

		guideType = type;
		
		switch (guideType)
		{

		case eTutorialGuide.ALIEN_FACTION:

			//name text
			if(nameLbl)
			{
				nameLbl.text = Language.Get("ALIEN_HELPER_CHARACTER", "Text");
			}

			//asset selection
			if(ESD_icon) ESD_icon.gameObject.SetActive(false);
            // The alien guide shows the incoming icon instead of the ESD icon.
            if (incomingIcon) incomingIcon.gameObject.SetActive(true);
			if(characterTexture)
			{
				characterTexture.mainTexture = Resources.Load("UICharacters/tutorial_alien", typeof(Texture)) as Texture;
				characterTexture.MakePixelPerfect();
                // The scale factor differs by type: 1.55 for the alien texture and 2 for the
                // others.
                characterTexture.transform.localScale *= 1.55f;
			}
			break;

        // The event guide has no name and leaves both icons as they were.
        case eTutorialGuide.EVENT:

            //name text
            if (nameLbl)
            {
                nameLbl.text = string.Empty;
            }

            //asset selection
            if (characterTexture)
            {
                characterTexture.mainTexture = Resources.Load("UICharacters/event", typeof(Texture)) as Texture;
                characterTexture.MakePixelPerfect();
                characterTexture.transform.localScale *= 2f;
            }
            break;

		case eTutorialGuide.HUMAN_FACTION:

			//name text
			if(nameLbl)
			{
				nameLbl.text = Language.Get("HUMAN_HELPER_CHARACTER", "Text");
			}

			//asset selection
			if(ESD_icon) ESD_icon.gameObject.SetActive(true);
            if (incomingIcon) incomingIcon.gameObject.SetActive(false);
			if(characterTexture)
			{
				characterTexture.mainTexture = Resources.Load("UICharacters/tutorial_human", typeof(Texture)) as Texture;
				characterTexture.MakePixelPerfect();
                characterTexture.transform.localScale *= 2f;
			}

			break;
		// Any other type, including NONE, is set up like the human guide.
		default:

			//name text
			if(nameLbl)
			{
				nameLbl.text = Language.Get("HUMAN_HELPER_CHARACTER", "Text");
			}
			
			//asset selection
            if (ESD_icon) ESD_icon.gameObject.SetActive(true);
            if (incomingIcon) incomingIcon.gameObject.SetActive(false);
			if(characterTexture)
			{
				characterTexture.mainTexture = Resources.Load("UICharacters/tutorial_human", typeof(Texture)) as Texture;
				characterTexture.MakePixelPerfect();	
                characterTexture.transform.localScale *= 2f;
			}

			break;
		}
	}
}
