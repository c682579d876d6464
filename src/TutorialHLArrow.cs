/*
 * Points a tutorial arrow at a target, optionally from a source object, by rewriting the from and
 * to points of its position tween each LateUpdate. Refresh finds screen or widget positions and
 * converts them into the tween's space. For a lone target it places the start 200 units back along
 * the direction and rotates the arrow to face it. LateUpdate then shows or hides the pointer
 * through its alpha, according to the behaviour mode.
 */
using UnityEngine;

public class TutorialHLArrow : MonoBehaviour
{
	public bool DestroyOnDisable;

	GameObject toHighlight;
	GameObject fromHighlight;
	public UITexture PointerObject;
	public UILabel Label;
	public eHighlightBehaviour hlBehaviour;
	public TweenPosition posTween;

	Vector3 prevToHighlightPos = new Vector3( float.NaN, float.NaN, float.NaN );
	Vector3 prevFromHighlightPos = new Vector3( float.NaN, float.NaN, float.NaN );
	bool DoRefresh = false;

	/// <summary>
	/// Refresh runs at once so the tween points correctly before the next LateUpdate.
	/// </summary>
	public void SetHighlight( GameObject to, GameObject from = null )
	{
		toHighlight = to;
		fromHighlight = from;

		Refresh();
	}

	public bool isTargetGUIElement
	{
		get
		{
			if( !toHighlight )
				return false;

			// An object counts as a GUI element when it sits on the layer named "NGUI"; a missing
			// target counts as not GUI.
			return toHighlight.layer == LayerMask.NameToLayer( "NGUI" );
		}
	}

	public bool isSourceGUIElement
	{
		get
		{
			if( !fromHighlight )
				return false;

			return fromHighlight.layer == LayerMask.NameToLayer( "NGUI" );
		}
	}

	public void SetClickAmount( int amount )
	{
		if( Label != null )
		{
			// Zero or negative amounts clear the label; 3 shows "3x".
			if( amount <= 0 )
			{
				Label.text = string.Empty;
			}
			else
			{
				Label.text = amount + "x";
			}
		}
	}

	private void OnDisable()
	{
		if( DestroyOnDisable )
		{
			Destroy( gameObject );
		}
	}

	// Use this for initialization
	void Start()
	{
		if( posTween )
		{
			posTween.worldSpace = false;
		}
	}

	/// <summary>
	/// positions the GUI pointer arrow
	/// </summary>
	void Refresh()
	{
		// position pointer arrow:
		if( !posTween )
			return;

		Vector3 from = posTween.from;
		Vector3 to = posTween.to;

		if( toHighlight != null )
		{
			// get highlight positions on screen
			Vector3 ptHighlight;

			UIWidget widget = toHighlight.GetComponent<UIWidget>();

			// GUI targets use the widget's world center, or the transform position without a
			// widget; other objects are projected to the screen by ToolKit.
			if( isTargetGUIElement )
			{
				if( widget )
				{
					ptHighlight = widget.worldCenter;
				}
				else
				{
					ptHighlight = toHighlight.transform.position;
				}
			}
			else
			{
				ptHighlight = ToolKit.GetPositionOnScreen( toHighlight.transform.position );
			}

			// keep moving the same axis
			ptHighlight.z = 0;

			if( fromHighlight != null )
			{
				// get highlight positions on screen
				Vector3 ptHighlightSource;
				UIWidget fromWidget = fromHighlight.GetComponent<UIWidget>();

				if( isSourceGUIElement )
				{
					if( fromWidget )
					{
						ptHighlightSource = fromWidget.worldCenter;
					}
					else
					{
						ptHighlightSource = fromHighlight.transform.position;
					}
				}
				else
				{
					ptHighlightSource = ToolKit.GetPositionOnScreen( fromHighlight.transform.position );
				}
				
				prevFromHighlightPos = ptHighlightSource;
				DoRefresh = false;

				// calc direction
				if( isTargetGUIElement )
				{
					// With a GUI target both points go into the target's local space; otherwise to
					// stays the screen point and from is converted into the foreground panel's
					// space only for a GUI source, else keeping the tween's previous from.
					from = toHighlight.transform.InverseTransformPoint( ptHighlightSource );
					to = toHighlight.transform.InverseTransformPoint( ptHighlight );
				}
				else
				{
					if( isSourceGUIElement && GUIManager.Instance.foregroundPanel )
					{
						from = GUIManager.Instance.foregroundPanel.cachedTransform.InverseTransformPoint( ptHighlightSource );
					}

					to = ptHighlight;
				}
			}
			else
			{
				prevToHighlightPos = ptHighlight;

				DoRefresh = false;
				float otherDeltaY = 0;
				float otherDeltaX = 0;

				float aspect = (float)Screen.width / (float)Screen.height;

				// clamp position to visible screen are

				float ptHighlightX = ptHighlight.x;
				float ptHighlightY = ptHighlight.y;

				if( !isTargetGUIElement )
				{
					// Only non-GUI targets are clamped, to ±1024 horizontally and ±768 vertically;
					// a target projected at x = 1500 is treated as x = 1024.
					ptHighlight.x = Mathf.Clamp( ptHighlight.x, -1024, 1024 );
					ptHighlight.y = Mathf.Clamp( ptHighlight.y, -768, 768 );

					ptHighlightX /= Screen.height;
					ptHighlightY /= Screen.width;
				}

				to = ptHighlight;

				if( isTargetGUIElement )
				{
					to.x -= otherDeltaX * 768;
					to.y -= otherDeltaY * 768;
				}

				// calc point on arrow triangle closest to highlight point (place arrow)
				float toMagnitude;
				Vector3 toDir = to.NormalizeXY( out toMagnitude );

				// toTarget vector is zero if the highlighted object is in the center of screen
				if( toMagnitude == 0 ) // the highlight object is in the center of the screen
				{
					// A zero-length vector has no direction, so the arrow falls back to straight
					// up.
					toDir = Vector3.up; // place the arrow in the buttom of the screen
				}

				if( isTargetGUIElement )
				{
					from = toHighlight.transform.InverseTransformPoint( from );
					to = toHighlight.transform.InverseTransformPoint( to );
				}

				// The start sits 200 units behind the target along toDir: with toDir up and to at
				// (0, 500), from becomes (0, 300).
				from = to - toDir * 200f;

				// rotate it's transform to point at the highlight:
				Quaternion rotateToTarget = Quaternion.LookRotation( from - to, Vector3.forward );
				// Zeroing x and y leaves only the z and w parts, so the arrow turns in the screen
				// plane only.
				rotateToTarget.x = 0;
				rotateToTarget.y = 0;
				transform.rotation = rotateToTarget;

				// adjust alpha
				if( PointerObject )
				{
					float otherDelatTmp = Mathf.Abs( otherDeltaY ) + Mathf.Abs( otherDeltaX );
					if( otherDelatTmp > 0 )
					{
						// Alpha falls by a fifth per unit of combined offset but not below 0.5: an
						// offset of 1 gives 0.8, an offset of 3 gives 0.5.
						float tmp = 1 - (otherDelatTmp) / 5;
						if( tmp < 0.5f )
							tmp = 0.5f;

						PointerObject.alpha = tmp;
					}
					else if( PointerObject.alpha < 1 )
					{
						PointerObject.alpha = 1;
					}
				}
			}
		}

		// rotation-correct label
		if( Label != null && !Label.cachedTransform.rotation.Compare( Quaternion.identity ) )
		{
			// no rotation!
			Label.cachedTransform.rotation = Quaternion.identity;
		}

		if( posTween != null )
		{
			posTween.from = from;
			posTween.to = to;
		}
	}

	void LateUpdate()
	{
		// Refresh runs every frame so the arrow follows moving targets.
		Refresh();

		if( PointerObject )
		{
			switch( hlBehaviour )
			{
				case eHighlightBehaviour.DEFAULT:
					// In DEFAULT mode the pointer is hidden only while the settings panel is open;
					// when shown again its alpha snaps back to 1.
					if( GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SETTINGS )
					{
						if( PointerObject.alpha > 0 )
							PointerObject.alpha = 0;
					}
					else if( PointerObject.alpha <= 0 )
					{
						DoRefresh = true;
						PointerObject.alpha = 1;
					}
					break;
				case eHighlightBehaviour.ONLY_IF_NO_WINDOW_VISIBLE:
					// This mode hides the pointer whenever any in-game panel is open.
					if( GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE )
					{
						if( PointerObject.alpha > 0 )
						{
							PointerObject.alpha = 0;
						}
					}
					else if( PointerObject.alpha <= 0 )
					{
						DoRefresh = true;
						PointerObject.alpha = 1;
					}
					break;
				case eHighlightBehaviour.ONLY_IF_NOT_SELECTED:

					if( toHighlight != null )
					{
						// For a ShopItem target the selection state comes from a BuildMenuCategory
						// on the same object; without one the alpha is left unchanged.
						if( toHighlight.GetComponent<ShopItem>() )
						{
							// Shop filter Item
							BuildMenuCategory shopFilter = toHighlight.GetComponent<BuildMenuCategory>();

							if( shopFilter != null )
							{
								if( shopFilter.Selected )
								{
									if( PointerObject.alpha > 0 )
										PointerObject.alpha = 0;
								}
								else if( PointerObject.alpha <= 0 )
								{
									DoRefresh = true;
									PointerObject.alpha = 1;
								}
							}
						}
						else if( toHighlight.GetComponent<BuildMenuCategory>() )
						{
							// Shop filter Item
							BuildMenuCategory category = toHighlight.GetComponent<BuildMenuCategory>();

							if( category != null )
							{
								if( category.Selected )
								{
									if( PointerObject.alpha > 0 )
										PointerObject.alpha = 0;
								}
								else if( PointerObject.alpha <= 0 )
								{
									DoRefresh = true;
									PointerObject.alpha = 1;
								}
							}
						}
						else if( toHighlight.GetComponent<CampaignMissionButton>() )
						{
							CampaignMissionButton missionButton = toHighlight.GetComponent<CampaignMissionButton>();

							if( missionButton != null )
							{
								if( missionButton.IsSelected() )
								{
									if( PointerObject.alpha > 0 )
										PointerObject.alpha = 0;
								}
								else if( PointerObject.alpha <= 0 )
								{
									DoRefresh = true;
									PointerObject.alpha = 1;
								}
							}
						}
					}

					break;
            }

            // In every mode the pointer object and position tween are switched back on if
            // something disabled them.
            if( NGUITools.GetActive( PointerObject )==false )
            {
                NGUITools.SetActive(PointerObject.gameObject, true);
            }

            if( posTween != null && !posTween.enabled )
            {
                posTween.enabled = true;
            }
		}
	}
}
