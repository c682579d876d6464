/*
 * Fades a full-screen overlay from opaque to transparent over one second and then destroys it. The
 * fade starts either when a level finishes loading with AutoFadeOut set, or when PleaseTweenOut is
 * called directly. While it exists, the overlay is registered with the tutorial manager. On
 * destruction it unregisters itself and unhooks the level-loaded handler.
 */
using System;
using UnityEngine;

public class BlackScreen : MonoBehaviour 
{
	public TweenAlpha tween;

	public bool AutoFadeOut = false;

	EventDelegate TweenEndDelegate;

	bool tweening = false;
	
	void Awake()
	{
		GameManager.OnLevelLoaded += LevelLoaded;
		TweenEndDelegate = new EventDelegate(this, "TweenedOut");
	}

	void Start()
	{
		if(TutorialsManager.Instance != null) TutorialsManager.Instance.SetBlackScreen(this);
	}
	
	void OnDestroy()
	{
		GameManager.OnLevelLoaded -= LevelLoaded;
		if(TutorialsManager.Instance != null) TutorialsManager.Instance.SetBlackScreen(null);
	}
	
	public void LevelLoaded(LevelData levelData)
	{
		if(gameObject != null) if(AutoFadeOut) PleaseTweenOut();
	}

	public void PleaseTweenOut()
	{
		// Blocks a second fade from restarting the tween while one is already running.
		if(tweening) return;
		tweening = true;

		if(tween != null)
		{
			tween.duration = 1f;
			tween.delay = 0f;
			tween.from = 1f;
			tween.to = 0f;
			tween.style = UITweener.Style.Once;

			tween.ResetToBeginning();
			
			tween.enabled = true;
			tween.PlayForward();
			
			if(tween.onFinished != null && !tween.onFinished.Contains(TweenEndDelegate)) tween.onFinished.Add(TweenEndDelegate);
			
			// This fallback destroys the overlay after 1.5 seconds even if the finish callback
			// never fires. TweenedOut can destroy it sooner, when the tween ends at one second.
			GameObject.Destroy(gameObject, 1.5f);
		}
		else GameObject.Destroy(gameObject);
	}

	//called from delegate
	public void TweenedOut()
	{
		if(gameObject != null) GameObject.Destroy(gameObject);
	}
}
