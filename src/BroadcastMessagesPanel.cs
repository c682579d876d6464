/*
 * Shows a broadcast message, turning each literal "/n" into a line break, and hides the HUD
 * buttons while open.
 */
using UnityEngine;

public class BroadcastMessagesPanel : MonoBehaviour
{
	public UILabel _message;
	
	internal void   Init(string message)
    {
		_message.text = message.Replace("/n","\n");
	}
	
	private void Start()
	{
		HUDElement.HideAllHudButtons();
	}
	
	private void OnDestroy()
	{
		HUDElement.ShowAllHudButtons();
	}
}
