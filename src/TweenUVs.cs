/*
 * iTween animates a value from "from" to "to" over duration with the given loop type, and each
 * step shifts the UITexture's UV rect horizontally by it.
 */
using System.Collections;
using UnityEngine;

public class TweenUVs : MonoBehaviour
{

	public float from;
	public float to;
	public float duration;
	public iTween.LoopType loopType;
	
	UITexture m_textures;
	
	void Awake()
	{
		m_textures = GetComponent<UITexture>();
	}
	
	void Start()
	{
		TweenAnimation();
	}
	
	void TweenAnimation()
	{
		Hashtable animationValues = new Hashtable();
		
		animationValues.Add("from", from);
		animationValues.Add("to", to);
		animationValues.Add("time", duration);
		animationValues.Add("onupdate", "OnUpdate");
		animationValues.Add("loopType", loopType);
		
		iTween.ValueTo(gameObject, animationValues);
	}
	
	/// <summary>
	/// iTween finds this method through the "onupdate" name, so it must keep this name.
	/// </summary>
	[System.Reflection.ObfuscationAttribute(Feature = "renaming")]
	void OnUpdate(float value)
	{
		m_textures.uvRect = new Rect(value, 0, 1, 1);
	}
	
}
