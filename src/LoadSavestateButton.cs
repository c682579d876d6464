/*
 * On click, loads the save state named in SaveStateName, if one is set.
 */
using UnityEngine;

public class LoadSavestateButton : MonoBehaviour
{
	public string SaveStateName = null;

	private void OnClick()
	{
		if (!string.IsNullOrEmpty(SaveStateName))
		{
			NetworkManager.Instance.LoadSaveState(SaveStateName);
		}
	}
}
