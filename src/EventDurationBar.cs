using System;
using UnityEngine;

/// <summary>
/// This class displays how much an event is completed.
/// </summary>
public class EventDurationBar : MonoBehaviour {
	#region Members

	// The progress bar sprite
	public UISprite Bar;

	// The label for the time
	public UILabel Label;

	// The event end time
	DateTime end = DateTime.MaxValue;

	// The event start time
	DateTime start = DateTime.MaxValue;

	// A initialized check
	bool initialized = false;

	// An update check
	TimeSpan updateCheck;

	// A check so we don't have to display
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
	/// Update. Updates the progress bar and label.
	/// </summary>
	void Update() {
		// Initialize
		if ( !initialized ) {
			// DateTime.MaxValue marks event times that are not yet known; the bar stays idle until
			// both are set.
			if ( GameManager.Instance.eventStart.Equals( DateTime.MaxValue ) || GameManager.Instance.eventEnd.Equals( DateTime.MaxValue ) ) {
				// event not yet initialized
				return;
			}

			start = GameManager.Instance.eventStart;
			end = GameManager.Instance.eventEnd;

			initialized = true;
			firstDisplay = true;
		}

		// update progress bar every N secs
		timer += Time.deltaTime;
		// The full bar and label refresh runs only every 10 seconds.
		if ( timer > 10 ) {
			timer = 0;

			// update progress bar
			TimeSpan totalTime1 = end.Subtract( start );
			float perc1 = ( float )totalTime1.TotalSeconds;
			TimeSpan r1 = end.Subtract( NetworkManager.Now );
			float timeLeft1 = ( float )r1.TotalSeconds;
			// Fill is the elapsed fraction, e.g. a 10 day event with 4 days left gives 1 - 4/10 =
			// 0.6, clamped to 0..1.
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

			// update time label
			double diff1 = 0;
			// The label is rewritten only when the shown unit changes: hours above a day, minutes
			// above 10 minutes, else seconds.
			if ( r1.TotalDays >= 1 ) {
				diff1 = Math.Floor( updateCheck.TotalHours ) - Math.Floor( r1.TotalHours );
			} else if ( r1.TotalMinutes >= 10 ) {
				diff1 = Math.Floor( updateCheck.TotalMinutes ) - Math.Floor( r1.TotalMinutes );
			} else {
				// r.TotalMinutes < 10
				diff1 = Math.Floor( updateCheck.TotalSeconds ) - Math.Floor( r1.TotalSeconds );
				// Once under 10 minutes this stays set, so the label is checked every frame
				// between the 10 second refreshes.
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
			// Between refreshes work is done only for the first display or during the final
			// seconds countdown.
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
					// r.TotalMinutes < 10	
					diff2 = Math.Floor( updateCheck.TotalSeconds ) - Math.Floor( r2.TotalSeconds );
					updatingSeconds = true;
				}

				// The bar is only set here on first display; otherwise it waits for the 10 second
				// refresh.
				if ( firstDisplay ) {
					// update progressbar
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

	#endregion
}
