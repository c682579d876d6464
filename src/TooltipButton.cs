/*
 * Turns a press on a HUD element into either a short tap, handled by the subclass through
 * ShortTap, or a long hold that shows a tooltip for the element's type. OnPress records the press,
 * and Update promotes it to Held once longTapDuration passes. Release then taps, hides the tooltip
 * or does nothing, and always resets. One tooltip object is shared by every button and moved under
 * whichever button shows it, and the camera is frozen on each frame a press is tracked.
 */
using UnityEngine;
using System.Reflection;

public abstract class TooltipButton : MonoBehaviour {

/// <summary>
/// Idle until pressed, Pressed from touch-down, Held once the tooltip is up; ResetStatus returns it
/// to Idle.
/// </summary>
private BattleCardButton.ButtonStatus status;

	private HUDElement element;

	public Vector2 tooltipOffset = Vector2.zero;
	public static SimpleTooltip tooltipInstance;
	private static GameObject tooltipGameObject;
	
	/// <summary>
	/// float.MaxValue while idle, so startTime plus either duration is never exceeded.
	/// </summary>
	private float startTime = float.MaxValue;
	public float shortTapDuration = 0.3f;  // seconds
	public float longTapDuration = 0.4f; //seconds

	protected virtual void Awake()
	{
		element = GetComponent<HUDElement>();
	}

    [Obfuscation(Feature = "renaming")]
   	void OnPress ( bool isDown  )
	{
		if(RtsCamera.instance) {
			RtsCamera.instance.FreezeForThisFrame = true;
		}
		
		if(isDown) {
			if (status == BattleCardButton.ButtonStatus.Idle) {
				startTime = Time.realtimeSinceStartup;
					
				status = BattleCardButton.ButtonStatus.Pressed;
			}
		} else {
			if (status == BattleCardButton.ButtonStatus.Pressed)
			{
				// A press at 10.0 released at 10.2 is below 10.3 and taps. A release between 0.3
				// and 0.4 seconds neither taps nor has shown a tooltip.
				if ( (Time.realtimeSinceStartup ) <(startTime + shortTapDuration))
				{
					ShortTap();
				}
			} else if (status == BattleCardButton.ButtonStatus.Held)
			{
				HideTooltip();
			}

			ResetStatus();	
		}
	}

	private void ShowTooltip()
	{
		if (!element) {
			Debug.LogError("Tooltip element null");
			return;
		}

		// The shared tooltip is created from the TooltipBig resource on first use and reused after
		// that.
		if (tooltipInstance == null) {
			//create tooltip instance
			tooltipGameObject = Instantiate(Resources.Load("GUI/Panels/TooltipBig")) as GameObject;
			tooltipInstance = tooltipGameObject.GetComponent<SimpleTooltip>();
		}

		tooltipInstance.cachedTransform.parent = transform;
		tooltipInstance.cachedTransform.localScale = Vector3.one;
		tooltipInstance.cachedTransform.localPosition = Vector3.zero;
		
		tooltipInstance.SetOffset(tooltipOffset);
		tooltipInstance.SetTextForElement(element.ElementType);
		
		NGUITools.SetActive(tooltipInstance.cachedGameObject, true);

		Debug.Log ("Show tooltip for " + element.ElementType);
	}

	private void HideTooltip()
	{
		if (tooltipInstance) {
			tooltipInstance.Deactivate();
		}
	}	
	protected virtual void ResetStatus()
    {
        Debug.Log("Reset tooltip button status");
        status = BattleCardButton.ButtonStatus.Idle;
		startTime = float.MaxValue;
		HideTooltip();
    }

    protected abstract void ShortTap();

	void Update ()
	{
		if (status == BattleCardButton.ButtonStatus.Idle) {
			return;
		}

		if (status == BattleCardButton.ButtonStatus.Pressed) {
			Debug.Log("Button pressed rt:"+Time.realtimeSinceStartup + " s:"+startTime+ " d:"+longTapDuration);
			if (Time.realtimeSinceStartup > startTime+longTapDuration) {
				ShowTooltip();
				
				startTime = Time.realtimeSinceStartup;
				status = BattleCardButton.ButtonStatus.Held;					
			}
		}
		
		if (RtsCamera.instance) {
			RtsCamera.instance.FreezeForThisFrame = true;
		}
	}
}
