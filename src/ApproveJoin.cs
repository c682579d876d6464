/*
 * On click, asks the parent tribe panel to accept this player's join.
 */
using UnityEngine;

public class ApproveJoin : MonoBehaviour 
{
	public BaseTribePanel ParentPanel;
	public string PlayerId;
	
	void OnClick()
	{
		if(ParentPanel)
		{
			ParentPanel.AcceptJoin(PlayerId, null);
		}
	}
}
