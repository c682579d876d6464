using System;
using UnityEngine;

/// <summary>
/// This class controls the bar that appears near the event building.
/// </summary>
public class EventDurationBarStronghold : MonoBehaviour {
	#region Members

	// The progress bar
	public UISprite Bar;

	// The progress label
	public UILabel Label;

	// The container
	public GameObject container = null;

	// The event building.
	public Building building = null;

	// The offset of this bar
	public Vector3 offset = Vector3.zero;

	// The RTS Camera
	RtsCamera rtsCamera;

	// The last camera distance
	float lastCameraDistance;

	// The event end time
	DateTime end = DateTime.MaxValue;

	// The event start time
	DateTime start = DateTime.MaxValue;

	// An initialized check
	bool initialized = false;

	// An update check
	TimeSpan updateCheck;

	// A first display check
	bool firstDisplay;

	// A second updating check
	bool updatingSeconds;

	// The timer
	float timer;

	#endregion

	#region MonoBehaviour

	/// <summary>
	/// Start. Sets the bar fill amount to zero.
	/// </summary>
	void Start() {
		if ( Bar != null ) {
			Bar.fillAmount = 0;
		}
	}

	/// <summary>
	/// Update. Updates the progress bar and label. A bit rough.
	/// </summary>
	void Update() {
		// Initialize
		if ( !initialized ) {
			if ( GameManager.Instance.eventStart.Equals( DateTime.MaxValue ) || GameManager.Instance.eventEnd.Equals( DateTime.MaxValue ) ) {
				// event not yet initialized
				return;
			}

			start = GameManager.Instance.eventStart;
			end = GameManager.Instance.eventEnd;

			initialized = true;
			firstDisplay = true;
		}

		timer += Time.deltaTime;
		// The full bar and label refresh runs only every 10 seconds.
		if ( timer > 10 ) {
			timer = 0;

			// Update progress bar
			TimeSpan totalTime1 = end.Subtract( start );
			float perc1 = ( float )totalTime1.TotalSeconds;
			TimeSpan r1 = end.Subtract( NetworkManager.Now );
			float timeLeft1 = ( float )r1.TotalSeconds;
			// Fill is the elapsed fraction, e.g. 4 days left of a 10 day event gives 0.6, clamped
			// to 0..1.
			float remainTime1 = 1 - timeLeft1 / perc1;

			if ( remainTime1 > 1 ) {
				remainTime1 = 1;
			}
			if ( remainTime1 < 0 ) {
				remainTime1 = 0;
			}

			if ( Bar ) {
				Bar.fillAmount = remainTime1;
			}

			// Update time label
			double diff1 = 0;
			// The label changes only when the shown unit ticks: hours, then minutes, then seconds
			// under 10 minutes.
			if ( r1.TotalDays >= 1 ) {
				diff1 = Math.Floor( updateCheck.TotalHours ) - Math.Floor( r1.TotalHours );
			} else if ( r1.TotalMinutes >= 10 ) {
				diff1 = Math.Floor( updateCheck.TotalMinutes ) - Math.Floor( r1.TotalMinutes );
			} else {
				// r.TotalMinutes < 10
				diff1 = Math.Floor( updateCheck.TotalSeconds ) - Math.Floor( r1.TotalSeconds );
				// Stays set once under 10 minutes, so every frame checks for a new second.
				updatingSeconds = true;
			}
			if ( firstDisplay || Math.Abs( diff1 ) >= 1 ) {
				string s1 = ToolKit.GetTimeAsString( r1 );
				if ( Label ) {
					Label.text = s1;
				}
				updateCheck = r1;
				firstDisplay = false;
			}
		} else {
			if ( firstDisplay || updatingSeconds ) {
				TimeSpan totalTime2 = end.Subtract( start );
				float perc2 = ( float )totalTime2.TotalSeconds;
				TimeSpan r2 = end.Subtract( NetworkManager.Now );
				float timeLeft2 = ( float )r2.TotalSeconds;

				double diff2 = 0;
				if ( r2.TotalDays >= 1 ) {
					diff2 = Math.Floor( updateCheck.TotalHours ) - Math.Floor( r2.TotalHours );
				} else if ( r2.TotalMinutes >= 10 ) {
					diff2 = Math.Floor( updateCheck.TotalMinutes ) - Math.Floor( r2.TotalMinutes );
				} else {
					diff2 = Math.Floor( updateCheck.TotalSeconds ) - Math.Floor( r2.TotalSeconds );
					updatingSeconds = true;
				}

				if ( firstDisplay ) {
					// update progress bar
					float remainTime2 = 1 - timeLeft2 / perc2;

					if ( remainTime2 > 1 ) {
						remainTime2 = 1;
					}
					if ( remainTime2 < 0 ) {
						remainTime2 = 0;
					}

					if ( Bar ) {
						Bar.fillAmount = remainTime2;
					}
				}

				// update time label
				if ( firstDisplay || Math.Abs( diff2 ) >= 1 ) {
					string s2 = ToolKit.GetTimeAsString( r2 );
					if ( Label ) {
						Label.text = s2;
					}
					updateCheck = r2;
					firstDisplay = false;
				}
			}
		}
	}

	void LateUpdate() {
		// After the event end the bar hides and no longer follows the building.
		if ( end < NetworkManager.Now ) {
			if ( container != null && container.activeSelf ) {
				SetVisible( false );
			}
			return;
		} else {
			// unless the radial menu is visible, show my window
			if ( GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU && container != null && !container.activeSelf ) {
				SetVisible( true );
			}
		}

		if ( container != null && container.gameObject.activeSelf ) {
			// The bar tracks the building's screen position every frame it is shown.
			Vector3 newPos = building.cachedTransform.position;

			// Update the GUI bar location.
			Vector3 pos = ToolKit.GetPositionOnScreen( newPos );
			gameObject.transform.localPosition = new Vector3( pos.x, pos.y, 0 ) + offset;

			// Update the depth
			if ( !rtsCamera && Camera.main ) {
				rtsCamera = Camera.main.GetComponent<RtsCamera>();
			}

			if ( rtsCamera ) {
				float distance = rtsCamera.CurrDistance;

				// The scale is only recomputed when the camera distance changes; the position
				// above is still updated.
				if ( distance == lastCameraDistance ) {
					// No need to update the scale, the camera hasn't moved
					return;
				}

				lastCameraDistance = distance;

				distance = Mathf.Clamp( rtsCamera.CurrDistance, rtsCamera.MinDistance, rtsCamera.MaxDistance );
				// Scale goes from 2 when near to 0.75 at MaxDistance, e.g. half of MaxDistance
				// gives 1.375.
				float final = Mathf.Lerp( 2f, 0.75f, distance / rtsCamera.MaxDistance );

				gameObject.transform.localScale = new Vector3( final, final, final );
			}
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Resets the bar.
	/// </summary>
	public void Reset() {
		if ( Bar != null ) {
			Bar.fillAmount = 0;
		}

		if ( Label != null ) {
			Label.text = string.Empty;
		}
	}

	public void SetVisible( bool visible ) {
		if ( container == null ) {
			return;
		}

		// Skips the NGUI call when the container is already in the wanted state.
		if ( visible == container.activeSelf ) {
			return;
		}

		NGUITools.SetActive( container, visible );
	}

	#endregion
}
