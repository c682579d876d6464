/*
 * Turns a horizontal drag into a page change on the squad selection screen: a drag ending left of
 * where it started moves to the next page, and any other drag moves to the previous one.
 */
using UnityEngine;

public class ChangeCardPageOnDrag : MonoBehaviour
{
	private float dragStartPos;

	protected virtual void OnDragStart()
	{
		dragStartPos = TouchManager.Instance.MousePosOnHeld.x;
	}

	protected virtual void OnDragEnd()
	{
		if (!(SquadSelectionScreen.instance == null))
		{
			if (dragStartPos - TouchManager.Instance.MousePosOnHeld.x > 0f)
			{
				SquadSelectionScreen.instance.SelectNextPage();
			}
			else
			{
				SquadSelectionScreen.instance.SelectPreviousPage();
			}
		}
	}
}
