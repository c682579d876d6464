/*
 * Runs the intro screen. Start shows the intro panel, stops the current music, starts the intro
 * music after IntroMusicDelay if one is set, and starts a fade-out that loads the human stronghold
 * after TimeTillFade seconds. A first tap shows a skip button for 3 seconds, and a second tap in
 * that window skips straight to an instant fade-out. Both coroutines are kept in fields so Skip
 * and OnDestroy can stop them.
 */
using UnityEngine;
using System.Collections;

public class IntroScreen : MonoBehaviour
{
	public float IntroMusicDelay;
	public AudioSource IntroMusic;

	public float TimeTillFade = 30f;

	/// <summary>
	/// Set by a first tap and cleared 3 s later by ResetTap; while it is set, the next tap skips.
	/// </summary>
	bool tapAgainToSkip;

	IEnumerator introMusicRoutine;
	IEnumerator fadeOutRoutine;

	void Awake()
	{
		// Subscribing in Awake means a tap before Start can already show the skip button;
		// OnDestroy and Skip unsubscribe.
		RegisterEvents();
	}

	void Start()
	{
		var blackScreen = TutorialsManager.Instance.GetBlackScreen();
		if( blackScreen ){
			blackScreen.PleaseTweenOut();
		}

		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.INTRO, true);
		GUIManager.Instance.HideLoadingScreen();
		TutorialsManager.Instance.DismissGuide(eTutorialGuide.HUMAN_FACTION, true);
		MusicManager.sharedInstance.StopMusic(true);

		if(IntroMusic != null){
			introMusicRoutine = IntroMusicPlay();
			StartCoroutine(introMusicRoutine);
		}

		fadeOutRoutine = FadeOut();
		StartCoroutine(fadeOutRoutine);
	}

	void OnDestroy()
	{
		UnregisterEvents();
		if(introMusicRoutine != null)
			StopCoroutine(introMusicRoutine);
		if(fadeOutRoutine != null)
			StopCoroutine(fadeOutRoutine);
	}

	void RegisterEvents()
	{
		Gesture.onMouse1DownE += OnTouch;
	}

	void UnregisterEvents()
	{
		Gesture.onMouse1DownE -= OnTouch;
	}

	void OnTouch(Vector2 pos)
	{
		if(!tapAgainToSkip)
		{
			GUIManager.Instance.ShowSkipButton();
			// CancelInvoke drops any pending ResetTap before a new 3 s timer is scheduled.
			CancelInvoke();
			Invoke("ResetTap", 3f);
			tapAgainToSkip = true;
		}
		else
		{
			Skip();
		}
	}

	void Skip()
	{
		GUIManager.Instance.HideSkipButton();

		if(introMusicRoutine != null)
			StopCoroutine(introMusicRoutine);
		if(fadeOutRoutine != null)
			StopCoroutine(fadeOutRoutine);
		// The running fade-out is stopped first, so only the instant one loads the level.
		fadeOutRoutine = FadeOut(true);
		StartCoroutine(fadeOutRoutine);

		// Unsubscribing stops further taps from calling Skip and starting another fade-out.
		UnregisterEvents();
	}

	IEnumerator IntroMusicPlay()
	{
		yield return new WaitForSeconds(IntroMusicDelay);
		IntroMusic.Play();
	}

	IEnumerator FadeOut(bool instant = false)
	{
		if(!instant)
			yield return new WaitForSeconds(TimeTillFade);
		GUIManager.Instance.ShowTutorialBlackScreen(true);
		// The 2.5 s pause after the black screen is shown comes before the panel is hidden and the
		// level loads.
		yield return new WaitForSeconds(2.5f);
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		GameManager.Instance.LoadLevel("Human_Stronghold", LevelType.PLAYER_STRONGHOLD);
	}

	void ResetTap()
	{
		tapAgainToSkip = false;
	}
}
