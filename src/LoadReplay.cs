using System.Collections;
using UnityEngine;

/// <summary>
/// Replay button of a battle log row: once the row knows its replay id, a tap loads that replay
/// and, when it has arrived, the scene it was recorded in, to play it back.
/// </summary>
public class LoadReplay : MonoBehaviour
{
	public string ReplayId = string.Empty;
	public float timeout = 30f;

	private bool _loading;

	void OnClick()
	{
		if (_loading || string.IsNullOrEmpty(ReplayId) || ReplayManager.Instance == null)
		{
			return;
		}
		StartCoroutine(Load());
	}

	private IEnumerator Load()
	{
		_loading = true;
		if (!ReplayManager.Instance.IsReplayLoaded(ReplayId))
		{
			ReplayManager.Instance.LoadReplay(ReplayId);
		}
		float waited = 0f;
		while (!ReplayManager.Instance.IsAnyReplayLoaded() && waited < timeout)
		{
			yield return null;
			waited += Time.deltaTime;
		}
		_loading = false;
		string scene = ReplayManager.Instance.GetPlaybackSceneName();
		if (string.IsNullOrEmpty(scene))
		{
			GUIManager.Instance.ShowImportantMessage(Language.Get("ERROR_ONLINE_MESSAGE", "Errors"), ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			yield break;
		}
		GUIManager.Instance.HideCurrentInGamePanel();
		GameManager.Instance.LoadLevel(scene, LevelType.REPLAY);
	}
}
