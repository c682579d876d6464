/*
 * Adds MoveTo, which places the panel and centres its clip region on the same x and y before
 * refreshing scrollbars. MoveToCR also stops spring motion and zeroes the clip offset.
 */
using UnityEngine;


public class UIDraggablePanel : UIScrollView
{
	public UIDraggablePanel()
	{
	}

	public void MoveTo (Vector3 position)
	{
		mTrans.localPosition = position;
		Vector4 cr = mPanel.baseClipRegion;
		cr.x = position.x;
		cr.y = position.y;
		mPanel.baseClipRegion = cr;
		UpdateScrollbars(false);
	}
	
	public void MoveToCR(Vector3 position)
	{
		DisableSpring();
		mTrans.localPosition = position;
		Vector4 cr = mPanel.baseClipRegion;
		cr.x = position.x;
		cr.y = position.y;
		mPanel.clipOffset = Vector2.zero;
		mPanel.baseClipRegion = cr;
		UpdateScrollbars(false);
	}
}
