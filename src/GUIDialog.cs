using UnityEngine;

/// <summary>
/// Base of the message dialogs: whether a cancel button shows (DialogType) and which look the
/// dialog has (DialogSkin, one object per skin of which only the chosen one is shown).
/// </summary>
public class GUIDialog : MonoBehaviour
{
	public enum DialogType
	{
		ONE_BUTTON,
		TWO_BUTTON
	}

	public enum DialogSkin
	{
		Default,
		TribeFull
	}

	public GameObject cancelButton;
	public GameObject[] skinObjects = new GameObject[0];

	internal DialogType dialogType = DialogType.ONE_BUTTON;
	internal DialogSkin dialogSkin = DialogSkin.Default;

	public void SetDialogType(DialogType type)
	{
		dialogType = type;
		if (cancelButton)
		{
			NGUITools.SetActive(cancelButton, type == DialogType.TWO_BUTTON);
		}
	}

	public void SetSkin(DialogSkin skin)
	{
		dialogSkin = skin;
		for (int i = 0; i < skinObjects.Length; i++)
		{
			if (skinObjects[i])
			{
				NGUITools.SetActive(skinObjects[i], i == (int)skin);
			}
		}
	}
}
