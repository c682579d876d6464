using UnityEngine;

/// <summary>
/// Button at the end of a raid: takes the player back to their own stronghold.
/// </summary>
public class ReturnHome : MonoBehaviour
{
	private bool _clicked;

	public void OnClick()
	{
		if (_clicked || GameManager.Instance == null)
		{
			return;
		}
		_clicked = true;
		GUIManager.Instance.HideCurrentInGamePanel();
		GameManager.Instance.LoadLevel(GameManager.GetPlayerStrongholdScene(), LevelType.PLAYER_STRONGHOLD);
	}
}
