/*
 * Tweens a float from `from` to `to` over `duration` with iTween.ValueTo, and each step sets the
 * panel's clip offset along one axis. Non-looping tweens end in OnComplete, which hands this
 * object to the stored callback. A looping tween never calls it. The panel is cached in Start, so
 * the tween must not run before Start.
 */
using UnityEngine;
using System.Collections;
/*
 * This class displays and hides an UI element using a clip offset.
 */
public class PanelOffsetAnimation : MonoBehaviour 
{    
	public enum Direction
	{
		Horizontal,
		Vertical
	}
	public Direction direction;

	public float		from;
	public float 		to;
	public float        duration;
	public iTween.LoopType loopType;
	
	private UIPanel    	m_panel; 
	private System.Action<GameObject>	m_callback = null;
	
	private void Start()
	{
		m_panel = GetComponent<UIPanel>();
	}
	
	public void StartAnimation(System.Action<GameObject> callback = null)
	{	
		m_callback = callback;
		
		Hashtable timerHashtable	= new Hashtable();
		timerHashtable.Add("from", from);
		timerHashtable.Add("to", to);		
		timerHashtable.Add("time", duration);
		// iTween calls these handlers by name, so renaming OnUpdateValue or OnComplete silently
		// stops the updates or the callback.
		timerHashtable.Add("onupdate", "OnUpdateValue");
		if( loopType == iTween.LoopType.none)
			timerHashtable.Add("oncomplete", "OnComplete");
		else
			timerHashtable.Add("loopType", loopType);
		
		iTween.ValueTo(gameObject, timerHashtable);
	}
	
	[System.Reflection.Obfuscation(Feature="renaming")]
	private void OnUpdateValue(float value)
	{
		if(direction == Direction.Horizontal)
		{
			// The offset is replaced, not added: value 40 on the horizontal axis gives (40, 0) and
			// resets y to 0.
			m_panel.clipOffset           = Vector2.right * value;
		}
		else
		{
			m_panel.clipOffset           = Vector2.up * value;
		}
	}
	
	[System.Reflection.Obfuscation(Feature="renaming")]
	private void OnComplete()
	{
		if(m_callback != null)
			m_callback(gameObject);
	}
}
