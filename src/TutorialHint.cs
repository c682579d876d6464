/*
 * Shows a localized tutorial hint beside a target and removes itself once the target is gone.
 * Start sets the text and hides the label when the related storages are full. It then subscribes
 * to language changes and, for gold or rum hints, to resource changes that re-run that check.
 * OnDestroy drops all three subscriptions.
 */
using UnityEngine;

public class TutorialHint : MonoBehaviour
{
	public GameObject ToHighlight;

	public UILabel Label;

	public TutorialsManager.HintStyle style;

	public bool isGUIElement = true;

	void Start()
	{
		ChangeLabelText();
		CheckStorages();

		Language.onLanguageChanged += ChangeLabelText;

		if( ToHighlight )
		{
			HintElement element = this.GetComponent<HintElement>();
			if( element )
			{
				if( element.AssosiatedHint == TutorialsManager.Hint.CollectGold )
				{
					GameManager.onGoldChanged += UpdateGoldHintLable;
				}
				else if( element.AssosiatedHint == TutorialsManager.Hint.CollectRum )
				{
					GameManager.onRumChanged += UpdateRumHintLable;
				}
			}
		}
	}

	void OnDestroy()
	{
		// Removing a handler that was never added has no effect, so all three are unsubscribed
		// whatever Start registered.
		Language.onLanguageChanged -= ChangeLabelText;
		GameManager.onGoldChanged -= UpdateGoldHintLable;
		GameManager.onRumChanged -= UpdateRumHintLable;
	}

	void ChangeLabelText()
	{
		if( Label != null )
		{
			// The key is "HINT_" plus the style's enum name, so a style named X looks up HINT_X.
			Label.text = Language.Get( "HINT_" + style.ToString(), "Tutorial" );
		}
	}

	void LateUpdate()
	{
		if( !isGUIElement )
		{
			if( ToHighlight != null )
			{
                // For world targets the hint tracks the target's screen position, 200 units below
                // it.
                Vector3 screenpoint = ToolKit.GetPositionOnScreen(ToHighlight.transform.position);
                screenpoint.z = 0;
                screenpoint.y -= 200;

                gameObject.transform.localPosition = screenpoint;
			}
		}

		// if target object has been destroyed, destroy this hint as well
		if( ToHighlight == null )
		{
			// The hint destroys itself only when GUIManager reports that it removed the key for
			// it; otherwise it checks again next frame.
			if( GUIManager.Instance.RemoveTutorialHintKeyFor( gameObject ) )
			{
				Destroy( gameObject );
			}
		}
	}

	internal void UpdateGoldHintLable()
	{
		if( Label != null )
		{
			if( BuildingManager.Instance.AreGoldStoragesFull() )
			{
				Label.gameObject.SetActive( false );
			}
			else
			{
				Label.gameObject.SetActive( true );
			}
		}
	}

	internal void UpdateRumHintLable()
	{
		if( Label != null )
		{
			if( BuildingManager.Instance.AreRumStoragesFull() )
			{
				Label.gameObject.SetActive( false );
			}
			else
			{
				Label.gameObject.SetActive( true );
			}
		}
	}

	internal void CheckStorages()
	{
		if( ToHighlight == null )
			return;

		HintElement element = ToHighlight.GetComponent<HintElement>();

		if( element == null )
			return;

		if( element.AssosiatedHint == TutorialsManager.Hint.CollectGold )
		{
			if( BuildingManager.Instance.AreGoldStoragesFull() )
			{
				Label.gameObject.SetActive( false );
			}
			else
			{
				Label.gameObject.SetActive( true );
			}
		}
		else if( element.AssosiatedHint == TutorialsManager.Hint.CollectRum )
		{
			if( BuildingManager.Instance.AreRumStoragesFull() )
			{
				Label.gameObject.SetActive( false );
			}
			else
			{
				Label.gameObject.SetActive( true );
			}
		}
	}
}
